/*
 * Builds walking units for a patrol track. Each unit's position, facing and animation frame are
 * observable values derived from one progress value, which grows by the frame delta on every
 * process tick. MakeUnits creates two units and a curried view factory, and MakeUnit wires a model
 * and calls MakeView to show a scaled sprite bound to it. KillUnit disposes a unit's
 * subscriptions, reports its last state and spawns a tinted ghost view from the same model.
 * Ownership flows through CompositeDisposable sets, with each unit owning a child set of the
 * shared one.
 */
namespace Chapter2;

using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FSharp.Control.Reactive;
using Godot;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Godot.Utils.GD.Implements;
using static Utils;
using ObservableModule = FSharp.Control.Reactive.ObservableModule;
using Props = PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>;
using Model = ModelRecord<Var6.Observable.Var<Utils.Direction>, Var6.Observable.Var<float>, Var6.Observable.Var<int>, Var6.Observable.Var<Godot.Vector2>, Var6.Observable.MVar<float>>;
using UnitCore = CoreRecord<System.Reactive.Disposables.CompositeDisposable, ModelRecord<Var6.Observable.Var<Utils.Direction>, Var6.Observable.Var<float>, Var6.Observable.Var<int>, Var6.Observable.Var<Godot.Vector2>, Var6.Observable.MVar<float>>, PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Godot.Node2D>;

public static class Sample7 {
    public class Unit(UnitCore core) {
        public UnitCore
            Core { get; } = core;
    }

    internal static Tuple<
        Unit,
        Unit,
        FSharpFunc<
            CompositeDisposable,
            FSharpFunc<
                Props,
                FSharpFunc<
                    Model,
                    Node2D
                >
            >
        >
    > MakeUnits(CompositeDisposable disposables, Control center, PatrolTrack.Main patrolTrack, Microsoft.FSharp.Core.Unit _) {
        // The factory captures the shared set, the center and the track. The caller chooses which
        // set owns the view's bindings, which is how KillUnit binds ghosts to the shared set.
        FSharpFunc<CompositeDisposable,
                FSharpFunc<
                    Props,
                    FSharpFunc<
                        Model, Node2D>>>
            makeView = FuncConvert.FromFunc<CompositeDisposable, Props, Model, Node2D>(
                (viewDisposables, props, model) =>
                    MakeView(disposables, center, patrolTrack, viewDisposables, props, model));

        // The units start at progress 0 and 2, so from the first tick they are at different points
        // on the track.
        return new(
            MakeUnit(
                disposables,
                center,
                patrolTrack,
                MiniFolks.Rock.Goodspeed,
                0),
            MakeUnit(
                disposables,
                center,
                patrolTrack,
                MiniFolks.Rock.Mason,
                2),
            makeView);
    }

    internal static Unit MakeUnit(
        CompositeDisposable disposables,
        Control center,
        PatrolTrack.Main patrolTrack,
        Props props,
        float initialProgress) {
        // A child set lets one unit be disposed, stopping its own subscriptions, without disposing
        // the shared set.
        var modelDisposables = Signals.ChildDisposables(disposables);

        var deltaSource = new FSharpEvent<float>();

        var progress = Var6.CreateVar(modelDisposables, initialProgress);
        // Each delta is added to the current value. At 60 frames per second, progress therefore
        // grows by about 1 per second.
        modelDisposables.Add(
            ObservableModule.subscribe(
                FuncConvert.FromAction<float>(p => progress.Value = ((Var6.Observable.Var<float>)progress).Value + p),
                deltaSource.Publish));

        var distanceToB = Var6.MapVar(modelDisposables, FuncConvert.FromFunc<float, float>(patrolTrack.DistanceToB), progress);
        // A positive distance to B means the unit is heading A2B, and zero or negative means B2A.
        // DistinctUntilChanged makes Direction emit only when the unit turns around. Frame
        // truncates ten times the progress before Circled, so progress 0.25 gives (int)2.5 = 2.
        var model = new Model(
            Direction:
            Var6.CreateVarFrom(
                modelDisposables,
                ObservableModule.map(
                    FuncConvert.FromFunc<float, Direction>(
                        distance => distance > 0 ? Direction.A2B : Direction.B2A),
                    distanceToB).DistinctUntilChanged()),
            Distance: distanceToB,
            Frame:
            Var6.CreateVarFrom(
                modelDisposables,
                ObservableModule.map(
                    FuncConvert.FromFunc<float, int>(p => props.Lines.Walk.Circled((int)(10 * p))),
                    progress).DistinctUntilChanged()),
            Position: Var6.MapVar(modelDisposables, FuncConvert.FromFunc<float, Vector2>(patrolTrack.PositionOf), distanceToB),
            Progress: progress
        );

        // The view's bindings are registered in modelDisposables, so they stop together with the
        // unit's model.
        var view = MakeView(disposables, center, patrolTrack, modelDisposables, props, model);

        // This process node is the unit's clock. Each tick's double delta is narrowed to float and
        // pushed into deltaSource, which drives progress.
        view.AddChild(
            _process(
                FuncConvert.FromAction<Implements.Implement_Process, double>(
                    (_, delta) => deltaSource.Trigger((float)delta))));

        return new(new UnitCore(modelDisposables, model, props, view));
    }

