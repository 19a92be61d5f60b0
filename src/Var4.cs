/*
 * Builds observable variables: a mutable var keeps its current value in a ref cell, pushes each
 * new value through a Subject, and sends new subscribers the current value first. MakeVar and
 * MapVar keep a var in step with another observable by subscribing a closure that assigns each
 * value. MakeVarFrom hands creation and update to Utils.CreateOrUpdate, using the CreateVar and
 * SetVar closures. Public results are wrapped so that callers can only read and subscribe. The
 * Subjects are added to the caller's CompositeDisposable, so disposing it makes later writes do
 * nothing.
 */
using FSharp.Control.Reactive;
namespace Chapter2;

using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Microsoft.FSharp.Core;

public static class Var4
{
    public static Observable.MVar<a> MakeMVar<a>(CompositeDisposable @this, a value)
    {
        var current = new FSharpRef<a>(value);
        Subject<a> output = new Subject<a>();
        // Tying the subject to the disposable is what lets the setter detect disposal and drop
        // later writes.
        @this.Add(output);
        return new MutableVar<a>(current,
            output);
    }

    public static Observable.Var<a> MakeVar<a>(CompositeDisposable @this, a value, IObservable<a> observable)
    {
        var mvar = MakeMVar(@this,
          value);

        FSharpFunc<a, Microsoft.FSharp.Core.Unit> subscribe = new AssignToVar<a>(mvar);

        // The source subscription goes into the same disposable, so values are copied in until
        // that is disposed.
        @this.Add(ObservableModule.subscribe(subscribe,
         observable));
        // The wrapper implements Var but not MVar, so a caller cannot cast it back to get the
        // setter.
        return Observable.Var.paranoid(mvar);
    }

    public static Observable.Var<a> MakeVarFrom<a>(CompositeDisposable @this, IObservable<a> observable)
    {
        Observable.MVar<a> mvar = Utils.CreateOrUpdate<a, Observable.MVar<a>>(@this,
          CreateVar<a>.Instance,
          SetVar<a>.Instance,
         observable);

        return Observable.Var.paranoid(mvar);
    }

    /// <summary>
    /// A var that holds f of the source's value and follows the source.
    /// </summary>
    public static Observable.Var<b> MapVar<a, b>(CompositeDisposable @this, FSharpFunc<a, b> f, Observable.Var<a> source)
    {
        // The first value comes straight from source.Value. If source replays its current value on
        // subscribe, as MutableVar does, f runs again on that value and the same result is
        // assigned once more.
        return MakeVar(@this, f.Invoke(source.Value), ObservableModule.map(f, source));
    }

    internal sealed class CreateVar<a> : OptimizedClosures.FSharpFunc<CompositeDisposable, a, Observable.MVar<a>>
    {
        internal static readonly CreateVar<a> Instance = new CreateVar<a>();

        public override Observable.MVar<a> Invoke(CompositeDisposable p, a value)
        {
            // Each call makes a separate var, with its own subject registered in p.
            return Var4.MakeMVar(p,
               value);
        }
    }

    internal sealed class SetVar<a> : OptimizedClosures.FSharpFunc<Observable.MVar<a>, a, Microsoft.FSharp.Core.Unit>
    {
        internal static readonly SetVar<a> Instance = new SetVar<a>();

        public override Microsoft.FSharp.Core.Unit Invoke(Observable.MVar<a> p, a value)
        {
            // The write goes through the MVar setter, so a var whose subject is disposed ignores
            // it.
            p.Value = value;
            // F# unit is represented as null.
            return null;
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Observable
    {
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class Var
        {
            public static Observable.Var<a> paranoid<a>(Observable.Var<a> var)
            {
                return new ParanoidVar<a>(var);
            }

            [Serializable]
            internal sealed class ParanoidVar<a> : IObservable<a>, Observable.Var<a>
            {
                public Observable.Var<a> var;

                internal ParanoidVar(Observable.Var<a> var)
                {
                    this.var = var;
                }

                a Observable.Var<a>.Value
                {
                    // Reads and subscriptions are forwarded to the wrapped var, so the wrapper
                    // shows its live value.
                    get { return var.Value; }
                }

                IDisposable IObservable<a>.Subscribe(IObserver<a> observer)
                {
                    return var.Subscribe(observer);
                }
            }

        }
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public interface MVar<a> : Var<a>
        {
            /// <summary>
            /// Redeclares Value with only a setter. MutableVar implements the getter and the setter
            /// as two separate explicit members.
            /// </summary>
            new a Value { set; }
        }

        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public interface Var<a> : IObservable<a>
        {
            a Value { get; }
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class MutableVar<a> : Observable.MVar<a>
    {
        public FSharpRef<a> value;
        public Subject<a> output;

        internal MutableVar(FSharpRef<a> value, Subject<a> output)
        {
            this.value = value;
            this.output = output;
        }

        a Observable.Var<a>.Value
        {
            get { return this.value.contents; }
        }

        a Observable.MVar<a>.Value
        {
            set
            {
                // After disposal, both the stored value and the notification are skipped, so Value
                // keeps the last value written before disposal.
                if (this.output.IsDisposed)
                {
                    return;
                }

                this.value.contents = value;
                this.output.OnNext(value);
            }
        }

        IDisposable IObservable<a>.Subscribe(IObserver<a> observer)
        {
            // The current value is replayed before the observer joins the subject. For example, a
            // var holding 5 gives a new observer 5 at once, then each later assignment.
            observer.OnNext(this.value.contents);
            return this.output.Subscribe(observer);
        }
    }

    [Serializable]
    internal sealed class AssignToVar<a> : FSharpFunc<a, Microsoft.FSharp.Core.Unit>
    {
        public Observable.MVar<a> mvar;

        [DebuggerNonUserCode]
        internal AssignToVar(Observable.MVar<a> mvar)
        {
            this.mvar = mvar;
        }

        public override Microsoft.FSharp.Core.Unit Invoke(a p)
        {
            // Each source value goes through the setter, so it is stored and also pushed to
            // subscribers.
            this.mvar.Value = p;
            return null;
        }
    }
}
