// 替身（stand-in）：游戏 sts2.dll 的 MegaSpine 绑定。原生 Spine 调用在这里没有耗时，调用方可设 SpineNative.DelayMs 以模拟慢调用。
using System.Threading;

namespace MegaCrit.Sts2.Core.Bindings.MegaSpine;

public static class SpineNative {
    public static int DelayMs;
    public static void Call() => Thread.Sleep(DelayMs);
}

public class MegaSkeletonDataResource { }

public class MegaSprite {
    public object BoundObject { get; set; }
    public void SetSkeletonDataRes(MegaSkeletonDataResource skeletonData) => SpineNative.Call();
}

public class MegaAnimationState {
    public void SetAnimation(string animationName, bool loop, int trackId) => SpineNative.Call();
    public void AddAnimation(string animationName, float delay, bool loop, int trackId) => SpineNative.Call();
}
