using System;
using System.Collections.Generic;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using Point = dalbeVia.Core.Point;

namespace Cuby;

/// <summary>
/// Block type form.
/// </summary>
public class BlockTypeForm : TabsForm
{
	/// <summary>
	/// Ten slots per row; the inventory row uses exactly this many boxes, one per hotbar slot.
	/// </summary>
	protected const int GRID_WIDTH = 10;
	/// <summary>
	/// Rows of selectors that fit on one tab before the layout runs past the panel.
	/// </summary>
	protected const int GRID_HEIGHT = 4;

	[LocalizationVariable]
	protected string TitleText;

	protected ToolTip NameTip;
	protected Panel SelectionPanel;
	protected Panel InventoryPanel;
	protected Dictionary<Button, List<BlockTypeSelector>> SelectionBoxes;
	protected List<PictureBox> InventoryBoxes;
	protected ScrollBar SelectionScrollBar;
	protected BlockTypeSelector SelectedBox;
	protected PictureBox SelectedInventory;
	protected BlockLauncher Launcher;
	protected Size SelectorSize;
	protected Size InventorySize;
	protected int SelectorWidth;
	protected int InventoryWidth;

	/// <summary>
	/// Standard constructor.
	/// </summary>
	/// <param name="InDesktop"> Owner desktop. </param>
	public BlockTypeForm(Desktop InDesktop) : base(InDesktop)
	{
	}

	/// <summary>
	/// Set localized defaults.
	/// </summary>
	public override void SetLanguageDefaults()
	{
		// Base defaults first, so the title set here is not overwritten by the base call.
		base.SetLanguageDefaults();

		TitleText = string.Empty;
	}

	/// <summary>
	/// Setup method.
	/// </summary>
	protected override void Setup()
	{
		base.Setup();

		// Null when the pawn is not a HumanPawn or its weapon is not a BlockLauncher; every later
		// use goes through a null check.
		Launcher = (GameCore.Player.Pawn as HumanPawn)?.Weapon as BlockLauncher;
		SelectionBoxes = new Dictionary<Button, List<BlockTypeSelector>>();
	}

	/// <summary>
	/// Setup form UI.
	/// </summary>
	protected override void SetupUI()
	{
		base.SetupUI();

		// The inventory boxes are sized from InventorySize, so this needs CreateFields to have run
		// already.
		CreateInventory();

		Text = TitleText;
		TopMost = true;

		SelectionScrollBar = new ScrollBar
		{
			Location = new Point(SelectionPanel.ClientSize.Width - 17 - 4, 4),
			Size = new Size(17, SelectionPanel.ClientSize.Height - 8),
			Enabled = false
		};

		// The scroll bar sits at index 0. OnLoadTab removes controls from index 1 upward, so the
		// bar survives every tab change.
		SelectionPanel.Controls.Insert(0, SelectionScrollBar);
	}

	/// <summary>
	/// Called after form is closed.
	/// </summary>
	/// <param name="InArgs"> Event arguments. </param>
	protected override void OnFormClosed(FormClosedEventArgs InArgs)
	{
		base.OnFormClosed(InArgs);

		NameTip.Hide();
		// The launcher switches to the selected hotbar slot plus one, so slot 0 becomes weapon 1.
		Launcher?.SwitchWeapon((byte)(SharedCore.Config.BlockLauncherSettings.ClientSelection + 1));
	}

	/// <summary>
	/// Create form fields.
	/// </summary>
	protected override void CreateFields()
	{
		base.CreateFields();

		// The width left after the tabs, the scroll bar and the padding is split into ten square
		// cells. For example, a 600 pixel client gives (600 - 209) / 10 = 39.
		SelectorWidth = (ClientSize.Width - 128 - 17 - 64) / GRID_WIDTH;
		// Same split for the hotbar row without the scroll bar. For example, 600 pixels gives (600
		// - 188) / 10 = 41.
		InventoryWidth = (ClientSize.Width - 128 - 60) / GRID_WIDTH;

		SelectorSize = new Size(SelectorWidth, SelectorWidth);
		InventorySize = new Size(InventoryWidth, InventoryWidth);
	}

	/// <summary>
	/// Create UI panels.
	/// </summary>
	protected override void CreatePanels()
	{
		base.CreatePanels();

		// The height leaves room for the hotbar row below it, which is one cell plus padding.
		SelectionPanel = new Panel
		{
			Anchor = EAnchorStyles.Top | EAnchorStyles.Bottom | EAnchorStyles.Left | EAnchorStyles.Right,
			Location = new Point(TabsPanel.Width + 4, 4),
			Size = new Size(ClientSize.Width - TabsPanel.Width - 8, ClientSize.Height - InventoryWidth - 20),
			BackColor = CubyColor.DarkGray
		};

		InventoryPanel = new Panel
		{
			Anchor = EAnchorStyles.Bottom | EAnchorStyles.Left | EAnchorStyles.Right,
			Location = new Point(TabsPanel.Width + 4, ClientSize.Height - InventoryWidth - 12),
			Size = new Size(ClientSize.Width - TabsPanel.Width - 8, InventoryWidth + 8),
			BackColor = CubyColor.DarkGray
		};

		Controls.Add(SelectionPanel);
		Controls.Add(InventoryPanel);
	}

