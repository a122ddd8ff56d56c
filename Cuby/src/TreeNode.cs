/*
 * Splits a world into an octree of boxes where only leaf nodes hold blocks, keyed by block
 * position, and each leaf owns one model built from its blocks. Insert and Remove walk down to a
 * leaf and mark it dirty. Build later rebuilds dirty leaves on clients, filling a shared vertex
 * buffer, and splits a leaf into eight children when its vertex count passes the limit. Render
 * draws the leaves whose boxes meet the camera frustum, and the query methods walk the same tree
 * to find blocks, bounds or block lists.
 */
namespace Cuby;

using System;
using System.Numerics;
using System.Collections.Generic;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net.Replication;

public class TreeNode: CoreDisposable {
	public const int MAX_BLOCKS_PER_NODE = 2147483647;
	/// <summary>
	/// Largest vertex count one leaf's model may hold; Build splits a leaf whose blocks need more.
	/// </summary>
	public const int MAX_VERTICES_PER_NODE = 65535;
	/// <summary>
	/// CreateChildNodes always makes exactly this many children.
	/// </summary>
	public const byte NUM_CHILD_NODES = 8;

	private CubyWorld _World;
	private PBR_Model _Model;
	/// <summary>
	/// Blocks keyed by Block.Position; only leaves keep entries, because CreateChildNodes empties
	/// this after moving the blocks down.
	/// </summary>
	private Dictionary<uint, Block> _Blocks;
	/// <summary>
	/// Zero for the root, otherwise one more than the parent's depth.
	/// </summary>
	private int _Depth;
	/// <summary>
	/// Set whenever the block set changes; Build skips leaves where it is false.
	/// </summary>
	private bool _IsDirty;

	public TreeNode(CubyWorld InWorld, TreeNode InParentNode, BoundingBox InBox) {
		if (InWorld == null) {
			throw new ArgumentNullException(nameof(InWorld));
		}
		if (InBox == null) {
			throw new ArgumentNullException(nameof(InBox));
		}
		ParentNode = InParentNode;
		Box = InBox;

		_World = InWorld;
		_Blocks = new Dictionary<uint, Block>();
		if (InParentNode != null) {
			_Depth = InParentNode._Depth + 1;
		}
		// Starting dirty makes the first Build create a model before any change is made.
		_IsDirty = true;
	}

	/// <summary>
	/// Null for a leaf; after CreateChildNodes it holds eight children, and this node keeps no
	/// blocks of its own.
	/// </summary>
	public TreeNode[] ChildNodes { get; private set; }
	public TreeNode ParentNode { get; private set; }
	public BoundingBox Box { get; private set; }

