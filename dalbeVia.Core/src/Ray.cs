using System;
using System.Numerics;

namespace dalbeVia.Core
{
	/// <summary>
	/// Represents a ray that has an origin and a direction.
	/// </summary>
	public class Ray
	{
		/// <summary>
		/// Gets the inverted direction.
		/// </summary>
		public Vector3 InvDirection
		{
			get
			{
				// A zero component gives infinity, which the slab tests rely on for axis-parallel
				// rays.
				return new Vector3(1.0f / _Direction.X, 1.0f / _Direction.Y, 1.0f / _Direction.Z);
			}
		}

		/// <summary>
		/// Position of the ray.
		/// </summary>
		private Vector3 _Position;
		public Vector3 Position
		{
			get
			{
				return _Position;
			}
		}

		/// <summary>
		/// Direction of the ray.
		/// </summary>
		private Vector3 _Direction;
		public Vector3 Direction
		{
			get
			{
				return _Direction;
			}
		}

		/// <summary>
		/// Constructs a ray.
		/// </summary>
		/// <param name="InPosition">Origin of the ray.</param>
		/// <param name="InDirection">Direction of the ray.</param>
		public Ray(Vector3 InPosition, Vector3 InDirection)
		{
			if (InDirection == Vector3.Zero)
			{
				throw new ArgumentException("InDirection");
			}

			_Position = InPosition;
			// The direction is normalized, so the distances returned are in world units.
			_Direction = Vector3.Normalize(InDirection);
		}

		/// <summary>
		/// Gets the intersection normal for the given bounding box.
		/// </summary>
		/// <param name="InBox">The bounding box to see whether this intersects with.</param>
		/// <returns>The normal at the intersection point.</returns>
		public Vector3 GetIntersectionNormal(BoundingBox InBox)
		{
			// Calls Intersects with InAllowInside false, so a ray starting inside the box gets
			// Vector3.Zero.
			if (Intersects(InBox) == null)
			{
				return Vector3.Zero;
			}

			Vector3 BoundsLineScaleMin = (InBox.Min - _Position) * InvDirection;
			Vector3 BoundsLineScaleMax = (InBox.Max - _Position) * InvDirection;

			float Lxmin = Math.Min(BoundsLineScaleMin.X, BoundsLineScaleMax.X);
			float Lxmax = Math.Max(BoundsLineScaleMin.X, BoundsLineScaleMax.X);

			float Lymin = Math.Min(BoundsLineScaleMin.Y, BoundsLineScaleMax.Y);
			float Lymax = Math.Max(BoundsLineScaleMin.Y, BoundsLineScaleMax.Y);

			float Lzmin = Math.Min(BoundsLineScaleMin.Z, BoundsLineScaleMax.Z);
			float Lzmax = Math.Max(BoundsLineScaleMin.Z, BoundsLineScaleMax.Z);

			// Determine which -face- we traveled through last, that is the location we are going to resolve collisions on.
			if (Lxmin > Lymin && Lxmin > Lzmin)
			{
				return _Direction.X > 0.0f ? -Vector3.UnitX : Vector3.UnitX;
			}
			else if (Lymin > Lxmin && Lymin > Lzmin)
			{
				return _Direction.Y > 0.0f ? -Vector3.UnitY : Vector3.UnitY;
			}
			else
			{
				return _Direction.Z > 0.0f ? -Vector3.UnitZ : Vector3.UnitZ;
			}
		}

		/// <summary>
		/// Intersects the ray with the given bounding box.
		/// </summary>
		/// <param name="InBox">The bounding box to check for intersection.</param>
		/// <param name="InAllowInside">Whether the ray is allowed to start inside the box.</param>
		/// <returns>The intersection distance or null.</returns>
		public float? Intersects(BoundingBox InBox, bool InAllowInside = false)
		{
			if (InBox == null)
			{
				throw new ArgumentNullException("InBox");
			}

			Vector3 BoundsLineScaleMin = InvDirection;
			Vector3 BoundsLineScaleMax = InvDirection;

			BoundsLineScaleMin.X *= InBox.Min.X - _Position.X;
			BoundsLineScaleMin.Y *= InBox.Min.Y - _Position.Y;
			BoundsLineScaleMin.Z *= InBox.Min.Z - _Position.Z;

			BoundsLineScaleMax.X *= InBox.Max.X - _Position.X;
			BoundsLineScaleMax.Y *= InBox.Max.Y - _Position.Y;
			BoundsLineScaleMax.Z *= InBox.Max.Z - _Position.Z;

			float Lxmin = Math.Min(BoundsLineScaleMin.X, BoundsLineScaleMax.X);
			float Lxmax = Math.Max(BoundsLineScaleMin.X, BoundsLineScaleMax.X);

			float Lymin = Math.Min(BoundsLineScaleMin.Y, BoundsLineScaleMax.Y);
			float Lymax = Math.Max(BoundsLineScaleMin.Y, BoundsLineScaleMax.Y);

			float Lzmin = Math.Min(BoundsLineScaleMin.Z, BoundsLineScaleMax.Z);
			float Lzmax = Math.Max(BoundsLineScaleMin.Z, BoundsLineScaleMax.Z);

			// Lmin is where the ray has entered all three slabs and Lmax where it leaves the first
			// one.
			float Lmax = Math.Min(Math.Min(Lxmax, Lymax), Lzmax);
			float Lmin = Math.Max(Math.Max(Lxmin, Lymin), Lzmin);

			// If the largest value of the smallest components is greater than the smallest value of the largest components then there is an intersection.
			return (Lmax < 0.0f || Lmax <= Lmin || (!InAllowInside && Lmin < 0.0f)) ? (float?)null : Lmin;
		}