    internal static Node2D MakeView(
        CompositeDisposable disposables,
        Control center,
        PatrolTrack.Main patrolTrack,
        CompositeDisposable modelDisposables,
        Props props,
        Model model
    ) {
        var view = new Node2D();
        // The view is tied to the set passed in as modelDisposables, which for a ghost is the
        // shared set rather than the unit's own.
        Godot.Utils.DisposeWith(view, modelDisposables);
        center.AddChild(view);

        Utils.Position(view, Utils.Bind(modelDisposables, model.Position));

        // Nearest filtering keeps the pixel-art frames sharp at the tenfold scale instead of
        // blurring them.
        var sprite = new Sprite2D {
            Name = "Sprite",

            TextureFilter = CanvasItem.TextureFilterEnum.Nearest,
            Scale = 10 * Vector2.One,
        };
        Utils.SetSpritesheet(sprite, props.Styles.Outlined);
        Utils.Frame(sprite, Utils.Bind(modelDisposables, model.Frame));
        // The sprite is mirrored while the unit walks B2A and drawn unflipped while it walks A2B.
        Utils.FlipH(
            sprite,
            Utils.Bind(
                modelDisposables,
                ObservableModule.map(
                    FuncConvert.FromFunc<Direction, bool>(p => p.IsB2A),
                    model.Direction)));

        return
            Godot.Utils.NodeExt.WithChildren(
                view,
                FSharpList<Sprite2D>.Cons(sprite, FSharpList<Sprite2D>.Empty)
            );
    }

    internal static void
        KillUnit(
            CompositeDisposable disposables,
            FSharpFunc<
                CompositeDisposable, FSharpFunc<
                Props,
                FSharpFunc<
                    Model, Node2D>>> makeView,
            MessagesRecord<FSharpFunc<Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages,
            Unit unit
        ) {
        var data = unit.Core;

        // Disposing comes first so progress stops changing and the values reported below are the
        // last ones. If reading them throws after disposal, the catch posts a red message and the
        // ghost is still attempted.
        data.Disposables.Dispose();

        try {
            // The unit is reported as heading to "A" when its direction is B2A, otherwise to "B".
            // Progress uses three decimals with invariant culture, so 1.23456 is shown as "1.235".
            var direction = data.Model.Direction.Value.IsB2A ? "A" : "B";
            var text = $"{data.Props.Name} убит в {((Var6.Observable.Var<float>)data.Model.Progress).Value.ToString("F3", CultureInfo.InvariantCulture)}, когда шёл в точку {direction}.";

            messages.Add.Invoke(Colors.Green).Invoke(text);
        }
        catch (Exception ex) {
            var text = $"Ошибка при чтении из {data.Props.Name}а:\n{ex.Message}";

            messages.Add.Invoke(Colors.Red).Invoke(text);
        }

        try {
            // The ghost is built from the dead unit's model but bound to the shared set, so it
            // outlives the unit's own disposed set.
            var view = makeView.Invoke(disposables).Invoke(data.Props).Invoke(data.Model);
            // Colours add per channel: blue with alpha 0.6 plus 0.2 of white gives (0.2, 0.2, 1.2,
            // 0.8), a brightened translucent blue tint.
            view.Modulate = Colors.Blue with { A = 0.6f } + Colors.White * 0.2f;
            view.AddChild(
                UnitLabel.text(data.Props.LastWords)
            );
        }
        catch (Exception ex) {
            var text = $"Ошибка при спавне призрака {data.Props.Name}:\n{ex.Message}";

            messages.Add.Invoke(Colors.Red).Invoke(text);
        }
    }

    /// <summary>
    /// Only reports that the unit stopped; it disposes nothing.
    /// </summary>
    internal static void
        ReportStopped(
            MessagesRecord<FSharpFunc<Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages,
            UnitCore core,
            Microsoft.FSharp.Core.Unit _) {
        var text = $"{core.Props.Name} прекратил движение.";

        // Gray sets this notice apart from the green kill reports and the red error messages in
        // KillUnit.
        messages.Add.Invoke(Colors.Gray).Invoke(text);
    }
}
