/*
 * One-time warmup that runs the static constructors of two voice types and has the runtime compile
 * four of their methods ahead of first use. Any exception ends the remaining steps and is logged
 * as a warning.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using MegaCrit.Sts2.Core.Logging;

namespace ChaosMod.Mechanics.Perf;

/// <summary>
/// skin00 相关方法 JIT 预热：避免语音相关方法在首次调用时集中 JIT 造成卡顿。
/// </summary>
public static class WeldaViaJitWarmup {
    private static int _done;

    public static void Warmup() {
        // Exchange lets only the first call proceed; later calls return at once, even if the first
        // one failed.
        if (Interlocked.Exchange(ref _done, 1) != 0) return;
        try {
            Prepare(typeof(ChaosMod.Mechanics.Voice.WeldaViaCardVoicePatch), "Prefix");
            Prepare(typeof(ChaosMod.Mechanics.Voice.WeldaViaVoicePlayer), "Play");
            Prepare(typeof(ChaosMod.Mechanics.Voice.WeldaViaVoicePlayer), "PlayRandom");
            Prepare(typeof(ChaosMod.Mechanics.Voice.WeldaViaVoicePlayer), "Prewarm");
            Log.Info("[WeldaVia_skin00][Perf] JIT warmup done");
        } catch (Exception e) {
            Log.Warn("[WeldaVia_skin00][Perf] JIT warmup failed: " + e.Message);
        }
    }

    private static void Prepare(Type type, string methodName) {
        // Runs the type initializer first, so its work is also done now.
        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        // Overloads under the same name would make GetMethod throw, which Warmup's catch reports.
        var method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A missing method is skipped silently and the next one is still prepared.
        if (method == null) return;
        RuntimeHelpers.PrepareMethod(method.MethodHandle);
    }
}
