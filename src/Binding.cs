/*
 * Main wraps one function that takes a setter for a Value and arranges for values to reach it.
 * Bind in Utils builds such a wrapper from an observable. The extension methods in Utils.Bindings
 * hand it a setter for one node property, and that call is the moment the subscription starts.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Chapter2 {

    public static partial class Utils {

        public static class Binding {
            [Serializable()]
            public sealed class Main<Value> {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FSharpFunc<FSharpFunc<Value, Unit>, Unit> consumeSetter;

                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public FSharpFunc<FSharpFunc<Value, Unit>, Unit> ConsumeSetter => this.consumeSetter;

                [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Main<>))]
                public Main(FSharpFunc<FSharpFunc<Value, Unit>, Unit> consumeSetter) {
                    this.consumeSetter = consumeSetter;
                }

                public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Main<Value>, string>>(new PrintfFormat<FSharpFunc<Main<Value>, string>, Unit, string, string, Main<Value>>("%+A")).Invoke(this);
            }
        }
    }
}
