/*
 * Builds walking units on a patrol track and the Godot nodes that draw them, all driven by
 * reactive variables. Each unit keeps its own child disposable collection: a per-frame process
 * node feeds the frame delta into a progress variable, and distance, direction, animation frame
 * and position are all derived from that progress. The view binds node properties to those derived
 * variables. Killing a unit disposes its collection, posts a message and draws a ghost view under
 * the outer collection. A stop observer posts a message when a unit's position stream ends or
 * fails.
 */
namespace Chapter2;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Godot;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using FSharp.Control.Reactive;
using static Var8.Observable;
using static Utils;
using FSharpUnit = Microsoft.FSharp.Core.Unit;
using ObservableModule = FSharp.Control.Reactive.ObservableModule;
using UnitProps = PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>;
using UnitModel = ModelRecord<Var8.Observable.Var<Utils.Direction>, Var8.Observable.Var<float>, Var8.Observable.Var<int>, Var8.Observable.Var<Godot.Vector2>, Var8.Observable.MVar<float>>;
using UnitCore = CoreRecord<System.Reactive.Disposables.CompositeDisposable, ModelRecord<Var8.Observable.Var<Utils.Direction>, Var8.Observable.Var<float>, Var8.Observable.Var<int>, Var8.Observable.Var<Godot.Vector2>, Var8.Observable.MVar<float>>, PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Godot.Node2D>;
using Messages = MessagesRecord<Microsoft.FSharp.Core.FSharpFunc<Godot.Color, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, Godot.VBoxContainer>;
using MakeView = Microsoft.FSharp.Core.FSharpFunc<System.Reactive.Disposables.CompositeDisposable, Microsoft.FSharp.Core.FSharpFunc<PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Microsoft.FSharp.Core.FSharpFunc<ModelRecord<Var8.Observable.Var<Utils.Direction>, Var8.Observable.Var<float>, Var8.Observable.Var<int>, Var8.Observable.Var<Godot.Vector2>, Var8.Observable.MVar<float>>, Godot.Node2D>>>;

public static class Sample8
{
    /// <summary>
    /// Returns two units, starting at progress 0 and 2, and a curried view maker. The view maker
    /// closes over the shared parent collection, center and track, so callers supply only the
    /// collection, props and model.
    /// </summary>
    internal static Tuple<Unit, Unit, MakeView> MakeUnits(CompositeDisposable disposables, Control center, PatrolTrack.Main patrolTrack, FSharpUnit unitVar0)
    {
        MakeView viewMaker = FuncConvert.FromFunc((CompositeDisposable inner, UnitProps props, UnitModel model) => makeView(disposables, center, patrolTrack, inner, props, model));
        return new(MakeUnit(disposables, center, patrolTrack, MiniFolks.Rock.Goodspeed, 0f), MakeUnit(disposables, center, patrolTrack, MiniFolks.Rock.Mason, 2f), viewMaker);
    }

    internal static Unit MakeUnit(CompositeDisposable disposables, Control center, PatrolTrack.Main patrolTrack, UnitProps props, float initialProgress)
    {
        // Everything created for this unit goes into this child collection, so disposing it tears
        // down the unit's subscriptions and view together.
        CompositeDisposable unitDisposables = Signals.ChildDisposables(disposables);
        FSharpEvent<float> deltaSource = new FSharpEvent<float>();
        MVar<float> progress = Var8.MakeMVar(unitDisposables, initialProgress);
        // Progress accumulates the deltas. For example, Mason starts at 2 and after a 0.016 s
        // frame reads 2.016.
        unitDisposables.Add(ObservableModule.subscribe<float>(FuncConvert.FromAction((float p) => progress.Value = ((Var<float>)progress).Value + p), deltaSource.Publish));
        Var<float> distanceToB = Var8.MapVar<float, float>(unitDisposables, FuncConvert.FromFunc((float p) => patrolTrack.DistanceToB(p)), progress);
        // Direction is A2B while the distance to B is positive and B2A at zero or below.
        // DistinctUntilChanged keeps it, like the frame index, from firing again on repeated
        // values. The frame index passes ten times progress, truncated, to Circled: progress 0.35
        // gives 3.
        UnitModel model = new UnitModel(
            Var8.MakeVarFrom(unitDisposables, ObservableModule.map<float, Direction>(FuncConvert.FromFunc((float distance) => distance > 0f ? Direction.A2B : Direction.B2A), distanceToB).DistinctUntilChanged()),
            distanceToB,
            Var8.MakeVarFrom(unitDisposables, ObservableModule.map<float, int>(FuncConvert.FromFunc((float p) => props.Lines.Walk.Circled((int)(10f * p))), progress).DistinctUntilChanged()),
            Var8.MapVar<float, Vector2>(unitDisposables, FuncConvert.FromFunc((float d) => patrolTrack.PositionOf(d)), distanceToB),
            progress);
        // The view is registered in the unit's own collection, not in the parent collection.
        Node2D view = makeView(disposables, center, patrolTrack, unitDisposables, props, model);
        // This node raises the delta event on every process tick. It is a child of the view, so
        // progress advances only while the view is in the scene tree.
        Node process = Godot.Utils.GD.Implements._process(FuncConvert.FromAction((Godot.Implements.Implement_Process _, double delta) => deltaSource.Trigger((float)delta)));
        view.AddChild(process);
        return new Unit(new UnitCore(unitDisposables, model, props, view));
    }

