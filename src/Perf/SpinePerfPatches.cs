/*
 * Times Spine animation calls on CreatureAnimator, MegaAnimationState and MegaSprite while
 * ChaosPerf is on, leaving their behaviour unchanged. For each patched method, a prefix stores
 * ChaosPerf.Start() in Harmony's per-call __state. The matching postfix hands that value to
 * ChaosPerf.LogIfSlow with a label naming the call, its arguments and, where reachable, the Godot
 * node. A __state of 0 means timing was not started, and every hook swallows its own exceptions.
 */
using System.Reflection;
using System.Threading;
using HarmonyLib;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Logging;

namespace ChaosMod.Mechanics.Perf;

/// <summary>
/// Spine 性能探针：只 Patch，不改原版动画逻辑。
/// </summary>
public static class SpinePerfPatches
{
    /// <summary>
    /// Set to 1 by the first hook that runs, so the activation message is logged once.
    /// </summary>
    private static int _once;

    private static void LogOnce()
    {
        if (Interlocked.Exchange(ref _once, 1) == 0)
        {
            MegaCrit.Sts2.Core.Logging.Log.Info("[ChaosMod][Perf] Spine hooks active");
        }
    }

    /// <summary>
    /// Null when the private field is absent, in which case GetNodeName always answers "unknown".
    /// </summary>
    private static readonly FieldInfo _spineControllerField = AccessTools.Field(typeof(CreatureAnimator), "_spineController");

    private static string GetNodeName(CreatureAnimator animator)
    {
        if (_spineControllerField == null)
            return "unknown";

        // The as cast yields null for a missing or differently typed controller, which falls
        // through to "unknown".
        var ctrl = _spineControllerField.GetValue(animator) as MegaSprite;
        if (ctrl != null && ctrl.BoundObject is Godot.Node node)
            return node.Name.ToString();

        return "unknown";
    }

    #region CreatureAnimator

    /// <summary>
    /// The pattern here is repeated by every nested patch class below.
    /// </summary>
    [HarmonyPatch(typeof(CreatureAnimator), nameof(CreatureAnimator.SetTrigger))]
    private static class CreatureAnimator_SetTrigger
    {
        [HarmonyPrefix]
        private static void Prefix(ref long __state)
        {
            try
            {
                // Zero is the sentinel the postfix checks to skip logging.
                if (!ChaosPerf.Enabled) { __state = 0; return; }
                LogOnce();
                // Harmony passes this __state to the postfix of the same call.
                __state = ChaosPerf.Start();
            }
            catch { }
        }

        [HarmonyPostfix]
        private static void Postfix(CreatureAnimator __instance, string trigger, long __state)
        {
            try
            {
                // Also skips when perf was switched on between prefix and postfix, or the prefix
                // threw before setting __state.
                if (!ChaosPerf.Enabled || __state == 0) return;
                // The label is a lambda, so the string and GetNodeName's reflection run only if
                // LogIfSlow invokes it.
                ChaosPerf.LogIfSlow(__state, () => $"Spine CreatureAnimator.SetTrigger trigger={trigger} node={GetNodeName(__instance)}");
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(CreatureAnimator), nameof(CreatureAnimator.SetNextState))]
    private static class CreatureAnimator_SetNextState
    {
        [HarmonyPrefix]
        private static void Prefix(ref long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled) { __state = 0; return; }
                LogOnce();
                __state = ChaosPerf.Start();
            }
            catch { }
        }

        [HarmonyPostfix]
        private static void Postfix(CreatureAnimator __instance, AnimState state, long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled || __state == 0) return;
                // state.Id identifies the queued animation state.
                ChaosPerf.LogIfSlow(__state, () => $"Spine CreatureAnimator.SetNextState anim={state.Id} node={GetNodeName(__instance)}");
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(CreatureAnimator), nameof(CreatureAnimator.AddNextState))]
    private static class CreatureAnimator_AddNextState
    {
        [HarmonyPrefix]
        private static void Prefix(ref long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled) { __state = 0; return; }
                LogOnce();
                __state = ChaosPerf.Start();
            }
            catch { }
        }

        [HarmonyPostfix]
        private static void Postfix(CreatureAnimator __instance, AnimState state, long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled || __state == 0) return;
                ChaosPerf.LogIfSlow(__state, () => $"Spine CreatureAnimator.AddNextState anim={state.Id} node={GetNodeName(__instance)}");
            }
            catch { }
        }
    }

    #endregion

    #region MegaAnimationState

    [HarmonyPatch(typeof(MegaAnimationState), nameof(MegaAnimationState.SetAnimation))]
    private static class MegaAnimationState_SetAnimation
    {
        [HarmonyPrefix]
        private static void Prefix(ref long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled) { __state = 0; return; }
                LogOnce();
                __state = ChaosPerf.Start();
            }
            catch { }
        }

        [HarmonyPostfix]
        private static void Postfix(MegaAnimationState __instance, string animationName, bool loop, int trackId, long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled || __state == 0) return;
                // No node name here, as this patch does not look one up on MegaAnimationState.
                ChaosPerf.LogIfSlow(__state, () => $"Spine AnimationState.SetAnimation anim={animationName} loop={loop} track={trackId}");
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(MegaAnimationState), nameof(MegaAnimationState.AddAnimation))]
    private static class MegaAnimationState_AddAnimation
    {
        [HarmonyPrefix]
        private static void Prefix(ref long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled) { __state = 0; return; }
                LogOnce();
                __state = ChaosPerf.Start();
            }
            catch { }
        }

        [HarmonyPostfix]
        private static void Postfix(MegaAnimationState __instance, string animationName, float delay, bool loop, int trackId, long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled || __state == 0) return;
                ChaosPerf.LogIfSlow(__state, () => $"Spine AnimationState.AddAnimation anim={animationName} delay={delay} loop={loop} track={trackId}");
            }
            catch { }
        }
    }

    #endregion

    #region MegaSprite

    [HarmonyPatch(typeof(MegaSprite), nameof(MegaSprite.SetSkeletonDataRes))]
    private static class MegaSprite_SetSkeletonDataRes
    {
        [HarmonyPrefix]
        private static void Prefix(ref long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled) { __state = 0; return; }
                LogOnce();
                __state = ChaosPerf.Start();
            }
            catch { }
        }

        [HarmonyPostfix]
        private static void Postfix(MegaSprite __instance, MegaSkeletonDataResource skeletonData, long __state)
        {
            try
            {
                if (!ChaosPerf.Enabled || __state == 0) return;
                // Reads the node straight from BoundObject, with no reflection needed on
                // MegaSprite.
                var node = __instance.BoundObject as Godot.Node;
                var name = node != null ? node.Name.ToString() : "unknown";
                // The name is resolved before the call, so the lambda only formats it.
                ChaosPerf.LogIfSlow(__state, () => $"Spine Sprite.SetSkeletonDataRes node={name}");
            }
            catch { }
        }
    }

    #endregion
}
