/*
 * Reactive variables over Rx BehaviorSubject: an MVar can be read, written and observed, a Var
 * only read and observed. MakeVar and MapVar create a writable var, feed it from an observable,
 * then hand it out behind a read-only wrapper. Every subject and subscription is added to the
 * given disposal group.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Chapter2;

public static partial class Var1
{
    public static partial class Observable
    {
        public static partial class Var
        {
            /// <summary>
            /// Hides the setter of a writable var so callers can only read and subscribe.
            /// </summary>
            public static Observable.Var<T> paranoid<T>(Observable.Var<T> var)
            {
                return new ParanoidVar<T>(var);
            }

            internal sealed partial class ParanoidVar<T> : IObservable<T>, Observable.Var<T>
            {
                public Observable.Var<T> var;

                internal ParanoidVar(Observable.Var<T> var)
                {
                    this.var = var;
                }

                T Observable.Var<T>.Value => var.Value;

                IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
                {
                    return var.Subscribe(observer);
                }
            }
        }

        public interface Var<T> : IObservable<T>
        {
            T Value { get; }
        }

        public interface MVar<T> : Var<T>
        {
            /// <summary>
            /// Redeclared set-only, so reading through an MVar needs a cast to Var.
            /// </summary>
            new T Value { set; }
        }
    }

    public static Observable.MVar<T> MakeMVar<T>(CompositeDisposable @this, T value)
    {
        // A BehaviorSubject gives each new subscriber the current value at once.
        var v = new BehaviorSubject<T>(value);

        @this.Add(v);

        return new SubjectMVar<T>(v);
    }

    public static Observable.Var<T> MakeVar<T>(CompositeDisposable @this, T value, IObservable<T> observable)
    {
        var v = MakeMVar(@this, value);

        @this.Add(observable.Subscribe(p => v.Value = p));

        return Observable.Var.paranoid(v);
    }

    /// <summary>
    /// A var that holds f of the source's value and follows the source.
    /// </summary>
    public static Observable.Var<U> MapVar<T, U>(CompositeDisposable @this, Microsoft.FSharp.Core.FSharpFunc<T, U> f, Observable.Var<T> source)
    {
        // The first value is computed eagerly from source.Value; a source that replays on
        // subscribe, as MakeMVar vars do, pushes it again.
        return MakeVar(@this, f.Invoke(source.Value), FSharp.Control.Reactive.ObservableModule.map(f, source));
    }

    internal sealed partial class SubjectMVar<T> : Observable.MVar<T>
    {
        public BehaviorSubject<T> output;

        internal SubjectMVar(BehaviorSubject<T> output)
        {
            this.output = output;
        }

        T Observable.Var<T>.Value => output.Value;

        /// <summary>
        /// Writes go through OnNext, so subscribers see every set, even one that repeats the
        /// current value.
        /// </summary>
        T Observable.MVar<T>.Value { set => output.OnNext(value); }

        IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
        {
            return output.Subscribe(observer);
        }
    }
}