    /// <summary>
    /// Adds a group under center and keeps its position, sprite frame and horizontal flip bound to
    /// the model through subscriptions held in viewDisposables.
    /// </summary>
    internal static Node2D makeView(CompositeDisposable disposables, Control center, PatrolTrack.Main patrolTrack, CompositeDisposable viewDisposables, UnitProps props, UnitModel model)
    {
        Node2D group = new Node2D();
        Godot.Utils.DisposeWith(group, viewDisposables);
        center.AddChild(group);
        Utils.Position(group, Utils.Bind(viewDisposables, model.Position));
        Sprite2D sprite = new Sprite2D();
        sprite.Name = "Sprite";
        Utils.SetSpritesheet(sprite, props.Styles.Outlined);
        // Nearest filtering keeps pixels sharp under the tenfold scale.
        sprite.TextureFilter = CanvasItem.TextureFilterEnum.Nearest;
        sprite.Scale = Vector2.One * 10f;
        Utils.Frame(sprite, Utils.Bind(viewDisposables, model.Frame));
        // The sprite is flipped while the unit walks from B to A.
        Utils.FlipH(sprite, Utils.Bind(viewDisposables, ObservableModule.map<Direction, bool>(FuncConvert.FromFunc((Direction p) => p.IsB2A), model.Direction)));
        return Godot.Utils.NodeExt.WithChildren(group, FSharpList<Sprite2D>.Cons(sprite, FSharpList<Sprite2D>.Empty));
    }

    [Serializable]
    public class Unit(UnitCore core)
    {
        public UnitCore Core => core;
    }

    /// <summary>
    /// Disposes the unit first and then reads its last values. Each step sits in its own try block,
    /// so a failed read still lets the ghost spawn, and a failed spawn still leaves the message
    /// posted.
    /// </summary>
    internal static void KillUnit(CompositeDisposable disposables, MakeView makeView, Messages messages, Unit unit)
    {
        UnitCore core = unit.Core;
        core.Disposables.Dispose();
        try
        {
            // The message names the point the unit was heading to: A when walking B2A, otherwise
            // B. It gives progress to three decimals.
            string point = core.Model.Direction.Value.IsB2A ? "A" : "B";
            FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>, FSharpUnit, string, string, Tuple<string, float, string>>("%s убит в %0.3f, когда шёл в точку %s."));
            string text = format.Invoke(core.Props.Name).Invoke(((Var<float>)core.Model.Progress).Value).Invoke(point);
            messages.Add.Invoke(Colors.Green).Invoke(text);
        }
        catch (Exception exception)
        {
            FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, FSharpUnit, string, string, Tuple<string, string>>("Ошибка при чтении из %sа:\n%s"));
            string text = format.Invoke(core.Props.Name).Invoke(exception.Message);
            messages.Add.Invoke(Colors.Red).Invoke(text);
        }
        try
        {
            // The ghost goes into the outer collection, so it outlives the disposed unit
            // collection.
            Node2D group = makeView.Invoke(disposables).Invoke(core.Props).Invoke(core.Model);
            // Godot adds and scales all four channels, so this gives (0.2, 0.2, 1.2, 0.8): a
            // translucent blue tint.
            group.Modulate = Colors.Blue with { A = 0.6f } + (Colors.White * 0.2f);
            group.AddChild(UnitLabel.text(core.Props.LastWords));
        }
        catch (Exception exception)
        {
            FSharpFunc<string, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, FSharpUnit, string, string, Tuple<string, string>>("Ошибка при спавне призрака %s:\n%s"));
            string text = format.Invoke(core.Props.Name).Invoke(exception.Message);
            messages.Add.Invoke(Colors.Red).Invoke(text);
        }
    }

    /// <summary>
    /// Posts a gray message naming the unit.
    /// </summary>
    internal static void ReportStopped(Messages messages, UnitCore core, FSharpUnit unitVar0)
    {
        FSharpFunc<string, string> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, FSharpUnit, string, string, string>("%s прекратил движение."));
        string text = format.Invoke(core.Props.Name);
        messages.Add.Invoke(Colors.Gray).Invoke(text);
    }

    /// <summary>
    /// Ignores positions and reports only when the stream errors or completes. Both fields must be
    /// set before subscribing.
    /// </summary>
    internal sealed class StopObserver : IObserver<Vector2>
    {
        public Messages messages;

        public UnitCore core;

        void IObserver<Vector2>.OnNext(Vector2 position)
        {
        }

        void IObserver<Vector2>.OnError(Exception error)
        {
            ReportStopped(messages, core, null);
        }

        void IObserver<Vector2>.OnCompleted()
        {
            ReportStopped(messages, core, null);
        }
    }
}
