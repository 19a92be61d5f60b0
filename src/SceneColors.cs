using Godot;

namespace Chapter2 {

    public static partial class Utils {
        public static class SceneColors {
            /// <summary>
            /// Direction.Color uses this colour for travel towards A.
            /// </summary>
            public static Color a => Startup.Utils.DarkBlue;
            /// <summary>
            /// Direction.Color uses this colour for travel towards B.
            /// </summary>
            public static Color b => Startup.Utils.Highlight;
            internal static Color ColorC {
                get => Startup.Utils.Tint;
                set => Startup.Utils.Tint = value;
            }
            internal static Color ColorD => Startup.Utils.DarkRed;
            internal static Color ColorE => Startup.Utils.Alert;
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
