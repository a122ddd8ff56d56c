/*
 * Defines the base voxel block: its grid index, type id and six-bit face visibility mask, plus the
 * static cube tables used to build geometry. Neighbouring blocks clear each other's shared faces
 * through UpdateVisibility and UpdateFaceVisibility. Each change to Visibility on a client with a
 * loaded world invalidates the world tree node that holds the block. CreateModelPart and
 * CreateTraceGeometry then read that mask and emit only faces still marked visible, in world units
 * scaled by the world's BlockSize. DataBlock adds config and binary save hooks for blocks that
 * carry settings, and EnvBlock is a concrete block with only the base behaviour.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using System.IO;
using dalbeVia.Graphics;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Net.Replication;
using dalbeVia.Config;

namespace Cuby
{
	public abstract class Block
	{
		#region Constants

		/// <summary>
		/// Six faces of four corners each gives 24, which is how many vertices CreateLocalModelPart
		/// writes into its array.
		/// </summary>
		public const byte MAX_VERTICES_PER_BLOCK = NUM_FACES * VERTICES_PER_FACE;
		public const byte NUM_FACES        = 6;
		public const byte VERTICES_PER_FACE = 4;
		public const byte INDICES_PER_FACE = 6;
		/// <summary>
		/// Face index of the top (+Y) face; CreateModelPart considers only this face for blocks at
		/// or below height zero.
		/// </summary>
		public const byte FLOOR_INDEX = 3;
		/// <summary>
		/// All six face bits set, which is 63; every new block starts with this mask.
		/// </summary>
		public const byte MAX_VISIBILITY = LEFT | RIGHT | BOTTOM | TOP | NEAR | FAR;
		/// <summary>
		/// Face i has bit 1 &lt;&lt; i, in the order -X, +X, -Y, +Y, -Z, +Z that Normals, Tangents,
		/// Positions and FaceFlags share.
		/// </summary>
		public const byte LEFT = 1;
		public const byte RIGHT = 2;
		public const byte BOTTOM = 4;
		public const byte TOP = 8;
		public const byte NEAR = 16;
		public const byte FAR = 32;

		#endregion
		#region Properties

		public uint Position
		{
			get;
			private set;
		}

		public ushort TypeId
		{
			get;
			private set;
		}

		/// <summary>
		/// Setting a different value on a client while the world is loaded invalidates the tree
		/// node found for Position; setting the value it already has does nothing.
		/// </summary>
		public byte Visibility
		{
			get
			{
				return _Visibility;
			}
			set
			{
				if(_Visibility == value)
				{
					return;
				}

				_Visibility = value;

				if(SharedCore.RepManager.NetMode == ENetMode.Client && SharedCore.World.IsLoaded)
				{
					TreeNode node;

					if(SharedCore.World.FindNode(Position, out node))
					{
						node.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Unit-cube corners, four per face, with face i taking entries i * 4 to i * 4 + 3; corner
		/// j pairs with TexCoords[j].
		/// </summary>
		protected static readonly Vector3[] Positions = {
			new Vector3(0f, 1f, 1f),
			new Vector3(0f, 1f, 0f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 0f),

			new Vector3(1f, 1f, 0f),
			new Vector3(1f, 1f, 1f),
			new Vector3(1f, 0f, 0f),
			new Vector3(1f, 0f, 1f),

			new Vector3(1f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(1f, 0f, 0f),
			new Vector3(0f, 0f, 0f),

			new Vector3(0f, 1f, 1f),
			new Vector3(1f, 1f, 1f),
			new Vector3(0f, 1f, 0f),
			new Vector3(1f, 1f, 0f),

			new Vector3(0f, 1f, 0f),
			new Vector3(1f, 1f, 0f),
			new Vector3(0f, 0f, 0f),
			new Vector3(1f, 0f, 0f),

			new Vector3(1f, 1f, 1f),
			new Vector3(0f, 1f, 1f),
			new Vector3(1f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
		};

		/// <summary>
		/// Outward normal of each face, in face order.
		/// </summary>
		public static readonly Vector3[] Normals = {
			-Vector3.UnitX,
			 Vector3.UnitX,
			-Vector3.UnitY,
			 Vector3.UnitY,
			-Vector3.UnitZ,
			 Vector3.UnitZ
		};

		/// <summary>
		/// One tangent per face, lying in that face's plane.
		/// </summary>
		public static readonly Vector3[] Tangents = {
			Vector3.UnitZ,
			-Vector3.UnitZ,
			Vector3.UnitX,
			-Vector3.UnitX,
			-Vector3.UnitX,
			Vector3.UnitX
		};

		public static readonly Vector2[] TexCoords = {
			Vector2.UnitX,
			Vector2.Zero,
			Vector2.One,
			Vector2.UnitY
		};

		/// <summary>
		/// Two triangles over a face's corners 0 to 3; FaceIndicesInverted lists the same triangles
		/// with reversed winding for the back side.
		/// </summary>
		public static readonly byte[] FaceIndices = {
			0, 2, 1,
			2, 3, 1
		};

		public static readonly byte[] FaceIndicesInverted = {
			0, 1, 2,
			2, 1, 3
		};

		public static readonly byte[] FaceFlags = {
			LEFT,
			RIGHT,
			BOTTOM,
			TOP,
			NEAR,
			FAR
		};

		/// <summary>
		/// For face i, the flag of the opposite face, which is the face that a neighbour on side i
		/// turns toward this block.
		/// </summary>
		public static readonly byte[] FaceFlagsFlipped = {
			RIGHT,
			LEFT,
			TOP,
			BOTTOM,
			FAR,
			NEAR
		};

		#endregion
		#region Variables

		byte _Visibility;

		#endregion
		#region Methods

		/// <summary>
		/// Writes the 24 unit-cube vertices, neither offset nor scaled, so InVertices must hold at
		/// least 24. Appends 36 indices, or 72 when InTwoSided adds the reversed triangles over the
		/// same vertices.
		/// </summary>
		public static void CreateLocalModelPart(VertexPos3Nor3Tan3Tex2[] InVertices, List<uint> InIndexList, bool InTwoSided)
		{
			for(int i = 0; i < NUM_FACES; ++i)
			{
				for(int j = 0; j < VERTICES_PER_FACE; ++j)
				{
					VertexPos3Nor3Tan3Tex2 vert;
					vert.Position = Positions[i * VERTICES_PER_FACE + j];
					vert.Normal = Normals[i];
					vert.Tangent = Tangents[i];
					vert.TexCoords = TexCoords[j];

					InVertices[i * VERTICES_PER_FACE + j] = vert;
				}
			}

			for(uint k = 0; k < NUM_FACES; ++k)
			{
				for(int j = 0; j < FaceIndices.Length; ++j)
				{
					InIndexList.Add(k * VERTICES_PER_FACE + FaceIndices[j]);
				}
			}

			if(InTwoSided)
			{
				for(uint k = 0; k < NUM_FACES; ++k)
				{
					for(int j = 0; j < FaceIndicesInverted.Length; ++j)
					{
						InIndexList.Add(k * VERTICES_PER_FACE + FaceIndicesInverted[j]);
					}
				}
			}
		}

		/// <summary>
		/// InSurroundingBlocks[i] is the neighbour on face i's side, so the array can have at most
		/// six entries. With a placed block, each neighbour pair clears its shared faces; with
		/// null, a block was removed and each neighbour gets back the face turned toward the empty
		/// cell.
		/// </summary>
		public static void UpdateVisibility(Block InNewBlock, Block[] InSurroundingBlocks)
		{
			if(InNewBlock != null)
			{
				for(int i = 0; i < InSurroundingBlocks.Length; ++i)
				{
					UpdateFaceVisibility(FaceFlags[i], FaceFlagsFlipped[i], InNewBlock, InSurroundingBlocks[i]);
				}
			}
			else
			{
				for(int i = 0; i < InSurroundingBlocks.Length; ++i)
				{
					// The bit is added only while it is clear, so += sets exactly that bit; e.g.
					// the left neighbour (i = 0) with mask 61, RIGHT cleared, ends at 63.
					if(InSurroundingBlocks[i] != null && (InSurroundingBlocks[i].Visibility & FaceFlagsFlipped[i]) == 0)
					{
						InSurroundingBlocks[i].Visibility += FaceFlagsFlipped[i];
					}
				}
			}
		}

		/// <summary>
		/// InBlock1 must not be null; a null InBlock2 means empty space and leaves both masks
		/// alone. Neighbours of the same type hide both touching faces. Otherwise a face is hidden
		/// only when the type across it is Blocking and fully opaque, so an opaque blocking type
		/// next to a transparent one hides the transparent block's face and keeps its own.
		/// </summary>
		public static void UpdateFaceVisibility(byte InB1, byte InB2, Block InBlock1, Block InBlock2)
		{
			if(InBlock2 == null)
			{
				return;
			}

			if(InBlock1.TypeId == InBlock2.TypeId)
			{
				InBlock1.Visibility -= InB1;
				InBlock2.Visibility -= InB2;
			}
			else
			{
				var type1 = SharedCore.World.BlockTypeList[InBlock1.TypeId];
				var type2 = SharedCore.World.BlockTypeList[InBlock2.TypeId];

				if(type2.Flags.HasFlag(EBlockFlags.Blocking) && type2.Material.TransparencyType == ETransparencyType.None)
				{
					InBlock1.Visibility -= InB1;
				}

				if(type1.Flags.HasFlag(EBlockFlags.Blocking) && type1.Material.TransparencyType == ETransparencyType.None)
				{
					InBlock2.Visibility -= InB2;
				}
			}
		}

		/// <summary>
		/// True when the camera lies on the inner side of the face's plane, so the face points away
		/// from it; e.g. face 0 sits at InBlockPosition.X and counts as a back face once the
		/// camera's X exceeds that. An index outside 0 to 5 gives false.
		/// </summary>
		protected static bool IsBackFace(int InFaceIndex, Vector3 InCamPosition, Vector3 InBlockPosition)
		{
			switch(InFaceIndex)
			{
				case 0:
					return InCamPosition.X > InBlockPosition.X;

				case 1:
					return InCamPosition.X < InBlockPosition.X + SharedCore.World.BlockSize;

				case 2:
					return InCamPosition.Y > InBlockPosition.Y;

				case 3:
					return InCamPosition.Y < InBlockPosition.Y + SharedCore.World.BlockSize;

				case 4:
					return InCamPosition.Z > InBlockPosition.Z;

				case 5:
					return InCamPosition.Z < InBlockPosition.Z + SharedCore.World.BlockSize;
			}

			return false;
		}

		protected Block(uint InPosition, ushort InTypeId)
		{
			TypeId = InTypeId;
			Position = InPosition;
			// Written to the field rather than the property, so constructing a block never
			// invalidates a tree node.
			_Visibility = MAX_VISIBILITY;
		}

		#endregion
		#region Declarations

		public override string ToString()
		{
			var pos  = SharedCore.World.GetBlockPos(Position);
			var name = SharedCore.World.BlockTypeList[TypeId].DisplayName;

			return $"{name} [Index: {Position} Pos: {pos}]";
		}

		#endregion

		#region Virtual Methods

		public virtual void Setup()
		{
		}

		/// <summary>
		/// The base Touch and UnTouch accept every contact by returning true.
		/// </summary>
		public virtual bool Touch(Actor InActor, bool InWasTeleported)
		{
			return true;
		}

		public virtual bool UnTouch(Actor InActor, bool InWasTeleported)
		{
			return true;
		}

		public virtual NearBlockInfo GetNearBlockInfo(CubyWorld InWorld)
		{
			return new NearBlockInfo(this, GetBoundingBox(InWorld));
		}
		
		/// <summary>
		/// The box starts at the block's world-space corner, which is its grid position times
		/// BlockSize, and is given BlockSize along each axis.
		/// </summary>
		public virtual BoundingBox GetBoundingBox(CubyWorld InWorld)
		{
			return new BoundingBox(InWorld.GetBlockPos(Position).ToSizedVector3(), Vector3.One * InWorld.BlockSize);
		}

		public virtual void CreateModelPart(VertexPos3Nor3Tan3Tex2[] InVertices, List<uint> InIndexList, ref int InOutVertexCounter)
		{
			if(_Visibility == 0)
			{
				return;
			}

			var pos = SharedCore.World.GetBlockPos(Position).ToSizedVector3();

			uint startVertex = (uint)InOutVertexCounter;

			int startFace = 0;
			int endFace = NUM_FACES;
			int faceCount = 0;

			// Blocks at or below height zero only offer their top face, and only when its bit is
			// set.
			if(pos.Y <= 0f)
			{
				startFace = FLOOR_INDEX;
				endFace = startFace + 1;
			}

			for(int i = startFace; i < endFace; ++i)
			{
				if((_Visibility & (1 << i)) != 0)
				{
					++faceCount;

					for(int j = 0; j < VERTICES_PER_FACE; ++j)
					{
						// Vertices past the array's end are not written but are still counted, so
						// a counter above InVertices.Length shows how many were needed; the
						// indices below are appended either way.
						if(InOutVertexCounter < InVertices.Length)
						{
							VertexPos3Nor3Tan3Tex2 vert;
							vert.Position = pos + Positions[i * VERTICES_PER_FACE + j] * SharedCore.World.BlockSize;
							vert.Normal = Normals[i];
							vert.Tangent = Tangents[i];
							vert.TexCoords = TexCoords[j];

							InVertices[InOutVertexCounter] = vert;
						}

						++InOutVertexCounter;
					}
				}
			}

			// Emitted faces sit back to back from startVertex, so the n-th one uses startVertex +
			// n * 4; e.g. startVertex 100 with two faces gives 100, 102, 101, 102, 103, 101, 104,
			// 106, 105, 106, 107, 105.
			for(int i = 0; i < faceCount; ++i)
			{
				for(int j = 0; j < FaceIndices.Length; ++j)
				{
					uint val = (uint)(startVertex + i * VERTICES_PER_FACE + FaceIndices[j]);
					InIndexList.Add(val);
				}
			}
		}

		/// <summary>
		/// Appends the world-space corners of visible faces turned toward the camera, four per
		/// face, with no bounds check, so InVertices needs room for 12 more entries.
		/// </summary>
		public virtual void CreateTraceGeometry(ref Vector3[] InVertices, ref Vector3 InCameraPosition, ref int InVertexCounter)
		{
			if(_Visibility == 0)
			{
				return;
			}

			var pos = SharedCore.World.GetBlockPos(Position).ToSizedVector3();

			int faceCount = 0;

			for(int i = 0; i < NUM_FACES; ++i)
			{
				if((_Visibility & (1 << i)) != 0)
				{
					if(IsBackFace(i, InCameraPosition, pos))
					{
						continue;
					}

					for(int j = 0; j < VERTICES_PER_FACE; ++j)
					{
						InVertices[InVertexCounter++] = pos + Positions[(i << 2) + j] * SharedCore.World.BlockSize;
					}

					// A cube can show at most three faces to any point, so the loop stops after
					// three.
					if(++faceCount >= 3)
					{
						break;
					}
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Block with config defaults and binary save hooks; the overridable members do nothing at this
	/// level.
	/// </summary>
	public abstract class DataBlock : Block, ICubyConfigClass
	{
		public DataBlock(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
		{
		}

		#region Virtual Methods

		public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
		{
			// Hands this block and the manager to SharedCore.SetConfigDefaults.
			SharedCore.SetConfigDefaults(this, InManager);
		}

		public virtual void SetConfigDefaults()
		{
		}

		public virtual void SetLanguageDefaults()
		{
		}

		public virtual void WriteData(BinaryWriter InWriter)
		{
		}

		public virtual void ReadData(BinaryReader InReader, uint InRevision)
		{
		}

		#endregion
	}

	/// <summary>
	/// Concrete block that adds nothing to the base behaviour.
	/// </summary>
	public class EnvBlock : Block
	{
		public EnvBlock(uint InPosition, ushort InTypeID) : base(InPosition, InTypeID)
		{
		}
	}
}
