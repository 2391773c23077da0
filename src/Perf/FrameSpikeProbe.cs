/*
 * Postfix on NControllerManager._Process that, when ChaosPerf is on, logs up to 30 frames whose
 * delta is at least 33 ms, each with a FrameSpike mark and the current mark dump.
 */
using System.Threading;
using HarmonyLib;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Nodes.CommonUi;

namespace ChaosMod.Mechanics.Perf;

/// <summary>
/// FrameSpike 探针：_Process(delta)>33ms 时打印最近标记快照，定位卡顿来自哪个功能。
/// Perf 开关由 WeldaViaPerfSwitch.Init 设置。
/// </summary>
[HarmonyPatch(typeof(NControllerManager), "_Process")]
public static class FrameSpikeProbePatch {
    /// <summary>
    /// Shared report budget; the 31st and later spikes push it below zero and are dropped.
    /// </summary>
    private static int _remaining = 30;

    [HarmonyPostfix]
    public static void Postfix(double delta) {
        if (!ChaosPerf.Enabled) return;
        var ms = delta * 1000.0;
        // Example: delta 0.05 gives 50 ms, which passes; 0.016 gives 16 ms and returns.
        if (ms < 33.0) return;
        if (Interlocked.Decrement(ref _remaining) < 0) return;
        ChaosPerf.Mark("FrameSpike " + (int)ms + "ms");
        Log.Warn("[ChaosMod][Perf] Frame spike ms=" + (int)ms + " marks=" + ChaosPerf.DumpMarks());
    }
}
