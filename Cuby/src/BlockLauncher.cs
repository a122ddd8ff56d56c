/*
 * Turns a weapon into a block-building tool. The client keeps the player's choices in
 * BlockLauncherSettings and sends them through server-targeted net methods, and the server keeps
 * its own copies (ServerBlockType, ServerBuildType and the distance fields). Build modes are
 * created in Created from a list of types, and at most one is current at a time. Selecting,
 * unselecting, ticking and building are passed on to that mode. Build actions either run on the
 * client or go to the server, which checks them before spawning a build task. Forms are created on
 * demand, and each one clears its own field when it closes.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Cuby
{
	public class BlockLauncher : Weapon
	{
		public const string TOGGLE_BUILDFORM_NAME = @"ToggleBuildForm";
		/// <summary>
		/// These are the bounds and step for SetSelectDistance. With Shift held, NextWeapon lowers
		/// the distance by 32 and PrevWeapon raises it, so 160 drops to 128, and 128 stays at 128.
		/// </summary>
		public const int MAX_SELECT_DISTANCE = 768;
		public const int MIN_SELECT_DISTANCE = 128;
		public const int SELECT_DISTANCE_CHANGE = 32;
		public const byte NUM_BLOCK_SELECTION = 10;

		/// <summary>
		/// Shared by every instance and filled once by LoadStaticContent on the first client-side
		/// Created.
		/// </summary>
		private static ContentManager BlockLauncherContent = null;

		//Attributes
		BlockBarForm _BlockBarForm = null;
		BlockTypeForm _BlockTypeForm = null;
		BuildTypeForm _BuildTypeForm = null;
		List<Type> _BuildModeTypes;
		Player _PlayerOwner = null;
		/// <summary>
		/// These two fields hold the values the client sent through ServerSetSelectDistance and
		/// ServerSetUseDistanceSelect. The properties below read them only when Settings is null,
		/// and Settings is assigned only on the client.
		/// </summary>
		int _ServerSelectDistance;
		bool _ServerUseDistanceSelect;

		//Properties
		[NetVariable(SendType = ENetSendType.ReliableSequenced, RepNotify = "OnServerBlockTypeRep")]
		public ushort ServerBlockType { get; private set; } = 0;
		/// <summary>
		/// Replicated reliably. ServerBlockType above calls OnServerBlockTypeRep when it changes,
		/// but this property has no change notification.
		/// </summary>
		[NetVariable(SendType = ENetSendType.ReliableSequenced)]
		public byte ServerBuildType { get; private set; } = 0;
		public int SelectDistance => Settings == null ? _ServerSelectDistance : Settings.SelectDistance;
		public bool UseDistanceSelect => Settings == null ? _ServerUseDistanceSelect : Settings.UseDistanceSelect;
		public List<BuildMode> BuildModeList { get; private set; }
		/// <summary>
		/// Null when SetBuildMode was given an index outside BuildModeList.
		/// </summary>
		public BuildMode BuildMode { get; private set; }
		public List<BuildAction> BuildActionList { get; private set; }
		public BuildAction Action_Destroy { get; private set; }
		public BuildAction Action_Replace { get; private set; }
		public BuildAction Action_Fill { get; private set; }
		public BuildAction Action_Hollow { get; private set; }
		public BuildAction Action_Edit { get; private set; }
		/// <summary>
		/// Assigned only on the client in Created, so it is null on the server.
		/// </summary>
		public BlockLauncherSettings Settings { get; private set; }
		/// <summary>
		/// The id stored in Settings.ClientBlockTypes at Settings.ClientSelection. The server's
		/// clamped copy is ServerBlockType.
		/// </summary>
		public ushort ClientBlockType { get; private set; }
		/// <summary>
		/// Set to true at the end of the client part of Created. While it is false, SwitchWeapon,
		/// NextWeapon and PrevWeapon fall back to normal weapon switching.
		/// </summary>
		public bool IsActive { get; private set; }

		/// <summary>
		/// The first call creates the shared manager and loads the two highlight textures into
		/// BlockBarForm's static fields. Later calls only return the existing manager.
		/// </summary>
		static ContentManager LoadStaticContent()
		{
			//Create content manager
			if (BlockLauncherContent == null)
			{
				BlockLauncherContent = new ContentManager();
				BlockLauncherContent.RegisterDevice<GraphicsDevice>(GameCore.Instance.Graphics);
				BlockBarForm.HighLightTex = BlockLauncherContent.Load<Texture2D>(@"Content/Textures/Forms/HighLight.png");
				BlockBarForm.HighLightWaitingTex = BlockLauncherContent.Load<Texture2D>(@"Content/Textures/Forms/HighLightWaiting.png");
			}
			return BlockLauncherContent;
		}

		public override void Tick(float InDeltaTime)
		{
			base.Tick(InDeltaTime);

			//Tick build mode
			if (IsSelected)
				BuildMode?.Tick(InDeltaTime);
		}
		/// <summary>
		/// CreateBlockBarForm needs a loaded world, so it is tried again here for a launcher that
		/// was selected before the world finished loading.
		/// </summary>
		public override void OnWorldLoaded(World InWorld)
		{
			base.OnWorldLoaded(InWorld);

			if (IsClient)
				CreateBlockBarForm();
		}
		public override void OnSelected()
		{
			base.OnSelected();

			BuildMode?.OnSelected(_PlayerOwner);

			if (IsClient)
				CreateBlockBarForm();
		}
		/// <summary>
		/// The FormClosed handlers of the closed forms reset their fields, so the forms can be
		/// created again on the next selection.
		/// </summary>
		public override void OnUnselected()
		{
			base.OnUnselected();

			BuildMode?.OnUnselected(_PlayerOwner);
			_BuildTypeForm?.Close();
			_BlockBarForm?.Close();
		}
		/// <summary>
		/// The mode is applied locally first, which stores a valid index in
		/// Settings.ClientBuildType, and then the stored value is sent to the server. An
		/// out-of-range index leaves ClientBuildType unchanged, so the previous index is sent.
		/// </summary>
		public virtual void SelectBuildMode(byte InIndex)
		{
			//Client only
			if (!IsClient)
				return;

			SetBuildMode(InIndex);
			ServerChangeBuildMode(Settings.ClientBuildType);
		}
		/// <summary>
		/// Only the saved slot table and the bar change. ClientBlockType and ServerBlockType stay
		/// as they are, even when InIndex is the current selection.
		/// </summary>
		public virtual void SetBlockType(int InIndex, ushort InTypeID)
		{
			Settings.ClientBlockTypes[InIndex] = InTypeID;
			_BlockBarForm?.BlockTypesChanged();
		}
		/// <summary>
		/// Nothing happens unless the owner is a Pawn with a controller and a build mode is
		/// current.
		/// </summary>
		public virtual void BuildBlock()
		{
			Pawn PawnOwner = Owner as Pawn;
			if (PawnOwner?.Controller != null)
				BuildMode?.BuildBlock(PawnOwner.Controller);
		}
		public virtual void DestroyBlock()
		{
			Pawn PawnOwner = Owner as Pawn;
			if (PawnOwner?.Controller != null)
				BuildMode?.DestroyBlock(PawnOwner.Controller);
		}

		/// <summary>
		/// Fire mode 0 destroys blocks and fire mode 1 builds them.
		/// </summary>
		protected override void SetDefaultProperties()
		{
			base.SetDefaultProperties();

			//Create lists
			_BuildModeTypes = new List<Type>();
			BuildModeList = new List<BuildMode>();

			//Set FireModes
			FireModes[0] = new DestroyFire(this);
			FireModes[1] = new BuildFire(this);

			//Set group
			GroupIndex = 1;
		}
		/// <summary>
		/// Settings is read by the client steps below (saved block type, build mode and distances),
		/// so it is assigned first.
		/// </summary>
		protected override void Created()
		{
			//get settings
			if (IsClient)
				Settings = SharedCore.Config.BlockLauncherSettings;

			base.Created();

			//Create action list
			BuildActionList = new List<BuildAction>();
			// The order of these adds fixes the indices used by BuildAction(int) and
			// ServerBuildAction: Destroy 0, Replace 1, Fill 2, Hollow 3, Edit 4. Edit is the only
			// one created with true.
			BuildActionList.Add(Action_Destroy = new BuildAction("Destroy", OnDestroy, false));
			BuildActionList.Add(Action_Replace = new BuildAction("Replace", OnReplace, false));
			BuildActionList.Add(Action_Fill = new BuildAction("Fill", OnFill, false));
			BuildActionList.Add(Action_Hollow = new BuildAction("Hollow", OnHollow, false));
			BuildActionList.Add(Action_Edit = new BuildAction("Edit", OnEdit, true));

			//Load build action content
			if (IsClient)
				foreach (var Action in BuildActionList)
					Action.LoadContent(Content);

			//Create build mode types list
			SetBuildModeTypes();

			//Create static build modes
			SetBuildModes();

			//Set owner
			if (Owner != null)
				_PlayerOwner = Owner.Owner as Player;

			//Client only
			if (IsClient)
			{
				//Create content
				LoadStaticContent();

				//Set client properties from saved settings
				ClientBlockType = Settings.ClientBlockTypes[Settings.ClientSelection];
				// Restores the saved build mode and block type. The saved distance settings are
				// also pushed, so the server copies match the client.
				SelectBuildMode(Settings.ClientBuildType);
				ServerChangeBlockType(ClientBlockType);
				ServerSetSelectDistance(Settings.SelectDistance);
				ServerSetUseDistanceSelect(Settings.UseDistanceSelect);

				//Create input
				Holder?.InputComponent.BindAxis(TOGGLE_BUILDFORM_NAME, ToggleBuildForm);

				//Activate build system
				IsActive = true;
			}
		}
		/// <summary>
		/// Unbinds the input bound in Created, takes the current mode out of selection and closes
		/// all three forms.
		/// </summary>
		protected override void Destroyed()
		{
			base.Destroyed();

			//Client only
			if (IsClient)
			{
				Holder?.InputComponent.UnBindAxis(TOGGLE_BUILDFORM_NAME);
			}

			//Unselect build mode
			BuildMode?.OnUnselected(_PlayerOwner);

			//Close forms
			_BlockBarForm?.Close();
			_BlockTypeForm?.Close();
			_BuildTypeForm?.Close();
		}

		/// <summary>
		/// Runs when the replicated ServerBlockType changes, so the bar shows the type the server
		/// accepted.
		/// </summary>
		protected virtual void OnServerBlockTypeRep(object InLastValue)
		{
			_BlockBarForm?.SelectionChanged();
		}
		/// <summary>
		/// Bound as an axis. A zero amount closes the build type form, and a non-zero amount opens
		/// it only while the launcher is selected and no form is open. The FormClosed handler
		/// clears the field so the form can be opened again.
		/// </summary>
		protected void ToggleBuildForm(float InAmount)
		{
			if (InAmount == 0)
				_BuildTypeForm?.Close();
			else if (IsSelected && _BuildTypeForm == null)
			{
				_BuildTypeForm = ObjectManager.CreateInstance<BuildTypeForm>(GameCore.Desktop);
				_BuildTypeForm.Show();
				_BuildTypeForm.FormClosed +=
				(object InSender, FormClosedEventArgs InArgs) =>
				{
					_BuildTypeForm = null;
				};
			}
		}
		/// <summary>
		/// The form is created only when the launcher is selected, no bar exists yet and the world
		/// is loaded.
		/// </summary>
		protected virtual void CreateBlockBarForm()
		{
			//Can we create form?
			if (IsSelected && _BlockBarForm == null && SharedCore.World != null && SharedCore.World.IsLoaded)
			{
				//Create block bar form
				_BlockBarForm = ObjectManager.CreateInstance<BlockBarForm>(GameCore.Desktop, this);
				_BlockBarForm.Show();
				_BlockBarForm.FormClosed +=
				(object InSender, FormClosedEventArgs InArgs) =>
				{
					_BlockBarForm = null;
				};
			}
		}
		/// <summary>
		/// The index of each mode in BuildModeList follows this order (View 0 to RangeSelect 4)
		/// only when every type passes the checks in SetBuildModes and AddBuildMode.
		/// </summary>
		protected virtual void SetBuildModeTypes()
		{
			//Add build mode types
			_BuildModeTypes.Add(typeof(BuildMode_View));
			_BuildModeTypes.Add(typeof(BuildMode_Add));
			_BuildModeTypes.Add(typeof(BuildMode_Replace));
			_BuildModeTypes.Add(typeof(BuildMode_ListSelect));
			_BuildModeTypes.Add(typeof(BuildMode_RangeSelect));
		}
		protected virtual void SetBuildModes()
		{
			// A type that does not derive from BuildMode is skipped, and every later mode moves
			// down one index.
			for (int X = 0; X < _BuildModeTypes.Count; ++X)
				if (_BuildModeTypes[X].IsSubclassOf(typeof(BuildMode)))
					AddBuildMode(X);
		}
		/// <summary>
		/// The mode is built by reflection, with this launcher as the constructor argument. Nothing
		/// is added when NetOwner is null or the index is out of range.
		/// </summary>
		protected virtual void AddBuildMode(int InIndex)
		{
			if (NetOwner == null || InIndex < 0 || InIndex >= _BuildModeTypes.Count)
				return;

			//Create buildmode
			var NewBuildMode = Activator.CreateInstance(_BuildModeTypes[InIndex], this) as BuildMode;
			if (NewBuildMode == null)
				return;

			//Add instance to list
			BuildModeList.Add(NewBuildMode);

			//Load content
			if (IsClient)
				NewBuildMode.LoadContent(Content);
		}
		/// <summary>
		/// After the removal, the stored current index is applied again, clamped against the
		/// shorter list. This selects whichever mode now sits at that position.
		/// </summary>
		protected virtual void RemoveBuildMode(int InIndex)
		{
			if (NetOwner == null || InIndex < 0 || InIndex >= BuildModeList.Count)
				return;

			//Get removed mode and current index
			BuildMode RemovedBuildMode = BuildModeList[InIndex];
			byte CurrentModeIndex = IsClient ? Settings.ClientBuildType : ServerBuildType;

			//Remove buildmode
			BuildModeList.RemoveAt(InIndex);

			//Clamp client mode
			SetBuildMode((byte)MathHelper.Clamp(CurrentModeIndex, 0, BuildModeList.Count));

			//Unload content
			if (IsClient)
				RemovedBuildMode.UnloadContent(Content);
		}
		/// <summary>
		/// A valid index is stored in Settings on the client or in the replicated ServerBuildType
		/// on the server. An invalid index leaves the stored value alone but still unselects the
		/// old mode and sets BuildMode to null, so with 5 modes, index 5 leaves no current mode.
		/// </summary>
		protected virtual void SetBuildMode(byte InIndex)
		{
			bool IsValidIndex = InIndex >= 0 && InIndex < BuildModeList.Count;

			//Set current
			if (IsValidIndex)
			{
				if (IsClient)
					Settings.ClientBuildType = InIndex;
				else
					ServerBuildType = InIndex;
			}

			//Get new buildmode
			BuildMode NewBuildMode = IsValidIndex ? BuildModeList[InIndex] : null;

			//Unselect old build mode
			BuildMode?.OnUnselected(_PlayerOwner);

			//Set new
			BuildMode = NewBuildMode;

			//Select new build mode
			BuildMode?.OnSelected(_PlayerOwner);

			//Invoke build type
			_BlockBarForm?.BuildTypeChanged();
		}
		/// <summary>
		/// The selection wraps around. With 10 slots, 10 becomes 0 and -1 becomes 9.
		/// </summary>
		protected virtual void SetClientSelection(int InClientSelection)
		{
			//Check selection
			if (InClientSelection >= Settings.ClientBlockTypes.Length)
				InClientSelection = 0;
			else if (InClientSelection < 0)
				InClientSelection = (byte)(Settings.ClientBlockTypes.Length - 1);

			//set current selection
			Settings.ClientSelection = InClientSelection;

			//Change block type
			ClientBlockType = Settings.ClientBlockTypes[Settings.ClientSelection];
			// The server clamps this id to its block type list before storing it.
			ServerChangeBlockType(ClientBlockType);

			//Invoke event
			_BlockBarForm?.SelectionChanged();
		}

		/// <summary>
		/// This and the next three handlers run from ServerBuildAction on the server. Each spawns a
		/// build task with the selection and the server's current block type.
		/// </summary>
		protected virtual void OnDestroy(NetBuffer InSelectionBuffer)
		{
			Spawn<BuildTask_Destroy>(null, InSelectionBuffer, ServerBlockType);
		}
		protected virtual void OnReplace(NetBuffer InSelectionBuffer)
		{
			Spawn<BuildTask_Replace>(null, InSelectionBuffer, ServerBlockType);
		}
		protected virtual void OnFill(NetBuffer InSelectionBuffer)
		{
			Spawn<BuildTask_Create>(null, InSelectionBuffer, ServerBlockType);
		}
		protected virtual void OnHollow(NetBuffer InSelectionBuffer)
		{
			Spawn<BuildTask_CreateHollow>(null, InSelectionBuffer, ServerBlockType);
		}
		/// <summary>
		/// Runs on the client, because Edit is executed locally by BuildAction. The form is shown
		/// only when HasDataBlocks is true, and its result goes to the server through
		/// OnEditComplete.
		/// </summary>
		protected virtual void OnEdit(NetBuffer InSelectionBuffer)
		{
			//Create block edit form
			BlockEditForm EditForm = ObjectManager.CreateInstance<BlockEditForm>(GameCore.Desktop, InSelectionBuffer);
			if (EditForm.HasDataBlocks)
			{
				//Set event
				EditForm.Complete += OnEditComplete;
				EditForm.Show();
			}
		}
		protected virtual void OnEditComplete(object InSender, BlockEditCompletedEventArgs InArgs)
		{
			ServerEditBlocks(InArgs.BlockTypeId, InArgs.SelectionBuffer, InArgs.DataBuffer);
		}

		/// <summary>
		/// While the launcher is active, a group index picks a block slot: 1 selects slot 0, 10
		/// selects slot 9, and 0 gives -1, which wraps to the last slot.
		/// </summary>
		[ExecMethod]
		public override bool SwitchWeapon(byte InGroupIndex)
		{
			if (!IsActive)
				return base.SwitchWeapon(InGroupIndex);

			//Set client selection
			SetClientSelection(InGroupIndex - 1);
			return true;
		}
		/// <summary>
		/// While the launcher is active, Shift changes the select distance instead of the slot.
		/// Without Shift, the slot advances with wraparound.
		/// </summary>
		[ExecMethod]
		public override bool NextWeapon()
		{
			if (!IsActive)
				return base.NextWeapon();

			//Check mod
			if (GameCore.Instance != null && GameCore.Instance.Window.KeyModifiers.HasFlag(EKeyModifiers.Shift))
			{
				SetSelectDistance(Settings.SelectDistance - SELECT_DISTANCE_CHANGE);
				return true;
			}

			//Select next
			SetClientSelection(Settings.ClientSelection + 1);
			return true;
		}
		[ExecMethod]
		public override bool PrevWeapon()
		{
			if (!IsActive)
				return base.PrevWeapon();

			//Check mod
			if (GameCore.Instance != null && GameCore.Instance.Window.KeyModifiers.HasFlag(EKeyModifiers.Shift))
			{
				SetSelectDistance(Settings.SelectDistance + SELECT_DISTANCE_CHANGE);
				return true;
			}

			//Select prev
			SetClientSelection(Settings.ClientSelection - 1);
			return true;
		}
		/// <summary>
		/// Returns false when the form is already open, so only one block type form exists at a
		/// time.
		/// </summary>
		[ExecMethod]
		public bool ShowBlockForm()
		{
			//Already created?
			if (_BlockTypeForm != null)
				return false;

			//Create block type form
			_BlockTypeForm = ObjectManager.CreateInstance<BlockTypeForm>(GameCore.Desktop);
			_BlockTypeForm.Show();
			_BlockTypeForm.FormClosed +=
			(object Sender, FormClosedEventArgs Args) =>
			{
				_BlockTypeForm = null;
			};
			return true;
		}
		/// <summary>
		/// Always returns true. An out-of-range index, no current mode or an empty selection does
		/// nothing. Actions marked ExecuteOnClient run locally with the selection, and all others
		/// are sent to the server.
		/// </summary>
		[ExecMethod]
		public bool BuildAction(int InActionIndex)
		{
			//Check action
			if (InActionIndex < 0 || InActionIndex >= BuildActionList.Count)
				return true;

			//Create selection buffer
			var SelectionBuffer = BuildMode?.GetSelectionBuffer();
			if (SelectionBuffer == null || SelectionBuffer.Data.Length == 0)
				return true;

			//Execute action
			var Action = BuildActionList[InActionIndex];
			if (Action.ExecuteOnClient)
				Action.Action(SelectionBuffer);
			else
				ServerBuildAction(InActionIndex, SelectionBuffer);
			return true;
		}
		/// <summary>
		/// The name lookup ignores case. An unknown name gives -1, which the index overload
		/// ignores.
		/// </summary>
		[ExecMethod]
		public bool BuildAction(string InActionName)
		{
			//Check action
			if (string.IsNullOrEmpty(InActionName))
				return true;

			//Find action index
			var Index = BuildActionList.FindIndex((X) => { return string.Compare(X.Name, InActionName, true) == 0; });
			return BuildAction(Index);
		}
		/// <summary>
		/// Flips the saved setting, forwards it to the server when running on the client, and
		/// refreshes both forms.
		/// </summary>
		[ExecMethod]
		public bool ToggleUseDistanceSelect()
		{
			//Toggle
			Settings.UseDistanceSelect = !Settings.UseDistanceSelect;
			if (IsClient)
				ServerSetUseDistanceSelect(Settings.UseDistanceSelect);

			//Invoke event
			_BlockBarForm?.UseDistanceSelectChanged();
			_BuildTypeForm?.UseDistanceSelectChanged();
			return true;
		}
		/// <summary>
		/// Selecting or unselecting the current mode follows the new flag, so an inactive launcher
		/// leaves the mode unselected.
		/// </summary>
		[ExecMethod]
		public bool ToggleIsActive()
		{
			//Toggle
			IsActive = !IsActive;

			//Select?
			if (IsActive)
				BuildMode?.OnSelected(_PlayerOwner);
			else
				BuildMode?.OnUnselected(_PlayerOwner);

			//Invoke event
			_BlockBarForm?.IsActiveChanged();
			_BuildTypeForm?.IsActiveChanged();
			return true;
		}
		/// <summary>
		/// The value is clamped first, so 800 becomes 768 and 100 becomes 128. The client stores it
		/// in Settings and forwards it. On the server, reached through ServerSetSelectDistance, it
		/// goes into _ServerSelectDistance.
		/// </summary>
		[ExecMethod]
		public bool SetSelectDistance(int InSelectDistance)
		{
			InSelectDistance = Math.Min(Math.Max(InSelectDistance, MIN_SELECT_DISTANCE), MAX_SELECT_DISTANCE);
			if (IsClient)
			{
				//Set distance
				Settings.SelectDistance = InSelectDistance;

				//Set on server
				ServerSetSelectDistance(InSelectDistance);
				_BlockBarForm?.SelectDistanceChanged();
				return true;
			}

			//set distance locally
			_ServerSelectDistance = InSelectDistance;
			return true;
		}
		protected override void ServerStartFire(byte InMode, float InClientYaw, float InClientPitch)
		{
			//Don't let client fire while changing selection
			if (_BuildTypeForm == null)
				base.ServerStartFire(InMode, InClientYaw, InClientPitch);
		}

		/// <summary>
		/// Outside client mode, the call is forwarded with its identifier through NetCall. On the
		/// client it builds through the current mode.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
		public void ClientBuildBlock()
		{
			//Must be client
			if (RepManager.NetMode != ENetMode.Client)
			{
				NetCall((byte)0x03);
				return;
			}

			if (RepManager.NetMode != ENetMode.Client)
			{
				NetCall(0x03);
				return;
			}

			//Build block
			BuildBlock();
		}
		/// <summary>
		/// Same pattern as ClientBuildBlock, but it destroys through the current mode.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Client)]
		public void ClientDestroyBlock()
		{
			//Must be client
			if (RepManager.NetMode != ENetMode.Client)
			{
				NetCall((byte)0x04);
				return;
			}

			if (RepManager.NetMode != ENetMode.Client)
			{
				NetCall(0x04);
				return;
			}

			//Destroy block
			DestroyBlock();
		}
		/// <summary>
		/// The index is clamped to the last mode, so 7 with 5 modes becomes 4.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
		void ServerChangeBuildMode(byte InBuildModeIndex)
		{
			//Must be server
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall((byte)0x07, InBuildModeIndex);
				return;
			}

			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0x07, InBuildModeIndex);
				return;
			}

			//Set buildmode
			SetBuildMode(Math.Min(InBuildModeIndex, (byte)(BuildModeList.Count - 1)));
		}
		/// <summary>
		/// The id is clamped to the last block type, so 300 with 256 types becomes 255.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
		void ServerChangeBlockType(ushort InBlockTypeId)
		{ 
			//Must be server
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall((byte)0x06, InBlockTypeId);
				return;
			}

			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0x06, InBlockTypeId);
				return;
			}

			//Set blocktype
			ServerBlockType = Math.Min(InBlockTypeId, (ushort)(SharedCore.World.BlockTypeList.Count - 1));
		}
		/// <summary>
		/// On the server, SetSelectDistance clamps the value again and stores it in
		/// _ServerSelectDistance.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
		void ServerSetSelectDistance(int InSelectDistance)
		{
			//Must be server
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall((byte)0x09, InSelectDistance);
				return;
			}

			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0x09, InSelectDistance);
				return;
			}

			SetSelectDistance(InSelectDistance);
		}
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
		void ServerSetUseDistanceSelect(bool InUseDistanceSelect)
		{
			//Must be server
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall((byte)0x0A, InUseDistanceSelect);
				return;
			}

			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0x0A, InUseDistanceSelect);
				return;
			}

			_ServerUseDistanceSelect = InUseDistanceSelect;
		}
		/// <summary>
		/// The action is dropped when its index is out of range, when the server's current block
		/// type has the Permanent flag, or when the current mode's Actions does not contain it.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
		void ServerBuildAction(int InActionIndex, NetBuffer InSelectionBuffer)
		{
			//Must be server
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall((byte)0x05, InActionIndex, InSelectionBuffer);
				return;
			}

			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0x05, InActionIndex, InSelectionBuffer);
				return;
			}

			//Check action
			if (InActionIndex < 0 || InActionIndex >= BuildActionList.Count)
				return;

			//Is this a permanent block?
			if (SharedCore.World.BlockTypeList[ServerBlockType].Flags.HasFlag(EBlockFlags.Permanent))
				return;

			var Action = BuildActionList[InActionIndex];
			if (BuildMode != null && BuildMode.Actions.Contains(Action))
				Action.Action(InSelectionBuffer);
		}
		/// <summary>
		/// The same checks apply as in ServerBuildAction, but against the type id from the edit
		/// form. That id gets an explicit bounds check because it is not clamped anywhere before
		/// this point.
		/// </summary>
		[NetMethod(SendType = ENetSendType.ReliableSequenced, Target = ENetMode.Server)]
		void ServerEditBlocks(ushort InTypeId, NetBuffer InSelectionBuffer, NetBuffer InDataBuffer)
		{
			//Must be server
			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall((byte)0x08, InTypeId, InSelectionBuffer, InDataBuffer);
				return;
			}

			if (RepManager.NetMode != ENetMode.Server)
			{
				NetCall(0x08, InTypeId, InSelectionBuffer, InDataBuffer);
				return;
			}

			//Check block type
			if (InTypeId >= SharedCore.World.BlockTypeList.Count)
				return;

			//Is this a permanent block?
			if (SharedCore.World.BlockTypeList[InTypeId].Flags.HasFlag(EBlockFlags.Permanent))
				return;

			//Check build mode allows editing
			if (BuildMode == null || !BuildMode.Actions.Contains(Action_Edit))
				return;

			Spawn<BuildTask_Edit>(null, InSelectionBuffer, InTypeId, InDataBuffer);
		}
	}
}
