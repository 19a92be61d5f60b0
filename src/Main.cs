using System.Reactive.Disposables;
using Godot;
using Microsoft.FSharp.Core;

/// <summary>
/// The main scene's script: a button per sample and the node that the chosen sample runs in.
/// Choosing a sample disposes the one that runs.
/// </summary>
public partial class Main : Node
{
    private CompositeDisposable disposables = new CompositeDisposable();

    public override void _Ready()
    {
        var sample = new Node { Name = "Sample" };
        foreach (var entry in Samples.AllSamples.Items)
        {
            var button = new Button { Icon = entry.Icon, Text = entry.Title };
            button.Pressed += () =>
            {
                disposables.Dispose();
                disposables = new CompositeDisposable();
                FSharpFunc<Node, CompositeDisposable>.InvokeFast(entry.Run, sample, disposables);
            };
            AddChild(button);
        }
        AddChild(sample);
    }
}
