/*
 * Provides an abstract 640 by 480 dialog with a column of tab buttons on the left and a content
 * panel on the right. SetupUI calls CreateFields, CreatePanels and CreateTabs in that order, so
 * subclasses build tabs with GetTab and AddTab after both panels exist, and then the first tab the
 * dictionary yields is clicked. Clicking a tab disables its button, re-enables the previous one
 * and runs OnUnloadTab before OnLoadTab.
 */
using dalbeVia;
using Core = dalbeVia.Core;
using Forms = dalbeVia.Forms;

using System.Collections.Generic;

namespace Cuby
{
	/// <summary>
	/// This < see cref="CubyForm"/> contains a number of tabs.
	/// </summary>
	public abstract class TabsForm : CubyForm
	{
		protected const int ButtonWidth = 128;
		protected const int ButtonHeight = 32;
		protected const int ScrollBarWidth = 17;

		#region Fields
		/// <summary>
		/// Tabs keyed by button text; Setup creates the dictionary, so Setup must run before GetTab
		/// or AddTab.
		/// </summary>
		protected Dictionary<string, Forms.Button> Tabs;
		protected Forms.Panel TabsPanel;
		protected Forms.Panel ContentPanel;
		protected Forms.Button CurrentTab;
		#endregion

		#region ConstructorsAndDestructors
		public TabsForm(Forms.Desktop InDesktop) :
			base(InDesktop)
		{
		}
		#endregion

		#region Methods
		protected override void Setup()
		{
			base.Setup();

			Tabs = new Dictionary<string, Forms.Button>();
		}

		protected override void SetupUI()
		{
			StartPosition = Forms.EFormStartPosition.CenterParent;
			FormBorderStyle = Forms.EFormBorderStyle.FixedDialog;
			ClientSize = new Core.Size(640, 480);
			BackColor = CubyColor.Gray;
			MaximizeBox = false;

			CreateFields();
			CreatePanels();
			CreateTabs();

			// Clicks only one tab; with no tabs added the loop body never runs and no tab is
			// loaded.
			foreach (KeyValuePair<string, Forms.Button> tab in Tabs)
			{
				tab.Value.PerformClick();
				break;
			}
		}

		protected virtual void CreateFields()
		{
		}
		protected virtual void CreatePanels()
		{
			TabsPanel = new Forms.Panel()
			{
				Anchor = Forms.EAnchorStyles.Top | Forms.EAnchorStyles.Left | Forms.EAnchorStyles.Bottom,
				Size = new Core.Size(128 + 8, this.ClientSize.Height),
				BackColor = CubyColor.DarkGray,
			};
			ContentPanel = new Forms.Panel()
			{
				Anchor = Forms.EAnchorStyles.Top | Forms.EAnchorStyles.Bottom | Forms.EAnchorStyles.Left | Forms.EAnchorStyles.Right,
				Location = new Core.Point(TabsPanel.Width, 0),
				Size = new Core.Size(this.ClientSize.Width - TabsPanel.Width, this.ClientSize.Height),
				BackColor = Core.Color.Transparent,
			};

			Controls.Add(TabsPanel);
			Controls.Add(ContentPanel);
		}
		protected virtual void CreateTabs()
		{
		}

		protected virtual Forms.Button GetTab(string InName)
		{
			// The y position is 4 + Count * 36, so the third tab (Count 2) sits at y 76; Count is
			// read here, so each button should be added before the next one is made.
			Forms.Button result = new Forms.Button()
			{
				Location = new Core.Point(4, 4 + Tabs.Count * (32 + 4)),
				Size = new Core.Size(128, 32),
				Text = InName
			};
			result.Click += this.Tab_Click;

			return result;
		}

		protected virtual void AddTab(Forms.Button InTab)
		{
			// Dictionary.Add throws ArgumentException if a tab with the same text already exists.
			Tabs.Add(InTab.Text, InTab);
			TabsPanel.Controls.Add(InTab);
		}
		protected virtual void RemoveTab(Forms.Button InTab)
		{
			Tabs.Remove(InTab.Text);
			TabsPanel.Controls.Remove(InTab);
		}

		protected virtual void OnLoadTab(Forms.Button InTab)
		{
		}
		protected virtual void OnUnloadTab(Forms.Button InTab)
		{
		}

		protected void Tab_Click(object InSender, System.EventArgs InArgs)
		{
			Forms.Button tab = (InSender as Forms.Button);

			if (CurrentTab != null)
			{
				CurrentTab.Enabled = true;
				OnUnloadTab(CurrentTab);
			}
			CurrentTab = tab;
			if (CurrentTab != null)
			{
				CurrentTab.Enabled = false;
				OnLoadTab(CurrentTab);
			}
		}
		#endregion
	}
}
