/*
 * Lets the user edit the settings of data blocks in a build selection, one block type at a time.
 * The constructor decodes the selection buffer into the DataBlocks it covers, grouped by type id,
 * and lists each type in the combo box as "DisplayName (count)". Choosing a type builds, by
 * reflection over its Setting-tagged properties, one editable row per property, seeded from the
 * first block of that type. Apply closes the form and raises Complete with the type id, the
 * original selection buffer and a fresh block instance serialized with the edited values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Config;
using dalbeVia.Forms;
using dalbeVia.Net;

namespace Cuby {
  public class BlockEditCompletedEventArgs: EventArgs {
    public ushort BlockTypeId;
    public NetBuffer SelectionBuffer;
    public NetBuffer DataBuffer;

    public BlockEditCompletedEventArgs(ushort InBlockTypeId, NetBuffer InSelectionBuffer, NetBuffer InDataBuffer) {
      this.BlockTypeId = InBlockTypeId;
      this.SelectionBuffer = InSelectionBuffer;
      this.DataBuffer = InDataBuffer;
    }
  }

  public class BlockEditForm: CubyForm {
    private ComboBox BlockTypeBox;
    private ListView DataView;
    private Button ApplyButton;
    private List<Control> DataControlList;

    [LocalizationVariable]
    protected string TitleText;
    [LocalizationVariable]
    protected string ApplyText;
    [LocalizationVariable]
    protected string NameText;
    [LocalizationVariable]
    protected string ValueText;

    /// <summary>
    /// False for a null, empty or unrecognized selection, or one with no data blocks. In that case
    /// no type is ever selected.
    /// </summary>
    public bool HasDataBlocks { get { return this._DataBlocksDict.Count > 0; } }

    /// <summary>
    /// Maps type id to the selected data blocks of that type.
    /// </summary>
    private readonly Dictionary<ushort, List<DataBlock>> _DataBlocksDict;
    /// <summary>
    /// Per-type cache of reflected setting entries, built on first selection. Each list's order
    /// matches the row order in DataView.
    /// </summary>
    private readonly Dictionary<ushort, List<ConfigEntry>> _ConfigEntriesDict;
    /// <summary>
    /// Maps combo box index to block type id.
    /// </summary>
    private readonly Dictionary<int, ushort> _TypeDict;
    private readonly NetBuffer _SelectionBuffer;
    private ushort _SelectedTypeId;
    public event EventHandler<BlockEditCompletedEventArgs> Complete;

    public BlockEditForm(Desktop InDesktop, NetBuffer InSelectionBuffer): base(InDesktop) {
      this._DataBlocksDict = this.GetBlockDict(InSelectionBuffer);
      this._ConfigEntriesDict = new Dictionary<ushort, List<ConfigEntry>>();
      this._TypeDict = new Dictionary<int, ushort>();
      this._SelectionBuffer = InSelectionBuffer;
      foreach(var InBlockDictEntry in this._DataBlocksDict) {
        // The current item count is taken before the Add, so it equals the index the new item will
        // get.
        this._TypeDict.Add(this.BlockTypeBox.Items.Count, InBlockDictEntry.Key);
        this.BlockTypeBox.Items.Add($"{SharedCore.World.BlockTypeList[InBlockDictEntry.Key].DisplayName} ({InBlockDictEntry.Value.Count})");
      }
    }

    public override void SetLanguageDefaults() {
      base.SetLanguageDefaults();
      // All four localized texts default to the empty string.
      this.TitleText = this.ApplyText = this.NameText = this.ValueText = string.Empty;
    }

    protected override void Setup() {
      base.Setup();
      this.DataControlList = new List<Control>();
    }

    protected override void SetupUI() {
      this.FormBorderStyle = EFormBorderStyle.Fixed;
      this.StartPosition = EFormStartPosition.CenterParent;
      this.Size = new Size(480, 320);
      this.MinimumSize = this.Size;
      this.BackColor = Color.FromArgb(20, 20, 20);
      this.Text = this.TitleText;
      this.TopMost = true;

      this.BlockTypeBox = new ComboBox();
      this.DataView = new ListView();
      this.ApplyButton = new Button();

      this.BlockTypeBox.SelectedIndexChanged += this.BlockTypeBox_SelectedIndexChanged;
      this.DataView.BackColor = CubyColor.DarkGray;
      this.DataView.ItemPadding = 1;
      this.DataView.MultiSelect = false;
      this.DataView.CanSelectItems = false;
      this.DataView.Columns.Add(new ListView.Column(this.NameText, 175, EContentAlignment.MiddleLeft));
      this.DataView.Columns.Add(new ListView.Column(this.ValueText, 175, EContentAlignment.MiddleLeft));
      this.ApplyButton.Text = this.ApplyText;
      this.ApplyButton.Click += this.OkButton_Click;

      this.Controls.Add(this.BlockTypeBox);
      this.Controls.Add(this.DataView);
      this.Controls.Add(this.ApplyButton);
      // Lays the controls out immediately, since UpdateContent only does this once IsSetup is
      // true.
      this.AdjustControls();

      this.AcceptButton = this.ApplyButton;
    }

    protected override void OnShown(EventArgs InArgs) {
      base.OnShown(InArgs);
      if(this.HasDataBlocks) {
        // Selecting index 0 fires SelectedIndexChanged, which fills DataView for the first type.
        this.BlockTypeBox.SelectedIndex = 0;
      }
    }

    protected override void UpdateContent() {
      base.UpdateContent();
      if(this.IsSetup == true) {
        this.AdjustControls();
      }
    }

    protected virtual NetBuffer GetDataBuffer() {
      // Returns null when the selected type's entries were never built.
      if(!this._ConfigEntriesDict.TryGetValue(this._SelectedTypeId, out List<ConfigEntry> ConfigEntries)) {
        return null;
      }
      // A new instance of the type's class is created and receives only the edited values. The
      // selected blocks themselves are not modified here.
      var C = ObjectManager.CreateInstance(SharedCore.World.BlockTypeList[this._SelectedTypeId].ClassType, ECreateInstanceFlags.None, 0u, this._SelectedTypeId) as DataBlock;
      for(var Loop1 = 0; Loop1 < ConfigEntries.Count; Loop1++) {
        var Entry = ConfigEntries[Loop1];
        // Entry i is paired with row i's second column, which relies on the rows having been added
        // in ConfigEntries order.
        var Control = this.DataView.Items[Loop1].SubItems[1];
        Entry.SetValue(C, Entry.GetControlValue(Control));
      }
      using(var MS = new MemoryStream()) {
        using(var W = new BinaryWriter(MS)) {
          // The writer is disposed before ToArray so all data is in the stream. ToArray still
          // works on the closed MemoryStream.
          C.WriteData(W);
        }
        return new NetBuffer(MS.ToArray());
      }
    }

    protected virtual void AdjustControls() {
      var Width = this.ClientSize.Width - 8;
      // Subtracts the combo box (24), the button (32) and four 4-pixel gaps (16). For example, a
      // client height of 300 gives a 228-pixel list.
      var ListHeight = this.ClientSize.Height - 24 - 32 - 16;
      this.BlockTypeBox.Bounds = new Rectangle(4, 4, Width, 24);
      this.DataView.Bounds = new Rectangle(4, this.BlockTypeBox.Bottom + 4, Width, ListHeight);
      this.ApplyButton.Bounds = new Rectangle(4, this.DataView.Bottom + 4, Width, 32);
    }

    protected virtual void OnComplete(BlockEditCompletedEventArgs InArgs) {
      this.Complete?.Invoke(this, InArgs);
    }

    private Dictionary<ushort, List<DataBlock>> GetBlockDict(NetBuffer InSelectionBuffer) {
      var RetVal = new Dictionary<ushort, List<DataBlock>>();
      // A null or zero-length buffer yields an empty dictionary.
      if(InSelectionBuffer == null || InSelectionBuffer.Data.Length == 0) {
        return RetVal;
      }
      // The first byte selects the format. Types other than List and RangeList give an empty
      // result.
      var Type = (EBuildSelectionType)InSelectionBuffer.ReadByte();
      if(Type == EBuildSelectionType.List) {
        this.AddBlockList(RetVal, InSelectionBuffer);
      } else if(Type == EBuildSelectionType.RangeList) {
        this.AddBlockRangeList(RetVal, InSelectionBuffer);
      }
      return RetVal;
    }

    private void AddBlockList(Dictionary<ushort, List<DataBlock>> InBlockDict, NetBuffer InSelectionBuffer) {
      // Reads 4-byte position indices until the buffer is exhausted.
      while(InSelectionBuffer.BytesToRead > 0) {
        var Pos = InSelectionBuffer.ReadUInt32();
        this.AddBlock(InBlockDict, Pos);
      }
    }

    private void AddBlockRangeList(Dictionary<ushort, List<DataBlock>> InBlockDict, NetBuffer InSelectionBuffer) {
      while(InSelectionBuffer.BytesToRead > 0) {
        // Each range is a min/max position pair. It is expanded inclusively on all three axes, so
        // a range covering 2x2x2 blocks visits 8 positions.
        var MinPos = InSelectionBuffer.ReadUInt32();
        var MaxPos = InSelectionBuffer.ReadUInt32();
        var Range = new BlockRange(SharedCore.World, MinPos, MaxPos);
        for(var X = Range.FromX; X <= Range.ToX; X++) {
          for(var Y = Range.FromY; Y <= Range.ToY; Y++) {
            for(var Z = Range.FromZ; Z <= Range.ToZ; Z++) {
              this.AddBlock(InBlockDict, SharedCore.World.GetPositionIndex(X, Y, Z));
            }
          }
        }
      }
    }

    private void AddBlock(Dictionary<ushort, List<DataBlock>> InBlockDict, uint InPosIndex) {
      // Empty positions and blocks that are not DataBlocks are ignored. A position listed twice is
      // added twice, which also raises the count shown in the combo box.
      if(!SharedCore.World.FindBlock(InPosIndex, out Block Block)) {
        return;
      }
      var ThisDataBlock = Block as DataBlock;
      if(ThisDataBlock == null) {
        return;
      }
      if(InBlockDict.TryGetValue(Block.TypeId, out List<DataBlock> BlockList)) {
        BlockList.Add(ThisDataBlock);
      } else {
        InBlockDict.Add(Block.TypeId, new List<DataBlock>() { ThisDataBlock });
      }
    }

    private void BlockTypeBox_SelectedIndexChanged(object InSender, EventArgs InArgs) {
      this.DataView.Items.Clear();
      // Rows are cleared first, so a failed lookup leaves an empty list. A missed TryGetValue
      // writes 0 into _SelectedTypeId.
      if(SharedCore.World == null || this._TypeDict.TryGetValue(this.BlockTypeBox.SelectedIndex, out this._SelectedTypeId) == false) {
        return;
      }
      if(!this._ConfigEntriesDict.TryGetValue(this._SelectedTypeId, out List<ConfigEntry> ConfigEntries)) {
        ConfigEntries = new List<ConfigEntry>();
        var ConfigMemberList = SharedCore.World.BlockTypeList[this._SelectedTypeId].ClassType.GetProperties();
        foreach(var Member in ConfigMemberList) {
          // Only properties carrying SettingAttribute, including inherited ones, become rows.
          if(!(Member.GetCustomAttribute(typeof(SettingAttribute), true) is SettingAttribute AttributeData)) {
            continue;
          }
          // Initial values come from the first selected block of this type, even when several are
          // selected.
          var SourceData = this._DataBlocksDict[this._SelectedTypeId][0];
          var Entry = new ConfigEntry(Member, AttributeData, SourceData);
          ConfigEntries.Add(Entry);
        }
        this._ConfigEntriesDict.Add(this._SelectedTypeId, ConfigEntries);
      }
      foreach(var Entry in ConfigEntries) {
        var NewItem = new ListView.Item();
        NewItem.SubItems.Add(new Label() { Text = Entry.Member.Name, TextWordBreak = false });
        NewItem.SubItems.Add(SettingAttribute.GetConfigControl(Entry));
        this.DataView.Items.Add(NewItem);
      }
    }

    private void OkButton_Click(object InSender, EventArgs InArgs) {
      // The form is closed before Complete is raised. The data buffer is still read from the row
      // controls at that point.
      this.Close();
      this.OnComplete(new BlockEditCompletedEventArgs(this._SelectedTypeId, this._SelectionBuffer, this.GetDataBuffer()));
    }
  }
}
