/*
 * Builds two walking units on a patrol track and turns a unit into a static marker with a message
 * when it is killed. Each unit keeps an accumulating progress value, advanced by the frame delta
 * from a process node. Its distance to point B, facing, sprite frame and position are all derived
 * reactively from that progress. Everything a unit creates is registered in its own child
 * disposable group. KillUnit disposes that group and copies the unit's last model values into a
 * standalone node owned by the outer disposables.
 */
namespace Chapter2;

using Godot;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using static Utils;
using static Var1.Observable;

public static partial class Sample3
{
   internal static Tuple<Unit, Unit> MakeUnits(CompositeDisposable disposables, Control center, PatrolTrack.Main patrolTrack, Microsoft.FSharp.Core.Unit unitVar0)
   {
      // The first unit starts at progress 0 and the second at 2, so the two walkers are out of
      // phase on the same track.
      var unit1 = MakeUnit(disposables, center
         , patrolTrack: patrolTrack
         , MiniFolks.Rock.Goodspeed
         , 0f);
      var unit2 = MakeUnit(disposables, center
         , patrolTrack: patrolTrack
         , MiniFolks.Rock.Mason
         , 2f);
      return new Tuple<Unit, Unit>(unit1, unit2);
   }

   [Serializable]
   public partial class Unit
   {
      /// <summary>
      /// Holds the unit's disposables, reactive model, static props and root node; KillUnit
      /// disposes the first and reads the model.
      /// </summary>
      internal CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> core;
      public CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> Core => core;

      public Unit(CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> core)
      {
         this.core = core;
      }
   }

   internal static Unit MakeUnit(CompositeDisposable disposables, Control center
      , PatrolTrack.Main patrolTrack
      , PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>> props
      , float initialProgress)
   {
      // A child group lets one unit be torn down without disposing the scene-wide disposables
      // passed in.
      var unitDisposables = Signals.ChildDisposables(disposables);
      var progressSource = new FSharpEvent<float>();
      var progress = Var1.MakeMVar(unitDisposables, initialProgress);
      // Each published delta is added to the current progress, so progress is elapsed seconds plus
      // the initial offset, e.g. 2 + 0.5 = 2.5 after half a second.
      var subscription = FSharp.Control.Reactive.ObservableModule.subscribe<float>(
         FuncConvert.FromAction<float>(p => progress.Value = ((Var<float>)progress).Value + p)
         , progressSource.Publish);
      unitDisposables.Add(subscription);
      var distanceToB = Var1.MapVar<float, float>(unitDisposables, FuncConvert.FromFunc<float, float>(patrolTrack.DistanceToB), progress);
      var directions = FSharp.Control.Reactive.ObservableModule.map<float, Direction>(FuncConvert.FromFunc<float, Direction>((float distance) =>
            {
               // Zero distance counts as B2A because the test is strictly greater than zero.
               if (distance > 0) return Direction.A2B;
               else return Direction.B2A;
            }), distanceToB);
      // DistinctUntilChanged makes the direction emit only when it flips, not on every tick.
      var direction = VarExts.Var1.@var<Direction>(unitDisposables, Observable.DistinctUntilChanged(directions));
      // The index passed to Circled is ten times progress truncated, e.g. progress 0.37 gives 3,
      // so the walk cycle advances at ten frames per second.
      var frames = FSharp.Control.Reactive.ObservableModule.map<float, int>(FuncConvert.FromFunc<float, int>(p => props.Lines.Walk.Circled((int)(10f * p))), progress);
      var frame = VarExts.Var1.@var<int>(unitDisposables, Observable.DistinctUntilChanged(frames));
      var position = Var1.MapVar<float, Vector2>(unitDisposables, FuncConvert.FromFunc<float, Vector2>(patrolTrack.PositionOf), distanceToB);
      var model = new ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>(
         direction
         , distanceToB
         , frame
         , position
         , progress);
      var group = new Node2D();
      // Registers the group with the unit's disposables, so it belongs to the unit's lifetime.
      Godot.Utils.DisposeWith(group, unitDisposables);
      center.AddChild(group);
      Utils.Position(group, Utils.Bind<Vector2>(unitDisposables, model.Position));
      // This node drives the whole model: each _process call pushes delta seconds into
      // progressSource.
      var process = Godot.Utils.GD.Implements._process(FuncConvert.FromAction<Godot.Implements.Implement_Process, double>((_, delta) =>
                  progressSource.Trigger((float)delta)));
      var sprite = new Sprite2D
      {
         Name = "Sprite"
         , TextureFilter = CanvasItem.TextureFilterEnum.Nearest
         , Scale = Vector2.One * 10f
      };
      Utils.SetSpritesheet(sprite, props.Styles.Outlined);
      Utils.Frame(sprite, Utils.Bind<int>(unitDisposables, model.Frame));
      // The sprite faces flipped only while walking B2A.
      var hflip = FSharp.Control.Reactive.ObservableModule.map<Direction, bool>(FuncConvert.FromFunc<Direction, bool>(p => p.IsB2A), model.Direction);
      Utils.FlipH(sprite, Utils.Bind<bool>(unitDisposables, hflip));
      // The process node must be in the tree for _process to run, so it is added beside the
      // sprite.
      var node = Godot.Utils.NodeExt.WithChildren<Node2D, Node>(group, ListModule.OfArray(new Node[] { process, sprite }));
      return new Unit(new CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D>
         (unitDisposables, model, props, node));
   }