	/// <summary>
	/// Descends only into nodes whose box contains InBlockPos and looks up InBlockIndex in the leaf
	/// reached. A position outside the root box returns false without any lookup, so the position
	/// must match the block being sought.
	/// </summary>
	public bool FindBlock(uint InBlockIndex, ref Vector3 InBlockPos, ref Block OutBlock) {
		if (!Box.Contains(InBlockPos)) {
			return false;
		}
		if (ChildNodes == null) {
			return _Blocks.TryGetValue(InBlockIndex, out OutBlock);
		}
		foreach (var Node in ChildNodes) {
			if (Node.FindBlock(InBlockIndex, ref InBlockPos, ref OutBlock)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first leaf, in child array order, whose box contains InBlockPos; OutResult is
	/// left unchanged when no leaf does.
	/// </summary>
	public bool FindNode(uint InBlockIndex, ref Vector3 InBlockPos, ref TreeNode OutResult) {
		if (!Box.Contains(InBlockPos)) {
			return false;
		}
		if (ChildNodes == null) {
			OutResult = this;
			return true;
		}
		foreach (var Node in ChildNodes) {
			if (Node.FindNode(InBlockIndex, ref InBlockPos, ref OutResult)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stores the block in a leaf whose box holds its centre. Returns false for null, for a block
	/// outside this box, or for a key already present, so one position holds at most one block.
	/// </summary>
	public bool Insert(Block InBlock) {
		if (InBlock == null || !Intersects(InBlock)) {
			return false;
		}
		if (ChildNodes != null) {
			return InsertInChildNodes(InBlock);
		}
		if (_Blocks.ContainsKey(InBlock.Position)) {
			//Bad things can happen if this occurs so lets make sure that it doesn't.
			Log.Default.WriteLine("Invalid block insert!", ELogType.Warning);
			return false;
		}
		_Blocks.Add(InBlock.Position, InBlock);
		// Marks the leaf so the next Build rebuilds its model.
		_IsDirty = true;
		return true;
	}

	/// <summary>
	/// Does no box test: the children are tried in order until one removes the block, so an absent
	/// block costs a search of the whole subtree.
	/// </summary>
	public bool Remove(Block InBlock) {
		if (ChildNodes != null) {
			return RemoveInChildNodes(InBlock);
		}
		// InBlock is replaced by the stored instance, so removal uses the key of the block
		// actually held.
		if (!_Blocks.TryGetValue(InBlock.Position, out InBlock)) {
			return false;
		}
		_Blocks.Remove(InBlock.Position);
		_IsDirty = true;
		return true;
	}

	/// <summary>
	/// Widens InOutMin and InOutMax to include every leaf block whose grid Y is above zero. The
	/// caller seeds both: with min (5,5,5), a block at (2,7,9) lowers min.X to 2 and leaves min.Y
	/// and min.Z unchanged.
	/// </summary>
	public void GetCroppedMinMax(ref BlockPosition InOutMin, ref BlockPosition InOutMax) {
		if (ChildNodes != null) {
			foreach (var Node in ChildNodes) {
				Node.GetCroppedMinMax(ref InOutMin, ref InOutMax);
			}
			return;
		}
		foreach (var BlockData in _Blocks) {
			var Block = BlockData.Value;
			var BlockPosition = _World.GetBlockPos(Block.Position);
			// Blocks at grid Y 0 or below take no part in the bounds.
			if (BlockPosition.Y <= 0) {
				continue;
			}
			if (BlockPosition.X < InOutMin.X) {
				InOutMin.X = BlockPosition.X;
			}
			if (BlockPosition.Y < InOutMin.Y) {
				InOutMin.Y = BlockPosition.Y;
			}
			if (BlockPosition.Z < InOutMin.Z) {
				InOutMin.Z = BlockPosition.Z;
			}
			if (BlockPosition.X > InOutMax.X) {
				InOutMax.X = BlockPosition.X;
			}
			if (BlockPosition.Y > InOutMax.Y) {
				InOutMax.Y = BlockPosition.Y;
			}
			if (BlockPosition.Z > InOutMax.Z) {
				InOutMax.Z = BlockPosition.Z;
			}
		}
	}

	/// <summary>
	/// Appends each leaf block whose grid position lies within InMin..InMax, both ends inclusive;
	/// with min (0,0,0) and max (2,2,2), a block at (2,1,0) is added but one at (3,1,0) is not.
	/// </summary>
	public void AddBlocks(List<Block> InBlockList, bool InCrop, ref BlockPosition InMin, ref BlockPosition InMax) {
		if (ChildNodes != null) {
			foreach (var Node in ChildNodes) {
				Node.AddBlocks(InBlockList, InCrop, ref InMin, ref InMax);
			}
			return;
		}
		foreach (var BlockData in _Blocks) {
			var Block = BlockData.Value;
			var BlockPosition = _World.GetBlockPos(Block.Position);
			if (BlockPosition.X < InMin.X || BlockPosition.X > InMax.X || BlockPosition.Y < InMin.Y || BlockPosition.Y > InMax.Y || BlockPosition.Z < InMin.Z || BlockPosition.Z > InMax.Z) {
				continue;
			}
			InBlockList.Add(Block);
		}
	}

	/// <summary>
	/// Rebuilds dirty leaves on clients only. CreateModelPart writes into InVertices from index 0
	/// while NumVertices counts the entries written; indices are grouped by block type, so each
	/// type becomes one part drawn with that type's material.
	/// </summary>
	public void Build(VertexPos3Nor3Tan3Tex2[] InVertices) {
		if (SharedCore.RepManager.NetMode != ENetMode.Client || InVertices == null) {
			return;
		}
		if (ChildNodes != null) {
			foreach (var Node in ChildNodes) {
				Node.Build(InVertices);
			}
			return;
		}
		// A clean leaf keeps its current model.
		if (!_IsDirty) {
			return;
		}
		_IsDirty = false;
		Dictionary<ushort, List<uint>> Indices = new Dictionary<ushort, List<uint>>();
		int NumVertices = 0;
		if (_Blocks.Count <= MAX_BLOCKS_PER_NODE) {
			foreach (var BlockData in _Blocks) {
				var Block = BlockData.Value;
				// Blocks whose type is flagged Hidden are left out unless the world shows hidden
				// blocks.
				if (!_World.ShowHiddenBlocks && _World.BlockTypeList[Block.TypeId].Flags.HasFlag(EBlockFlags.Hidden)) {
					continue;
				}
				if (!Indices.TryGetValue(Block.TypeId, out List<uint> TypeIndices)) {
					TypeIndices = new List<uint>();
					Indices.Add(Block.TypeId, TypeIndices);
				}
				Block.CreateModelPart(InVertices, TypeIndices, ref NumVertices);
			}
		}
		// With too many vertices for one leaf, the blocks move into eight children that are built
		// separately, and this node stops drawing. For example, 70000 written vertices exceed
		// 65535 and trigger the split.
		if (_Blocks.Count > MAX_BLOCKS_PER_NODE || NumVertices > MAX_VERTICES_PER_NODE) {
			CreateChildNodes();
		} else {
			List<ModelPart> Parts = new List<ModelPart>();
			foreach (var TypeIndices in Indices) {
				CubyMaterial Material = _World.BlockTypeList[TypeIndices.Key].Material;
				// A type without a material, or without any indices, gets no part.
				if (Material != null && TypeIndices.Value.Count > 0) {
					Parts.Add(new NodeModelPart(Material, TypeIndices.Value.ToArray()));
				}
			}
			// Only the first NumVertices entries belong to this leaf, so they are copied out of
			// the shared buffer before the next leaf writes over it.
			VertexPos3Nor3Tan3Tex2[] Vertices = new VertexPos3Nor3Tan3Tex2[NumVertices];
			Array.Copy(InVertices, 0, Vertices, 0, Vertices.Length);
			// The previous model is released before it is replaced.
			_Model?.Dispose();
			_Model = new PBR_Model(Parts, Vertices);
		}
	}

	/// <summary>
	/// Adds to the counters for each leaf whose box meets the camera frustum; a parent outside the
	/// frustum skips its whole subtree.
	/// </summary>
	public void Render(ref int InOutNumTriangles, ref int InOutNumNodes) {
		var Frustum = GameCore.ModelRenderer.Camera.Frustum;
		if (!Frustum.Intersects(Box)) {
			return;
		}
		if (ChildNodes != null) {
			foreach (var Node in ChildNodes) {
				Node.Render(ref InOutNumTriangles, ref InOutNumNodes);
			}
			return;
		}
		int NumTriangles = 0;
		if (_Model != null) {
			foreach (NodeModelPart Part in _Model.Parts) {
				GameCore.ModelRenderer.Draw(_Model, Part, Part.Material, Matrix4x4.Identity);
				// Indices are summed across parts and divided by three once, so parts with 6 and 3
				// indices add 3 triangles.
				NumTriangles += Part.Indices.Length;
			}
		}
		InOutNumTriangles += NumTriangles / 3;
		// Visible leaves are counted even when they have no model.
		InOutNumNodes++;
	}

	/// <summary>
	/// Marks every leaf dirty, so the next Build rebuilds all models.
	/// </summary>
	public void Invalidate() {
		if (ChildNodes != null) {
			foreach (var Node in ChildNodes) {
				Node.Invalidate();
			}
			return;
		}
		_IsDirty = true;
	}

	/// <summary>
	/// Children are disposed whatever InDisposing is; this node's blocks and model are released
	/// only on an explicit dispose.
	/// </summary>
	protected override void Dispose(bool InDisposing) {
		if (ChildNodes != null) {
			foreach (var Node in ChildNodes) {
				Node.Dispose();
			}
		}
		if (InDisposing) {
			_Blocks.Clear();
			_Model?.Dispose();
			_Model = null;
		}
	}

	/// <summary>
	/// Tests the block's centre, its sized grid position plus half of BlockSize on each axis,
	/// strictly inside this box. With BlockSize 1, a sized position of (2,0,3) is tested at
	/// (2.5,0.5,3.5); a point exactly on a face counts as outside.
	/// </summary>
	protected bool Intersects(Block InBlock) {
		Vector3 BlockPosition = _World.GetBlockPos(InBlock.Position).ToSizedVector3() + new Vector3(_World.BlockSize * 0.5f);
		return BlockPosition.X > Box.Min.X && BlockPosition.Y > Box.Min.Y && BlockPosition.Z > Box.Min.Z &&
			BlockPosition.X < Box.Max.X && BlockPosition.Y < Box.Max.Y && BlockPosition.Z < Box.Max.Z;
	}

	/// <summary>
	/// Stops at the first child that accepts the block, so the block is stored in one leaf only.
	/// </summary>
	protected bool InsertInChildNodes(Block InBlock) {
		for (int i = 0; i < ChildNodes.Length; i++) {
			if (ChildNodes[i].Insert(InBlock)) {
				return true;
			}
		}
		return false;
	}

	protected bool RemoveInChildNodes(Block InBlock) {
		for (int i = 0; i < ChildNodes.Length; i++) {
			if (ChildNodes[i].Remove(InBlock)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Children 0 to 3 have their minimum corner at Box.Min.Y and children 4 to 7 at Box.Min.Y plus
	/// HalfSize.Y; within each group, X and Z are offset by HalfSize in every combination.
	/// </summary>
	protected void CreateChildNodes() {
		Vector3 HalfSize = (Box.Max - Box.Min) * 0.5f;
		ChildNodes = new TreeNode[NUM_CHILD_NODES];
		ChildNodes[0] = new TreeNode(_World, this, new BoundingBox(Box.Min, HalfSize));
		ChildNodes[1] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X + HalfSize.X, Box.Min.Y, Box.Min.Z), HalfSize));
		ChildNodes[2] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X, Box.Min.Y, Box.Min.Z + HalfSize.Z), HalfSize));
		ChildNodes[3] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X + HalfSize.X, Box.Min.Y, Box.Min.Z + HalfSize.Z), HalfSize));
		ChildNodes[4] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X, Box.Min.Y + HalfSize.Y, Box.Min.Z), HalfSize));
		ChildNodes[5] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X + HalfSize.X, Box.Min.Y + HalfSize.Y, Box.Min.Z), HalfSize));
		ChildNodes[6] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X, Box.Min.Y + HalfSize.Y, Box.Min.Z + HalfSize.Z), HalfSize));
		ChildNodes[7] = new TreeNode(_World, this, new BoundingBox(new Vector3(Box.Min.X + HalfSize.X, Box.Min.Y + HalfSize.Y, Box.Min.Z + HalfSize.Z), HalfSize));
		// The blocks move down and each child is built with the world's shared vertex buffer; this
		// node is then emptied so it holds no blocks or model of its own.
		foreach (var Block in _Blocks) {
			InsertInChildNodes(Block.Value);
		}
		foreach (var Node in ChildNodes) {
			Node.Build(_World.BuildVertices);
		}
		_Blocks.Clear();
		_Model?.Dispose();
		_Model = null;
		// This node is now a parent, and Build only recurses into its children.
		_IsDirty = false;
	}
}
