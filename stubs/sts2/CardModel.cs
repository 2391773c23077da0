// 替身（stand-in）：游戏 sts2.dll 的 CardModel，OnPlayWrapper 即打出一张牌。
namespace MegaCrit.Sts2.Core.Models;

public class CardModel {
    public void OnPlayWrapper() { }
}