   internal static void KillUnit(CompositeDisposable disposables, Control center
      , MessagesRecord<FSharpFunc<Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages
      , Unit unit)
   {
      var core = unit.Core;
      // The unit's own nodes and subscriptions are disposed first; the remains below are rebuilt
      // only from model values read afterwards.
      core.Disposables.Dispose();
      try
      {
         // B2A reports "A" and A2B "B"; a failure in this block is shown as a red
         // message rather than thrown.
         var side = core.Model.Direction.Value.IsB2A ? "A" : "B";
         var messageFormat = PrintfModule.PrintFormatToStringThen(
            new PrintfFormat<FSharpFunc<string, FSharpFunc<float, FSharpFunc<string, string>>>, Microsoft.FSharp.Core.Unit, string, string>("%s убит в %0.3f, когда шёл в точку %s."));
         var message = messageFormat.Invoke(core.Props.Name).Invoke(((Var<float>)core.Model.Progress).Value).Invoke(side);
         messages.Add.Invoke(Colors.Green).Invoke(message);
         var remains = new Node2D();
         // Remains are tied to the outer disposables so they outlive the disposed unit.
         Godot.Utils.DisposeWith(remains, disposables);
         center.AddChild(remains);
         remains.Position = core.Model.Position.Value;
         var modulate = Colors.Blue;
         modulate.A = 0.6f;
         // Blue with alpha 0.6 plus white at 0.2 per channel gives a colour of (0.2, 0.2, 1.2,
         // 0.8).
         remains.Modulate = modulate + (Colors.White * 0.2f);
         var lastWords = UnitLabel.text(core.Props.LastWords);
         var sprite = new Sprite2D
         {
            TextureFilter = CanvasItem.TextureFilterEnum.Nearest
            , Scale = Vector2.One * 10f
         };
         Utils.SetSpritesheet(sprite, core.Props.Styles.Outlined);
         // Frame and flip are copied once as plain values, freezing the pose the unit had when
         // killed.
         sprite.Frame = core.Model.Frame.Value;
         sprite.FlipH = core.Model.Direction.Value.IsB2A;
         Godot.Utils.NodeExt.WithChildren<Node2D, Node2D>(remains, ListModule.OfArray(new Node2D[] { lastWords, sprite }));
      }
      catch (Exception e)
      {
         var messageFormat = PrintfModule.PrintFormatToStringThen(
            new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Microsoft.FSharp.Core.Unit, string, string>("Ошибка при чтении из %sа:\n%s"));
         var message = messageFormat.Invoke(core.Props.Name).Invoke(e.Message);
         // The unit's name and the exception message go to the message list in red.
         messages.Add.Invoke(Colors.Red).Invoke(message);
      }
   }
}
