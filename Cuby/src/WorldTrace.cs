/*
 * Data types for world traces: a block paired with its bounding box, and a trace result with hit
 * normal, distance, range and hit object.
 */
using System.Numerics;
using static System.Numerics.Vector3;
using dalbeVia;
using dalbeVia.Core;

namespace Cuby
{
    public struct NearBlockInfo
    {
        public Block  Block;
        public BoundingBox Box;

        public NearBlockInfo(Block InBlock, BoundingBox InBox)
        {
            Block = InBlock;
            Box = InBox;
        }
    }

    public class TraceResult
    {
        public Vector3 Normal;

        public float Distance;
        public float Range;

        public object Object;

        /// <summary>
        /// Without an argument the range is float.MaxValue; either way, Distance starts equal to
        /// Range.
        /// </summary>
        public TraceResult()
        {
            Range = float.MaxValue;
            Distance = float.MaxValue;
        }

        public TraceResult(float InMaxDistance)
        {
            Range = InMaxDistance;
            Distance = InMaxDistance;
        }
    }
}
