using System;
using Godot;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Chapter2 {

    public static partial class Utils {
        [Serializable()]
        public partial class Margin {
            internal int top;
            internal int right;
            internal int left;
            internal int bottom;

            /// <summary>
            /// The same margin on all four sides.
            /// </summary>
            public Margin(int all) {
                this.top = all;
                this.right = all;
                this.left = all;
                this.bottom = all;
            }

            /// <summary>
            /// Writes the four sides as theme constant overrides on the container.
            /// </summary>
            public void Apply(global::Godot.MarginContainer container) {
                var parameters = new Tuple<string, int>[]
                {
                   Tuple.Create("margin_left", this.left),
                   Tuple.Create("margin_top", this.top),
                   Tuple.Create("margin_right", this.right),
                   Tuple.Create("margin_bottom", this.bottom),
                };
                SeqModule.Iterate(FuncConvert.FromAction<Tuple<string, int>>((tupledArg) =>
                {
                    var exp0 = tupledArg.Item1;
                    var exp1 = tupledArg.Item2;
                    container.AddThemeConstantOverride(exp0, exp1);
                }), ListModule.OfArray(parameters));
            }

            /// <summary>
            /// Returns a new container on each call.
            /// </summary>
            public global::Godot.MarginContainer AsContainer() =>
                new Func<global::Godot.MarginContainer>(() =>
                {
                    var margin_ = new global::Godot.MarginContainer();
                    this.Apply(margin_);
                    return margin_;
                })();

            /// <summary>
            /// The new container becomes child's parent, so child must not already have one.
            /// </summary>
            public global::Godot.MarginContainer Wrap(global::Godot.Node child) =>
                new Func<global::Godot.MarginContainer>(() =>
                {
                    var margin_ = this.AsContainer();
                    margin_.AddChild(child, false, global::Godot.Node.InternalMode.Disabled);
                    return margin_;
                })();
        }
    }
}
