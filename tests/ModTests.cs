/*
 * Loads the mod once in this process with WELDAVIA_SKIN00_PERF set, captures all console output in
 * one StringWriter, and checks what the patched game methods log and return. Tests run one at a
 * time because they share that writer, SpineNative.DelayMs, ChaosPerf.Enabled and the mark queue.
 * RunGame covers the default and marker-file paths in a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ChaosMod.Mechanics.Perf;
using ChaosMod.Mechanics.Voice;
using Godot;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Multiplayer.Serialization;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChaosMod.Mechanics.Tests;

/// <summary>
/// 模组像游戏那样从本目录启动一次（WELDAVIA_SKIN00_PERF=1），各测试再调用被 Patch 的游戏方法。
/// </summary>
public class ModTests {
    private static readonly StringWriter _log = new();

    /// <summary>
    /// Runs once before any test. Output is redirected first so load-time lines are captured, and
    /// NGame is created before loading so NGame.Instance exists for voice playback.
    /// </summary>
    static ModTests() {
        Console.SetOut(_log);
        Environment.SetEnvironmentVariable("WELDAVIA_SKIN00_PERF", "1");
        new NGame();
        ModManager.LoadMods(AppContext.BaseDirectory);
    }

    private static string Logged(Action action) {
        var from = _log.GetStringBuilder().Length;
        action();
        return _log.ToString()[from..];
    }

    /// <summary>
    /// Searches everything captured since the load, across all tests, so an expected 1 means once
    /// in the whole run.
    /// </summary>
    private static int Count(string line) => Regex.Matches(_log.ToString(), Regex.Escape(line)).Count;

    private static void Slow(Action calls) {
        // 20 ms per Spine call is above SlowMs (8.25 ms); finally restores 0 so later calls are
        // fast again.
        SpineNative.DelayMs = 20;
        try { calls(); } finally { SpineNative.DelayMs = 0; }
    }

    /// <summary>像玩家那样启动游戏（另一进程），不设 WELDAVIA_SKIN00_PERF。</summary>
    private static string RunGame() {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, ArgumentList = { "sts2.dll", AppContext.BaseDirectory }, WorkingDirectory = AppContext.BaseDirectory };
        // The child inherits this process's variables, including the one the static constructor
        // set, so it is removed to start with perf off.
        start.Environment.Remove("WELDAVIA_SKIN00_PERF");
        using var game = Process.Start(start);
        return game.StandardOutput.ReadToEnd();
    }

    [Fact]
    public void StartEnablesPerfAndAppliesThePatches() {
        Assert.Equal(1, Count("[WeldaVia_skin00][Perf] Perf hooks enabled"));
        Assert.Equal(8192, new PacketWriter().Buffer.Length);
    }

    [Fact]
    public void PerfIsOffByDefaultTheMarkerFileTurnsItOnAndOffChangesNothing() {
        var off = RunGame();
        Assert.Contains("[WeldaVia_skin00][Perf] JIT warmup done", off);
        Assert.DoesNotContain("Perf hooks enabled", off);
        Assert.DoesNotContain("[ChaosMod]", off);
        var marker = Path.Combine(AppContext.BaseDirectory, "WeldaVia_skin00_perf_enabled.txt");
        File.WriteAllText(marker, "");
        // The child's Main runs a 0.050 s frame, which logs as a 50 ms spike when the marker file
        // exists; the file is deleted afterwards.
        try { Assert.Contains("[ChaosMod][Perf] Frame spike ms=50", RunGame()); } finally { File.Delete(marker); }

        // Turning Enabled off in this process must silence every hook and leave PacketWriter at
        // 1024; finally turns it back on for the other tests.
        ChaosPerf.Enabled = false;
        try {
            Assert.Equal("", Logged(() => {
                Slow(() => new CreatureAnimator(new MegaSprite()).SetTrigger("Off"));
                new NControllerManager()._Process(0.1);
                Assert.Equal(1024, new PacketWriter().Buffer.Length);
            }));
        } finally { ChaosPerf.Enabled = true; }
    }

    [Fact]
    public void SlowSpineCallsAreLoggedWithTheirArgumentsAndNode() {
        var animator = new CreatureAnimator(new MegaSprite { BoundObject = new Node { Name = "Welda" } });
        var state = new MegaAnimationState();
        // Each call sleeps 20 ms, so each is logged with its arguments; a sprite without
        // BoundObject reports node=unknown.
        var slow = Logged(() => Slow(() => {
            animator.SetTrigger("Attack");
            new CreatureAnimator(new MegaSprite()).SetNextState(new AnimState("Idle"));
            animator.AddNextState(new AnimState("Hit"));
            state.SetAnimation("Run", true, 1);
            state.AddAnimation("Jump", 0.5f, false, 2);
            new MegaSprite { BoundObject = new Node { Name = "Skin" } }.SetSkeletonDataRes(new MegaSkeletonDataResource());
        }));
        Assert.Contains("[ChaosMod][Perf] Spine CreatureAnimator.SetTrigger trigger=Attack node=Welda ms=", slow);
        Assert.Contains("SetNextState anim=Idle node=unknown ms=", slow);
        Assert.Contains("AddNextState anim=Hit node=Welda ms=", slow);
        Assert.Contains("SetAnimation anim=Run loop=True track=1 ms=", slow);
        Assert.Contains("AddAnimation anim=Jump delay=0.5 loop=False track=2 ms=", slow);
        Assert.Contains("SetSkeletonDataRes node=Skin ms=", slow);
        Assert.Equal("", Logged(() => state.SetAnimation("Fast", false, 0)));
        Assert.Equal(1, Count("[ChaosMod][Perf] Spine hooks active"));
    }

    [Fact]
    public void FrameSpikesLogTheirMsAndMarksAtMostThirtyTimes() {
        var controllers = new NControllerManager();
        // 32 ms logs nothing, while 40 ms logs a spike followed by the recent marks.
        Assert.Equal("", Logged(() => controllers._Process(0.032)));
        var spike = Logged(() => controllers._Process(0.040));
        Assert.StartsWith("[ChaosMod][Perf] Frame spike ms=40 marks=", spike);
        Assert.Contains("FrameSpike 40ms", spike);
        // These 40 calls add to the spike above, yet only 30 spike lines appear in the whole run's
        // output.
        for (var i = 0; i < 40; i++) controllers._Process(0.050);
        Assert.Equal(30, Count("Frame spike ms="));
    }

    [Fact]
    public void EveryNewPacketWriterGetsEightKilobytesLoggedOnce() {
        Assert.Equal(8192, new PacketWriter().Buffer.Length);
        Assert.Equal(8192, new PacketWriter().Buffer.Length);
        Assert.Equal(1, Count("[ChaosMod][Perf] PacketWriter prealloc=8192"));
    }

    [Fact]
    public void JitWarmupRunsAtStart() => Assert.Equal(1, Count("[WeldaVia_skin00][Perf] JIT warmup done"));

    [Fact]
    public void PlayedCardPlaysAPrewarmedClipUnderTheRootAndAMissingClipWarns() {
        // Needs .ogg files in the voice folder beside the DLL. The newest root child is the player
        // the prefix added, and it stays because Finished is never raised here.
        new CardModel().OnPlayWrapper();
        var player = Assert.IsType<AudioStreamPlayer>(NGame.Instance.GetChildren()[^1]);
        Assert.True(player.Playing);
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "voice"), Path.GetDirectoryName(player.Stream.ResourcePath));
        var children = NGame.Instance.GetChildren().Count;
        Assert.Contains("[WeldaVia_skin00][Voice] clip not prewarmed: none", Logged(() => WeldaViaVoicePlayer.Play("none")));
        Assert.Equal(children, NGame.Instance.GetChildren().Count);
    }

    [Fact]
    public void OnlyCallsThatReachTheSlowThresholdAreDescribedLoggedAndMarked() {
        // Ticks in SlowMs are 8.25 × Frequency / 1000; at a frequency of 10,000,000 that is
        // 82,500.
        var ticks = (long)(ChaosPerf.SlowMs * Stopwatch.Frequency / 1000);
        var described = false;
        // A start about 4.1 ms ago is under the threshold, so describe must not run.
        Assert.Equal("", Logged(() => ChaosPerf.LogIfSlow(Stopwatch.GetTimestamp() - ticks / 2, () => { described = true; return "fast"; })));
        Assert.False(described);
        // A start 8.25 ms ago measures at least that much, and the int cast truncates it to ms=8.
        Assert.StartsWith("[ChaosMod][Perf] slow call ms=8", Logged(() => ChaosPerf.LogIfSlow(Stopwatch.GetTimestamp() - ticks, () => "slow call")));
        Assert.EndsWith("slow call", ChaosPerf.DumpMarks());
    }

    [Fact]
    public void TheMarkRingKeepsTheNewestOldestFirstFromSeveralThreads() {
        // 33 marks into a ring of 32 drop m0, leaving m1 to m32 oldest first.
        for (var i = 0; i <= ChaosPerf.MaxMarks; i++) ChaosPerf.Mark("m" + i);
        Assert.Equal(string.Join(" | ", Enumerable.Range(1, ChaosPerf.MaxMarks).Select(i => "m" + i)), ChaosPerf.DumpMarks());
        // 20000 marks from parallel threads, each taken under the lock in Mark, must leave exactly
        // 32 p entries.
        Parallel.For(0, 20000, i => ChaosPerf.Mark("p"));
        Assert.Equal(string.Join(" | ", Enumerable.Repeat("p", ChaosPerf.MaxMarks)), ChaosPerf.DumpMarks());
    }
}
