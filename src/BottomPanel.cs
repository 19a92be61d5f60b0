/*
 * Builds a bottom panel: the given children are stacked in a vertical box, padded by a 10-pixel
 * margin and set inside a rounded dark-grey panel at least 400 pixels wide. Everything hangs under
 * a Node2D placed 240 pixels below its parent's origin.
 */
using Godot;
using static Godot.Utils;

namespace Chapter2 {
    public static partial class Utils {

        public static class BottomPanel {

            public static Node2D create<TChild>(System.Collections.Generic.IEnumerable<TChild> children)
                where TChild : Node {
                var vBox = NodeExt.WithChildren<VBoxContainer, TChild>(new VBoxContainer(), children);
                var margin = new Margin(10).Wrap(vBox);

                PanelContainer panel = new PanelContainer {
                    GrowHorizontal = Control.GrowDirection.Both,
                    GrowVertical = Control.GrowDirection.End,
                };
                var styleBox = new StyleBoxFlat {
                    BgColor = Colors.Black.Lerp(Colors.White, 0.2f),
                };
                styleBox.SetCornerRadiusAll(6);
                panel.AddThemeStyleboxOverride(
                    "panel",
                    styleBox
                );
                // Vector2.Right * 400 is (400, 0), so only the width gets a minimum; the height
                // still follows the content.
                panel.CustomMinimumSize = Vector2.Right * 400;
                panel.AddChild(
                    margin,
                    false,
                    Godot.Node.InternalMode.Disabled
                );

                // Vector2.Down * 24 * 10 is (0, 240) in Godot's y-down space.
                Node2D node2D = new Node2D {
                    Position = Vector2.Down * 24 * 10
                };
                node2D.AddChild(panel, false, Godot.Node.InternalMode.Disabled);
                return node2D;
            }
        }
    }
}
