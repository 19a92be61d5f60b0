using System;
using System.Reactive.Disposables;
using FSharp.Control.Reactive;
using Microsoft.FSharp.Core;

namespace Chapter2
{
    using System.Reactive.Subjects;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Var8
    {
        /// <summary>
        /// Declares a mvar with the provided initial value, which is cleaned up with the set.
        /// </summary>
        public static Observable.MVar<a> MakeMVar<a>(CompositeDisposable @this, a value)
        {
            FSharpRef<a> rv = new FSharpRef<a>(value);
            var output = new Subject<a>();
            // Cleanup completes every subscriber before disposing the subject; the order matters
            // because a disposed subject cannot send OnCompleted.
            @this.Add(DisposableModule.create(FuncConvert.FromAction(() =>
            {
                output.OnCompleted();
                output.Dispose();
            })));
            return new MVarImpl<a>(rv, output);
        }

        private class MVarImpl<a> : Observable.MVar<a>
        {
            public FSharpRef<a> value;
            public Subject<a> output;

            public MVarImpl(FSharpRef<a> value, Subject<a> output)
            {
                this.value = value;
                this.output = output;
            }

            a Observable.Var<a>.Value
            {
                get { return value.contents; }
            }

            a Observable.MVar<a>.Value
            {
                set
                {
                    // Writes after cleanup are ignored: the stored value stays as it was and
                    // nothing is sent, because the subject can no longer emit once disposed.
                    if(output.IsDisposed) return;
                    
                    // The value is stored before OnNext, so an observer reading Value during the
                    // notification sees the new value.
                    this.value.contents = value;
                    output.OnNext(value);
                }
            }

            IDisposable IObservable<a>.Subscribe(IObserver<a> observer)
            {
                // Every subscriber gets the current value first, even after cleanup, so late
                // subscribers still see the last value before completion.
                observer.OnNext(value.contents);
                if (output.IsDisposed)
                {
                    // After cleanup there is nothing to join, so the observer is completed at once
                    // and handed an empty disposable.
                    observer.OnCompleted();
                    return System.Reactive.Disposables.Disposable.Empty;
                }
                return output.Subscribe(observer);
            }
        }

        /// <summary>
        /// Declares a var that starts with value and then takes each value that observable emits.
        /// </summary>
        /// <typeparam name="a">The type that can be observed</typeparam>
        /// <param name="this">The set that cleans the var up</param>
        /// <param name="value">Initial value for the var, before the first event from observable</param>
        /// <param name="observable">Each of its values is set on the var.</param>
        /// <returns>A read-only var</returns>
        public static Observable.Var<a> MakeVar<a>(CompositeDisposable @this, a value, IObservable<a> observable)
        {
            Observable.MVar<a> var = MakeMVar(@this, value);

            FSharpFunc<a, Unit> next = FuncConvert.FromFunc<a, Unit>(p => {
                var.Value = p;
                // FSharp.Core represents Unit as null.
                return null;
            });
            // The feed is registered in the same CompositeDisposable, so cleanup also stops it.
            // Any value it still delivers after the cell's cleanup is dropped by the setter's
            // guard.
            @this.Add(ObservableModule.subscribe(next, observable));
            // The result is wrapped so callers cannot cast it back to MVar and write to it.
            return Observable.Var.paranoid(var);
        }

        public static Observable.Var<a> MakeVarFrom<a>(CompositeDisposable @this, IObservable<a> observable)
        {
            Observable.MVar<a> mvar = Utils.CreateOrUpdate<a, Observable.MVar<a>>(
                @this,
                FuncConvert.FromFunc((CompositeDisposable p, a value) => MakeMVar(p, value)),
                FuncConvert.FromAction<Observable.MVar<a>, a>((p, value) => p.Value = value),
                observable
            );
            return Observable.Var.paranoid(mvar);
        }

        /// <summary>
        /// Declares a var that holds f of the source's value and follows the source.
        /// </summary>
        public static Observable.Var<b> MapVar<a, b>(CompositeDisposable @this, FSharpFunc<a, b> f, Observable.Var<a> source)
        {
            return MakeVar(@this, f.Invoke(source.Value), ObservableModule.map(f, source));
        }

        #region "Interface"
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class Observable
        {
            [CompilationMapping(SourceConstructFlags.Module)]
            public static class Var
            {
                /// <summary>
                /// Returns a var which cannot be accessed through its interface or tryDownCast.
                /// </summary>
                /// <typeparam name="a">The type that can be observed</typeparam>
                public static Observable.Var<a> paranoid<a>(Observable.Var<a> var)
                {
                    // The wrapper only forwards reads and subscriptions, so the writable cell
                    // behind it is not reachable from the returned object.
                    return new ParanoidVar<a>(var);
                }

                private class ParanoidVar<a> : IObservable<a>, Observable.Var<a>
                {
                    public Observable.Var<a> var;

                    public ParanoidVar(Observable.Var<a> var)
                    {
                        this.var = var;
                    }

                    a Observable.Var<a>.Value
                    {
                        get { return var.Value; }
                    }

                    IDisposable IObservable<a>.Subscribe(IObserver<a> observer)
                    {
                        return var.Subscribe(observer);
                    }
                }
            }

            /// <summary>
            /// Represents an observable cell. Can be observed, can also be mutated
            /// except when it has been coerced as an <see cref="Observable.Var{a}"/>.
            /// 
            /// Use the <see cref="MVar{a}.Value"/> setter to set the value. The new value will
            /// be given to all observers, as in the <see cref="System.Reactive.Subjects.Subject{T}">Subject&lt;t&gt;</see> implementation.
            /// This means that calling .Value on an <see cref="MVar{a}"/> is extremely similar to
            /// calling OnNext on a <see cref="System.Reactive.Subjects.Subject{T}">Subject&lt;t&gt;</see>.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.ObjectType)]
            public interface MVar<a> : Observable.Var<a>
            {
                [CompilationMapping(SourceConstructFlags.Value)]
                new a Value { set; }
            }

            /// <summary>
            /// Represents a var. This is a cell that can be observed. You might as well 
            /// think of it as an immutable cell.
            /// 
            /// Use <see cref="MVar{a}"/> to make the cells mutable.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.ObjectType)]
            public interface Var<a> : IObservable<a>
            {
                [CompilationMapping(SourceConstructFlags.Value)]
                a Value { get; }
            }
        }
        #endregion
    }
}
