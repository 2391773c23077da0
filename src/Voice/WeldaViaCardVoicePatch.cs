/*
 * A Harmony prefix that runs before CardModel.OnPlayWrapper plays a random cached voice clip and
 * swallows any exception, so the card play still goes ahead.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Models;

namespace ChaosMod.Mechanics.Voice;

/// <summary>
/// 打出卡牌时随机播放一句 skin00 语音。
/// </summary>
[HarmonyPatch(typeof(CardModel), nameof(CardModel.OnPlayWrapper))]
public static class WeldaViaCardVoicePatch {
    [HarmonyPrefix]
    public static void Prefix() {
        try {
            WeldaViaVoicePlayer.PlayRandom();
        } catch { }
    }
}
