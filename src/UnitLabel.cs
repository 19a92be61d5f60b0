using Godot;

namespace Chapter2 {
    public static partial class Utils {

        public static class UnitLabel {

            /// <summary>
            /// A node 120 pixels above the unit's origin, holding a Label with the text.
            /// </summary>
            public static Node2D text(string text) {
                var node2D = new Node2D {
                    Position = Vector2.Up * 120
                };
                node2D.AddChild(new Label { Text = text }, false, Godot.Node.InternalMode.Disabled);
                return node2D;
            }
        }
    }
}
