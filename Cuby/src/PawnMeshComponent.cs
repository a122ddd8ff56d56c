/*
 * Draws a pawn's mesh turned only by the negated yaw of its rotation, so pitch never tilts it, and
 * sets NetUpdateFrequency to 60.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Net.Replication;
using System.Numerics;

namespace Cuby
{
	public class PawnMeshComponent : MeshComponent
	{
		protected PawnMeshComponent() :
			base()
		{ }

		protected PawnMeshComponent(Vector3 InPosition, Quaternion InRotation) :
			base(InPosition, InRotation)
		{ }

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();

			NetUpdateFrequency = 60;
		}

		protected override Matrix4x4 GetRotationMatrix()
		{
			this.Transform.Rotation.ToYawPitch(out float yaw, out float pitch);
			return Matrix4x4.CreateRotationY(-yaw);
		}
	}
}
