// Stand-in for the Godot engine: the scene tree and the 2D nodes that the program uses (see README.md).
using System;
using System.Collections.Generic;

namespace Godot;

public partial class Node
{
    public enum InternalMode { Disabled, Front, Back }

    private readonly List<Node> children = new();
    private Node parent;
    private SceneTree tree;
    private bool ready;
    private bool queued;

    public string Name { get; set; } = "";

    /// <summary>A node that already has a parent is not added: an error is printed, as Godot does.</summary>
    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        if (node.parent != null)
        {
            Console.Error.WriteLine($"ERROR: AddChild: '{node.Name}' ({node.GetType().Name}) already has a parent, '{node.parent.Name}'; it is not added to '{Name}'.");
            return;
        }
        node.parent = this;
        children.Add(node);
        if (tree != null) node.Enter(tree);
    }

    public List<Node> GetChildren() => new(children);
    public bool IsInsideTree() => tree != null;

    /// <summary>The node leaves the tree at the end of the current frame.</summary>
    public void QueueFree()
    {
        if (queued) return;
        queued = true;
        tree?.Queue(this);
    }

    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }

    internal void Enter(SceneTree sceneTree)
    {
        tree = sceneTree;
        foreach (var child in children.ToArray()) child.Enter(sceneTree);
        if (ready) return;
        ready = true;
        _Ready();
    }

    internal void Free()
    {
        parent?.children.Remove(this);
        parent = null;
        Exit();
    }

    private void Exit()
    {
        tree = null;
        foreach (var child in children) child.Exit();
    }

    internal void Collect(List<Node> into)
    {
        into.Add(this);
        foreach (var child in children) child.Collect(into);
    }
}

/// <summary>The engine's main loop in its plainest form: the host calls ProcessFrame once a frame.</summary>
public class SceneTree
{
    private readonly List<Node> deletion = new();

    public Node Root { get; } = new() { Name = "root" };

    public SceneTree() => Root.Enter(this);

    /// <summary>Calls _Process on every node in the tree, then frees the nodes queued for deletion.</summary>
    public void ProcessFrame(double delta)
    {
        var nodes = new List<Node>();
        Root.Collect(nodes);
        foreach (var node in nodes)
            if (node.IsInsideTree()) node._Process(delta);
        FreeQueued();
    }

    /// <summary>The end of a frame: nodes queued with QueueFree leave the tree.</summary>
    public void FreeQueued()
    {
        foreach (var node in deletion.ToArray()) node.Free();
        deletion.Clear();
    }

    internal void Queue(Node node) => deletion.Add(node);
}

public partial class CanvasItem : Node
{
    public enum TextureFilterEnum { ParentNode, Nearest, Linear }

    public Color Modulate { get; set; } = Colors.White;
    public TextureFilterEnum TextureFilter { get; set; }
    public bool Visible { get; set; } = true;
    public void SetVisible(bool visible) => Visible = visible;
}

public partial class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public void SetPosition(Vector2 position) => Position = position;
}

public partial class Marker2D : Node2D { }

public partial class Sprite2D : Node2D
{
    public Texture2D Texture { get; set; }
    public int Hframes { get; set; } = 1;
    public int Vframes { get; set; } = 1;
    public int Frame { get; set; }
    public bool FlipH { get; set; }
    public void SetFrame(int frame) => Frame = frame;
    public void SetFlipH(bool flipH) => FlipH = flipH;
}
