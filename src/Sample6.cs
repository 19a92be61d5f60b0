/*
 * Builds patrolling units for a Godot scene from reactive variables, and turns a killed unit into
 * a ghost. MakeUnits creates two units on one patrol track plus a reusable view factory. Each
 * makeUnit call owns a child disposable set and turns per-frame delta from a process node into a
 * growing progress value. From that progress it derives distance to B, direction, sprite frame and
 * position, which sampleMakeView binds to a Node2D with a Sprite2D under center. KillUnit, which
 * the button closures call, disposes a unit, posts a message about where it died and spawns a
 * tinted ghost from its props and model.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Disposables;
using Godot;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Chapter2
{
    using static Var6.Observable;
    using static Utils;
    using static Utils.PatrolTrack;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Sample6
    {
        /// <summary>
        /// Returns the two units first and the view factory third. The units are built in call
        /// order, so the unit starting at progress 0 is placed under center before the one starting
        /// at 2.
        /// </summary>
        internal static Tuple<
            Unit,
            Unit,
            FSharpFunc<CompositeDisposable,
                FSharpFunc<
                    PropsRecord<
                        ImageTexture,
                        string,
                        LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>,
                        string,
                        string,
                        StylesRecord<Spritesheet, Spritesheet>
                    >,
                    FSharpFunc<
                        ModelRecord<
                            Var<Direction>,
                            Var<float>,
                            Var<int>,
                            Var<Vector2>,
                            MVar<float>
                        >,
                        Node2D
                    >
                >
            >
        > MakeUnits(CompositeDisposable disposables, Godot.Control center, Main patrolTrack, Microsoft.FSharp.Core.Unit unitVar0)
        {
            // MakeView captures disposables, center and patrolTrack, so callers pass only the
            // per-view disposables, props and model. KillUnit later uses it with the outer
            // disposables to draw a ghost.
            FSharpFunc<
                CompositeDisposable,
                FSharpFunc<
                    PropsRecord<
                        ImageTexture,
                        string,
                        LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>,
                        string,
                        string,
                        StylesRecord<Spritesheet, Spritesheet>
                    >,
                    FSharpFunc<
                        ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>,
                        Node2D
                    >
                >
            > makeView = new MakeView(disposables, center, patrolTrack);
            // The two makeUnit calls differ only in props and starting progress, so the second
            // unit begins two progress units ahead of the first.
            return new Tuple<
                Unit,
                Unit,
                FSharpFunc<CompositeDisposable, FSharpFunc<PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, FSharpFunc<ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, Node2D>>>
            >(
                makeUnit(
                disposables,
                center,
                patrolTrack,
                MiniFolks.Rock.Goodspeed,
                0f
                ),
                makeUnit(
                disposables,
                center,
                patrolTrack,
                MiniFolks.Rock.Mason,
                2f
                ),
                makeView
            );
        }


        /// <summary>
        /// Wires one unit end to end. Godot frame delta goes into progress, progress goes to
        /// distance to B, and distance goes to direction and position. Progress also drives the
        /// sprite frame. The view is then built on that model.
        /// </summary>
        internal static Unit makeUnit(CompositeDisposable disposables, Godot.Control center, Main patrolTrack, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>> props, float initialProgress)
        {
            // Everything this unit subscribes to or binds goes into this child set, so KillUnit
            // can stop this one unit by disposing core.Disposables alone.
            CompositeDisposable unitDisposables = Signals.ChildDisposables(disposables);
            // Bridges Godot's per-frame callback into the reactive graph. ForwardDelta triggers
            // this event, and the subscription below consumes it.
            FSharpEvent<float> deltaSource = new FSharpEvent<float>();
            MVar<float> progress = Var6.CreateVar<float>(unitDisposables, initialProgress);

            // Each delta is added to progress, so progress is the start value plus elapsed
            // seconds. For example, starting at 2 with frames of 0.5 and 0.25, it reads 2.5 and
            // then 2.75.
            unitDisposables.Add(
                FSharp.Control.Reactive.ObservableModule.subscribe<float>(
                    new AddToProgress(progress),
                    deltaSource.Publish
                )
            );
            // Progress is mapped through patrolTrack.DistanceToB. Both direction and position
            // depend on this value, so it is computed once here and shared.
            Var<float> positionRelativeToB =
                Var6.MapVar<float, float>(
                    unitDisposables,
                    new DistanceToB(patrolTrack),
                    progress
                );

            // Arguments follow the record's order: direction, distance to B, frame, position, then
            // the writable progress. Direction and frame pass through DistinctUntilChanged, so
            // their vars emit only on a real change. For example, progress from 0.30 to 0.39 gives
            // the same frame and emits once.
            var model = new ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>(
                                Var6.CreateVarFrom<Direction>(
                                    unitDisposables,
                                    System.Reactive.Linq.Observable.DistinctUntilChanged<Direction>(
                                        FSharp.Control.Reactive.ObservableModule.map<float, Direction>(
                                            DirectionOf.Instance,
                                            positionRelativeToB
                                        ))
                                )
                                ,
                               positionRelativeToB
                               ,
                             Var6.CreateVarFrom<int>(
                                        unitDisposables,
                                        System.Reactive.Linq.Observable.DistinctUntilChanged<int>(
                                            FSharp.Control.Reactive.ObservableModule.map<float, int>(
                                                new FrameOf(props),
                                                progress
                                            )
                                            )
                                )
                             ,
                                Var6.MapVar<float, Vector2>(
                                    unitDisposables,
                                    new PositionOf(patrolTrack),
                                    positionRelativeToB),
                    progress
                );

            // The view receives the unit's own disposables as its local set, so its bindings
            // belong to the unit and end when the unit is killed.
            Node2D view = sampleMakeView(disposables, center, patrolTrack, unitDisposables, props, model);
            // Helper node whose _process callback runs ForwardDelta every frame. Godot calls
            // _process only for nodes in the scene tree, so placing it under view is what starts
            // progress moving.
            Node _process = Godot.Utils.GD.Implements._process(new ForwardDelta(deltaSource));
            view.AddChild(
                _process
                );
            // Bundles disposables, model, props and view, so KillUnit can reach all of them from
            // one Unit reference.
            return new Unit(
                new CoreRecord<
                    CompositeDisposable,
                    ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>,
                    PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>,
                    Node2D
                >(
                    unitDisposables,
                    model,
                    props,
                    view
                )
            );
        }

        /// <summary>
        /// Creates root under center and one sprite. It then binds root position, sprite frame and
        /// horizontal flip to the model through Bind with localDisposables.
        /// </summary>
        internal static Node2D sampleMakeView(CompositeDisposable disposables, Godot.Control center, Main patrolTrack, CompositeDisposable localDisposables, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>> props, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>> model)
        {
            Node2D root = new Node2D();
            Godot.Utils.DisposeWith(root, localDisposables);
            center.AddChild(root);
            Utils.Position(root, Utils.Bind<Vector2>(localDisposables, model.Position));

            Sprite2D sprite = new Sprite2D();
            sprite.Name = "Sprite";
            // Uses the outlined spritesheet from props.Styles, and the bound frame index selects
            // within it.
            Utils.SetSpritesheet(sprite, props.Styles.Outlined);
            // Nearest filtering combined with a tenfold scale keeps the pixel art sharp instead of
            // smoothing it.
            sprite.TextureFilter = CanvasItem.TextureFilterEnum.Nearest;
            sprite.Scale = Vector2.One * 10;
            Utils.Frame(sprite, Utils.Bind<int>(localDisposables, model.Frame));
            // The sprite is flipped horizontally while direction is B2A and unflipped for A2B.
            Utils.FlipH(sprite, Utils.Bind<bool>(localDisposables, FSharp.Control.Reactive.ObservableModule.map<Direction, bool>(IsBackward.Instance, model.Direction)));
            // Returns root with the sprite attached as its child.
            return Godot.Utils.NodeExt.WithChildren<Node2D, Sprite2D>(root, FSharpList<Sprite2D>.Cons(sprite, FSharpList<Sprite2D>.Empty));
        }

        /// <summary>
        /// Disposes the unit's set first, then reports the death and spawns a ghost. The two try
        /// blocks are independent, so a failure to read the model still lets the ghost be
        /// attempted. Each failure is posted in red with the exception message.
        /// </summary>
        internal static void KillUnit(
            CompositeDisposable disposables,
            FSharpFunc< //Создавалка вьюшек
                CompositeDisposable,
                FSharpFunc<
                    PropsRecord<
                        ImageTexture,
                        string,
                        LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>,
                        string,
                        string,
                        StylesRecord<Spritesheet, Spritesheet>
                    >,
                    FSharpFunc<
                        ModelRecord<
                            Var<Direction>,
                            Var<float>,
                            Var<int>,
                            Var<Vector2>,
                            MVar<float>
                        >,
                        Node2D
                    >
                >
            > makeView,
            MessagesRecord<FSharpFunc<Godot.Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages,
            Unit unit
        )
        {
            CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> core = unit.Core;
            core.Disposables.Dispose();
            try
            {
                string dir;
                // DirectionOf maps a distance of exactly zero to B2A, so such a unit is reported
                // as heading to A.
                if (core.Model.Direction.Value == Direction.B2A)
                {
                    dir = "A";
                }
                else
                {
                    dir = "B";
                }
                // Progress is formatted with three decimals in the invariant culture, so 2.5
                // prints as 2.500 regardless of locale. The text says the named unit was killed at
                // that progress while walking to point A or B.
                var text = $"{core.Props.Name} убит в {((Var<float>)core.Model.Progress).Value.ToString("F3", CultureInfo.InvariantCulture)}, когда шёл в точку {dir}.";
                // Add is curried, color first and then text. Green marks a normal death report.
                messages.Add.Invoke(Godot.Colors.Green).Invoke(text);
            }
            catch (Exception ex)
            {
                var text = $"Ошибка при чтении из {core.Props.Name}а:\n{ex.Message}";
                messages.Add.Invoke(Godot.Colors.Red).Invoke(text);
            }
            try
            {
                // The ghost reuses the unit's props and model but is built with the outer
                // disposables, not the unit set disposed above.
                var view = makeView.Invoke(disposables).Invoke(core.Props).Invoke(core.Model);
                // Godot colors add and multiply per channel. Blue with alpha 0.6 is (0, 0, 1, 0.6)
                // and white times 0.2 is (0.2, 0.2, 0.2, 0.2), which gives a modulate of (0.2,
                // 0.2, 1.2, 0.8).
                view.Modulate = Colors.Blue with { A = 0.6f } + Colors.White * 0.2f;
                // A label with the unit's last words from props is attached to the ghost view.
                view.AddChild(
                    UnitLabel.text(core.Props.LastWords)
                );
            }
            catch (Exception ex)
            {
                messages.Add.Invoke(Godot.Colors.Red).Invoke($"Ошибка при спавне призрака {core.Props.Name}:\n{ex.Message}");
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class Unit
        {
            /// <summary>
            /// Holds everything belonging to one unit. KillUnit reads its disposables, model, props
            /// and view through Core.
            /// </summary>
            internal CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> core;

            public Unit(CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> core) { this.core = core; }

            public CoreRecord<CompositeDisposable, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, Node2D> Core
            {
                [DebuggerNonUserCode]
                get { return core; }
            }
        }

        /// <summary>
        /// Three-argument F# closure that forwards to sampleMakeView with the captured scene
        /// objects. As an optimized closure, it also answers the curried Invoke chain used in
        /// KillUnit.
        /// </summary>
        [Serializable]
        internal sealed class MakeView : OptimizedClosures.FSharpFunc<CompositeDisposable, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, Node2D>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CompositeDisposable disposables;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Godot.Control center;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Main patrolTrack;

            [DebuggerNonUserCode]
            internal MakeView(CompositeDisposable disposables0, Godot.Control center0, Main patrolTrack0) { disposables = disposables0; center = center0; patrolTrack = patrolTrack0; }

            public override Node2D Invoke(CompositeDisposable localDisposables, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>> props, ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>> model) { return sampleMakeView(disposables, center, patrolTrack, localDisposables, props, model); }
        }

        [Serializable]
        internal sealed class AddToProgress : FSharpFunc<float, Microsoft.FSharp.Core.Unit>
        {
            public MVar<float> progress;
            [DebuggerNonUserCode]
            internal AddToProgress(MVar<float> progress0) { progress = progress0; }
            /// <summary>
            /// Reads the current value through the Var cast, then writes the sum back, so deltas
            /// accumulate. Returning null is how F# unit is represented.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(float p) { progress.Value = ((Var<float>)progress).Value + p; return null; }
        }
        [Serializable]
        internal sealed class DistanceToB : FSharpFunc<float, float>
        {
            public Main patrolTrack;
            [DebuggerNonUserCode]
            internal DistanceToB(Main patrolTrack0) { patrolTrack = patrolTrack0; }
            /// <summary>
            /// Delegates to the track. The sign of the result is what DirectionOf turns into a
            /// direction.
            /// </summary>
            public override float Invoke(float progress) { return patrolTrack.DistanceToB(progress); }
        }
        [Serializable]
        internal sealed class DirectionOf : FSharpFunc<float, Direction>
        {
            [DebuggerNonUserCode]
            internal DirectionOf() { }
            /// <summary>
            /// A positive distance gives A2B, while zero or negative gives B2A. So 0.5 gives A2B
            /// and 0 gives B2A.
            /// </summary>
            public override Direction Invoke(float distance) { if (distance > 0) { return Direction.A2B; } return Direction.B2A; }
            /// <summary>
            /// The function is stateless, so one shared instance serves every unit.
            /// </summary>
            internal static readonly DirectionOf Instance = new DirectionOf();
        }
        [Serializable]
        internal sealed class FrameOf : FSharpFunc<float, int>
        {
            public PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>> props;
            [DebuggerNonUserCode]
            internal FrameOf(PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>> props0) { props = props0; }
            /// <summary>
            /// Progress is multiplied by 10 and truncated toward zero, then passed through the walk
            /// line's Circled. For example, progress 2.37 gives 23 before Circled. Small negatives
            /// also truncate toward zero, so -0.05 gives 0.
            /// </summary>
            public override int Invoke(float p) { var walk = props.Lines.Walk; const float scale = 10; var frame = (int)(scale * p); return walk.Circled(frame); }
        }
        [Serializable]
        internal sealed class PositionOf : FSharpFunc<float, Vector2>
        {
            public Main patrolTrack;
            [DebuggerNonUserCode]
            internal PositionOf(Main patrolTrack0) { patrolTrack = patrolTrack0; }
            /// <summary>
            /// Turns distance to B into a point for the root position binding in sampleMakeView.
            /// </summary>
            public override Vector2 Invoke(float distanceToB) { return patrolTrack.PositionOf(distanceToB); }
        }
        [Serializable]
        internal sealed class ForwardDelta : OptimizedClosures.FSharpFunc<Godot.Implements.Implement_Process, double, Microsoft.FSharp.Core.Unit>
        {
            public FSharpEvent<float> deltaSource;
            [DebuggerNonUserCode]
            internal ForwardDelta(FSharpEvent<float> deltaSource0) { deltaSource = deltaSource0; }
            /// <summary>
            /// Godot supplies delta as a double, and it is narrowed to float because the event and
            /// progress use float.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(Godot.Implements.Implement_Process node, double delta) { deltaSource.Trigger((float)delta); return null; }
        }
        [Serializable]
        internal sealed class IsBackward : FSharpFunc<Direction, bool>
        {
            [DebuggerNonUserCode]
            internal IsBackward() { }
            public override bool Invoke(Direction p) { return p == Direction.B2A; }
            internal static readonly IsBackward Instance = new IsBackward();
        }
        [Serializable]
        internal sealed class AddMessage : OptimizedClosures.FSharpFunc<Godot.Color, string, Microsoft.FSharp.Core.Unit>
        {
            public VBoxContainer view;
            [DebuggerNonUserCode]
            internal AddMessage(VBoxContainer view0) { view = view0; }
            /// <summary>
            /// Each call appends a new Label at the bottom of the container with its own
            /// LabelSettings, so earlier messages keep their colors.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(Godot.Color color, string text) { Godot.Label label = new Godot.Label() { Text = text, LabelSettings = new Godot.LabelSettings() { FontColor = color } }; view.AddChild(label); return null; }
        }

        [Serializable]
        internal sealed class ButtonPressed : OptimizedClosures.FSharpFunc<Godot.BaseButton, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            public CompositeDisposable disposables;
            public FSharpFunc<CompositeDisposable, FSharpFunc<PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, FSharpFunc<ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, Node2D>>> makeView;
            public MessagesRecord<FSharpFunc<Godot.Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages;
            public Unit unit;
            [DebuggerNonUserCode]
            internal ButtonPressed(CompositeDisposable disposables0, FSharpFunc<CompositeDisposable, FSharpFunc<PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, FSharpFunc<ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, Node2D>>> makeView0, MessagesRecord<FSharpFunc<Godot.Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages0, Unit unit0) { disposables = disposables0; makeView = makeView0; messages = messages0; unit = unit0; }
            /// <summary>
            /// Kills the captured unit with the captured view factory and message sink through
            /// KillUnit.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(Godot.BaseButton sender, Microsoft.FSharp.Core.Unit unitVar1) { KillUnit(disposables, makeView, messages, unit); return null; }
        }

        [Serializable]
        internal sealed class OtherButtonPressed : OptimizedClosures.FSharpFunc<Godot.BaseButton, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            public CompositeDisposable disposables;
            public FSharpFunc<CompositeDisposable, FSharpFunc<PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, FSharpFunc<ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, Node2D>>> makeView;
            public MessagesRecord<FSharpFunc<Godot.Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages;
            public Unit unit;
            [DebuggerNonUserCode]
            internal OtherButtonPressed(CompositeDisposable disposables0, FSharpFunc<CompositeDisposable, FSharpFunc<PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, FSharpFunc<ModelRecord<Var<Direction>, Var<float>, Var<int>, Var<Vector2>, MVar<float>>, Node2D>>> makeView0, MessagesRecord<FSharpFunc<Godot.Color, FSharpFunc<string, Microsoft.FSharp.Core.Unit>>, VBoxContainer> messages0, Unit unit0) { disposables = disposables0; makeView = makeView0; messages = messages0; unit = unit0; }
            /// <summary>
            /// Runs KillUnit with this closure's own captured state, exactly as ButtonPressed does
            /// for its unit.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(Godot.BaseButton sender, Microsoft.FSharp.Core.Unit unitVar1) { KillUnit(disposables, makeView, messages, unit); return null; }
        }
    }
}
