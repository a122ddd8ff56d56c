using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
	/// <summary>
	/// A popup that shows per-control text after the mouse rests on a control, drawn as a desktop
	/// top control so it sits above all forms.
	/// </summary>
	public class ToolTip : Control
	{
		// Const
		private const int AUTO_DELAY_MULTIPLIER = 10;
		
		// Properties
		public int AutomaticDelay
		{
			// There is no separate backing value; reading gives InitialDelay, while writing also
			// sets AutoPopDelay.
			get { return this.InitialDelay; }
			set { this.SetAutomaticDelay(value); }
		}
		public bool Active
		{
			get { return this._Active; }
			set { this.SetActive(value); }
		}
		
		/// <summary>
		/// Retrieves or sets the initial popup delay in milliseconds.
		/// </summary>
		public int InitialDelay { get; set; }
		/// <summary>
		/// Retrieves or sets the duration in milliseconds that the ToolTip is displayed.
		/// </summary>
		public int AutoPopDelay { get; set; }
		/// <summary>
		/// Retrieves or sets whether or not to always display tool tips even if the form isn't focused.
		/// </summary>
		public bool ShowAlways { get; set; }

		// Events
		public event EventHandler<PopupEventArgs> Popup;

		// Vars
		private Dictionary<Control, string> _Tips;
		/// <summary>
		/// A single timer is shared: it first counts the initial delay, then the visible duration
		/// after it is restarted on show.
		/// </summary>
		private Stopwatch _Timer;
		private Control _AssociatedControl;
		private Size _ProposedSize;
		private int _Duration;
		private bool _Active;

		public virtual string GetToolTip(Control InControl)
		{
			if (InControl == null)
			{
				throw new ArgumentNullException("InControl");
			}

			// Returns null when the control has no registered tip.
			string ToolTip;
			this._Tips.TryGetValue(InControl, out ToolTip);
			return ToolTip;
		}
		public virtual void SetToolTip(Control InControl, string InText)
		{
			// Check control
			if (InControl == null)
			{
				throw new ArgumentNullException("InControl");
			}
			// Check text
			if (string.IsNullOrEmpty(InText))
			{
				// Empty text is rejected; use RemoveAll to drop tips instead.
				throw new ArgumentException("InText");
			}

			// Check if tool tip already exists
			if (this._Tips.ContainsKey(InControl))
			{
				// Renew
				this._Tips[InControl] = InText;
				// An existing entry is only renamed, so the mouse handlers are never bound twice.
				return;
			}

			// Add
			this._Tips.Add(InControl, InText);
			// Bind events
			InControl.MouseEnter += Control_MouseEnter;
			// Mouse enter starts the delay timer, and mouse leave hides the tip.
			InControl.MouseLeave += Control_MouseLeave;
		}
		public virtual void RemoveAll()
		{
			// Loop through each tool tip
			foreach (KeyValuePair<Control, string> Pair in this._Tips)
			{
				// Unbind
				Pair.Key.MouseEnter -= Control_MouseEnter;
				// Handlers are unbound before the dictionary is cleared, or removed controls would
				// still trigger this tooltip.
				Pair.Key.MouseLeave -= Control_MouseLeave;
			}

			// Clear
			this._Tips.Clear();
		}
		public virtual void Show(string InText, Control InControl)
		{
			this.Show(InText, InControl, Point.Empty, 0);
		}
		public virtual void Show(string InText, Control InControl, int InDuration)
		{
			this.Show(InText, InControl, Point.Empty, InDuration);
		}
		public virtual void Show(string InText, Control InControl, int InX, int InY)
		{
			this.Show(InText, InControl, new Point(InX, InY), 0);
		}
		public virtual void Show(string InText, Control InControl, int InX, int InY, int InDuration)
		{
			this.Show(InText, InControl, new Point(InX, InY), InDuration);
		}
		public virtual void Show(string InText, Control InControl, Point InLocation)
		{
			this.Show(InText, InControl, Point.Empty, 0);
		}
		public virtual void Show(string InText, Control InControl, Point InLocation, int InDuration)
		{
			// Check desktop
			if (InControl == null || InControl.Desktop == null)
			{
				// Without a desktop there is nowhere to draw, so the call does nothing.
				return;
			}

			// Update desktop
			this.UpdateDesktop(InControl.Desktop);
			// Add to desktop.TopControls
			if (this.Desktop.TopControls.Contains(this) == false)
			{
				// The Contains check keeps the tooltip in the list only once, so it is never drawn
				// twice.
				this.Desktop.TopControls.Add(this);
			}

			// Store associated control
			this._AssociatedControl = InControl;

			// Create event args
			PopupEventArgs Args = new PopupEventArgs(InControl, this.Desktop.Graphics.Size, InText, InDuration);

			// Show
			this.OnShow(Args, InLocation);
		}

		/// <summary>
		/// Hiding removes the tooltip from the top controls so it stops drawing and receiving
		/// input, and invalidates its old area so it is erased.
		/// </summary>
		public override void Hide()
		{
			// Check timer
			if (this._Timer.IsRunning)
			{
				// Reset stops the timer, so Tick does nothing until the next mouse enter restarts
				// it.
				this._Timer.Reset();
			}

			// Check desktop
			if (this.Desktop != null)
			{
				int Index = this.Desktop.TopControls.IndexOf(this);
				if (Index != -1)
				{
					this.Desktop.TopControls.RemoveAt(Index);
				}

				// Invalidate
				this.Invalidate();
			}

			this._AssociatedControl = null;
			this.Visible = false;
		}

		protected override void SetupControl()
		{
			// Inherited
			base.SetupControl();

			// Set
			this._Tips = new Dictionary<Control, string>();
			this._Timer = new Stopwatch();
			// 500 ms initial delay, which also sets AutoPopDelay to 500 * 10 = 5000 ms.
			this.AutomaticDelay = 500;
			this.Active = true;
			this.Visible = false;
		}
		protected override void SetupStyle()
		{
			// Inherited
			base.SetupStyle();

			// Set
			this.Padding = new Padding(2);
			this.Border = new Padding(1);
			this.BorderStyle = EBorderStyle.Raised;
		}

		/// <summary>
		/// Each tick either hides a visible tip whose duration has run out, or shows a hidden one
		/// once the initial delay has passed.
		/// </summary>
		protected override void Tick(float InDeltaTime)
		{
			// Inherited
			base.Tick(InDeltaTime);

			// Check if we're running
			if (this.Active == false || this._Timer.IsRunning == false)
			{
				// A stopped timer means no hover is pending and no timed display is running.
				return;
			}

			// Check if we're visible
			if (this.Visible == true && this._Duration != 0)
			{
				// Check expiration
				if (this._Timer.Elapsed.TotalMilliseconds >= this._Duration)
				{
					// Hide control
					this.Hide();
					// Stop
					this._Timer.Reset();
					return;
				}
			}
			// This check runs after the expiry branch, which may have just hidden the tip, but
			// that branch returns first.
			if (this.Visible == false)
			{
				// Check expiration
				if (this._Timer.Elapsed.TotalMilliseconds >= this.InitialDelay)
				{
					// Fetch tool tip
					string Text;
					// The pointer may have entered a control without a registered tip, or the
					// association may have been cleared.
					if (this._AssociatedControl == null || this._Tips.TryGetValue(this._AssociatedControl, out Text) == false)
					{
						return;
					}

					// Create event args
					PopupEventArgs Args = new PopupEventArgs(this._AssociatedControl, this.Desktop.Graphics.Size, Text, this.AutoPopDelay);

					// Show
					this.OnShow(Args, Point.Empty);
				}
			}
		}
		protected override void RenderText(SpriteRenderer InRenderer, ETextFormatFlags InFlags)
		{
			// Inherited
			base.RenderText(InRenderer, InFlags);
		}

		protected virtual void SetAutomaticDelay(int InAutomaticDelay)
		{
			this.InitialDelay = InAutomaticDelay;
			// checked makes an overflowing delay throw instead of wrapping to a negative duration,
			// e.g. 500 gives 5000.
			this.AutoPopDelay = checked(InAutomaticDelay * AUTO_DELAY_MULTIPLIER);
		}
		protected virtual void SetActive(bool InActive)
		{
			this._Active = InActive;
		}

		protected virtual void OnShow(PopupEventArgs InArgs, Point InLocation)
		{
			// Check
			if (this._Active == false)
			{
				// Inactive tooltips ignore every show request, including explicit Show calls.
				return;
			}

			// Notify
			this.OnPopup(InArgs);

			// If the event wasn't cancelled, display
			if (InArgs.Cancel == true)
			{
				return;
			}

			// Store data
			this._ProposedSize = InArgs.ProposedSize;
			// Handler edits to text and size take effect here, after the Popup event.
			this.Text = InArgs.Text;

			// Determine content size
			Size MaximumClientSize = this.Desktop.Graphics.Size - this.Padding.Size - this.ActualBorder.Size;
			Size ContentSize = TextRenderer.MeasureText(this.Text, this.Font, this._ProposedSize - this.Padding.Size - this.ActualBorder.Size, this.GetTextFormatFlags());
			// The measured text is clamped so the tip never grows beyond the surface size minus
			// padding and border.
			this.ContentSize = new Size(MathHelper.Clamp(ContentSize.Width, 0, MaximumClientSize.Width), MathHelper.Clamp(ContentSize.Height, 0, MaximumClientSize.Height));

			// Check for location
			if (this._AssociatedControl != null)
			{
				// Previous mouse args and cursor size
				MouseEventArgs PreviousMouse = this.Desktop.CurrentMouseArgs;
				// The cursor height is used to move the tip below the pointer when it does not fit
				// above.
				int CursorHeight = dalbeVia.Graphics.Cursor.Instance.Size.Height;

				// Store
				int X = PreviousMouse.Location.X;
				// By default the tip sits just above the pointer, with its bottom edge at the
				// pointer.
				int Y = PreviousMouse.Location.Y - this.Height;

				// Make sure we're not offscreen from the side
				if ((X + this.Width) > this.Desktop.Graphics.Width)
				{
					// Moves the tip left to fit within the surface width, but never past the left
					// edge at 0.
					X = Math.Max(this.Desktop.Graphics.Width - this.Width, 0);
				}

				// Make sure we're not offscreen from the top
				if (Y < 0 && Y < this.Desktop.Graphics.Height - this.Height - (PreviousMouse.Y + CursorHeight))
				{
					// Moves the tip below the cursor when placing it above would go past the top
					// edge.
					Y = PreviousMouse.Y + CursorHeight;
				}

				// Apply
				InLocation = new Point(X, Y);
			}

			// Apply
			this.Location = InLocation;
			// The duration drives the expiry test in Tick; zero keeps the tip up until Hide is
			// called.
			this._Duration = InArgs.Duration;

			// Show
			this.Visible = true;

			// Check for duration
			if (this._Duration != 0)
			{
				// Go
				this._Timer.Restart();
			}
			else
			{
				// With no duration the timer is stopped, so Tick neither expires nor re-shows the
				// tip.
				this._Timer.Reset();
			}

			// Invalidate
			this.Invalidate();
		}
		protected void OnPopup(PopupEventArgs InArgs)
		{
			// Notify
			Popup?.Invoke(this, InArgs);
		}

		protected void Control_MouseEnter(object InSender, EventArgs InArgs)
		{
			// Check control
			Control ThisControl = InSender as Control;
			// Unless ShowAlways is set, tips only appear for controls whose form has focus.
			if (ThisControl == null || ThisControl.Desktop == null || ThisControl.Form == null || (this.ShowAlways == false && ThisControl.Form.Focused == false))
			{
				return;
			}

			// Update desktop
			this.UpdateDesktop(ThisControl.Desktop);

			// Start timer
			this._Timer.Restart();
			// Store associated control
			this._AssociatedControl = ThisControl;
			// Add to desktop.TopControls
			if (this.Desktop.TopControls.Contains(this) == false)
			{
				this.Desktop.TopControls.Add(this);
			}
		}
		protected void Control_MouseLeave(object InSender, EventArgs InArgs)
		{
			// Check we're over the same control
			if (InSender == this._AssociatedControl)
			{
				this.Hide();
			}
		}
	}
}
