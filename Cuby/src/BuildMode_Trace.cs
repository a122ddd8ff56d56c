using System;
using System.Numerics;

namespace Cuby;

/// <summary>
/// Build mode trace.
/// </summary>
public abstract class BuildMode_Trace : BuildMode
{
	protected virtual string SelectorBlockId => BlockIds.SelectionAdd;
	protected Block SelectedBlock => _SelectedBlock;
	protected Block BuildingBlock => _BuildingBlock;

	private MeshBlock _SelectorBlock;
	private Block _SelectedBlock;
	private Block _BuildingBlock;
	private Vector3 _SelectedNormal;
	private uint _SelectedIndex;

	/// <summary>
	/// Perform a build mode tick.
	/// </summary>
	/// <param name="InDeltaTime"> Time elapsed since last frame. </param>
	public override void Tick(float InDeltaTime)
	{
		// Losing the target clears the selected and building blocks as well as the marker mesh.
		if (!UpdateSelection())
		{
			DestroySelectorBlock();
		}
	}

	/// <summary>
	/// Called when build mode is unselected.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	public override void OnUnselected(Player InPlayer)
	{
		base.OnUnselected(InPlayer);

		DestroySelectorBlock();
	}

	/// <summary>
	/// Called when build button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be created. </returns>
	public override bool BuildBlock(Player InPlayer)
	{
		// Blocks are not built when nothing is targeted or when the chosen type is Permanent.
		if (_SelectedBlock == null || _BuildingBlock == null || SharedCore.World.BlockTypeList[Launcher.ServerBlockType].Flags.HasFlag(EBlockFlags.Permanent))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Called when destroy button is pressed.
	/// </summary>
	/// <param name="InPlayer"> Player reference. </param>
	/// <returns> True if block should be destroyed. </returns>
	public override bool DestroyBlock(Player InPlayer)
	{
		// Blocks whose type is flagged Permanent cannot be destroyed.
		if (_SelectedBlock == null || SharedCore.World.BlockTypeList[_SelectedBlock.TypeId].Flags.HasFlag(EBlockFlags.Permanent))
		{
			return false;
		}

		var netBuffer = new dalbeVia.Net.NetBuffer();
		netBuffer.AppendByte((byte)EBuildSelectionType.List);
		netBuffer.AppendUInt32(SelectedBlock.Position);

		// Destroy needs no block type, so 0 fills the type argument.
		SharedCore.RepManager.Spawn<BuildTask_Destroy>(null, null, [netBuffer, (ushort)0]);
		return true;
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="InLauncher"> Block launcher reference. </param>
	protected BuildMode_Trace(BlockLauncher InLauncher) : base(InLauncher)
	{
	}

	/// <summary>
	/// Update current selection.
	/// </summary>
	/// <returns> True if player is targeting some block. </returns>
	protected virtual bool UpdateSelection()
	{
		if (Launcher == null || SharedCore.World == null || !SharedCore.World.IsLoaded)
		{
			return false;
		}

		if (Launcher.Owner is not Pawn pawn || pawn.Controller == null)
		{
			return false;
		}

		return Launcher.UseDistanceSelect ? UpdateDistanceSelection(pawn) : UpdateTraceSelection(pawn);
	}

	/// <summary>
	/// Update current selection using select distance.
	/// </summary>
	/// <returns> True if player is targeting some block. </returns>
	protected virtual bool UpdateDistanceSelection(Pawn InPawn)
	{
		if (InPawn.RootComponent == null)
		{
			return false;
		}

		InPawn.GetView(out Vector3 start, out _);
		Vector3 target = start + InPawn.RootComponent.Transform.Forward * Launcher.SelectDistance;

		// Converts from world units to cell coordinates before the bounds check and the index
		// lookup.
		Vector3 temp = target / SharedCore.World.BlockSize;
		if (!SharedCore.World.IsInBounds(ref temp))
		{
			return false;
		}

		var index = SharedCore.World.GetPositionIndex((ushort)temp.X, (ushort)temp.Y, (ushort)temp.Z);
		bool areWeLookingAtBlock = SharedCore.World.FindBlock(index, out Block targetBlock);

		// A new block is created only when the cell changes, or when a different block now fills
		// it, so aiming at the same spot each frame costs nothing.
		if (index != _SelectedIndex || _SelectedBlock == null || areWeLookingAtBlock && targetBlock != _SelectedBlock)
		{
			_SelectedIndex = index;
			if (areWeLookingAtBlock)
			{
				_SelectedBlock = _BuildingBlock = targetBlock;
			}
			else
			{
				// An empty cell gets a placeholder selector block, so the selected block and the
				// building block are the same cell.
				_SelectedBlock = _BuildingBlock = SharedCore.World.CreateBlock(SelectorBlockId, index);
			}

			OnSelectionChanged();
		}

		return true;
	}

	/// <summary>
	/// Update current selection using trace.
	/// </summary>
	/// <returns> True if player is targeting some block. </returns>
	protected virtual bool UpdateTraceSelection(Pawn InPawn)
	{
		if (InPawn.RootComponent == null)
		{
			return false;
		}
		
		InPawn.GetView(out Vector3 start, out _);
		Vector3 target = start + InPawn.RootComponent.Transform.Forward * Launcher.SelectDistance;

		TraceResult result = Actor.Trace(InPawn, ref start, ref target, ETraceFlags.FastActorCollision);
		if (result == null)
		{
			return false;
		}

		if (result.Object is not Block selectedBlock)
		{
			return false;
		}

		// The building cell depends on the aimed face, so a change of normal alone also counts as
		// a new selection.
		if (_SelectedBlock != selectedBlock || _SelectedNormal != result.Normal)
		{
			_SelectedBlock = selectedBlock;
			_SelectedNormal = result.Normal;

			Vector3 temp = SharedCore.World.GetBlockPos(_SelectedBlock.Position).ToVector3() + result.Normal;
			// At the edge of the world the adjacent cell can fall out of bounds. This returns
			// false, and Tick then clears the selection.
			if (!SharedCore.World.IsInBounds(ref temp))
			{
				return false;
			}

			var index = SharedCore.World.GetPositionIndex((ushort)temp.X, (ushort)temp.Y, (ushort)temp.Z);
			_BuildingBlock = SharedCore.World.CreateBlock(SelectorBlockId, index);

			OnSelectionChanged();
		}

		return true;
	}

	/// <summary>
	/// Create selection.
	/// </summary>
	protected virtual void OnSelectionChanged()
	{
		CreateSelectorBlock();
	}
	
	/// <summary>
	/// Create selector block.
	/// </summary>
	private void CreateSelectorBlock()
	{
		// The marker mesh is only shown on clients.
		if (!Launcher.IsClient || _SelectedBlock == null)
		{
			return;
		}

		// The marker mesh is spawned once and then moved from target to target instead of being
		// created again.
		_SelectorBlock ??= Launcher.Spawn<MeshBlock>();
		_SelectorBlock.Teleport(SharedCore.World.GetBlockPos(_SelectedBlock.Position).ToSizedVector3(), Quaternion.Identity);
		_SelectorBlock.SetBlockType(SelectorBlockId);
	}

	/// <summary>
	/// Destroy selector block.
	/// </summary>
	private void DestroySelectorBlock()
	{
		// The targets are cleared even when no marker exists, so the next update always counts as
		// a change.
		_SelectedBlock = _BuildingBlock = null;
		_SelectedNormal = Vector3.Zero;

		if (_SelectorBlock == null)
		{
			return;
		}

		_SelectorBlock.Dispose();
		_SelectorBlock = null;
	}
}
