using System.Collections.Generic;
using System.Reactive.Disposables;
using Microsoft.FSharp.Core;

namespace Godot {

    public static class Utils {

        /// <summary>
        /// Frees the node (QueueFree) when the set is disposed.
        /// </summary>
        public static void DisposeWith(Node node, CompositeDisposable disposables) {
            disposables.Add(Disposable.Create(node.QueueFree));
        }

        public static class NodeExt {

            /// <summary>
            /// Adds the children to the parent in order and returns the parent.
            /// </summary>
            public static TParent WithChildren<TParent, TChild>(TParent parent, IEnumerable<TChild> children)
                where TParent : Node
                where TChild : Node {
                foreach (var child in children) {
                    parent.AddChild(child, false, Node.InternalMode.Disabled);
                }
                return parent;
            }
        }

        public static class GD {

            public static class Implements {

                /// <summary>
                /// A node that calls the function with itself and the frame's delta every frame.
                /// </summary>
                public static Node _process(FSharpFunc<Godot.Implements.Implement_Process, FSharpFunc<double, Unit>> process) {
                    return new Godot.Implements.Implement_Process(process);
                }
            }
        }
    }

    public static class Implements {

        public partial class Implement_Process : Node {
            private readonly FSharpFunc<Implement_Process, FSharpFunc<double, Unit>> process;

            public Implement_Process(FSharpFunc<Implement_Process, FSharpFunc<double, Unit>> process) {
                this.process = process;
            }

            public override void _Process(double delta) {
                FSharpFunc<Implement_Process, double>.InvokeFast(this.process, this, delta);
            }
        }
    }
}
