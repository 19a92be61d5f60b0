/*
 * Builds two units that walk a patrol track, each driven by a reactive model whose progress grows
 * with Godot's per-frame delta, plus the handlers that kill a unit and leave a ghost behind. A
 * process node forwards each frame's delta into an event, and AddToProgress adds it to the
 * progress MVar. Distance, direction, walk frame and position are derived from progress through
 * small FSharpFunc mappers and bound to a scaled Sprite2D. Each unit keeps its subscriptions in a
 * child CompositeDisposable. KillUnit disposes that set, reports the unit's last progress and
 * heading to a message list, then asks the captured ViewMaker for a tinted ghost view over the
 * same model, bound to the outer set.
 */
namespace Chapter2;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Godot;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static FSharp.Control.Reactive.ObservableModule;
using FSharpUnit = Microsoft.FSharp.Core.Unit;
using UnitModel = ModelRecord<Var4.Observable.Var<Utils.Direction>, Var4.Observable.Var<float>, Var4.Observable.Var<int>, Var4.Observable.Var<Godot.Vector2>, Var4.Observable.MVar<float>>;
using UnitMakeView = Microsoft.FSharp.Core.FSharpFunc<PropsRecord<Godot.ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Microsoft.FSharp.Core.FSharpFunc<ModelRecord<Var4.Observable.Var<Utils.Direction>, Var4.Observable.Var<float>, Var4.Observable.Var<int>, Var4.Observable.Var<Godot.Vector2>, Var4.Observable.MVar<float>>, Godot.Node2D>>;

