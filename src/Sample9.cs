/*
 * Builds walking units on a patrol track, gives each a sprite view, and reports a unit's death or
 * stop in a message panel. Each unit keeps a progress value that Godot's per-frame delta advances
 * through an event. Distance, direction, animation frame and position are all derived from that
 * progress, and the view binds to them. Init creates two units and returns a curried view factory,
 * which Kill later uses to draw a tinted ghost of a dead unit. A unit's subscriptions and view are
 * registered with its own child CompositeDisposable, so disposing that one collection tears the
 * unit down.
 */
using System;
using System.Reactive.Disposables;
using Godot;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
namespace Chapter2;
using Core = CoreRecord<CompositeDisposable, ModelRecord<Var9.Observable.Var<Utils.Direction>, Var9.Observable.Var<float>, Var9.Observable.Var<int>, Var9.Observable.Var<Vector2>, Var9.Observable.MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Node2D>;
using Props = PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>;
using Model = ModelRecord<Var9.Observable.Var<Utils.Direction>, Var9.Observable.Var<float>, Var9.Observable.Var<int>, Var9.Observable.Var<Vector2>, Var9.Observable.MVar<float>>;
using Messages = MessagesRecord<FSharpFunc<Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer>;

public static class Sample9
{
  /// <summary>
  /// Returns the two starting units and the view factory. The Goodspeed props start at progress 0
  /// and the Mason props at progress 2.
  /// </summary>
  internal static Tuple<Unit, Unit, FSharpFunc<CompositeDisposable, FSharpFunc<Props, FSharpFunc<Model, Node2D>>>> Init
  (CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, Microsoft.FSharp.Core.Unit _)
  {
    // Curries MakeView over the disposables, props and model a caller supplies later, with center
    // and patrolTrack fixed here. Kill relies on this, passing a different disposable set than the
    // one the unit was built with.
    FSharpFunc<CompositeDisposable, FSharpFunc<Props, FSharpFunc<Model, Node2D>>> makeView =
      FSharpFunc<CompositeDisposable, FSharpFunc<Props, FSharpFunc<Model, Node2D>>>.FromConverter(
        viewDisposables => FSharpFunc<Props, FSharpFunc<Model, Node2D>>.FromConverter(
          props => FSharpFunc<Model, Node2D>.FromConverter(
            model => MakeView(disposables, center, patrolTrack, viewDisposables, props, model)))
      );
    return new Tuple<Unit, Unit, FSharpFunc<CompositeDisposable, FSharpFunc<Props, FSharpFunc<Model, Node2D>>>>(
      MakeUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Goodspeed, 0),
      MakeUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Mason, 2),
      makeView
    );
  }
  /// <summary>
  /// initialProgress is in the same units as the accumulated frame deltas, so it counts seconds of
  /// walking.
  /// </summary>
  internal static Unit MakeUnit
  (CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, Props props, float initialProgress)
  {
    // Everything this unit creates is added here, so one Dispose call stops its movement without
    // touching the parent collection.
    CompositeDisposable ownDisposables = Signals.ChildDisposables(disposables);
    FSharpEvent<float> deltaSource = new FSharpEvent<float>();
    var progress = Var9.MakeMVar(ownDisposables, initialProgress);
    // Each event adds one delta to progress. For example, progress 0.5 plus a delta of 0.016 gives
    // 0.516.
    IDisposable subscription = FSharp.Control.Reactive.ObservableModule.subscribe(
      FSharpFunc<float, Microsoft.FSharp.Core.Unit>.FromConverter(
        delta => { progress.Value = ((Var9.Observable.Var<float>)progress).Value + delta; return null; }),
      deltaSource.Publish);
    ownDisposables.Add(subscription);
    // distanceToB is the single source for direction and position, so both always agree with each
    // other.
    var distanceToB = Var9.MapVar(ownDisposables, FSharpFunc<float, float>.FromConverter(
      current => patrolTrack.DistanceToB(current)),
      progress);
    // A positive distance means A2B, and zero or a negative value means B2A. The frame index is
    // Circled((int)(10*progress)), so progress 0.25 gives index 2 before Circled is applied.
    Model model = new Model(
      Var9.MapProperty(ownDisposables, FSharpFunc<float, Utils.Direction>.FromConverter(
        distance => distance > 0f ? Utils.Direction.A2B : Utils.Direction.B2A),
        distanceToB),
      distanceToB,
      Var9.MapProperty(ownDisposables, FSharpFunc<float, int>.FromConverter(
        current => props.Lines.Walk.Circled((int)(10f * current))),
        progress),
      Var9.MapVar(ownDisposables, FSharpFunc<float, Vector2>.FromConverter(
        distance => patrolTrack.PositionOf(distance)),
        distanceToB),
      progress);
    // The view is built only after every derived value exists, because it binds to the finished
    // model.
    Node2D view = MakeView(disposables, center, patrolTrack, ownDisposables, props, model);
    // Adds a child node whose _process callback turns each engine frame into a delta event.
    // Movement therefore runs only while the view is in the tree.
    view.AddChild(Godot.Utils.GD.Implements._process(
      FSharpFunc<Godot.Implements.Implement_Process, FSharpFunc<double, Microsoft.FSharp.Core.Unit>>.FromConverter(
        _ => FSharpFunc<double, Microsoft.FSharp.Core.Unit>.FromConverter(delta =>
        {
          deltaSource.Trigger((float)delta);
          return null;
        }))));
    return new Unit(new Core(ownDisposables, model, props, view));
  }
  /// <summary>
  /// Creates the node under center and ties its lifetime to ownDisposables. Position, frame and
  /// horizontal flip follow the model.
  /// </summary>
  internal static Node2D MakeView(CompositeDisposable disposables,
    Control center,
    Utils.PatrolTrack.Main patrolTrack, CompositeDisposable ownDisposables, Props props, Model model)
  {
    Node2D view = new Node2D();
    Godot.Utils.DisposeWith(view, ownDisposables);
    center.AddChild(view);
    Utils.Position(view, Utils.Bind(ownDisposables, model.Position));
    Sprite2D sprite = new Sprite2D();
    sprite.Name = "Sprite";
    Utils.SetSpritesheet(sprite, props.Styles.Outlined);
    sprite.TextureFilter = CanvasItem.TextureFilterEnum.Nearest;
    // Pixel-art frames are scaled by 10 with nearest filtering, so they stay sharp.
    sprite.Scale = Vector2.One * 10;
    Utils.Frame(sprite, Utils.Bind(ownDisposables, model.Frame));
    // The sprite flips when the unit walks B2A.
    Utils.FlipH(sprite, Utils.Bind(ownDisposables, FSharp.Control.Reactive.ObservableModule.map(
      FSharpFunc<Utils.Direction, bool>.FromConverter(p => p.IsB2A),
      model.Direction)));
    return Godot.Utils.NodeExt.WithChildren(view,
      FSharpList<Sprite2D>.Cons(sprite, FSharpList<Sprite2D>.Empty));
  }
  /// <summary>
  /// Kill stops the unit, posts a message, and then draws a ghost in its place. Each step has its
  /// own try block, so a failure in one still lets the other run.
  /// </summary>
  internal static void Kill
  (CompositeDisposable disposables, FSharpFunc<CompositeDisposable, FSharpFunc<Props, FSharpFunc<Model, Node2D>>> makeView,
    Messages messages, Unit unit)
  {
    Core core = unit.Core;
    // Disposal comes first, so the unit has stopped moving before its final state is read.
    core.Disposables.Dispose();
    try
    {
      // This names the point the unit was heading to: B2A maps to "A" and A2B maps to "B". Any
      // exception from reading the model is reported in red instead.
      string point = core.Model.Direction.Value.IsB2A ? "A" : "B";
      string msg = PrintfModule.PrintFormatToStringThen(
        new PrintfFormat<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, float, string>>(
          "%s убит в %0.3f, когда шёл в точку %s.")).Invoke(core.Props.Name).Invoke(
        ((Var9.Observable.Var<float>)core.Model.Progress).Value).Invoke(point);
      messages.Add.Invoke(Colors.Green).Invoke(msg);
    }
    catch (Exception ex)
    {
      string msg = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(
        new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, string>>(
          "Ошибка при чтении из %sа:\n%s")).Invoke(core.Props.Name).Invoke(ex.Message);
      messages.Add.Invoke(Colors.Red).Invoke(msg);
    }
    try
    {
      // The ghost is bound with the outer disposables, so it outlives the unit's own collection,
      // which is already disposed.
      Node2D view = makeView.Invoke(disposables).Invoke(core.Props).Invoke(core.Model);
      // Color math works per channel: (0,0,1,0.6) + (0.2,0.2,0.2,0.2) gives (0.2,0.2,1.2,0.8), a
      // translucent blue.
      view.Modulate = Colors.Blue with { A = 0.6f }
      + (Colors.White * 0.2f);
      view.AddChild(Utils.UnitLabel.text(core.Props.LastWords));
    }
    catch (Exception ex)
    {
      messages.Add.Invoke(Colors.Red).Invoke(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(
        new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, string>>(
          "Ошибка при спавне призрака %s:\n%s")).Invoke(core.Props.Name).Invoke(ex.Message));
    }
  }

  /// <summary>
  /// Posts a gray line stating that the named unit has stopped moving.
  /// </summary>
  internal static void ReportStopped(Messages messages, Core core, Microsoft.FSharp.Core.Unit _)
  {
    messages.Add.Invoke(Colors.Gray).Invoke(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
      new PrintfFormat<FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>(
        "%s прекратил движение.")).Invoke(core.Props.Name));
  }

  /// <summary>
  /// Wraps the unit's Core record, which holds its disposables, model, props and view.
  /// </summary>
  public class Unit
  {
    internal Core core;
    public Unit(Core core)
    {
      this.core = core;
    }
    public Core Core => core;
  }
}
