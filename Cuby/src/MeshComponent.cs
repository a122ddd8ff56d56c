using dalbeVia;
using dalbeVia.Graphics;

using System;
using System.Numerics;

#pragma warning disable
namespace Cuby
{
	/// <summary>
	/// SceneComponent that's responsible for drawing a mesh.
	/// </summary>
	public class MeshComponent : SceneComponent
	{
		#region PROPERTIES

		/// <summary>
		/// The mesh to draw.
		/// </summary>
		public Mesh Mesh { get; set; }

		public EffectTechnique Technique { get; set; }

		/// <summary>
		/// Stops the rendering of the mesh if the OwnerActor's ViewTarget is set to its owner.
		/// </summary>
		public bool NoDrawWhenViewTarget { get; set; }

		public bool NoDraw { get; set; }

		/// <summary>
		/// Offset position of the mesh. By default, the position of the mesh is centered on bottom of the Transform.
		/// </summary>
		public Vector3 MeshOffset { get; private set; }

		/// <summary>
		/// How much to stretch the mesh. (1.0f, 1.0f, 1.0f) by default.
		/// </summary>
		public Vector3 MeshScale { get; private set; }
		#endregion

		public void Render(float InDeltaTime, bool InOverrideTechnique, ref int InOutNumTriangles, ref int InOutNumMeshes)
		{
			// Parts and materials are paired by index. Only as many as the shorter list are drawn,
			// so an empty material list draws nothing.
			if (Mesh == null || Mesh.Model == null || Mesh.Materials == null || NoDraw)
				return;

			if (NoDrawWhenViewTarget && OwnerActor != null)
			{
				Actor viewTarget = GameCore.Player?.ViewTarget;
				if (viewTarget == OwnerActor)
					return;
			}

			int numMeshes = Math.Min(Mesh.Model.Parts.Count, Mesh.Materials.Count);
			// Drops by half the scale so that the mesh sits on the transform's bottom rather than
			// its centre.
			Vector3 meshPosition = Transform.Position - Vector3.UnitY * Transform.Scale * 0.5f + MeshOffset;

			// Scale first, then rotate, then translate.
			Matrix4x4 modelMatrix = Matrix4x4.CreateScale(MeshScale) * GetRotationMatrix() * Matrix4x4.CreateTranslation(meshPosition);

			// Use technique.
			if (Technique != null && !InOverrideTechnique)
				GameCore.ModelRenderer.Effect.CurrentTechnique = Technique;

			// Go through all mesh's materials.
			for (int i = 0; i < numMeshes; ++i)
			{
				ModelPart modelPart = Mesh.Model.Parts[i];

				GameCore.ModelRenderer.Draw(Mesh.Model, modelPart, Mesh.Materials[i], modelMatrix);
				InOutNumTriangles += modelPart.Indices.Length / 3;
			} // foreach (ModelPart)

			// Increment count.
			if (numMeshes > 0)
				InOutNumMeshes += 1;
		} // Render()

		public void SetMeshOffset(Vector3 InMeshOffset)
		{
			MeshOffset = InMeshOffset;
		}

		public void SetMeshOffset(float InMeshOffset)
		{
			MeshOffset = new Vector3(InMeshOffset);
		}

		public void SetMeshScale(Vector3 InMeshScale)
		{
			MeshScale = InMeshScale;
		}

		public void SetMeshScale(float InMeshScale)
		{
			MeshScale = new Vector3(InMeshScale);
		}

		protected MeshComponent() :
			base()
		{ }

		protected MeshComponent(Vector3 InPosition, Quaternion InRotation) :
			base(InPosition, InRotation)
		{ }

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();

			MeshScale = Vector3.One;
			NoDrawWhenViewTarget = true;
		}
		protected virtual Matrix4x4 GetRotationMatrix()
		{
			return Matrix4x4.CreateFromQuaternion(Transform.Rotation);
		}
	}
}