public static partial class Sample5
{
    /// <summary>
    /// Returns both units and the shared view factory. The second unit starts at progress 2.0, so
    /// its frame index begins twenty higher before Circled wraps it, and its distance is whatever
    /// DistanceToB gives for that offset. The trailing unit argument is ignored.
    /// </summary>
    internal static Tuple<Unit, Unit, FSharpFunc<CompositeDisposable
      , UnitMakeView>> CreateUnits(CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, FSharpUnit _)
    {
      // Captures the outer set, center and track once, so KillUnit can later build a ghost view
      // from only a disposable set, props and model.
      FSharpFunc<CompositeDisposable, UnitMakeView> makeView = new ViewMaker(disposables, center, patrolTrack);
      return new Tuple<Unit, Unit, FSharpFunc<CompositeDisposable, UnitMakeView>>(Sample5.CreateUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Goodspeed, 0.0F), Sample5.CreateUnit(disposables, center, patrolTrack, Utils.MiniFolks.Rock.Mason, 2.0F), makeView);
    }

    internal static Unit CreateUnit(CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>> props, float initialProgress)
    {
      // All of this unit's subscriptions and bindings go into this child set. KillUnit disposes it
      // alone to stop the unit while the parent set stays alive.
      CompositeDisposable modelDisposables = Signals.ChildDisposables(disposables);
      var deltaSource = new FSharpEvent<float>();
      // Progress is the only writable state in the model; every other field is derived from it.
      Var4.Observable.MVar<float> progress = Var4.MakeMVar<float>(modelDisposables, initialProgress);
      // Each delta raised on deltaSource is added to progress. Example: progress 2.0 and a frame
      // delta of 0.016 give 2.016.
      modelDisposables.Add(subscribe<float>(new AddToProgress(progress), deltaSource.Publish));
      Var4.Observable.Var<float> distance = Var4.MapVar<float, float>(modelDisposables, new ProgressToDistance(patrolTrack), progress);
      // Direction and frame pass through DistinctUntilChanged, so their Vars change only when the
      // mapped value changes. For example, frame stays 23 for progress 2.31 through 2.39 instead
      // of re-emitting every frame. Position is derived from distance, not directly from progress.
      UnitModel model = new UnitModel(Var4.MakeVarFrom<Utils.Direction>(modelDisposables, Observable.DistinctUntilChanged<Utils.Direction>(map<float, Utils.Direction>(DistanceToDirection.Instance, distance))), distance, Var4.MakeVarFrom<int>(modelDisposables, Observable.DistinctUntilChanged<int>(map<float, int>(new ProgressToFrame(props), progress))), Var4.MapVar<float, Godot.Vector2>(modelDisposables, new DistanceToPosition(patrolTrack), distance), progress);
      // The view binds through modelDisposables, so disposing the unit's set also ends the view's
      // bindings.
      var view = MakeView(disposables, center, patrolTrack, modelDisposables, props, model);
      // This node forwards Godot's per-frame delta into deltaSource. As a child of the view, it
      // runs only while the view is in the tree.
      Node processNode = Godot.Utils.GD.Implements._process(new ForwardDelta(deltaSource));
      view.AddChild(processNode);
      // The core record keeps the set, model, props and view together; KillUnit reads the set,
      // model and props from it.
      return new Unit(new CoreRecord<CompositeDisposable, UnitModel, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Node2D>(modelDisposables, model, props, view));
    }
    internal static Node2D MakeView(CompositeDisposable disposables, Control center, Utils.PatrolTrack.Main patrolTrack, CompositeDisposable modelDisposables, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>> props, ModelRecord<Var4.Observable.Var<Utils.Direction>, Var4.Observable.Var<float>, Var4.Observable.Var<int>, Var4.Observable.Var<Godot.Vector2>, Var4.Observable.MVar<float>> model)
    {
      Node2D view = new Node2D();
      // The set passed as modelDisposables is used here, not the outer one. For a ghost, the
      // view's lifetime therefore follows whatever set ViewMaker was given.
      Godot.Utils.DisposeWith(view, modelDisposables);
      center.AddChild(view);
      Utils.Position(view, Utils.Bind<Vector2>(modelDisposables, model.Position));
      Sprite2D sprite = new Sprite2D()
      {
          Name = "Sprite"
      };
      Utils.SetSpritesheet(sprite, props.Styles.Outlined);
      // Nearest filtering together with the tenfold scale keeps the small spritesheet frames sharp
      // instead of blurred when enlarged.
      sprite.TextureFilter = CanvasItem.TextureFilterEnum.Nearest;
      sprite.Scale = Vector2.One * 10.0F;
      Utils.Frame(sprite, Utils.Bind<int>(modelDisposables, model.Frame));
      // The sprite is mirrored while the unit heads toward A (Direction B2A) and unmirrored while
      // it heads toward B.
      Utils.FlipH(sprite, Utils.Bind<bool>(modelDisposables, map<Utils.Direction, bool>(IsHeadingToA.Instance, model.Direction)));
      return Godot.Utils.NodeExt.WithChildren<Node2D, Sprite2D>(view, ListModule.OfArray<Sprite2D>(new Sprite2D[1]
      {
          sprite
      }));
    }

    /// <summary>
    /// Stops a unit and leaves a ghost in its place. Disposing first ends the delta subscription,
    /// so progress no longer advances. The report and the ghost each run in their own try block, so
    /// a failure in one is posted in red and does not prevent the other.
    /// </summary>
    internal static void KillUnit(
      CompositeDisposable disposables,
      FSharpFunc<CompositeDisposable, UnitMakeView> makeView,
      MessagesRecord<FSharpFunc<Color, FSharpFunc<string, FSharpUnit>>, VBoxContainer> messages,
      Unit unit)
    {
      CoreRecord<CompositeDisposable, UnitModel, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Node2D> core = unit.Core;
      core.Disposables.Dispose();
      try
      {
        // Formats the name, the progress to three decimals and the target point: a B2A heading
        // reports A, anything else reports B. Both values are read after disposal, so any
        // exception from those reads lands in the catch below.
        string str = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>, FSharpUnit, string, string>("%s убит в %0.3f, когда шёл в точку %s.")).Invoke(core.Props.Name).Invoke(((Var4.Observable.Var<float>) core.Model.Progress).Value).Invoke(core.Model.Direction.Value.IsB2A ? "A" : "B");
        messages.Add.Invoke(Colors.Green).Invoke(str);
      }
      catch (Exception ex)
      {
        // Reports the read failure in red with the unit's name and the exception message, in place
        // of the green report.
        string str = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, FSharpUnit, string, string>("Ошибка при чтении из %sа:\n%s")).Invoke(core.Props.Name).Invoke(ex.Message);
        messages.Add.Invoke(Colors.Red).Invoke(str);
      }
      try
      {
        // The ghost uses the outer disposables as its binding set, so its bindings outlive the
        // unit's own set that was just disposed. It reads the same model, which no longer receives
        // deltas.
        var newGhost = makeView.Invoke(disposables).Invoke(core.Props).Invoke(core.Model);
        // Colour arithmetic is per component, alpha included: blue at alpha 0.6 plus white scaled
        // by 0.2 gives (0.2, 0.2, 1.2, 0.8).
        newGhost.Modulate = Colors.Blue with
        {
          A = 0.6f
        } + Colors.White * 0.2f;
        newGhost.AddChild(Utils.UnitLabel.text(core.Props.LastWords));
      }
      catch (Exception ex)
      {
        // Ghost creation failures are shown in red; the unit stays disposed either way.
        messages.Add.Invoke(Colors.Red).Invoke(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, FSharpUnit, string, string>("Ошибка при спавне призрака %s:\n%s")).Invoke(core.Props.Name).Invoke(ex.Message));
      }
    }

    public partial class Unit
    {
      /// <summary>
      /// Holds the unit's disposables, model, props and view; Unit only wraps this record and
      /// exposes it through Core.
      /// </summary>
      internal CoreRecord<CompositeDisposable, UnitModel, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine
      , Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Node2D> core;

      public CoreRecord<CompositeDisposable, UnitModel, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Node2D> Core => core;

      public Unit(CoreRecord<CompositeDisposable, UnitModel, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, Node2D> core)
      {
        this.core = core;
      }

    }

    /// <summary>
    /// Subscribed to the delta event in CreateUnit. It reads the current value through the Var view
    /// of the MVar and writes back the sum, and the new value flows on to every Var mapped from
    /// progress.
    /// </summary>
    internal sealed class AddToProgress : FSharpFunc<float, FSharpUnit>
    {
      private readonly Var4.Observable.MVar<float> progress;

      internal AddToProgress(Var4.Observable.MVar<float> progress)
      {
        this.progress = progress;
      }

      public override FSharpUnit Invoke(float delta)
      {
        progress.Value = ((Var4.Observable.Var<float>) progress).Value + delta;
        return null;
      }
    }

    /// <summary>
    /// Converts progress into the track's DistanceToB value; the sign of that value later decides
    /// the direction.
    /// </summary>
    internal sealed class ProgressToDistance : FSharpFunc<float, float>
    {
      private readonly Utils.PatrolTrack.Main patrolTrack;

      internal ProgressToDistance(Utils.PatrolTrack.Main patrolTrack)
      {
        this.patrolTrack = patrolTrack;
      }

      public override float Invoke(float progress)
      {
        return patrolTrack.DistanceToB(progress);
      }
    }

    internal sealed class DistanceToDirection : FSharpFunc<float, Utils.Direction>
    {
      internal static readonly DistanceToDirection Instance = new DistanceToDirection();

      public override Utils.Direction Invoke(float distance)
      {
        // Only a strictly positive distance means A2B; zero and negative values both count as B2A.
        return distance > 0f ? Utils.Direction.A2B : Utils.Direction.B2A;
      }
    }

    internal sealed class ProgressToFrame : FSharpFunc<float, int>
    {
      private readonly PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>> props;

      internal ProgressToFrame(PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>> props)
      {
        this.props = props;
      }

      public override int Invoke(float progress)
      {
        // Ten frames per unit of progress. The cast truncates, so progress 2.35 gives index 23,
        // which Circled then maps onto the walk line.
        return props.Lines.Walk.Circled((int) (10f * progress));
      }
    }

    /// <summary>
    /// Maps the distance value to a point on the track through PositionOf, and that point drives
    /// the view's position.
    /// </summary>
    internal sealed class DistanceToPosition : FSharpFunc<float, Vector2>
    {
      private readonly Utils.PatrolTrack.Main patrolTrack;

      internal DistanceToPosition(Utils.PatrolTrack.Main patrolTrack)
      {
        this.patrolTrack = patrolTrack;
      }

      public override Vector2 Invoke(float distanceToB)
      {
        return patrolTrack.PositionOf(distanceToB);
      }
    }

    internal sealed class ForwardDelta : OptimizedClosures.FSharpFunc<Godot.Implements.Implement_Process, double, FSharpUnit>
    {
      private readonly FSharpEvent<float> deltaSource;

      internal ForwardDelta(FSharpEvent<float> deltaSource)
      {
        this.deltaSource = deltaSource;
      }

      public override FSharpUnit Invoke(Godot.Implements.Implement_Process node, double delta)
      {
        // Godot reports delta as a double. It is narrowed to float before being raised on
        // deltaSource, which feeds AddToProgress.
        deltaSource.Trigger((float) delta);
        return null;
      }
    }

    /// <summary>
    /// A curried three-argument factory over MakeView. Callers apply the binding set, props and
    /// model in turn, as KillUnit does.
    /// </summary>
    internal sealed class ViewMaker : OptimizedClosures.FSharpFunc<CompositeDisposable, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>>, UnitModel, Node2D>
    {
      private readonly CompositeDisposable outerDisposables;
      private readonly Control center;
      private readonly Utils.PatrolTrack.Main patrolTrack;

      internal ViewMaker(CompositeDisposable outerDisposables, Control center, Utils.PatrolTrack.Main patrolTrack)
      {
        this.outerDisposables = outerDisposables;
        this.center = center;
        this.patrolTrack = patrolTrack;
      }

      public override Node2D Invoke(CompositeDisposable disposables, PropsRecord<ImageTexture, string, LinesRecord<Utils.SpritesheetLine, Utils.SpritesheetLine, Utils.SpritesheetLine>, string, string, StylesRecord<Utils.Spritesheet, Utils.Spritesheet>> props, UnitModel model)
      {
        // The disposables given per call become the view's modelDisposables, while the captured
        // outer set stays its first argument. This lets a ghost bind to a different set than the
        // live unit.
        return Sample5.MakeView(outerDisposables, center, patrolTrack, disposables, props, model);
      }
    }

    internal sealed class IsHeadingToA : FSharpFunc<Utils.Direction, bool>
    {
      internal static readonly IsHeadingToA Instance = new IsHeadingToA();

      public override bool Invoke(Utils.Direction direction)
      {
        // Feeds FlipH in MakeView; it returns true only for B2A.
        return direction.IsB2A;
      }
    }

    /// <summary>
    /// Each call appends a new coloured Label to the container, so messages pile up in call order
    /// and none are removed.
    /// </summary>
    internal sealed class AddMessage : OptimizedClosures.FSharpFunc<Color, string, FSharpUnit>
    {
      private readonly VBoxContainer view;

      internal AddMessage(VBoxContainer view)
      {
        this.view = view;
      }

      public override FSharpUnit Invoke(Color color, string text)
      {
        Label label = new Label()
        {
          Text = text,
          LabelSettings = new LabelSettings()
          {
            FontColor = color
          }
        };
        view.AddChild(label);
        return null;
      }
    }

    /// <summary>
    /// Button handler that calls KillUnit on its captured unit, ignoring both the button and unit
    /// arguments. Pressing again runs KillUnit once more, which adds another message and another
    /// ghost.
    /// </summary>
    internal sealed class KillFirstPressed : OptimizedClosures.FSharpFunc<BaseButton, FSharpUnit, FSharpUnit>
    {
      private readonly CompositeDisposable disposables;
      private readonly FSharpFunc<CompositeDisposable, UnitMakeView> makeView;
      private readonly MessagesRecord<FSharpFunc<Color, FSharpFunc<string, FSharpUnit>>, VBoxContainer> messages;
      private readonly Unit unit;

      internal KillFirstPressed(CompositeDisposable disposables, FSharpFunc<CompositeDisposable, UnitMakeView> makeView, MessagesRecord<FSharpFunc<Color, FSharpFunc<string, FSharpUnit>>, VBoxContainer> messages, Unit unit)
      {
        this.disposables = disposables;
        this.makeView = makeView;
        this.messages = messages;
        this.unit = unit;
      }

      public override FSharpUnit Invoke(BaseButton button, FSharpUnit _)
      {
        Sample5.KillUnit(disposables, makeView, messages, unit);
        return null;
      }
    }

    /// <summary>
    /// Same behaviour as KillFirstPressed, for whichever unit this instance captures.
    /// </summary>
    internal sealed class KillSecondPressed : OptimizedClosures.FSharpFunc<BaseButton, FSharpUnit, FSharpUnit>
    {
      private readonly CompositeDisposable disposables;
      private readonly FSharpFunc<CompositeDisposable, UnitMakeView> makeView;
      private readonly MessagesRecord<FSharpFunc<Color, FSharpFunc<string, FSharpUnit>>, VBoxContainer> messages;
      private readonly Unit unit;

      internal KillSecondPressed(CompositeDisposable disposables, FSharpFunc<CompositeDisposable, UnitMakeView> makeView, MessagesRecord<FSharpFunc<Color, FSharpFunc<string, FSharpUnit>>, VBoxContainer> messages, Unit unit)
      {
        this.disposables = disposables;
        this.makeView = makeView;
        this.messages = messages;
        this.unit = unit;
      }

      public override FSharpUnit Invoke(BaseButton button, FSharpUnit _)
      {
        Sample5.KillUnit(disposables, makeView, messages, unit);
        return null;
      }
    }
  }
