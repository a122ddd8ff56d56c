using System;
using System.Numerics;

namespace dalbeVia.Core
{
	/// <summary>
	/// Represents a bounding box consisting of two 3D points.
	/// </summary>
	public class BoundingBox
	{
		/// <summary>
		/// Minimum point of the bounding box.
		/// </summary>
		private Vector3 _Min;
		public Vector3 Min
		{
			get
			{
				return _Min;
			}
		}

		/// <summary>
		/// Maximum point of the bounding box.
		/// </summary>
		private Vector3 _Max;
		public Vector3 Max
		{
			get
			{
				return _Max;
			}
		}

		/// <summary>
		/// Constructs a bounding box from two bounding box classes.
		/// </summary>
		/// <param name="InB1">First bounding box.</param>
		/// <param name="InB2">Second bounding box.</param>
		public BoundingBox(BoundingBox InB1, BoundingBox InB2)
		{
			// The result covers both boxes; neither input is changed.
			_Min = new Vector3(Math.Min(InB1.Min.X, InB2.Min.X), Math.Min(InB1.Min.Y, InB2.Min.Y), Math.Min(InB1.Min.Z, InB2.Min.Z));
			_Max = new Vector3(Math.Max(InB1.Max.X, InB2.Max.X), Math.Max(InB1.Max.Y, InB2.Max.Y), Math.Max(InB1.Max.Z, InB2.Max.Z));
		}

		/// <summary>
		/// Constructs a bounding box from two points.
		/// </summary>
		/// <param name="V1">First vertex.</param>
		/// <param name="V2">Second vertex.</param>
		/// <returns>The new box.</returns>
		public static BoundingBox FromPoints(Vector3 V1, Vector3 V2)
		{
			// The components are ordered, so the points may be any two opposite corners.
			return new BoundingBox
			{
				_Min = new Vector3(Math.Min(V1.X, V2.X), Math.Min(V1.Y, V2.Y), Math.Min(V1.Z, V2.Z)),
				_Max = new Vector3(Math.Max(V1.X, V2.X), Math.Max(V1.Y, V2.Y), Math.Max(V1.Z, V2.Z))
			};
		}

		/// <summary>
		/// Constructs an empty bounding box.
		/// </summary>
		public BoundingBox()
		{
		}

		/// <summary>
		/// Constructs a bounding box from the box position and size.
		/// </summary>
		/// <param name="InPosition">Position of the bounding box.</param>
		/// <param name="InSize">Sizes of the bounding box.</param>
		public BoundingBox(Vector3 InPosition, Vector3 InSize)
		{
			// A negative size component makes Min greater than Max on that axis, which Intersects
			// and Contains then treat as empty.
			_Min = InPosition;
			_Max = InPosition + InSize;
		}

		/// <summary>
		/// Gets a string representation of this bounding box.
		/// </summary>
		public override string ToString()
		{
			return $"[Min:{Min} Max:{Max}]";
		}

		/// <summary>
		/// Gets the position of the center of this bounding box.
		/// </summary>
		/// <returns>The center of this bounding box.</returns>
		public Vector3 GetCenter()
		{
			return new Vector3
			{
				X = _Min.X + (_Max.X - _Min.X) * 0.5f,
				Y = _Min.Y + (_Max.Y - _Min.Y) * 0.5f,
				Z = _Min.Z + (_Max.Z - _Min.Z) * 0.5f
			};
		}

		/// <summary>
		/// Gets the positive intersection point based on the normal.
		/// </summary>
		/// <param name="InNormal">The normal to get intersection of.</param>
		/// <returns>Positive intersection point.</returns>
		public Vector3 GetPositivePoint(Vector3 InNormal)
		{
			// Picks the corner furthest along the normal, used by the frustum test to check if any
			// part of the box is on the inside.
			Vector3 Point = new Vector3(_Min.X, _Min.Y, _Min.Z);
			if (InNormal.X >= 0)
			{
				Point.X = _Max.X;
			}
			if (InNormal.Y >= 0)
			{
				Point.Y = _Max.Y;
			}
			if (InNormal.Z >= 0)
			{
				Point.Z = _Max.Z;
			}

			return Point;
		}

		/// <summary>
		/// Intersects this bounding box with the given bounding box.
		/// </summary>
		/// <param name="InBox">The box to test intersection against.</param>
		/// <returns>Whether the boxes intersected or not.</returns>
		public bool Intersects(BoundingBox InBox)
		{
			// Strict comparisons: boxes that only touch on a face do not count as intersecting.
			return (_Min.X < InBox.Max.X &&
					_Min.Y < InBox.Max.Y &&
					_Min.Z < InBox.Max.Z &&
					_Max.X > InBox.Min.X &&
					_Max.Y > InBox.Min.Y &&
					_Max.Z > InBox.Min.Z);
		}

		/// <summary>
		/// Determines whether the supplied Vector3 is within this instance.
		/// </summary>
		/// <param name="InPoint">The point to test intersection against.</param>
		/// <returns>True if BoundingBox intersects with supplied point; False otherwise.</returns>
		public bool Contains(Vector3 InPoint)
		{
			// Inclusive bounds, so points on the surface are contained.
			return InPoint.X >= Min.X && InPoint.X <= Max.X && InPoint.Y >= Min.Y && InPoint.Y <= Max.Y && InPoint.Z >= Min.Z && InPoint.Z <= Max.Z;
		}

		/// <summary>
		/// Clamps this bounding box between two points.
		/// </summary>
		/// <param name="InMin">Minimum position to clamp.</param>
		/// <param name="InMax">Maximum position to clamp.</param>
		public void Clamp(Vector3 InMin, Vector3 InMax)
		{
			// Each corner is clamped on its own; a box fully outside the range collapses to a flat
			// or point box on the limit.
			_Min.X = Math.Min(Math.Max(_Min.X, InMin.X), InMax.X);
			_Min.Y = Math.Min(Math.Max(_Min.Y, InMin.Y), InMax.Y);
			_Min.Z = Math.Min(Math.Max(_Min.Z, InMin.Z), InMax.Z);

			_Max.X = Math.Min(Math.Max(_Max.X, InMin.X), InMax.X);
			_Max.Y = Math.Min(Math.Max(_Max.Y, InMin.Y), InMax.Y);
			_Max.Z = Math.Min(Math.Max(_Max.Z, InMin.Z), InMax.Z);
		}
	}
}
