using System;
using Godot;

namespace Chapter2 {
    public static partial class Utils {
        public static class PatrolTrack {
            [Serializable()]
            public class Main {
                internal Marker2D a;
                internal Marker2D b;

                public float Distance => a.Position.DistanceTo(b.Position);

                /// <summary>
                /// Moves from b towards a by |distanceToB| without overshooting. With a at (0,0)
                /// and b at (100,0), 30 gives (70,0) and 150 gives a.
                /// </summary>
                public Vector2 PositionOf(float distanceToB) => this.b.Position.MoveToward(a.Position, Math.Abs(distanceToB));

                /// <summary>
                /// Signed distance to b of a walker going from a to b and back at 100 pixels per unit
                /// of progress: positive while heading to b, negative while heading back to a.
                /// </summary>
                public float DistanceToB(float progress) {
                    var t = 100f * progress % (2f * Distance);
                    return t < Distance ? Distance - t : -(t - Distance);
                }
            }
        }
    }
}
