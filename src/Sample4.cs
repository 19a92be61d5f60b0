/*
 * Builds animated units that patrol a track and removes them on request, using reactive values to
 * drive Godot nodes. A unit's progress starts at a given value, and every frame the `_process`
 * delta is pushed through an F# event and added to it. Distance, position, direction and frame are
 * derived from that progress and bound to a `Node2D` and its sprite. Every subscription and the
 * node belong to a per-unit disposable group. `KillUnit` disposes that group, posts a green
 * message, and leaves a tinted marker where the unit stood; if any step fails, it posts a red
 * error message instead.
 */
namespace Chapter2;

using System;
using Godot;
using System.Reactive.Disposables;
using FSharp.Control.Reactive;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using UnitProps = PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>;
using UnitModel = ModelRecord<Var4.Observable.Var<Utils.Direction>, Var4.Observable.Var<float>, Var4.Observable.Var<int>, Var4.Observable.Var<Godot.Vector2>, Var4.Observable.MVar<float>>;
using UnitCore = CoreRecord<System.Reactive.Disposables.CompositeDisposable, ModelRecord<Var4.Observable.Var<Utils.Direction>, Var4.Observable.Var<float>, Var4.Observable.Var<int>, Var4.Observable.Var<Godot.Vector2>, Var4.Observable.MVar<float>>, PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Godot.Node2D>;
using Messages = MessagesRecord<Microsoft.FSharp.Core.FSharpFunc<Godot.Color, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, Godot.VBoxContainer>;

