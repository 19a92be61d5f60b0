using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot;

/// <summary>
/// The host: it plays the engine's part for the program (the tree, the frames, a press of a
/// button) and prints what the scene shows.
/// </summary>
public static class Host
{
    public const double FrameTime = 1.0 / 60;

    /// <summary>A tree holding the main scene, with the sample whose title starts with "number." chosen.</summary>
    public static SceneTree Start(int number)
    {
        var tree = new SceneTree();
        tree.Root.AddChild(new Main { Name = "Main" });
        Press(tree, Nodes(tree.Root).OfType<Button>().First(b => b.Text.StartsWith(number + ".")));
        return tree;
    }

    /// <summary>Runs that many seconds of frames, 60 a second.</summary>
    public static void Run(SceneTree tree, double seconds)
    {
        for (var i = 0; i < (int)Math.Round(seconds / FrameTime); i++) tree.ProcessFrame(FrameTime);
    }

    /// <summary>Presses the button with that text; what it frees goes at the end of the frame.</summary>
    public static void Press(SceneTree tree, string text) =>
        Press(tree, Nodes(tree.Root).OfType<Button>().FirstOrDefault(b => b.Text == text) ?? throw new ArgumentException($"no button \"{text}\""));

    public static void Press(SceneTree tree, BaseButton button)
    {
        button.EmitSignal("pressed");
        tree.FreeQueued();
    }

    public static IEnumerable<Node> Nodes(Node node) => node.GetChildren().SelectMany(Nodes).Prepend(node);

    public static void Print(TextWriter output, Node node, int depth = 0)
    {
        var line = new string(' ', 2 * depth) + node.GetType().Name + (node.Name == "" ? "" : $" \"{node.Name}\"");
        if (node is Node2D node2D) line += $" Position {node2D.Position}";
        if (node is Sprite2D sprite) line += $" Frame {sprite.Frame} FlipH {sprite.FlipH}";
        if (node is Label label) line += $" Text \"{label.Text.Replace("\n", "\\n")}\"" + (label.LabelSettings == null ? "" : $" FontColor {label.LabelSettings.FontColor}");
        if (node is Button button) line += $" Text \"{button.Text}\"";
        if (node is CanvasItem item && !item.Modulate.Equals(Colors.White)) line += $" Modulate {item.Modulate}";
        output.WriteLine(line);
        foreach (var child in node.GetChildren()) Print(output, child, depth + 1);
    }
}
