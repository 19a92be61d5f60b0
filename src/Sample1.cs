/*
 * Builds two patrol units, each moved by a small reactive model. Each frame a process node fires
 * the elapsed seconds into an event, which adds them to the unit's progress. Distance to B,
 * facing, sprite frame and position are vars that follow progress, and the root node and sprite
 * are bound to them. All subscriptions and the root go into one disposal group per unit, which is
 * returned with the unit so disposing it ends the unit.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Chapter2;

using UnitProps = PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>;
using UnitModel = ModelRecord<Var1.Observable.Var<Utils.Direction>, Var1.Observable.Var<float>, Var1.Observable.Var<int>, Var1.Observable.Var<Godot.Vector2>, Var1.Observable.MVar<float>>;
using UnitRecord = CoreRecord<System.Reactive.Disposables.CompositeDisposable, ModelRecord<Var1.Observable.Var<Utils.Direction>, Var1.Observable.Var<float>, Var1.Observable.Var<int>, Var1.Observable.Var<Godot.Vector2>, Var1.Observable.MVar<float>>, PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Godot.Node2D>;

public static class Sample1
{
    /// <summary>
    /// The two units start at progress 0 and 2 on the same track; the last argument is ignored.
    /// </summary>
    internal static Tuple<UnitRecord, UnitRecord> MakeUnits(CompositeDisposable disposables, Godot.Control center, Utils.PatrolTrack.Main patrolTrack, Unit _)
    {
        return Tuple.Create(
            MakeUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Goodspeed, 0f),
            MakeUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Mason, 2f));
    }

    internal static UnitRecord MakeUnit(
        CompositeDisposable disposables,
        Godot.Control center,
        Utils.PatrolTrack.Main patrolTrack,
        UnitProps props,
        float initialProgress)
    {
        var frameIni = 0f;

        // Everything below registers on this group, which is also handed back in the returned
        // record.
        disposables = Signals.ChildDisposables(disposables);

        // сигнал перемещения
        var deltaSource = new FSharpEvent<float>();

        // положение на кривой пути
        var progress = Var1.MakeMVar(disposables, initialProgress);

        // MVar redeclares Value as set-only, so reading it needs the cast to Var; a 0.016 s frame
        // raises progress by 0.016.
        disposables.Add(deltaSource.Publish.Subscribe(p => progress.Value = ((Var1.Observable.Var<float>)progress).Value + p));

        // Distance to B follows progress; a positive distance means heading A to B, zero or below
        // gives B2A, and DistinctUntilChanged emits only when facing flips.
        var distanceToB = Var1.MapVar<float, float>(disposables, FuncConvert.FromFunc<float, float>(patrolTrack.DistanceToB), progress);

        // направление движения: "A -> B"
        var direction = Var1.MakeVar(
            disposables,
            Utils.Direction.A2B,
            distanceToB
                .Select(distance => distance > 0f ? Utils.Direction.A2B : Utils.Direction.B2A)
                .DistinctUntilChanged());

        // Ten frame steps per unit of progress, so p = 0.35 gives index 3; repeats of the same
        // index are dropped.
        var frames = progress
            .Select(p => props.Lines.Walk.Circled((int)(10f * p)))
            .DistinctUntilChanged();

        // Position is computed from distance to B, not from progress directly.
        var model = new UnitModel(
            direction,
            distanceToB,
            Var1.MakeVar(disposables, props.Lines.Walk.Circled((int)frameIni), frames),
            Var1.MapVar<float, Godot.Vector2>(disposables, FuncConvert.FromFunc<float, Godot.Vector2>(patrolTrack.PositionOf), distanceToB),
            progress);

        var root = new Godot.Node2D();
        Godot.Utils.DisposeWith(root, disposables);
        center.AddChild(root);
        Utils.Position(root, Utils.Bind<Godot.Vector2>(disposables, model.Position));

        // This node's _process is the only source of deltas, so the unit moves only while it sits
        // in the tree under root.
        var movements = Godot.Utils.GD.Implements._process(
            FuncConvert.FromAction<Godot.Implements.Implement_Process, double>((_, delta) => deltaSource.Trigger((float)delta)));

        var sprite = new Godot.Sprite2D();
        sprite.Name = "Sprite";
        Utils.SetSpritesheet(sprite, props.Styles.Outlined);
        sprite.TextureFilter = Godot.CanvasItem.TextureFilterEnum.Nearest;
        // Nearest filtering keeps pixels sharp at the tenfold scale.
        sprite.Scale = Godot.Vector2.One * 10f;
        Utils.Frame(sprite, Utils.Bind<int>(disposables, model.Frame));
        // Mirror the sprite while moving from B to A.
        Utils.FlipH(sprite, Utils.Bind<bool>(disposables, model.Direction.Select(p => p.IsB2A)));

        return new UnitRecord(
            disposables,
            model,
            props,
            Godot.Utils.NodeExt.WithChildren<Godot.Node2D, Godot.Node>(
                root,
                FSharpList<Godot.Node>.Cons(movements, FSharpList<Godot.Node>.Cons(sprite, FSharpList<Godot.Node>.Empty))));
    }
}
