/*
 * Trace hit on a block: surface normal, distance and the block hit.
 */
namespace Cuby;

using System.Numerics;

public struct TraceBlockInfo {
	public Vector3 Normal;
	public float Distance;
	public Block Block;
}
