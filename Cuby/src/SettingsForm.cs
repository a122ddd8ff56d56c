/*
 * Shows a settings window with one tab button per ESettingTab name and a two-column list of the
 * game config's settings for the chosen tab. At construction, GameConfig members that carry both
 * ConfigVariable and SettingAttribute are grouped by tab. A tab's rows and editing controls are
 * built the first time it is opened, then cached so edits survive switching tabs. Apply copies the
 * control values of every cached tab back into the config and writes the config out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Net;

namespace Cuby
{
    public class SettingsForm : CubyForm
    {
        public static SettingsForm Instance;
        
        private Panel _TabsPanel = null;
        private Panel _SettingsPanel = null;
        private ListView _SettingsView = null;
        private Button _ApplyButton = null;

        [LocalizationVariable]
        protected string TitleText;
        [LocalizationVariable]
        protected string ApplyText;
        [LocalizationVariable]
        protected string NameText;
        [LocalizationVariable]
        protected string ValueText;

        /// <summary>
        /// Config entries grouped by the integer value of their SettingAttribute tab.
        /// </summary>
        private Dictionary<int, List<ConfigEntry>> _ConfigEntries = null;
        /// <summary>
        /// Rows already built for each tab, keyed the same way as _ConfigEntries. Tabs that were
        /// never opened have no entry here, and Apply skips them.
        /// </summary>
        private Dictionary<int, BindingList<ListView.Item>> _WorkItems = null;

        private List<string> _TabNames = null;

        /// <summary>
        /// The tab button that is currently disabled as the active tab, or null before the first
        /// click.
        /// </summary>
        private Button _PreviousTab = null;

        public SettingsForm(Desktop InDesktop)
            : base(InDesktop)
        {
            Instance = this;

			// The entries are collected once. The config bound to each ConfigEntry is
			// SharedCore.Config as it was at this point.
			_ConfigEntries = GetConfigEntries<GameConfig>();
            _WorkItems = new Dictionary<int, BindingList<ListView.Item>>();
            _TabNames = new List<string>(Enum.GetNames(typeof(ESettingTab)));

			for (int i = 0; i < _TabNames.Count; i++)
            {
                // Tab buttons are stacked every 36 pixels: button i is 32 high at y = 4 + 36i.
                Button tabButton = new Button()
                {
                    Location = new Point(4, 4 + 36 * i),
                    Size = new Size(128, 32),
                    Text = _TabNames[i]
                };

                tabButton.Click += Tab_Click;
                _TabsPanel.Controls.Add(tabButton);
            }

            // The first tab is clicked at once so the list is filled when the form opens.
            // _TabsPanel must already hold its buttons at this point.
            _TabsPanel.Controls[0].PerformClick();
        }

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();
            
			TitleText = ApplyText = NameText = ValueText = string.Empty;
        }

        protected override void SetupUI()
        {
            StartPosition = EFormStartPosition.CenterScreen;
            FormBorderStyle = EFormBorderStyle.FixedSingle;
            // Here the client area is fixed at 640×480. The minimum size then copies the resulting
            // outer size.
            ClientSize = new Size(640, 480);
            MinimumSize = Size;
            Text = TitleText;
            TopMost = true;

            _TabsPanel = new Panel();
            _SettingsPanel = new Panel();
            _SettingsView = new ListView();
            _ApplyButton = new Button();

            _TabsPanel.Anchor = EAnchorStyles.Left | EAnchorStyles.Top | EAnchorStyles.Bottom;
            _TabsPanel.Size = new Size(136, ClientSize.Height);
            _TabsPanel.BackColor = CubyColor.DarkGray;

            _SettingsPanel.Anchor = EAnchorStyles.Left | EAnchorStyles.Top | EAnchorStyles.Right | EAnchorStyles.Bottom;
            _SettingsPanel.Location = new Point(_TabsPanel.Width, 0);
            _SettingsPanel.Size = new Size(ClientSize.Width - _TabsPanel.Width, ClientSize.Height);
            _SettingsPanel.BackColor = CubyColor.Gray;

            _SettingsView.Anchor = EAnchorStyles.Left | EAnchorStyles.Top | EAnchorStyles.Right | EAnchorStyles.Bottom;
            _SettingsView.BorderStyle = EBorderStyle.Dotted;
            _SettingsView.Location = new Point(4, 4);
            // The list leaves room below it for the 32-pixel Apply button plus three 4-pixel
            // margins.
            _SettingsView.Size =  new Size(_SettingsPanel.Width - 8, _SettingsPanel.Height - 32 - (4 * 3));
            _SettingsView.Border = new Padding(1);
            _SettingsView.BackColor = CubyColor.DarkGray;
			_SettingsView.ItemPadding = 1;
            _SettingsView.MultiSelect = false;
            _SettingsView.CanSelectItems = false;
			_SettingsView.Columns.Add(new ListView.Column(NameText, 175, EContentAlignment.MiddleLeft));
			_SettingsView.Columns.Add(new ListView.Column(ValueText, 175, EContentAlignment.MiddleLeft));

			_ApplyButton.Anchor = EAnchorStyles.Right | EAnchorStyles.Bottom;
			// The button is anchored in the bottom-right corner of the settings panel, 4 pixels in
			// from each edge.
			_ApplyButton.Location = new Point(_SettingsPanel.Width - 128 - 4, _SettingsPanel.Height - 32 - 4);
			_ApplyButton.Size = new Size(128, 32);
			_ApplyButton.Text = ApplyText;
			_ApplyButton.Click += ApplyButton_Click;

			_SettingsPanel.Controls.Add(_SettingsView);
			_SettingsPanel.Controls.Add(_ApplyButton);
            Controls.Add(_TabsPanel);
            Controls.Add(_SettingsPanel);
        }

        protected override void OnFormClosed(FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            Instance = null;
        }

		protected void Tab_Click(object InSender, EventArgs InArgs)
		{
			Button button = InSender as Button;
			// The clicked tab is disabled so it cannot be clicked again. The previously active tab
			// is re-enabled at the end.
			button.Enabled = false;

			// The tab's key is its position in the enum's name list. It matches
			// (int)settingAttr.Tab when the enum values run 0, 1, 2… in declaration order.
			int index = _TabNames.IndexOf(button.Text);
			_SettingsView.Items.Clear();

            BindingList<ListView.Item> workItems;
            if (_WorkItems.TryGetValue(index, out workItems))
            {
                for (int i = 0; i < workItems.Count; i++)
                    _SettingsView.Items.Add(workItems[i]);
            }
            else
            {
                List<ConfigEntry> entryList;
                // A tab that has no entries gets no cache entry and shows an empty list.
                if (_ConfigEntries.TryGetValue(index, out entryList))
                {
                    foreach (ConfigEntry entry in entryList)
                    {
                        ListView.Item item = new ListView.Item();
						item.SubItems.Add(new Label() { Text = entry.Member.Name, TextWordBreak = false });
                        item.SubItems.Add(SettingAttribute.GetConfigControl(entry));
                        _SettingsView.Items.Add(item);
                    }
                    
					// The cached rows keep the same order as entryList. Apply depends on this to
					// pair row i with entry i.
					workItems = new BindingList<ListView.Item>() ;
					for (int i = 0; i < _SettingsView.Items.Count; i++)
						workItems.Add(_SettingsView.Items[i]);

                    _WorkItems.Add(index, workItems);
                }
            }

            if (_PreviousTab != null)
            {
                _PreviousTab.Enabled = true;
            }

            _PreviousTab = button;
        }

        protected void ApplyButton_Click(object InSender, EventArgs InArgs)
        {
            foreach (KeyValuePair<int, BindingList<ListView.Item>> kv in _WorkItems)
            {
                List<ConfigEntry> entryList;
                if (_ConfigEntries.TryGetValue(kv.Key, out entryList))
                {
                    for (int i = 0; i < entryList.Count; i++)
                    {
                        ConfigEntry entry = entryList[i];
                        // SubItems[1] is the editing control from GetConfigControl. Its value is
                        // converted and stored back into the config member.
                        entry.SetConfigValue(entry.GetControlValue(kv.Value[i].SubItems[1]));
                    }
                }
            }

			// The config is written once, after all visited tabs have been copied back.
			SharedCore.ConfigManager.WriteObject(SharedCore.Config);
        }

        private static Dictionary<int, List<ConfigEntry>> GetConfigEntries<T>()
        {
            MemberInfo[] memberInfos = typeof(T).GetMembers(BindingFlags.Instance | BindingFlags.Public);
			Dictionary<int, List<ConfigEntry>> entries = new Dictionary<int, List<ConfigEntry>>();

            foreach (MemberInfo memberInfo in memberInfos)
            {
                // A member is listed only if it has both a ConfigVariable and a SettingAttribute.
                object[] attrs = memberInfo.GetCustomAttributes(typeof(ConfigVariable), false);

                if (attrs.Length < 1 || attrs[0] == null)
                    continue;

                attrs = memberInfo.GetCustomAttributes(typeof(SettingAttribute), false);

                if (attrs.Length < 1 || attrs[0] == null)
                    continue;

                if (!(attrs[0] is SettingAttribute))
                    continue;

                SettingAttribute settingAttr = (SettingAttribute)attrs[0];
                
                ConfigEntry entry = new ConfigEntry(memberInfo, settingAttr, SharedCore.Config);
				// Entries are grouped by the integer value of their tab, and each group keeps the
				// order of the reflected members.
				int key = (int)settingAttr.Tab;
				List<ConfigEntry> entryList;
				
                if (entries.TryGetValue(key, out entryList))
				{
					entryList.Add(entry);
				}
				else
				{
					entryList = new List<ConfigEntry>();
					entryList.Add(entry);
					entries.Add(key, entryList);
				}
            }

            return entries;
        }
    }
}
