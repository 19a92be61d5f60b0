/*
 * Gathers reactive helpers and shortcuts to game data. Emit, Hide and AsObservable wrap Rx basics.
 * Bind and CreateOrUpdate tie a subscription to a CompositeDisposable, so disposing that group
 * ends it, and Disabled turns disposal of a group into disabling a button. The remaining
 * properties forward to shared data in Startup.Utils, and LoadFolk builds a folk record from two
 * texture uids.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Godot;
using Microsoft.FSharp.Core;

namespace Chapter2 {

    public static partial class Utils {

        public static void Emit<T>(this IObserver<T> _this, T ev) {
            _this.OnNext(ev);
        }

        /// <summary>
        /// Returns a new observable that forwards each subscription to a, so callers cannot cast
        /// the result back to the underlying subject.
        /// </summary>
        public static IObservable<T> Hide<T>(this IObservable<T> a) {
            return Observable.Create<T>(observer => a.Subscribe(observer));
        }

        public static IObservable<T> AsObservable<T>(this Subject<T> a) {
            return a.Hide();
        }

        /// <summary>
        /// Nothing is subscribed until the binding's ConsumeSetter is invoked, and each invocation
        /// adds a new subscription to _this. DistinctUntilChanged drops repeats of the previous
        /// value, so a source emitting true, true, false calls the setter with true and then false.
        /// </summary>
        public static Binding.Main<T> Bind<T>(this CompositeDisposable _this, IObservable<T> source) {
            return new Binding.Main<T>(FuncConvert.FromAction<FSharpFunc<T, Unit>>(consume => {
                var source1 = source.DistinctUntilChanged();
                _this.Add(
                    FSharp.Control.Reactive.ObservableModule.subscribe(consume, source1));
            }));
        }

        /// <summary>
        /// Registers an action instead of changing the button now: the button becomes disabled only
        /// when value is disposed.
        /// </summary>
        public static void Disabled(this BaseButton _this, CompositeDisposable value)
        => value.Add(FSharp.Control.Reactive.DisposableModule.create(
            FuncConvert.FromAction(() => {
                _this.Disabled = true;
            })
        ));

        public static BandsRecord<BandRecord<PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>, PropsRecord<ImageTexture, string, LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine>, string, string, StylesRecord<Spritesheet, Spritesheet>>>> MiniFolks
        => Startup.Utils.MiniFolks;

        internal static LinesRecord<SpritesheetLine, SpritesheetLine, SpritesheetLine> FolkLines => Startup.Utils.SpritesheetLines;

        internal static FSharpRef<int> FolkCounter => Startup.Utils.Counter;

        internal static SpritesheetLine FirstLine => Startup.Utils.LineFour;

        internal static SpritesheetLine SecondLine => Startup.Utils.LineSix;

        internal static FolkRecord<ImageTexture, string, string, string, StylesRecord<Spritesheet, Spritesheet>> FirstFolk => Startup.Utils.Goodspeed;

        internal static FolkRecord<ImageTexture, string, string, string, StylesRecord<Spritesheet, Spritesheet>> SecondFolk => Startup.Utils.Mason;

        /// <summary>
        /// A folk before its lines: the outlined and ghost sheets, 6 columns and 3 rows each, loaded
        /// by uid, and an icon made from the outlined sheet.
        /// </summary>
        internal static FolkRecord<ImageTexture, TLastWords, TName, TNickname, StylesRecord<Spritesheet, Spritesheet>> LoadFolk<TName, TNickname, TLastWords>(TName name, TNickname nickname, TLastWords lastWords, string outlinedUid, string ghostUid) {
            var outlined = new Spritesheet(GD.Load<Texture2D>(outlinedUid), 3, 6);
            var ghost = new Spritesheet(GD.Load<Texture2D>(ghostUid), 3, 6);
            // FolkRecord takes icon, last words, name, nickname and styles in that order, unlike
            // the method's parameter order; StylesRecord gets the ghost sheet before the outlined
            // one.
            return new FolkRecord<ImageTexture, TLastWords, TName, TNickname, StylesRecord<Spritesheet, Spritesheet>>(
                ImageTexture.CreateFromImage(outlined.Texture.GetImage()), lastWords, name, nickname, new StylesRecord<Spritesheet, Spritesheet>(ghost, outlined));
        }

        /// <summary>
        /// The first value runs create with the group that Signals.ChildDisposables returns for
        /// _this, and stores the result together with a way to dispose that group. Each later value
        /// calls update on the stored result, and an error or completion disposes the group. The
        /// result is read right after subscribing, so the observable must emit during Subscribe, as
        /// a BehaviorSubject does, or GetState throws InvalidOperationException.
        /// </summary>
        public static TResult CreateOrUpdate<TValue, TResult>(this CompositeDisposable _this, FSharpFunc<CompositeDisposable, FSharpFunc<TValue, TResult>> create, FSharpFunc<TResult, FSharpFunc<TValue, Unit>> update, IObservable<TValue> observable) {
            // Null stands for None in FSharpOption, so the state stays empty until the first value
            // arrives.
            var state = new FSharpRef<FSharpOption<CreatedRecord<FSharpFunc<Unit, Unit>, TResult>>>(null);
            _this.Add(
                observable.Subscribe(
                    System.Reactive.Observer.Create<TValue>(
                        (value) => {
                            var data = state.contents;
                            if (data == null) {
                                var local = Signals.ChildDisposables(_this);
                                state.contents = FSharpOption<CreatedRecord<FSharpFunc<Unit, Unit>, TResult>>.Some(new CreatedRecord<FSharpFunc<Unit, Unit>, TResult>(
                                    FuncConvert.FromAction(() => local.Dispose()), FSharpFunc<CompositeDisposable, TValue>.InvokeFast(create, local, value)
                                ));
                                return;
                            }
                            FSharpFunc<TResult, TValue>.InvokeFast(update, data.Value.Result, value);
                        },
                        (exn) => Utils.GetState(state).Dispose.Invoke(null),
                        () => Utils.GetState(state).Dispose.Invoke(null)
                    )
                )
            );
            return Utils.GetState(state).Result;
        }

        /// <summary>
        /// Returns the stored record, or throws InvalidOperationException when no value has arrived
        /// yet; an error or completion before any value therefore throws from inside the observer.
        /// </summary>
        internal static CreatedRecord<FSharpFunc<Unit, Unit>, T> GetState<T>(FSharpRef<FSharpOption<CreatedRecord<FSharpFunc<Unit, Unit>, T>>> state) {
            var data = state.contents;
            if (data != null) {
                return data.Value;
            }
            throw new InvalidOperationException("IObservable was empty!");
        }
    }
}
