// 替身（stand-in）：游戏 sts2.dll 的 PacketWriter，缓冲起始不足 8192 字节。
namespace MegaCrit.Sts2.Core.Multiplayer.Serialization;

public class PacketWriter {
    public byte[] Buffer { get; private set; } = new byte[1024];
}
