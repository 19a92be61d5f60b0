/*
 * Builds observable variables whose notifications run on Rx subjects tied to the lifetime of a
 * CompositeDisposable group. Each Make call creates a Subject and registers a closure in the group
 * that completes and disposes it; a guarding wrapper then turns later calls into no-ops. Mutable
 * vars keep their current value in an FSharpRef, replay it to each new subscriber and push every
 * set through the subject, while properties drop sets equal to the current value. Read-only vars
 * and properties fed by an observable subscribe a setter to the source, add that subscription to
 * the group, and are returned behind a wrapper that hides the setter.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FSharp.Control.Reactive;
using Microsoft.FSharp.Core;

namespace Chapter2;
using System.Reactive.Subjects;

public static partial class Var9 {

    //////////////
    /* Observable variables */

    public static ISubject<a> MakeSubject<a>(CompositeDisposable self) {
        var inner = new Subject<a>();
        // Disposing the group runs CompleteSubject, so subscribers get OnCompleted and the subject
        // is disposed together with everything else the group owns.
        self.Add(DisposableModule.create(new CompleteSubject<a>(inner)));
        // Callers only ever see the SafeSubject, so pushing after the group is disposed is
        // silently dropped instead of reaching a disposed Subject.
        return new SafeSubject<a>() { inner = inner };
    }

    public static global::Chapter2.Var9.Observable.MVar<a> MakeMVar<a>(CompositeDisposable self, a value) {
        // The FSharpRef is the single store for the current value, read by the getter and by
        // Subscribe's replay.
        var valueMutable = new FSharpRef<a>(value);
        var output = MakeSubject<a>(self);
        return new Chapter2.Var9.MutableVar<a>() { self = self, value = valueMutable, output = output };
    }

    public static global::Chapter2.Var9.Observable.Var<a> MakeVar<a>(CompositeDisposable self, a value, IObservable<a> observable) {
        global::Chapter2.Var9.Observable.MVar<a> output = MakeMVar<a>(self, value);
        FSharpFunc<a, Unit> func = new Chapter2.Var9.SetVarValue<a>(output);
        // The source subscription is owned by the group, so disposing the group also stops the
        // source from writing. The var exists with its initial value before subscribing, so a
        // source that emits on subscribe overwrites that value at once.
        self.Add(ObservableModule.subscribe<a>(func, observable));
        // ParanoidVar does not implement MVar, so the returned object cannot be cast back to reach
        // the setter.
        return global::Chapter2.Var9.Observable.Var.paranoid(output);
    }

    public static global::Chapter2.Var9.Observable.Var<a> MakeVarFrom<a>(CompositeDisposable self, IObservable<a> observable) {
        // Gives Utils.CreateOrUpdate the group plus the create and assign functions for a Var.
        global::Chapter2.Var9.Observable.MVar<a> output = Utils.CreateOrUpdate<a, global::Chapter2.Var9.Observable.MVar<a>>(self, Chapter2.Var9.CreateVar<a>.Instance, Chapter2.Var9.AssignVar<a>.Instance, observable);
        return global::Chapter2.Var9.Observable.Var.paranoid(output);
    }

    public static global::Chapter2.Var9.Observable.MProperty<a> MakeMProperty<a>(CompositeDisposable self, a value) {
        var valueMutable = new FSharpRef<a>(value);
        var output = MakeSubject<a>(self);
        return new Chapter2.Var9.MutableProperty<a>() { self = self, value = valueMutable, output = output };
    }

    public static global::Chapter2.Var9.Observable.Property<a> MakeProperty<a>(CompositeDisposable self, a value, IObservable<a> observable) {
        global::Chapter2.Var9.Observable.MProperty<a> output = MakeMProperty<a>(self, value);
        FSharpFunc<a, Unit> func = new Chapter2.Var9.SetPropertyValue<a>(output);
        self.Add(ObservableModule.subscribe<a>(func, observable));
        return global::Chapter2.Var9.Observable.Property.paranoid(output);
    }

    public static global::Chapter2.Var9.Observable.Property<a> MakePropertyFrom<a>(CompositeDisposable self, IObservable<a> observable) {
        // Gives Utils.CreateOrUpdate the group plus the create and assign functions for a Property.
        global::Chapter2.Var9.Observable.MProperty<a> output = Utils.CreateOrUpdate<a, global::Chapter2.Var9.Observable.MProperty<a>>(self, Chapter2.Var9.CreateProperty<a>.Instance, Chapter2.Var9.AssignProperty<a>.Instance, observable);
        return global::Chapter2.Var9.Observable.Property.paranoid(output);
    }

    /* Vars and properties that hold f of the source's value and follow the source */

    public static global::Chapter2.Var9.Observable.Var<b> MapVar<a, b>(CompositeDisposable self, FSharpFunc<a, b> f, global::Chapter2.Var9.Observable.Var<a> source) {
        // The initial value is f of the source's current value. When the source replays its value
        // on subscribe, as the mutable vars here do, f runs a second time and the same result is
        // written again, before any subscriber exists.
        return MakeVar<b>(self, f.Invoke(source.Value), ObservableModule.map(f, source));
    }

    public static global::Chapter2.Var9.Observable.Property<b> MapProperty<a, b>(CompositeDisposable self, FSharpFunc<a, b> f, global::Chapter2.Var9.Observable.Var<a> source) {
        // The result is a property, so consecutive results of f that compare equal are not
        // re-emitted even when the source var emits them.
        return MakeProperty<b>(self, f.Invoke(source.Value), ObservableModule.map(f, source));
    }

    public static partial class Observable {

        //////////////
        /* Observable variables */

        public interface MVar<a> : global::Chapter2.Var9.Observable.Var<a> {
            /// <summary>
            /// Only the setter is declared; the getter comes from Var, so an MVar is both readable
            /// and writable.
            /// </summary>
            a Value { set; }
        }

        /* Unsafe read-only view of writable variables */
        public interface Var<a> : IObservable<a> {
            a Value { get; }
        }

        /* Vars that notify only when the value changes */
        public interface Property<a> : global::Chapter2.Var9.Observable.Var<a> {
        }

        /// <summary>
        /// Value's getter and setter come from different parents, so implementations supply the
        /// setter explicitly as MVar&lt;a&gt;.Value.
        /// </summary>
        public interface MProperty<a> : global::Chapter2.Var9.Observable.Property<a>, global::Chapter2.Var9.Observable.MVar<a> {
        }

        public static class Property {
            public static global::Chapter2.Var9.Observable.Property<a> paranoid<a>(global::Chapter2.Var9.Observable.Property<a> property) {
                // Forwards reads and subscriptions only, exposing nothing beyond the Property
                // interface.
                return new ParanoidProperty<a>() { property = property };
            }
        }

        public static class Var {
            public static global::Chapter2.Var9.Observable.Var<a> paranoid<a>(global::Chapter2.Var9.Observable.Var<a> var) {
                return new ParanoidVar<a>() { var = var };
            }
        }
    }

    [Serializable]
    internal sealed class CompleteSubject<a> : FSharpFunc<Unit, Unit> {
        public Subject<a> inner;

        internal CompleteSubject(Subject<a> inner) {
            this.inner = inner;
        }

        /// <summary>
        /// Called by the group when it is disposed. The IsDisposed check makes a second run do
        /// nothing, and OnCompleted comes before Dispose because a disposed Subject can no longer
        /// notify.
        /// </summary>
        public override Unit Invoke(Unit unitVar0) {
            if (inner.IsDisposed) {
                return null;
            } else {
                inner.OnCompleted();
                inner.Dispose();
                return null;
            }
        }
    }

    [Serializable]
    internal sealed class SafeSubject<a> : ISubject<a> {
        public Subject<a> inner;

        public void OnCompleted() {
            // Rx's Subject throws ObjectDisposedException once disposed, so each forwarding call
            // checks first and drops the call when disposed.
            if (!inner.IsDisposed) {
                inner.OnCompleted();
            }
        }

        public void OnError(Exception error) {
            if (!inner.IsDisposed) {
                inner.OnError(error);
            }
        }

        public void OnNext(a value) {
            if (!inner.IsDisposed) {
                inner.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<a> observer) {
            // A subscriber that arrives after disposal is completed immediately and gets an empty
            // disposable, matching what earlier subscribers saw at disposal.
            if (inner.IsDisposed) {
                observer.OnCompleted();
                return System.Reactive.Disposables.Disposable.Empty;
            }
            return inner.Subscribe(observer);
        }
    }

    [Serializable]
    internal sealed class MutableVar<a> : global::Chapter2.Var9.Observable.MVar<a> {
        public CompositeDisposable self;
        public FSharpRef<a> value;
        public ISubject<a> output;

        public a Value {
            get {
                return value.Value;
            }
        }

        public IDisposable Subscribe(IObserver<a> observer) {
            // Replays the current value before joining the live stream. With value 5, a new
            // observer that later sees a set to 7 receives 5 then 7.
            observer.OnNext(value.Value);
            return output.Subscribe(observer);
        }

        a Chapter2.Var9.Observable.MVar<a>.Value {
            set {
                // Once the group is disposed, sets are ignored and the stored value stays frozen
                // at its last value.
                if (!this.self.IsDisposed) {
                    this.value.Value = value;
                    output.OnNext(value);
                }
            }
        }
    }

    [Serializable]
    internal sealed class SetVarValue<a> : FSharpFunc<a, Unit> {
        public global::Chapter2.Var9.Observable.MVar<a> output;

        internal SetVarValue(global::Chapter2.Var9.Observable.MVar<a> output) {
            this.output = output;
        }

        public override Unit Invoke(a p) {
            // Adapts the MVar setter to an F# function so ObservableModule.subscribe can feed
            // source values into the var.
            output.Value = p;
            return null;
        }
    }

    [Serializable]
    internal sealed class CreateVar<a> : OptimizedClosures.FSharpFunc<CompositeDisposable, a, global::Chapter2.Var9.Observable.MVar<a>> {
        /// <summary>
        /// Lets Utils.CreateOrUpdate build a writable var from a group and a first value; the
        /// shared Instance avoids allocating per call.
        /// </summary>
        public override global::Chapter2.Var9.Observable.MVar<a> Invoke(CompositeDisposable p, a value) {
            return MakeMVar<a>(p, value);
        }

        internal static readonly CreateVar<a> Instance = new CreateVar<a>();
    }

    [Serializable]
    internal sealed class AssignVar<a> : OptimizedClosures.FSharpFunc<global::Chapter2.Var9.Observable.MVar<a>, a, Unit> {
        public override Unit Invoke(global::Chapter2.Var9.Observable.MVar<a> p, a value) {
            // Used by Utils.CreateOrUpdate to push later values into the var it created.
            p.Value = value;
            return null;
        }

        internal static readonly AssignVar<a> Instance = new AssignVar<a>();
    }

    [Serializable]
    internal sealed class ParanoidProperty<a> : global::Chapter2.Var9.Observable.Property<a> {
        public global::Chapter2.Var9.Observable.Property<a> property;

        a Chapter2.Var9.Observable.Var<a>.Value {
            get {
                // The explicit implementation means the value is only reachable through the
                // interface, the type MakeProperty returns.
                return ((global::Chapter2.Var9.Observable.Var<a>)property).Value;
            }
        }

        IDisposable IObservable<a>.Subscribe(IObserver<a> observer) {
            return ((IObservable<a>)property).Subscribe(observer);
        }
    }

    [Serializable]
    internal sealed class ParanoidVar<a> : IObservable<a>, global::Chapter2.Var9.Observable.Var<a> {
        public global::Chapter2.Var9.Observable.Var<a> var;

        public IDisposable Subscribe(IObserver<a> observer) {
            return ((IObservable<a>)var).Subscribe(observer);
        }

        public a Value {
            get {
                return var.Value;
            }
        }
    }

    [Serializable]
    internal sealed class MutableProperty<a> : global::Chapter2.Var9.Observable.MProperty<a> {
        public CompositeDisposable self;
        public FSharpRef<a> value;
        public ISubject<a> output;

        public a Value {
            get {
                return value.Value;
            }
        }

        public IDisposable Subscribe(IObserver<a> observer) {
            // Same replay-then-subscribe order as MutableVar, so a subscriber receives the current
            // value even if it never changes again.
            observer.OnNext(value.Value);
            return output.Subscribe(observer);
        }

        a Chapter2.Var9.Observable.MVar<a>.Value {
            set {
                if (!this.self.IsDisposed) {
                    a priorValue = this.value.Value;
                    // Uses F# generic equality, which is structural for F# records and unions.
                    // With stored value 3, setting 3 changes nothing and emits nothing; setting 4
                    // stores 4 and emits it.
                    if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<a>(priorValue, value)) {
                        this.value.Value = value;
                        output.OnNext(value);
                    }
                }
            }
        }
    }

    [Serializable]
    internal sealed class SetPropertyValue<a> : FSharpFunc<a, Unit> {
        public global::Chapter2.Var9.Observable.MProperty<a> output;

        internal SetPropertyValue(global::Chapter2.Var9.Observable.MProperty<a> output) {
            this.output = output;
        }

        /// <summary>
        /// Goes through the MVar setter so source values get the property's equality filter and
        /// disposal check.
        /// </summary>
        public override Unit Invoke(a p) {
            ((global::Chapter2.Var9.Observable.MVar<a>)output).Value = p;
            return null;
        }
    }

    [Serializable]
    internal sealed class CreateProperty<a> : OptimizedClosures.FSharpFunc<CompositeDisposable, a, global::Chapter2.Var9.Observable.MProperty<a>> {
        /// <summary>
        /// Creation function for property-backed CreateOrUpdate calls, returning an MProperty so
        /// later assignments are filtered by equality.
        /// </summary>
        public override global::Chapter2.Var9.Observable.MProperty<a> Invoke(CompositeDisposable p, a value) {
            return MakeMProperty<a>(p, value);
        }

        internal static readonly CreateProperty<a> Instance = new CreateProperty<a>();
    }

    [Serializable]
    internal sealed class AssignProperty<a> : OptimizedClosures.FSharpFunc<global::Chapter2.Var9.Observable.MProperty<a>, a, Unit> {
        /// <summary>
        /// The cast is needed because the setter is only declared on MVar and implemented
        /// explicitly in MutableProperty.
        /// </summary>
        public override Unit Invoke(global::Chapter2.Var9.Observable.MProperty<a> p, a value) {
            ((global::Chapter2.Var9.Observable.MVar<a>)p).Value = value;
            return null;
        }

        internal static readonly AssignProperty<a> Instance = new AssignProperty<a>();
    }
}
