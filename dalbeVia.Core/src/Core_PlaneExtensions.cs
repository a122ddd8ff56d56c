/*
 * Signed distance is Normal · p + D; normal (0,1,0), D = -2 and point (0,5,0) give 3.
 */
using System.Numerics;

namespace dalbeVia.Core
{
    public static class Core_PlaneExtensions
    {
        public static float SignedDistance(this Plane InPlane, Vector3 InPoint)
        {
            return Vector3.Dot(InPlane.Normal, InPoint) + InPlane.D;
        }
    }
}
