/*
 * Shows a block as a non-replicating actor whose root MeshComponent uses one static selector-block
 * mesh, built once on a client from Block's local model part. SetBlockType swaps that shared
 * mesh's material for a block type from the world, and SetBlockSize scales it to a span of world
 * block units. Because the mesh is static, a material change is seen by every MeshBlock holding
 * it.
 */
using dalbeVia;
using dalbeVia.Graphics;
using System;
using System.Collections.Generic;
using System.Numerics;

#pragma warning disable
namespace Cuby
{
	/// <summary>
	/// Actor that's responsible for displaying a block.
	/// </summary>
	public class MeshBlock : Actor
	{
		#region CONSTANTS
		/// <summary>
		/// Padding in world units added to each side of a multi-block span.
		/// </summary>
		private float BLOCK_EPSILON = 1.0f;
		#endregion

		#region INTERNAL VARIABLES

		/// <summary>
		/// Mesh to display in the world.
		/// </summary>
		private static Mesh BlockMesh;
		#endregion

		#region PROPERTIES

		/// <summary>
		/// Owner of the mesh block. This will be set on block declaration.
		/// </summary>
		public BlockLauncher LauncherOwner { get { return Owner as BlockLauncher; } }
		#endregion

		#region METHODS

		public void SetBlockType(string InBlockID)
		{
			MeshComponent meshComp = RootComponent as MeshComponent;
			meshComp.Mesh.Materials.Clear();
			// Throws if the ID is missing from BlockTypeDict, and needs the mesh, which only
			// clients build.
			meshComp.Mesh.Materials.Add(SharedCore.World.BlockTypeDict[InBlockID].Material);
		}

		public void SetBlockSize(int InX, int InY, int InZ)
		{
			if (InX <= 0)
				throw new ArgumentOutOfRangeException(nameof(InX));
			if (InY <= 0)
				throw new ArgumentOutOfRangeException(nameof(InY));
			if (InZ <= 0)
				throw new ArgumentOutOfRangeException(nameof(InZ));

			MeshComponent meshComp = RootComponent as MeshComponent;

			uint blockSize = SharedCore.World.BlockSize;

			// One block is scaled to exactly BlockSize; larger spans grow by two epsilons and
			// shift back one, centering the padding. With BlockSize 16, a 2x1x3 span gives scale
			// (34, 18, 50) and offset -1.
			if (InX == 1 && InY == 1 && InZ == 1)
			{
				meshComp.SetMeshOffset(0.0f);
				meshComp.SetMeshScale(blockSize);
			}
			else
			{
				float sizeX = InX * blockSize + (BLOCK_EPSILON * 2.0f);
				float sizeY = InY * blockSize + (BLOCK_EPSILON * 2.0f);
				float sizeZ = InZ * blockSize + (BLOCK_EPSILON * 2.0f);

				meshComp.SetMeshOffset(-BLOCK_EPSILON);
				meshComp.SetMeshScale(new Vector3(sizeX, sizeY, sizeZ));
			}
		}
		#endregion

		protected MeshBlock()
		{
		}

		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();

			Replicates = false;
			HasManualMovement = true;
		}

		protected override void Dispose(bool InDisposing)
		{
			base.Dispose(InDisposing);
		}

		protected override SceneComponent CreateRootComponent(object[] InParams)
		{
			return CreateComponent<MeshComponent>(InParams);
		}

		protected override void RootComponentCreated()
		{
			base.RootComponentCreated();

			(RootComponent as MeshComponent).Mesh = GetSelectorBlockMesh();
			// Gives a fresh block the one-block scale until SetBlockSize is called again.
			SetBlockSize(1, 1, 1);
		}

		/// <summary>
		/// Return the static 3D mesh for the selector block.
		/// </summary>
		private Mesh GetSelectorBlockMesh()
		{
			// Non-clients get null, so Render skips them.
			if (BlockMesh != null)
				return BlockMesh;
			else if (!IsClient)
				return null;

			// Allocate buffers.
			VertexPos3Nor3Tan3Tex2[] vertices = new VertexPos3Nor3Tan3Tex2[Block.MAX_VERTICES_PER_BLOCK];
			List<uint> indices = new List<uint>();

			Block.CreateLocalModelPart(vertices, indices, true);

			ModelPart selectorBlockModelPart = new ModelPart(indices.ToArray());

			// The materials list starts empty, so Render draws nothing until SetBlockType adds a
			// material.
			BlockMesh = new Mesh(new PBR_Model(new List<ModelPart>() { selectorBlockModelPart }, vertices), new List<CubyMaterial>() );
			return BlockMesh;
		}
	}
}
