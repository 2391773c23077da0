// 替身（stand-in）：Godot 引擎（GodotSharp）中本模组用到的节点与音频类。这里没有声卡：播放只打印一行，也不会结束。
using System;
using System.Collections.Generic;
using System.IO;

namespace Godot;

public class Node {
    private readonly List<Node> _children = new();
    private Node _parent;

    public string Name { get; set; }
    public IReadOnlyList<Node> GetChildren() => _children;
    public void AddChild(Node node) { node._parent = this; _children.Add(node); }
    public void QueueFree() => _parent?._children.Remove(this);
}

public class AudioStream {
    public string ResourcePath { get; init; }
}

public class AudioStreamOggVorbis : AudioStream {
    /// <summary>读入整个文件；不是 Ogg 时像 Godot 一样返回 null。</summary>
    public static AudioStreamOggVorbis LoadFromFile(string path) =>
        File.ReadAllBytes(path).AsSpan().StartsWith("OggS"u8) ? new() { ResourcePath = path } : null;
}

public class AudioStreamPlayer : Node {
    public AudioStream Stream { get; set; }
    public bool Playing { get; private set; }
#pragma warning disable CS0067
    public event Action Finished;
#pragma warning restore CS0067

    /// <summary>
    /// Only sets Playing and prints, and Finished is never raised here, unlike Godot, which raises
    /// it when the stream ends.
    /// </summary>
    public void Play() {
        Playing = true;
        Console.WriteLine("[Godot] AudioStreamPlayer playing " + Path.GetFileName(Stream.ResourcePath));
    }
}