		/// <summary>
		/// Intersects the ray with the given triangle.
		/// </summary>
		/// <param name="InVertex1">First vertex of the triangle.</param>
		/// <param name="InVertex2">Second vertex of the triangle.</param>
		/// <param name="InVertex3">Third vertex of the triangle.</param>
		/// <returns>The intersection distance or null.</returns>
		public float? IntersectsTriangle(ref Vector3 InVertex1, ref Vector3 InVertex2, ref Vector3 InVertex3)
		{
			// First of all we check, if ray is in front of triangle. Triangle is our abstract local system.
			Vector3 AB = InVertex2 - InVertex1;
			Vector3 BC = InVertex3 - InVertex1;
			Vector3 NormalFront = Vector3.Normalize(Vector3.Cross(AB, BC));

			// Triangle is in plane with normal N that can be expressed with equation: <x,N>+d=0, canonical plane equation.
			Plane TriPlane = new Plane(NormalFront, Vector3.Dot(-NormalFront, InVertex1));

			// Ray will be in plane either if it's origin is in plane, or if plane is opposite to it.
			// That means that dot product of ray direction and normal is 0;
			Vector3 TriNormal = TriPlane.Normal;
			float Where = Vector3.Dot(TriNormal, _Direction);
			// Triangles facing away from the ray are skipped, so only front faces with
			// counter-clockwise winding along the normal are hit.
			if (Where > 0)
			{
				return null;
			}

			// Calculate some values used for formulation.
			Vector3 ZZ = Vector3.Subtract(InVertex2, InVertex1);
			Vector3 YY = Vector3.Subtract(InVertex3, InVertex1);
			Vector3 Nv = Vector3.Cross(_Direction, YY);

			// Determinant - Of matrix composed of two triangle vectors - ZZ, and YY, and negative direction vector of the ray.
			float Det = Vector3.Dot(ZZ, Nv);

			/* If determinant is near zero, ray lies in plane of triangle.
			* Since our vertices and normal are floats their precise value will
			* not be zero, and thus it is pretty much pointless to check for
			* determinant being strictly 0, because it won't be!
			* In C floats are defined in standard to have 6-7 decimal points of precision.
			* And also it states that for them smallest value they can store is 1.17549435E-38,
			* and all smaller are considered 0. Which means that if det is supposed to be
			* 0, then it will be something around 1.0E-42 or smaller.
			* Note: Shown values may not be 100% accurate, but should give idea of precision. */
			if (Det > -float.Epsilon && Det < float.Epsilon)
			{
				return null;
			}

			// Calculate u and make bounds test.
			Vector3 V = Vector3.Subtract(_Position, InVertex1);
			float U = Vector3.Dot(V, Nv);
			float InvDet = 1 / Det;
			U *= InvDet;
			// U and Vv are barycentric coordinates; the point is inside when both are non-negative
			// and their sum is at most 1.
			if (U < 0 || U > 1)
			{
				return null;
			}

			// Prepare to test v.
			Vector3 Qv = Vector3.Cross(V, ZZ);

			// Calculate v and make bounds test.
			float Vv = Vector3.Dot(_Direction, Qv);
			Vv *= InvDet;
			if (Vv < 0 || U + Vv > 1)
			{
				return null;
			}

			// Now calculate t - actual intersection distance.
			float T = Vector3.Dot(YY, Qv);
			// Last multiplication.
			T *= InvDet;
			// Hits behind the ray origin are rejected.
			if (T < 0)
			{
				return null;
			}

			// We have intersection so we return it.
			return T;
		}
	}
}
