// 宿主替身（stand-in）：像游戏那样从 mods 文件夹加载模组，再经由被 Patch 的游戏方法演一小段场景。
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Godot;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Multiplayer.Serialization;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.CommonUi;

namespace MegaCrit.Sts2.Core.Modding;

[AttributeUsage(AttributeTargets.Class)]
public class ModInitializerAttribute(string initializerMethod) : Attribute {
    public string InitializerMethod { get; } = initializerMethod;
}

public static class ModManager {
    /// <summary>读文件夹中的清单（带 id 的 .json），加载 &lt;id&gt;.dll，调用其 [ModInitializer] 指定的静态方法。</summary>
    public static void LoadMods(string folder) {
        foreach (var file in Directory.GetFiles(folder, "*.json")) {
            var manifest = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            if (!manifest.TryGetProperty("id", out var id) || !manifest.GetProperty("has_dll").GetBoolean()) continue;
            var assembly = Assembly.LoadFrom(Path.Combine(folder, id.GetString() + ".dll"));
            foreach (var type in assembly.GetTypes()) {
                var init = type.GetCustomAttribute<ModInitializerAttribute>();
                if (init != null) type.GetMethod(init.InitializerMethod, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            }
        }
    }

    public static void Main(string[] args) {
        new NGame { Name = "Game" };
        LoadMods(args[0]);
        var sprite = new MegaSprite { BoundObject = new Node { Name = "WeldaVia" } };
        var animator = new CreatureAnimator(sprite);
        SpineNative.DelayMs = 40;
        animator.SetTrigger("Attack");
        SpineNative.DelayMs = 0;
        animator.SetNextState(new AnimState("Idle"));
        animator.AddNextState(new AnimState("Hit"));
        var state = new MegaAnimationState();
        state.SetAnimation("Idle", true, 0);
        state.AddAnimation("Attack", 0.2f, false, 1);
        sprite.SetSkeletonDataRes(new MegaSkeletonDataResource());
        var controllers = new NControllerManager();
        controllers._Process(0.050);
        controllers._Process(0.016);
        new PacketWriter();
        var card = new CardModel();
        card.OnPlayWrapper();
        card.OnPlayWrapper();
    }
}
