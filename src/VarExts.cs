using System;
using System.Reactive.Disposables;
using Microsoft.FSharp.Core;

namespace Chapter2;

public static class VarExts
{
    public static class Var1
    {
        /// <summary>
        /// A var over the observable's values. The observable must emit during Subscribe, as a
        /// var does; its first value creates the var and the later ones set it.
        /// </summary>
        public static Chapter2.Var1.Observable.Var<T> @var<T>(CompositeDisposable @this, IObservable<T> observable)
        {
            Chapter2.Var1.Observable.MVar<T> mvar = Utils.CreateOrUpdate<T, Chapter2.Var1.Observable.MVar<T>>(
                @this,
                FuncConvert.FromFunc((CompositeDisposable p, T value) => Chapter2.Var1.MakeMVar(p, value)),
                FuncConvert.FromAction<Chapter2.Var1.Observable.MVar<T>, T>((p, value) => p.Value = value),
                observable);
            return Chapter2.Var1.Observable.Var.paranoid(mvar);
        }
    }
}