	/// <summary>
	/// Create list of tabs.
	/// </summary>
	protected override void CreateTabs()
	{
		base.CreateTabs();

		NameTip = new ToolTip();

		foreach (BlockType blockType in SharedCore.World.BlockTypeList)
		{
			// Types with no group, or flagged Permanent, are never offered for selection.
			if (string.IsNullOrEmpty(blockType.Group) || blockType.Flags.HasFlag(EBlockFlags.Permanent))
			{
				continue;
			}

			List<BlockTypeSelector> selectionBoxes = null;

			// The first block of a group creates its tab and its list. Later blocks in the same
			// group reuse the list stored for that tab.
			if (!Tabs.TryGetValue(blockType.Group, out Button tab))
			{
				tab = GetTab(blockType.Group);
				AddTab(tab);

				selectionBoxes = new List<BlockTypeSelector>();
				SelectionBoxes.Add(tab, selectionBoxes);
			}

			if (selectionBoxes == null && !SelectionBoxes.TryGetValue(tab, out selectionBoxes))
			{
				continue;
			}

			// The current count gives the grid index of the new selector, so boxes fill row by row
			// in list order.
			BlockTypeSelector selector = GetSelector(blockType, selectionBoxes.Count);
			selectionBoxes.Add(selector);
		}
	}

	/// <summary>
	/// Create inventory boxes.
	/// </summary>
	protected virtual void CreateInventory()
	{
		InventoryBoxes = new List<PictureBox>();

		for (int i = 0; i < GRID_WIDTH; i++)
		{
			PictureBox box = GetBox(false);
			int typeId = SharedCore.Config.BlockLauncherSettings.ClientBlockTypes[i];
			// Ids outside the block type list leave the slot without an image instead of throwing.
			if (typeId < SharedCore.World.BlockTypeList.Count)
			{
				box.Image = SharedCore.World.BlockTypeList[typeId].Material.BaseColorTex;
			}

			// A 4 pixel gap between slots. For example, with 41 pixel boxes slot 2 starts at x = 4
			// + 45 * 2 = 94.
			box.Location = new Point(4 + (box.Width + 4) * i, 4);
			box.Click += Slot_Click;

			InventoryBoxes.Add(box);
			InventoryPanel.Controls.Add(box);
		}
	}

	/// <summary>
	/// Get block type selector for given block type.
	/// </summary>
	/// <param name="InBlockType"> Block type reference. </param>
	/// <param name="InCounter"> Block type counter. </param>
	/// <returns> Box reference. </returns>
	protected virtual BlockTypeSelector GetSelector(BlockType InBlockType, int InCounter)
	{
		// This part calculate a row and column used for this selection box.
		int y = InCounter++;
		// Here x holds the row and y the column. For example, counter 23 gives row 2, column 3.
		int x = y / GRID_WIDTH;
		y -= x * GRID_WIDTH;

		var box = GetBox(true) as BlockTypeSelector;
		box.Location = new Point(4 + (SelectorWidth + 4) * y, 4 + (SelectorWidth + 4) * x);
		box.Image = InBlockType.Material.BaseColorTex;
		box.TypeID = InBlockType.Id;
		box.Click += Box_Click;
		NameTip.SetToolTip(box, InBlockType.DisplayName);

		return box;
	}

	/// <summary>
	/// Get box.
	/// </summary>
	/// <param name="InIsSelector"> If true create a block selector. </param>
	/// <returns> Box reference. </returns>
	protected virtual PictureBox GetBox(bool InIsSelector)
	{
		var box = InIsSelector ? new BlockTypeSelector() : new PictureBox();
		box.BorderStyle = EBorderStyle.FixedSingle;
		box.ImageSizeMode = EImageSizeMode.StretchImage;
		box.Size = InIsSelector ? SelectorSize : InventorySize;
		box.BackColor = BackColor;
		box.Border = new Padding(1);
		box.Padding = new Padding(1);
		return box;
	}

	/// <summary>
	/// Called when user loads form tab.
	/// </summary>
	/// <param name="InTab"> Tab reference. </param>
	protected override void OnLoadTab(Button InTab)
	{
		if (SelectionBoxes.TryGetValue(InTab, out List<BlockTypeSelector> selectionBoxes))
		{
			// Clears the previous tab's selectors while keeping the scroll bar at index 0.
			while (SelectionPanel.Controls.Count > 1)
			{
				SelectionPanel.Controls.RemoveAt(1);
			}

			foreach (BlockTypeSelector selector in selectionBoxes)
			{
				SelectionPanel.Controls.Add(selector);
			}
		}
	}

	/// <summary>
	/// Called when box is clicked.
	/// </summary>
	/// <param name="InSender"> Event sender. </param>
	/// <param name="InArgs"> Event arguments. </param>
	protected void Box_Click(object InSender, EventArgs InArgs)
	{
		if (SelectedBox != null)
		{
			SelectedBox.InactiveBorderColor = Color.Black;
		}

		SelectedBox = InSender as BlockTypeSelector;
		// A box stays highlighted by giving it the active colour as its inactive colour as well.
		SelectedBox.InactiveBorderColor = SelectedBox.ActiveBorderColor;

		// With a hotbar slot already chosen, picking a type writes that type into the slot at
		// once.
		if (SelectedInventory != null)
		{
			int slot = InventoryBoxes.IndexOf(SelectedInventory);
			SelectedInventory.Image = SelectedBox.Image;
			Launcher?.SetBlockType(slot, SelectedBox.TypeID);
		}
	}

	/// <summary>
	/// Called when inventory slot is clicked.
	/// </summary>
	/// <param name="InSender"> Event sender. </param>
	/// <param name="InArgs"> Event arguments. </param>
	protected void Slot_Click(object InSender, EventArgs InArgs)
	{
		if (SelectedInventory != null)
		{
			SelectedInventory.InactiveBorderColor = Color.Black;
		}

		SelectedInventory = InSender as PictureBox;
		// Same highlight method as Box_Click, applied to the hotbar slot.
		SelectedInventory.InactiveBorderColor = SelectedInventory.ActiveBorderColor;
	}
}
