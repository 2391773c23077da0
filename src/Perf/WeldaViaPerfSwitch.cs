/*
 * Decides once whether the perf probes run. They are on if the environment variable equals "1", or
 * if a marker file sits beside the given assembly path. The result goes to PerfHooksEnabled and
 * ChaosPerf.Enabled.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using MegaCrit.Sts2.Core.Logging;

namespace ChaosMod.Mechanics.Perf;

/// <summary>
/// skin00 性能探针总开关。默认关闭，避免公开版日志常开。
/// 打开方式（任一满足即开启）：
/// 1) 环境变量：WELDAVIA_SKIN00_PERF=1
/// 2) 本 DLL 同目录存在标记文件：WeldaVia_skin00_perf_enabled.txt
/// </summary>
public static class WeldaViaPerfSwitch {
    private const string EnvVar = "WELDAVIA_SKIN00_PERF";
    private const string MarkerFile = "WeldaVia_skin00_perf_enabled.txt";
    private static int _init;

    public static bool PerfHooksEnabled { get; private set; }

    public static void Init(string assemblyPath) {
        // The first call wins; later calls, with any other path, change nothing.
        if (Interlocked.Exchange(ref _init, 1) != 0) return;
        bool enabled = string.Equals(Environment.GetEnvironmentVariable(EnvVar), "1", StringComparison.OrdinalIgnoreCase);
        // A bad path throws into the empty catch, keeping the environment-variable result.
        try {
            var dir = Path.GetDirectoryName(assemblyPath);
            if (!string.IsNullOrWhiteSpace(dir))
                enabled |= File.Exists(Path.Combine(dir, MarkerFile));
        } catch { }
        PerfHooksEnabled = enabled;
        // ChaosPerf.Enabled is the flag every probe and the prealloc patch read.
        ChaosPerf.Enabled = enabled;
        if (enabled) Log.Info("[WeldaVia_skin00][Perf] Perf hooks enabled");
    }
}
