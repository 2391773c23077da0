/*
 * Mod entry that the loader calls once. It hands the DLL path to WeldaViaPerfSwitch.Init before
 * applying the assembly's Harmony patches, then runs WeldaViaJitWarmup and caches the .ogg clips
 * from the voice folder next to the DLL.
 */
using System.IO;
using ChaosMod.Mechanics.Perf;
using ChaosMod.Mechanics.Voice;
using HarmonyLib;
using MegaCrit.Sts2.Core.Modding;

namespace ChaosMod.Mechanics;

/// <summary>
/// 模组入口：游戏读取 WeldaVia_skin00.json、加载本 DLL 后调用 Init。
/// </summary>
[ModInitializer(nameof(Init))]
public static class WeldaViaModEntry {
    public static void Init() {
        var assemblyPath = typeof(WeldaViaModEntry).Assembly.Location;
        WeldaViaPerfSwitch.Init(assemblyPath);
        new Harmony("WeldaVia.skin00").PatchAll(typeof(WeldaViaModEntry).Assembly);
        WeldaViaJitWarmup.Warmup();
        WeldaViaVoicePlayer.Prewarm(Path.Combine(Path.GetDirectoryName(assemblyPath), "voice"));
    }
}
