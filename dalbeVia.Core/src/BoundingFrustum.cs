using System;
using System.Numerics;

namespace dalbeVia.Core
{
	/// <summary>
	/// Represents a view frustum.
	/// </summary>
	public class BoundingFrustum
	{
		/// <summary>
		/// Number of planes to use in the frustum.
		/// </summary>
		private const byte NUM_PLANES = 6;

		/// <summary>
		/// Planes of the frustum.
		/// </summary>
		private readonly Plane[] _Planes;

		/// <summary>
		/// Size of the near plane.
		/// </summary>
		private Vector2 _NearSize;

		/// <summary>
		/// Size of the far plane.
		/// </summary>
		private Vector2 _FarSize;

		/// <summary>
		/// Constructs the frustum.
		/// </summary>
		public BoundingFrustum()
		{
			_Planes = new Plane[NUM_PLANES];
		}

		/// <summary>
		/// Constructs the frustum.
		/// </summary>
		/// <param name="InCamPosition">Camera position to calculate the frustum based on.</param>
		/// <param name="InLookAt">Camera direction to calculate the frustum based on.</param>
		/// <param name="InUp">Camera upside vector to calculate the frustum based on.</param>
		/// <param name="InFOV">Field Of View.</param>
		/// <param name="InAspectRatio">Aspect ratio of the viewport.</param>
		/// <param name="InNearPlane">View distance.</param>
		/// <param name="InFarPlane">Maximum view distance.</param>
		public BoundingFrustum(Vector3 InCamPosition, Vector3 InLookAt, Vector3 InUp, float InFOV, float InAspectRatio, float InNearPlane, float InFarPlane)
		{
			_Planes = new Plane[NUM_PLANES];

			Update(InCamPosition, InLookAt, InUp, InFOV, InAspectRatio, InNearPlane, InFarPlane);
		}

		/// <summary>
		/// Determines whether the supplied Vector3 is within this instance.
		/// </summary>
		/// <param name="InPoint">The point to test intersection against.</param>
		/// <returns>True if BoundingFrustum intersects with supplied point; False otherwise.</returns>
		public bool Intersects(Vector3 InPoint)
		{
			// A point must be on the non-negative side of all six planes; points on a plane count
			// as inside.
			for (byte PlaneIterator = 0; PlaneIterator < _Planes.Length; PlaneIterator++)
			{
				if(_Planes[PlaneIterator].SignedDistance(InPoint) < 0f)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Determines whether the supplied BoundingBox is within this instance.
		/// </summary>
		/// <param name="InBox">The box to test intersection against.</param>
		/// <returns>True if BoundingFrustum intersects with supplied box; False otherwise.</returns>
		public bool Intersects(BoundingBox InBox)
		{
			for (byte PlaneIterator = 0; PlaneIterator < _Planes.Length; PlaneIterator++)
			{
				// If even the box corner furthest along the normal is behind a plane, the whole
				// box is outside. Boxes near corners can still pass when they are outside.
				var PositivePoint = InBox.GetPositivePoint(_Planes[PlaneIterator].Normal);

				if(_Planes[PlaneIterator].SignedDistance(PositivePoint) < 0f)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Updates the frustum for the given camera position and lookat.
		/// </summary>
		/// <param name="InCamPosition">Camera position to calculate the frustum based on.</param>
		/// <param name="InLookAt">Camera direction to calculate the frustum based on.</param>
		/// <param name="InUp">Camera upside vector to calculate the frustum based on.</param>
		/// <param name="InFOV">Field Of View.</param>
		/// <param name="InAspectRatio">Aspect ratio of the viewport.</param>
		/// <param name="InNearPlane">View distance.</param>
		/// <param name="InFarPlane">Maximum view distance.</param>
		public void Update(Vector3 InCamPosition, Vector3 InLookAt, Vector3 InUp, float InFOV, float InAspectRatio, float InNearPlane, float InFarPlane)
		{
			// ZAxis points from the target back to the camera, so the view direction is -ZAxis.
			Vector3 ZAxis = Vector3.Normalize(InCamPosition - InLookAt);
			Vector3 XAxis = Vector3.Normalize(Vector3.Cross(InUp, ZAxis));
			Vector3 YAxis = Vector3.Normalize(Vector3.Cross(ZAxis, XAxis));

			Vector3 NearCenter = InCamPosition - ZAxis * InNearPlane;
			Vector3 FarCenter = InCamPosition - ZAxis * InFarPlane;

			// InFOV is the full vertical angle in radians; with 90 degrees and near 1 the half
			// height is 1.
			float TanHalfFOV = (float)Math.Tan(InFOV * 0.5);

			_NearSize.Y = InNearPlane * TanHalfFOV;
			_NearSize.X = _NearSize.Y * InAspectRatio;

			_FarSize.Y = InFarPlane * TanHalfFOV;
			_FarSize.X = _FarSize.Y * InAspectRatio;

			// Compute planes
			_Planes[4] = new Plane(-ZAxis, Vector3.Dot(ZAxis, NearCenter));
			_Planes[5] = new Plane(ZAxis, Vector3.Dot(-ZAxis, FarCenter));

			Vector3 A;

			Vector3 EdgeP = NearCenter + YAxis * _NearSize.Y;
			Vector3 EdgeR = EdgeP - InCamPosition;
			A = Vector3.Cross(EdgeR, XAxis);
			// The cross product order on each side plane sets the normal to point into the
			// frustum; swapping it turns the test inside out.
			_Planes[0] = new Plane(A, Vector3.Dot(-A, EdgeP));

			EdgeP = NearCenter - YAxis * _NearSize.Y;
			EdgeR = EdgeP - InCamPosition;
			A = Vector3.Cross(XAxis, EdgeR);
			_Planes[1] = new Plane(A, Vector3.Dot(-A, EdgeP));

			EdgeP = NearCenter - XAxis * _NearSize.X;
			EdgeR = EdgeP - InCamPosition;
			A = Vector3.Cross(EdgeR, YAxis);
			_Planes[2] = new Plane(A, Vector3.Dot(-A, EdgeP));

			EdgeP = NearCenter + XAxis * _NearSize.X;
			EdgeR = EdgeP - InCamPosition;
			A = Vector3.Cross(YAxis, EdgeR);
			_Planes[3] = new Plane(A, Vector3.Dot(-A, EdgeP));
		}
	}
}
