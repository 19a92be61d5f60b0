using Godot;

namespace Chapter2 {

    public static partial class Utils {
        public static class SceneColors {
            /// <summary>
            /// Direction.Color uses this colour for travel towards A.
            /// </summary>
            public static Color a => c.j.Utils.DarkBlue;
            /// <summary>
            /// Direction.Color uses this colour for travel towards B.
            /// </summary>
            public static Color b => c.j.Utils.Highlight;
            internal static Color ColorC {
                get => c.j.Utils.Tint;
                set => c.j.Utils.Tint = value;
            }
            internal static Color ColorD => c.j.Utils.DarkRed;
            internal static Color ColorE => c.j.Utils.Alert;
            /// <summary>
            /// The highlight, used for travel towards B.
            /// </summary>
            internal static Color ajq => Colors.Orange;
            /// <summary>
            /// The alert colour, whose hue the tint takes.
            /// </summary>
            internal static Color ajr => Colors.Red;
        }
    }
}
