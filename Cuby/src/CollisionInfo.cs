/*
 * Holds the result of one block collision: the block hit, the sliding plane, the contact point,
 * the time and the face index.
 */
using System.Numerics;

namespace Cuby
{
    public class CollisionInfo
    {
        public Block Block;
        public Plane SlidingPlane;
        public Vector3 CollisionPoint;
        public float Time;
        public byte FaceIndex;
    }
}
