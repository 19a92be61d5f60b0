/*
 * Margin stores a padding for each side and turns it into a Godot MarginContainer. Apply writes
 * the four values as theme constant overrides on an existing container, and AsContainer applies
 * them to a fresh one. Wrap goes one step further and places a child inside that container, so any
 * node can be padded in one expression, as BottomPanel does with its box.
 */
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

            public void Apply(global::Godot.MarginContainer container) {
                var parameters = new Tuple<string, int>[]
                {
                   Tuple.Create("marginleft", this.left),
                   Tuple.Create("margintop", this.top),
                   Tuple.Create("marginright", this.right),
                   Tuple.Create("marginbottom", this.bottom),
                };
                // The overrides are added in the order left, top, right, bottom; each name has a
                // single override, so a second Apply sets the same names again.
                SeqModule.Iterate(FuncConvert.FromAction<Tuple<string, int>>((tupledArg) =>
                {
                    container.AddThemeConstantOverride(tupledArg.Item1, tupledArg.Item2);
                }), ListModule.OfArray(parameters));
            }

            public global::Godot.MarginContainer AsContainer()
            {
                var margin = new global::Godot.MarginContainer();
                this.Apply(margin);
                return margin;
            }

            public global::Godot.MarginContainer Wrap(global::Godot.Node child)
            {
                var margin = this.AsContainer();
                margin.AddChild(child, false, global::Godot.Node.InternalMode.Disabled);
                return margin;
            }
        }
    }
}
