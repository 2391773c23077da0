// 替身（stand-in）：游戏 sts2.dll 的日志，每条打印一行。
using System;

namespace MegaCrit.Sts2.Core.Logging;

public static class Log {
    public static void Info(string text) => Console.WriteLine(text);
    public static void Warn(string text) => Console.WriteLine(text);
}
