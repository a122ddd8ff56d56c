/*
 * Trace hit on an actor: surface normal, distance and the actor hit.
 */
namespace Cuby;

using System.Numerics;
using dalbeVia.Graphics;

public struct TraceActorInfo {
	public Vector3 Normal;
	public float Distance;
	public Actor Actor;
}
