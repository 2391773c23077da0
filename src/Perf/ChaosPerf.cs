/*
 * Times probe calls and keeps a ring of recent labels. Start gives a timestamp, and LogIfSlow
 * measures from it; at or above SlowMs it builds the text, adds it as a mark and warns. One locked
 * queue holds at most MaxMarks labels for DumpMarks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MegaCrit.Sts2.Core.Logging;

namespace ChaosMod.Mechanics.Perf;

/// <summary>
/// 各探针共用的计时与最近标记。Enabled 由 WeldaViaPerfSwitch.Init 设置。
/// </summary>
public static class ChaosPerf {
    /// <summary>一帧 33ms（FrameSpike 探针的阈值）的四分之一：单次调用达到它就算慢。</summary>
    public const double SlowMs = 33.0 / 4;
    /// <summary>最近标记环的容量，满了丢最旧的。</summary>
    public const int MaxMarks = 32;
    private static readonly Queue<string> _marks = new();

    public static bool Enabled { get; set; }

    /// <summary>计时起点，永不为 0（0 在 Spine 探针里表示“未计时”）。</summary>
    public static long Start() => Math.Max(1, Stopwatch.GetTimestamp());

    public static void LogIfSlow(long start, Func<string> describe) {
        var ms = Stopwatch.GetElapsedTime(start).TotalMilliseconds;
        // SlowMs is 8.25, and describe runs only past this check, so fast calls never build their
        // text; the int cast logs 8.9 ms as ms=8.
        if (ms < SlowMs) return;
        var text = describe();
        Mark(text);
        Log.Warn("[ChaosMod][Perf] " + text + " ms=" + (int)ms);
    }

    public static void Mark(string label) {
        lock (_marks) {
            if (_marks.Count == MaxMarks) _marks.Dequeue();
            _marks.Enqueue(label);
        }
    }

    /// <summary>最近标记，从旧到新。</summary>
    public static string DumpMarks() {
        lock (_marks) return string.Join(" | ", _marks);
    }
}
