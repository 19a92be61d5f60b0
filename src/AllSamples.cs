/*
 * Builds the scenes behind the samples menu: every sample class is a two-argument F# function that
 * takes the node to build under and the disposable set that owns what it builds, and each class
 * shares one Instance. Scene makes the common start: a Center control queued for freeing when the
 * set is disposed, with two labelled markers 600 pixels apart that become the track's a and b.
 * Seven of the ten samples then pass the set, center and track to a Sample module's unit builder
 * and add a bottom panel with one kill button per unit and a messages view. NumberTitle prefixes
 * each menu title with its index.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Godot;
using Microsoft.FSharp.Core;

namespace Chapter2;

using Entry = SampleEntry<Godot.ImageTexture, string, Microsoft.FSharp.Core.FSharpFunc<Godot.Node, Microsoft.FSharp.Core.FSharpFunc<System.Reactive.Disposables.CompositeDisposable, Microsoft.FSharp.Core.Unit>>>;
using Kill = Microsoft.FSharp.Core.FSharpFunc<Godot.BaseButton, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>;
using Messages = MessagesRecord<Microsoft.FSharp.Core.FSharpFunc<Godot.Color, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, Godot.VBoxContainer>;

/// <summary>
/// The samples of the menu. Each runs on the node it is given, and everything it makes goes with
/// the set it is given.
/// </summary>
public static class AllSamples
{
    /// <summary>
    /// The scene of every sample: a center control, freed with the set, and the points A and B of
    /// the track, each labelled with its name in its colour.
    /// </summary>
    internal static Utils.PatrolTrack.Main Scene(Node root, CompositeDisposable disposables, out Control center)
    {
        center = new Control { Name = "Center" };
        // Disposing the set only queues center; it leaves the tree at the end of the frame. When
        // Main switches samples, the old Center therefore stays under root next to the new one
        // until then, and Host.Press frees it right after the press.
        Godot.Utils.DisposeWith(center, disposables);
        root.AddChild(center);
        // Point a is named, labelled and coloured from B2A's Destination and Color at x -300, and
        // b from A2B's at x 300, both on center's horizontal axis.
        return new Utils.PatrolTrack.Main { a = Point(center, Utils.Direction.B2A, -300f), b = Point(center, Utils.Direction.A2B, 300f) };
    }

    internal static Marker2D Point(Control center, Utils.Direction direction, float x)
    {
        // UnitLabel.text wraps the Label in a Node2D 120 pixels up, so the label sits above the
        // marker's origin.
        var label = Utils.UnitLabel.text(direction.Destination);
        // Setting Modulate on the wrapper tints its Label child as well, because Godot's Modulate
        // applies to children.
        label.Modulate = direction.Color;
        // WithChildren adds the label under the marker and returns the marker, so the marker's
        // position is relative to center.
        var marker = Godot.Utils.NodeExt.WithChildren(new Marker2D { Name = direction.Destination, Position = new Vector2(x, 0f) }, new Node[] { label });
        center.AddChild(marker);
        return marker;
    }

    /// <summary>
    /// A kill button per unit and the messages view, in the bottom panel.
    /// </summary>
    internal static void Panel(Control center, Messages messages, string first, Kill killFirst, string second, Kill killSecond)
    {
        // The panel's children go in this order: the first unit's button, the second's, then the
        // messages view.
        center.AddChild(Utils.BottomPanel.create(new Node[] { KillButton(first, killFirst), KillButton(second, killSecond), messages.View }));
    }

    internal static Button KillButton(string name, Kill kill)
    {
        // The text is "Убить " followed by the name with "а" appended, and Host.Press matches this
        // text exactly.
        var button = new Button { Text = "Убить " + name + "а" };
        // The curried kill gets the button itself and null, which is F#'s unit, in a single
        // InvokeFast call.
        button.Pressed += () => FSharpFunc<BaseButton, Unit>.InvokeFast(kill, button, null);
        return button;
    }

    internal static Messages NewMessages()
    {
        var view = new VBoxContainer();
        // Add writes into the same VBoxContainer that is stored as View, so messages show where
        // the panel puts the view. SubscribeAfterDeathSample and FreezeSample build their record
        // with Sample5 or Sample6 AddMessage instead.
        return new Messages(new Sample4.AddMessage(view), view);
    }

    internal static Sprite2D Sheet(Control center, Utils.Spritesheet sheet, Vector2 position)
    {
        // Nearest filtering keeps the sheet's pixels sharp when it is scaled up ten times.
        var sprite = new Sprite2D { TextureFilter = CanvasItem.TextureFilterEnum.Nearest, Scale = Vector2.One * 10f, Position = position };
        Utils.SetSpritesheet(sprite, sheet);
        center.AddChild(sprite);
        return sprite;
    }

    /// <summary>
    /// Puts the index before the title: "0. Спрайтшиты".
    /// </summary>
    internal sealed class NumberTitle : OptimizedClosures.FSharpFunc<int, Entry, Entry>
    {
        internal static readonly NumberTitle Instance = new NumberTitle();

        /// <summary>
        /// Icon and Run are kept unchanged. Host.Start finds a sample by its "number." prefix, so
        /// changing this format would break that lookup.
        /// </summary>
        public override Entry Invoke(int index, Entry entry) => new Entry(entry.Icon, $"{index}. {entry.Title}", entry.Run);
    }

    /// <summary>
    /// Each line of each folk's sheets, played at ten frames a second: the walk and the static ghost
    /// in a circle, the ghost once.
    /// </summary>
    internal sealed class SpritesheetsSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly SpritesheetsSample Instance = new SpritesheetsSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            // Only center is used here; the returned track is discarded.
            Scene(root, disposables, out var center);
            // Holds one frame setter per folk, so a single time value drives every sprite.
            var setFrames = new List<Action<int>>();
            var folks = new[] { Utils.MiniFolks.Rock.Goodspeed, Utils.MiniFolks.Rock.Mason };
            for (var i = 0; i < folks.Length; i++)
            {
                var folk = folks[i];
                // Columns sit at x -200, 0 and 200; rows sit at y -100 for i = 0 and 100 for i =
                // 1.
                var walk = Sheet(center, folk.Styles.Outlined, new Vector2(-200f, 200f * i - 100f));
                var ghost = Sheet(center, folk.Styles.Ghost, new Vector2(0f, 200f * i - 100f));
                var ghostStatic = Sheet(center, folk.Styles.Ghost, new Vector2(200f, 200f * i - 100f));
                // folk and the three sprites are declared inside the loop, so each setter captures
                // its own folk's sprites.
                setFrames.Add(n =>
                {
                    walk.Frame = folk.Lines.Walk.Circled(n);
                    ghost.Frame = folk.Lines.Ghost.OneWay(n);
                    ghostStatic.Frame = folk.Lines.GhostStatic.Circled(n);
                });
            }
            // t is captured by the process callback and accumulates the seconds since the sample
            // started.
            var t = 0.0;
            // Frame 0 is set at once, so the sprites show their first frame before any frame is
            // processed.
            setFrames.ForEach(set => set(0));
            // The process node is a child of center, so it is freed with center and the updates
            // stop when the set is disposed.
            center.AddChild(Godot.Utils.GD.Implements._process(FuncConvert.FromAction<Implements.Implement_Process, double>((_, delta) =>
            {
                t += delta;
                // The frame index is 10 × t, truncated: at 60 frames of 1/60 s, t = 0.25 gives 2,
                // so the index moves on about every 6 frames.
                setFrames.ForEach(set => set((int)(10 * t)));
            })));
            // F#'s unit value is null at run time, so returning null returns unit.
            return null;
        }
    }

    internal sealed class VarSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly VarSample Instance = new VarSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            // The pair of units is discarded and no panel is built. The trailing null is the unit
            // argument.
            Sample1.MakeUnits(disposables, center, track, null);
            return null;
        }
    }

    internal sealed class ToVarUnsafeSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly ToVarUnsafeSample Instance = new ToVarUnsafeSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            Sample3.MakeUnits(disposables, center, track, null);
            return null;
        }
    }

    internal sealed class ValueAfterDeathSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly ValueAfterDeathSample Instance = new ValueAfterDeathSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            var (first, second) = Sample3.MakeUnits(disposables, center, track, null);
            var messages = NewMessages();
            // Each closure ignores its button and unit arguments and kills only the unit it
            // captured.
            Panel(center, messages,
                first.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample3.KillUnit(disposables, center, messages, first)),
                second.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample3.KillUnit(disposables, center, messages, second)));
            return null;
        }
    }

    internal sealed class ReturnValueSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly ReturnValueSample Instance = new ReturnValueSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            var (first, second) = Sample4.SpawnUnits(disposables, center, track, null);
            var messages = NewMessages();
            Panel(center, messages,
                first.Core.Props.Name, new Sample4.KillFirstHandler(disposables, center, messages, first),
                second.Core.Props.Name, new Sample4.KillSecondHandler(disposables, center, messages, second));
            return null;
        }
    }

    internal sealed class SubscribeAfterDeathSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly SubscribeAfterDeathSample Instance = new SubscribeAfterDeathSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            // The third value, makeView, goes to the kill handlers where the other samples pass
            // center.
            var (first, second, makeView) = Sample5.CreateUnits(disposables, center, track, null);
            var view = new VBoxContainer();
            // These messages use Sample5's AddMessage rather than NewMessages, which uses
            // Sample4's.
            var messages = new Messages(new Sample5.AddMessage(view), view);
            Panel(center, messages,
                first.Core.Props.Name, new Sample5.KillFirstPressed(disposables, makeView, messages, first),
                second.Core.Props.Name, new Sample5.KillSecondPressed(disposables, makeView, messages, second));
            return null;
        }
    }

    internal sealed class FreezeSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly FreezeSample Instance = new FreezeSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            var (first, second, makeView) = Sample6.MakeUnits(disposables, center, track, null);
            var view = new VBoxContainer();
            // These messages use Sample6's AddMessage over a fresh view.
            var messages = new Messages(new Sample6.AddMessage(view), view);
            Panel(center, messages,
                first.Core.Props.Name, new Sample6.ButtonPressed(disposables, makeView, messages, first),
                second.Core.Props.Name, new Sample6.OtherButtonPressed(disposables, makeView, messages, second));
            return null;
        }
    }

    internal sealed class AwaitDeathSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly AwaitDeathSample Instance = new AwaitDeathSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            var (first, second, makeView) = Sample7.MakeUnits(disposables, center, track, null);
            var messages = NewMessages();
            Panel(center, messages,
                first.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample7.KillUnit(disposables, makeView, messages, first)),
                second.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample7.KillUnit(disposables, makeView, messages, second)));
            // A foreach variable is fresh on each pass, so each completion callback reports its
            // own unit.
            foreach (var unit in new[] { first, second })
                disposables.Add(unit.Core.Model.Position.Subscribe(_ => { }, () => Sample7.ReportStopped(messages, unit.Core, null)));
            return null;
        }
    }

    internal sealed class ReportDeathSample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly ReportDeathSample Instance = new ReportDeathSample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            var (first, second, makeView) = Sample8.MakeUnits(disposables, center, track, null);
            var messages = NewMessages();
            Panel(center, messages,
                first.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample8.KillUnit(disposables, makeView, messages, first)),
                second.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample8.KillUnit(disposables, makeView, messages, second)));
            foreach (var unit in new[] { first, second })
                disposables.Add(unit.Core.Model.Position.Subscribe(new Sample8.StopObserver { messages = messages, core = unit.Core }));
            return null;
        }
    }

    internal sealed class PropertySample : OptimizedClosures.FSharpFunc<Node, CompositeDisposable, Unit>
    {
        internal static readonly PropertySample Instance = new PropertySample();

        public override Unit Invoke(Node root, CompositeDisposable disposables)
        {
            var track = Scene(root, disposables, out var center);
            var (first, second, makeView) = Sample9.Init(disposables, center, track, null);
            var messages = NewMessages();
            Panel(center, messages,
                first.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample9.Kill(disposables, makeView, messages, first)),
                second.Core.Props.Name, FuncConvert.FromAction<BaseButton, Unit>((_, _) => Sample9.Kill(disposables, makeView, messages, second)));
            // Same as AwaitDeathSample, but stops are reported through Sample9.
            foreach (var unit in new[] { first, second })
                disposables.Add(unit.Core.Model.Position.Subscribe(_ => { }, () => Sample9.ReportStopped(messages, unit.Core, null)));
            return null;
        }
    }
}
