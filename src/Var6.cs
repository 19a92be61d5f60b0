/*
 * Builds observable variables: each holds a current value in a shared ref cell and pushes every
 * newly set value through a Subject to subscribers. The Subject is added to the supplied
 * CompositeDisposable, so disposing that composite stops further updates. The overloads that take
 * an observable subscribe a setter to the source and return the variable behind a read-only
 * wrapper. New subscribers always receive the current value first, then later updates.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using FSharp.Control.Reactive;
using Microsoft.FSharp.Core;
namespace Chapter2;
using System.Reactive.Subjects;

public static class Var6
{
  public static Observable.MVar<T> CreateVar<T>(CompositeDisposable @this, T value)
  {
    FSharpRef<T> current = new FSharpRef<T>(value);
    Subject<T> output = new Subject<T>();
    
    // Registering the Subject here ties its lifetime to @this; once disposed, writes are dropped
    // and new subscribers are completed.
    @this.Add(output);
    
    return new MutableVar<T>(current, output);
  }

  public static Observable.Var<T> CreateVar<T>(CompositeDisposable @this, T value, IObservable<T> observable)
  {
    Observable.MVar<T> mvar = CreateVar(@this, value);
    FSharpFunc<T, Unit> setValue = new SetValueFunc<T>(mvar);
    
    @this.Add(ObservableModule.subscribe(setValue, observable));
    
    // The wrapper implements only Var, so callers cannot cast the result back to MVar and set it.
    return Observable.Var.paranoid(mvar);
  }

  public static Observable.Var<T> CreateVarFrom<T>(CompositeDisposable @this, IObservable<T> observable)
  {
    Observable.MVar<T> createVarFrom = Utils.CreateOrUpdate<T, Observable.MVar<T>>(@this, CreateVarFunc<T>.Instance, SetVarFunc<T>.Instance, observable);
    
    return Observable.Var.paranoid(createVarFrom);
  }

  /// <summary>
  /// A var that holds f of the source's value and follows the source.
  /// </summary>
  public static Observable.Var<U> MapVar<T, U>(CompositeDisposable @this, FSharpFunc<T, U> f, Observable.Var<T> source)
  {
    // Seeding with f of the current value gives the var a value before the mapped stream emits,
    // e.g. a source holding 3 with a doubling f starts at 6.
    return CreateVar(@this, f.Invoke(source.Value), ObservableModule.map(f, source));
  }

  [Serializable]
  internal sealed class MutableVar<T> : Observable.MVar<T>
  {
    public FSharpRef<T> value;

    public Subject<T> output;

    internal MutableVar(FSharpRef<T> value, Subject<T> output)
    {
      this.value = value;
      this.output = output;
    }

    T Observable.Var<T>.Value => this.value.contents;

    T Observable.MVar<T>.Value
    {
      set
      {
        // After disposal the write is skipped entirely, so the getter keeps returning the last
        // value set before disposal.
        if (output.IsDisposed) return;
        
        this.value.contents = value;
        
        output.OnNext(value);
      }
    }

    IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
    {
      // The current value is sent before the disposal check, so even a subscriber arriving after
      // disposal sees the final value before completion.
      observer.OnNext(this.value.contents);
      if ((this.output).IsDisposed)
      {
        observer.OnCompleted();
        // There is no live subscription to release, so an empty disposable is returned.
        return System.Reactive.Disposables.Disposable.Empty;
      }

      return ((IObservable<T>)this.output).Subscribe(observer);
    }
  }

  public static class Observable
  {
    public static class Var
    {
      public static Observable.Var<T> paranoid<T>(Observable.Var<T> @var)
      {
        return new ParanoidVar<T>(@var);
      }

      [Serializable]
      internal sealed class ParanoidVar<T> : IObservable<T>, Observable.Var<T>
      {
        public Observable.Var<T> @var;

        internal ParanoidVar(Observable.Var<T> @var)
        {
          this.@var = @var;
        }

        T Observable.Var<T>.Value => @var.Value;

        IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
        {
          return ((IObservable<T>)@var).Subscribe(observer);
        }
      }
    }

    public interface MVar<T> : Observable.Var<T>
    {
      T Value { set; }
    }

    public interface Var<T> : IObservable<T>
    {
      T Value { get; }
    }
  }

  [Serializable]
  internal sealed class SetValueFunc<T> : FSharpFunc<T, Unit>
  {
    public Observable.MVar<T> mvar;

    [DebuggerNonUserCode]
    internal SetValueFunc(Observable.MVar<T> mvar)
    {
        this.mvar = mvar;
    }

    public override Unit Invoke(T p)
    {
        this.mvar.Value = p;
        // F# represents the unit value as null at runtime.
        return null;
    }
  }

  [Serializable]
  internal sealed class CreateVarFunc<T> : OptimizedClosures.FSharpFunc<CompositeDisposable, T, Observable.MVar<T>>
  {
    [DebuggerNonUserCode]
    internal CreateVarFunc()
    {
    }

    public override Observable.MVar<T> Invoke(CompositeDisposable p, T value) => CreateVar(p, value);
    /// <summary>
    /// The closure captures no state, so one shared instance serves every call for a given T.
    /// </summary>
    internal static readonly CreateVarFunc<T> Instance = new CreateVarFunc<T>();
  }

  [Serializable]
  internal sealed class SetVarFunc<T> : OptimizedClosures.FSharpFunc<Observable.MVar<T>, T, Unit>
  {
    [DebuggerNonUserCode]
    internal SetVarFunc()
    {
    }

    public override Unit Invoke(Observable.MVar<T> p, T value)
    {
      (p).Value = value;

      return null;
    }

    /// <summary>
    /// Stateless like CreateVarFunc, so a single cached instance per T is reused.
    /// </summary>
    internal static readonly SetVarFunc<T> Instance = new SetVarFunc<T>();
  }
}
