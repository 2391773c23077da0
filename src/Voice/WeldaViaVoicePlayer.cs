/*
 * Loads every .ogg in a folder into a name-keyed cache once, then plays cached clips by name or at
 * random. Each play adds a new AudioStreamPlayer under NGame.Instance that frees itself on
 * Finished, so Prewarm must run first and NGame must already exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Nodes;

namespace ChaosMod.Mechanics.Voice;

/// <summary>
/// skin00 语音：启动时把 voice 文件夹里的 .ogg 全部读进缓存，播放时不再读文件。
/// </summary>
public static class WeldaViaVoicePlayer {
    private static readonly Dictionary<string, AudioStream> _clips = new();

    public static void Prewarm(string folder) {
        // Keys are file names without extension, so Play("hit") finds hit.ogg in the folder.
        foreach (var path in Directory.GetFiles(folder, "*.ogg"))
            _clips[Path.GetFileNameWithoutExtension(path)] = AudioStreamOggVorbis.LoadFromFile(path);
    }

    /// <summary>在游戏根节点下新建 AudioStreamPlayer 播放缓存中的语音，播完即释放。</summary>
    public static void Play(string name) {
        if (!_clips.TryGetValue(name, out var clip)) {
            Log.Warn("[WeldaVia_skin00][Voice] clip not prewarmed: " + name);
            return;
        }
        var player = new AudioStreamPlayer { Stream = clip };
        player.Finished += player.QueueFree;
        NGame.Instance.AddChild(player);
        player.Play();
    }

    public static void PlayRandom() {
        if (_clips.Count == 0) return;
        Play(_clips.Keys.ElementAt(Random.Shared.Next(_clips.Count)));
    }
}
