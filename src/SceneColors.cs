using Godot;

namespace Chapter2 {

    public static partial class Utils {
        public static class SceneColors {
            /// <summary>
            /// Direction.Color uses this colour for travel towards A.
            /// </summary>
            public static Color a => c.j.Utils.yc;
            /// <summary>
            /// Direction.Color uses this colour for travel towards B.
            /// </summary>
            public static Color b => c.j.Utils.yd;
            internal static Color ColorC {
                get => c.j.Utils.ye;
                set => c.j.Utils.ye = value;
            }
            internal static Color ColorD => c.j.Utils.yf;
            internal static Color ColorE => c.j.Utils.yg;
        }
    }
}
