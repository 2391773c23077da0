// 替身（stand-in）：游戏 sts2.dll 的 NGame，游戏的根节点。
using Godot;

namespace MegaCrit.Sts2.Core.Nodes;

public class NGame : Node {
    public static NGame Instance { get; private set; }

    public NGame() { Instance = this; }
}
