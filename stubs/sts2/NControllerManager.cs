// 替身（stand-in）：游戏 sts2.dll 的 NControllerManager，引擎每帧调用 _Process。
using Godot;

namespace MegaCrit.Sts2.Core.Nodes.CommonUi;

public class NControllerManager : Node {
    public void _Process(double delta) { }
}
