// 替身（stand-in）：游戏 sts2.dll 的 CreatureAnimator 与 AnimState。
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

namespace MegaCrit.Sts2.Core.Animation;

public record AnimState(string Id);

public class CreatureAnimator(MegaSprite spineController) {
    private readonly MegaSprite _spineController = spineController;

    public void SetTrigger(string trigger) => SpineNative.Call();
    public void SetNextState(AnimState state) => SpineNative.Call();
    public void AddNextState(AnimState state) => SpineNative.Call();
}
