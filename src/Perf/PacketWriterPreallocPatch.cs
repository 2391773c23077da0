/*
 * Constructor postfix on PacketWriter that, with ChaosPerf on, swaps any buffer shorter than 8192
 * bytes for a new 8192-byte array through the Buffer setter, located by reflection.
 */
using System;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Multiplayer.Serialization;

namespace ChaosMod.Mechanics.Perf;

/// <summary>
/// PacketWriter 预分配：构造之后若缓冲不足 8192 字节，则通过 Buffer 的 setter 换成 8192 字节的数组。
/// 必须在构造之后赋值。只增不减。
/// </summary>
[HarmonyPatch(typeof(PacketWriter))]
public static class PacketWriterPreallocPatch {
    private static readonly MethodInfo _bufferSetter =
        AccessTools.PropertySetter(typeof(PacketWriter), "Buffer");
    private static int _once;

    [HarmonyPatch(MethodType.Constructor)]
    [HarmonyPostfix]
    public static void AfterCtor(PacketWriter __instance) {
        if (!ChaosPerf.Enabled) return;
        // Buffers already 8192 bytes or longer are left as they are, so the size only grows.
        if (__instance.Buffer.Length < 8192) {
            _bufferSetter.Invoke(__instance, new object[] { new byte[8192] });
        }
        // Exchange returns 0 only to the first caller, so the message appears once per process.
        if (Interlocked.Exchange(ref _once, 1) == 0) {
            Log.Info("[ChaosMod][Perf] PacketWriter prealloc=8192");
        }
    }
}