public static partial class Sample4
{
    /// <summary>
    /// Spawns two units on the same track at starting progress 0 and 2, so they start at different
    /// points, and returns them as a pair.
    /// </summary>
    internal static Tuple<Unit, Unit> SpawnUnits(CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, Microsoft.FSharp.Core.Unit unitValue)
    {
        var goodspeed = SpawnUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Goodspeed, 0f);
        var mason = SpawnUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Mason, 2f);
        return new Tuple<Unit, Unit>(goodspeed, mason);
    }

    /// <summary>
    /// Returns a `Unit` whose core holds the unit's disposables, model, props and view; disposing
    /// `Core.Disposables` tears down everything created here.
    /// </summary>
    internal static Unit SpawnUnit(CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, UnitProps props, float initialProgress)
    {
        // Every variable, subscription and the node below are registered with this child group, so
        // one unit can be disposed without touching the shared `disposables`.
        var unitDisposables = Signals.ChildDisposables(disposables);
        var deltaSource = new Microsoft.FSharp.Control.FSharpEvent<float>();
        // Progress is the only mutable source; every other model value is derived from it.
        var progress = Var4.MakeMVar<float>(unitDisposables, initialProgress);
        var deltas = deltaSource.Publish;

        // Each delta published by `deltaSource` is added to progress, so progress grows by the
        // elapsed frame time.
        unitDisposables.Add(
            ObservableModule.subscribe<float>(new AddDelta(progress), deltas)
        );

        var distance = Var4.MapVar<float, float>(unitDisposables, new ProgressToDistance(patrolTrack), progress);
        // `DistinctUntilChanged` on direction and frame means their bindings only fire when the
        // value actually changes, not on every frame.
        var model = new UnitModel(
            Var4.MakeVarFrom<Utils.Direction>(unitDisposables, System.Reactive.Linq.Observable.DistinctUntilChanged(ObservableModule.map<float, Utils.Direction>(DistanceToDirection.Instance, distance))),
            distance,
            Var4.MakeVarFrom<int>(unitDisposables, System.Reactive.Linq.Observable.DistinctUntilChanged(ObservableModule.map<float, int>(new ProgressToFrame(props), progress))),
            Var4.MapVar<float, Vector2>(unitDisposables, new DistanceToPosition(patrolTrack), distance),
            progress
        );

        var node = new Node2D();
        // The node is tied to the unit's disposables, so disposing them in `KillUnit` also
        // disposes the node.
        Godot.Utils.DisposeWith(node, unitDisposables);
        center.AddChild(node);
        Utils.Position(node, Utils.Bind<Vector2>(unitDisposables, model.Position));

        // This child node forwards each engine frame delta into `deltaSource`, which is what
        // drives progress forward.
        var process = Godot.Utils.GD.Implements._process(new ProcessDelta(deltaSource));
        var sprite = new Sprite2D();
        sprite.Name = "Sprite";
        Utils.SetSpritesheet(sprite, props.Styles.Outlined);
        sprite.TextureFilter = CanvasItem.TextureFilterEnum.Nearest;
        // The nearest filter combined with the 10× scale keeps the pixel-art frame sharp when
        // enlarged.
        sprite.Scale = Vector2.One * 10f;
        Utils.Frame(sprite, Utils.Bind<int>(unitDisposables, model.Frame));
        // The horizontal flip follows the direction and is true while heading B to A.
        Utils.FlipH(sprite, Utils.Bind<bool>(unitDisposables, ObservableModule.map<Utils.Direction, bool>(DirectionIsB2A.Instance, model.Direction)));
        // The process node and the sprite become children of `node`, which was already added under
        // `center` above.
        var view = Godot.Utils.NodeExt.WithChildren<Node2D, Node>(node, FSharpList<Node>.Cons(process, FSharpList<Node>.Cons(sprite, FSharpList<Node>.Empty)));

        return new Unit(new UnitCore(unitDisposables, model, props, view));
    }

    /// <summary>
    /// The unit's disposables are disposed before its model values are read for the message and the
    /// marker. Any exception inside the `try` block is reported as a red message, in place of the
    /// green one and the marker.
    /// </summary>
    internal static void KillUnit(CompositeDisposable disposables, Control center, Messages messages, Unit unit)
    {
        var core = unit.Core;
        core.Disposables.Dispose();

        string text;
        try
        {
            // The message names point A when the unit was heading B to A, and point B otherwise.
            var point = core.Model.Direction.Value.IsB2A ? "A" : "B";
            var name = core.Props.Name;
            Var4.Observable.Var<float> progressValue = core.Model.Progress;
            var progress = progressValue.Value;
            // The format takes a name (`%s`), a progress value printed with three decimals
            // (`%0.3f`) and a point (`%s`), applied one argument at a time.
            var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>>(
                new PrintfFormat<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, float, string>>(
                    "%s убит в %0.3f, когда шёл в точку %s."
                )
            );
            // `InvokeFast` applies the name and progress together, and `Invoke(point)` supplies
            // the last argument. For example, a progress of 2.5 is printed as 2.500.
            text = FSharpFunc<string, float>.InvokeFast<FSharpFunc<string, string>>(new KilledFormatName(format), name, progress).Invoke(point);
            messages.Add.Invoke(Colors.Green).Invoke(text);

            var node = new Node2D();
            // The marker is tied to the outer `disposables`, not the unit's already disposed
            // group, so it stays on screen after the unit is gone.
            Godot.Utils.DisposeWith(node, disposables);
            center.AddChild(node);
            node.Position = core.Model.Position.Value;
            var modulate = Colors.Blue;
            modulate.A = 0.6f;
            // Godot colour arithmetic works per component, including alpha. Blue (0,0,1) with
            // alpha 0.6, plus white scaled by 0.2, gives (0.2,0.2,1.2) with alpha 0.8.
            node.Modulate = modulate + Colors.White * 0.2f;
            var label = Utils.UnitLabel.text(core.Props.LastWords);
            var outlined = new Sprite2D();
            Utils.SetSpritesheet(outlined, core.Props.Styles.Outlined);
            outlined.TextureFilter = CanvasItem.TextureFilterEnum.Nearest;
            outlined.Scale = Vector2.One * 10f;
            // The frame and flip are copied once as plain values, not bound, so the marker freezes
            // the unit's last pose.
            outlined.Frame = core.Model.Frame.Value;
            outlined.FlipH = core.Model.Direction.Value.IsB2A;
            Godot.Utils.NodeExt.WithChildren<Node2D, Node2D>(node, FSharpList<Node2D>.Cons(label, FSharpList<Node2D>.Cons(outlined, FSharpList<Node2D>.Empty)));
        }
        catch (Exception ex)
        {
            // The error text puts the unit's name into the first `%s` and the exception message
            // into the second, after a line break.
            var format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(
                new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, string>>(
                    "Ошибка при чтении из %sа:\n%s"
                )
            );
            text = FSharpFunc<string, string>.InvokeFast<string>(new ErrorFormatName(format), core.Props.Name, ex.Message);
            messages.Add.Invoke(Colors.Red).Invoke(text);
        }
    }

    [Serializable]
    public partial class Unit
    {
        /// <summary>
        /// Holds the unit's disposables, model, props and view together so that `KillUnit` can
        /// reach all of them from one reference.
        /// </summary>
        internal UnitCore core;

        public Unit(UnitCore core)
        {
            this.core = core;
        }

        public UnitCore Core
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return core;
            }
        }
    }

    /// <summary>
    /// Adds each incoming delta to the captured progress variable. For example, a progress of 1.5
    /// and a delta of 0.016 become 1.516.
    /// </summary>
    [Serializable]
    internal sealed class AddDelta : FSharpFunc<float, Microsoft.FSharp.Core.Unit>
    {
        public Var4.Observable.MVar<float> progress;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal AddDelta(Var4.Observable.MVar<float> progress)
        {
            this.progress = progress;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(float p)
        {
            Var4.Observable.Var<float> current = this.progress;
            this.progress.Value = current.Value + p;
            return null;
        }
    }

    /// <summary>
    /// Converts progress into a distance to B using the captured track; the sign of the result
    /// decides the direction below.
    /// </summary>
    [Serializable]
    internal sealed class ProgressToDistance : FSharpFunc<float, float>
    {
        public Utils.PatrolTrack.Main patrolTrack;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ProgressToDistance(Utils.PatrolTrack.Main patrolTrack)
        {
            this.patrolTrack = patrolTrack;
        }
        public override float Invoke(float progress)
        {
            return this.patrolTrack.DistanceToB(progress);
        }
    }

    [Serializable]
    internal sealed class DistanceToDirection : FSharpFunc<float, Utils.Direction>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal DistanceToDirection()
        {
        }
        /// <summary>
        /// Positive distance means heading A to B. Zero and negative values both map to B2A.
        /// </summary>
        public override Utils.Direction Invoke(float distance)
        {
            if (distance > 0)
                return Utils.Direction.A2B;
            return Utils.Direction.B2A;
        }
        internal static readonly DistanceToDirection Instance = new DistanceToDirection();
    }

    /// <summary>
    /// Scales progress by 10 and truncates toward zero before passing it to `Circled`. For example,
    /// a progress of 0.37 gives 3, and 2.99 gives 29, so the walk animation advances ten steps per
    /// unit of progress.
    /// </summary>
    [Serializable]
    internal sealed class ProgressToFrame : FSharpFunc<float, int>
    {
        public UnitProps props;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ProgressToFrame(UnitProps props)
        {
            this.props = props;
        }
        public override int Invoke(float p)
        {
            return this.props.Lines.Walk.Circled((int)(10 * p));
        }
    }

    /// <summary>
    /// Maps a distance to B onto a point on the captured track; this result is bound to the node's
    /// position.
    /// </summary>
    [Serializable]
    internal sealed class DistanceToPosition : FSharpFunc<float, Vector2>
    {
        public Utils.PatrolTrack.Main patrolTrack;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal DistanceToPosition(Utils.PatrolTrack.Main patrolTrack)
        {
            this.patrolTrack = patrolTrack;
        }
        public override Vector2 Invoke(float distanceToB)
        {
            return this.patrolTrack.PositionOf(distanceToB);
        }
    }

    /// <summary>
    /// Narrows the engine's `double` delta to `float` and triggers the event, once per `_process`
    /// call; the process node argument is ignored.
    /// </summary>
    [Serializable]
    internal sealed class ProcessDelta : OptimizedClosures.FSharpFunc<Godot.Implements.Implement_Process, double, Microsoft.FSharp.Core.Unit>
    {
        public Microsoft.FSharp.Control.FSharpEvent<float> deltaSource;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ProcessDelta(Microsoft.FSharp.Control.FSharpEvent<float> deltaSource)
        {
            this.deltaSource = deltaSource;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(Godot.Implements.Implement_Process process, double delta)
        {
            this.deltaSource.Trigger((float)delta);
            return null;
        }
    }

    /// <summary>
    /// Feeds the sprite's horizontal flip, so the sprite is mirrored exactly while the direction is
    /// B2A.
    /// </summary>
    [Serializable]
    internal sealed class DirectionIsB2A : FSharpFunc<Utils.Direction, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal DirectionIsB2A()
        {
        }
        public override bool Invoke(Utils.Direction p)
        {
            return p.IsB2A;
        }
        internal static readonly DirectionIsB2A Instance = new DirectionIsB2A();
    }

    /// <summary>
    /// Each call appends a new `Label` to the container. Each label gets its own `LabelSettings`,
    /// so the colour of one message does not affect the others.
    /// </summary>
    [Serializable]
    internal sealed class AddMessage : OptimizedClosures.FSharpFunc<Color, string, Microsoft.FSharp.Core.Unit>
    {
        public VBoxContainer view;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal AddMessage(VBoxContainer view)
        {
            this.view = view;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(Color color, string text)
        {
            var label = new Label();
            label.Text = text;
            var settings = new LabelSettings();
            settings.FontColor = color;
            label.LabelSettings = settings;
            this.view.AddChild(label);
            return null;
        }
    }

    /// <summary>
    /// Final step of the curried kill message: applying the point returns the finished string.
    /// </summary>
    [Serializable]
    internal sealed class KilledFormatPoint : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> format;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal KilledFormatPoint(FSharpFunc<string, string> format)
        {
            this.format = format;
        }
        public override string Invoke(string point)
        {
            return this.format.Invoke(point);
        }
    }

    /// <summary>
    /// Applies the progress argument and wraps the remaining function so that only the point is
    /// still needed.
    /// </summary>
    [Serializable]
    internal sealed class KilledFormatProgress : FSharpFunc<float, FSharpFunc<string, string>>
    {
        public FSharpFunc<float, FSharpFunc<string, string>> format;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal KilledFormatProgress(FSharpFunc<float, FSharpFunc<string, string>> format)
        {
            this.format = format;
        }
        public override FSharpFunc<string, string> Invoke(float progress)
        {
            var next = this.format.Invoke(progress);
            return new KilledFormatPoint(next);
        }
    }

    /// <summary>
    /// First step of the curried kill message: applies the name and returns a wrapper that expects
    /// the progress next.
    /// </summary>
    [Serializable]
    internal sealed class KilledFormatName : FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>
    {
        public FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>> format;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal KilledFormatName(FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>> format)
        {
            this.format = format;
        }
        public override FSharpFunc<float, FSharpFunc<string, string>> Invoke(string name)
        {
            var next = this.format.Invoke(name);
            return new KilledFormatProgress(next);
        }
    }

    /// <summary>
    /// Final step of the error text: applying the exception message returns the finished string.
    /// </summary>
    [Serializable]
    internal sealed class ErrorFormatMessage : FSharpFunc<string, string>
    {
        public FSharpFunc<string, string> format;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ErrorFormatMessage(FSharpFunc<string, string> format)
        {
            this.format = format;
        }
        public override string Invoke(string message)
        {
            return this.format.Invoke(message);
        }
    }

    /// <summary>
    /// Applies the unit name and returns a wrapper that still expects the exception message.
    /// </summary>
    [Serializable]
    internal sealed class ErrorFormatName : FSharpFunc<string, FSharpFunc<string, string>>
    {
        public FSharpFunc<string, FSharpFunc<string, string>> format;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ErrorFormatName(FSharpFunc<string, FSharpFunc<string, string>> format)
        {
            this.format = format;
        }
        public override FSharpFunc<string, string> Invoke(string name)
        {
            var next = this.format.Invoke(name);
            return new ErrorFormatMessage(next);
        }
    }

    /// <summary>
    /// Button handler that kills its captured unit; the button and value arguments are ignored.
    /// </summary>
    [Serializable]
    internal sealed class KillFirstHandler : OptimizedClosures.FSharpFunc<BaseButton, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
    {
        public CompositeDisposable disposables;
        public Control center;
        public Messages messages;
        public Unit unit;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal KillFirstHandler(CompositeDisposable disposables, Control center, Messages messages, Unit unit)
        {
            this.disposables = disposables;
            this.center = center;
            this.messages = messages;
            this.unit = unit;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(BaseButton button, Microsoft.FSharp.Core.Unit value)
        {
            KillUnit(this.disposables, this.center, this.messages, this.unit);
            return null;
        }
    }

    /// <summary>
    /// Same behaviour as the first handler, but bound to a different captured unit.
    /// </summary>
    [Serializable]
    internal sealed class KillSecondHandler : OptimizedClosures.FSharpFunc<BaseButton, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
    {
        public CompositeDisposable disposables;
        public Control center;
        public Messages messages;
        public Unit unit;
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal KillSecondHandler(CompositeDisposable disposables, Control center, Messages messages, Unit unit)
        {
            this.disposables = disposables;
            this.center = center;
            this.messages = messages;
            this.unit = unit;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(BaseButton button, Microsoft.FSharp.Core.Unit value)
        {
            KillUnit(this.disposables, this.center, this.messages, this.unit);
            return null;
        }
    }
}
