/*
 * Names this scene's colours by forwarding to the shared palette in Startup.Utils; Tint is
 * writable, and a write here changes Startup.Utils.Tint for every reader.
 */
using Godot;

namespace Chapter2 {

    public static partial class Utils {
        public static class SceneColors {
            public static Color a => Startup.Utils.DarkBlue;
            public static Color b => Startup.Utils.Highlight;
            internal static Color Tint {
                get => Startup.Utils.Tint;
                set => Startup.Utils.Tint = value;
            }
            internal static Color DarkRed => Startup.Utils.DarkRed;
            internal static Color Alert => Startup.Utils.Alert;
        }
    }
}
