/*
 * Implements a top-level window that either handles everything itself or sits inside a
 * FormDecoration that supplies the frame and title bar. When a decoration exists, most bounds,
 * size-limit, text, mouse, hover, validation and tick calls go to it; otherwise they go to the
 * base Control. Keyboard events go to the decoration first, then the active control, then the
 * base, and during preview the form itself handles Tab, Return and Escape. The first time the form
 * becomes visible it raises Load, optionally centres itself, registers with the desktop, applies
 * the deferred start state and raises Shown. Changing the border style, border colours, fore
 * colour or text rebuilds or drops the decoration.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using dalbeVia.Core;

namespace dalbeVia.Forms
{
	public class Form : Control
	{
		#region Constants

		/// <summary>
		/// Message thrown by every setter that a top-level form refuses.
		/// </summary>
		private const string TOP_LEVEL_EXCEPTION = "Top Level Control";
		private const byte MIN_CLIENT_WIDTH = 124;

		#endregion
		#region Events

		public event EventHandler Load;
		public event EventHandler Shown;
		public event EventHandler Activated;
		public event EventHandler Deactivated;
		public event EventHandler<FormClosingEventArgs> FormClosing;
		public event EventHandler<FormClosedEventArgs> FormClosed;

		#endregion
		#region Fields

		private EFormBorderStyle _FormBorderStyle;
		/// <summary>
		/// Current window state; the Location and Size setters only act while this is Normal.
		/// </summary>
		private EFormState _FormState;
		/// <summary>
		/// State requested before the desktop lists this form; OnVisibleChanged applies it on first
		/// show.
		/// </summary>
		private EFormState _StartWindowState;
		/// <summary>
		/// Frame wrapping the form, or null for border styles without decoration; when set it is
		/// the form's Parent and receives the forwarded calls.
		/// </summary>
		private FormDecoration _Decoration;
		/// <summary>
		/// Position and client size captured on maximize and put back when the state returns to
		/// Normal.
		/// </summary>
		private Rectangle _FormRestoreBounds;
		private bool _MaximizeBox;
		/// <summary>
		/// True until the form first becomes visible, so Load, centering, ShowForm and Shown happen
		/// once.
		/// </summary>
		private bool _IsFirstShow;

		#endregion
		#region Initializers

		/// <summary>
		/// Rejects a null desktop, then marks this control as its own Form before attaching it to
		/// the desktop.
		/// </summary>
		public Form(Desktop InDesktop)
		{
			if (InDesktop == null)
			{
				throw new ArgumentNullException(nameof(InDesktop));
			}

			UpdateForm();
			UpdateDesktop(InDesktop);
		}

		#endregion
		#region Properties

		public override EBorderStyle BorderStyle
		{
			get => EBorderStyle.None;
			set => throw new InvalidOperationException(TOP_LEVEL_EXCEPTION);
		}

		/// <summary>
		/// Reports the decoration as parent (null when undecorated); the form cannot be
		/// re-parented.
		/// </summary>
		public override Control Parent
		{
			get => _Decoration;
			set => throw new InvalidOperationException(TOP_LEVEL_EXCEPTION);
		}

		public override Padding Border
		{
			get => Padding.Empty;
			set => throw new InvalidOperationException(TOP_LEVEL_EXCEPTION);
		}

		/// <summary>
		/// When decorated, Bounds is the decoration's outer rectangle, and a value being set is
		/// treated as client-sized: AdjustBounds enlarges it by the border and title bar extents.
		/// </summary>
		public override Rectangle Bounds
		{
			get => _Decoration?.Bounds ?? base.Bounds;
			set
			{
				if (_Decoration != null)
				{
					_Decoration.Bounds = _Decoration.AdjustBounds(value);
				}
				else
				{
					SetBounds(value);
				}
			}
		}

		public override Point Location
		{
			set
			{
				// Moving and resizing are ignored while maximized (or a popup), because the form must keep
				// covering the viewport.
				if (_FormState == EFormState.Normal)
				{
					// Uses the client size rather than the outer size because the Bounds setter
					// adds the decoration extents again; passing Bounds.Size would grow the window
					// on every move.
					Bounds = new Rectangle(value, ClientRectangle.Size);
				}
			}
		}

		public override Size Size
		{
			set
			{
				if (_FormState == EFormState.Normal)
				{
					// Keeps the current outer position; when decorated, the new size is enlarged
					// by AdjustBounds like any Bounds value.
					Bounds = new Rectangle(Bounds.Location, value);
				}
			}
		}

		public override Size MinimumSize
		{
			// Size limits and text live on the decoration while it exists, so they apply to the
			// outer window; UpdateFormBorderStyle copies them back when the decoration is removed.
			get => _Decoration?.MinimumSize ?? base.MinimumSize;
			set
			{
				if (_Decoration != null)
				{
					_Decoration.MinimumSize = value;
				}
				else
				{
					base.MinimumSize = value;
				}
			}
		}

		public override Size MaximumSize
		{
			get => _Decoration?.MaximumSize ?? base.MaximumSize;
			set
			{
				if (_Decoration != null)
				{
					_Decoration.MaximumSize = value;
				}
				else
				{
					base.MaximumSize = value;
				}
			}
		}

		public override String Text
		{
			get => _Decoration?.Text ?? base.Text;
			set
			{
				if (_Decoration != null)
				{
					_Decoration.Text = value;
				}
				else
				{
					base.Text = value;
				}
			}
		}

		/// <summary>
		/// Keeps the form itself out of the tab list, because BuildControlTree only adds controls
		/// whose CanFocus is true.
		/// </summary>
		public override Boolean CanFocus => false;
		public override Boolean IsTopLevel => true;
		/// <summary>
		/// Gates Tab navigation in Graphics_PreviewKeyDown_Internal; a subclass can return false to
		/// disable it.
		/// </summary>
		public virtual Boolean CanTab => true;

		public EFormBorderStyle FormBorderStyle
		{
			get => _FormBorderStyle;
			set
			{
				if (_FormBorderStyle == value)
				{
					return;
				}

				_FormBorderStyle = value;
				// Creates, refreshes or removes the decoration to match the new style.
				UpdateFormBorderStyle();
			}
		}

		public EFormState FormState
		{
			get => _FormState;
			set
			{
				if (_FormState == value)
				{
					return;
				}

				// While the form is absent from Desktop.Forms, the request is only remembered and
				// _FormState stays unchanged.
				if (Desktop.Forms.IndexOf(this) == -1)
				{
					_StartWindowState = value;
					return;
				}

				if (value == EFormState.Maximized)
				{
					// Captured before the state flips, because the resize below stretches the
					// window to the viewport.
					_FormRestoreBounds = new Rectangle(Bounds.Location, ClientRectangle.Size);
				}

				_FormState = value;
				// Relayouts for the new state: Normal keeps the window inside the viewport, any
				// other state fills it.
				Graphics_Resize_Internal();

				if (value == EFormState.Normal)
				{
					// Puts back the rectangle saved at the last maximize; before any maximize the
					// field still holds its default value.
					Bounds = _FormRestoreBounds;
				}
			}
		}

		public EFormStartPosition StartPosition { get; set; }

		/// <summary>
		/// Receives forwarded key events and is changed only through SetActiveControl.
		/// </summary>
		public Control ActiveControl { get; private set; }
		/// <summary>
		/// Clicked on Return (AcceptButton) or Escape (CancelButton) during preview key handling,
		/// but only when set and enabled.
		/// </summary>
		public Button AcceptButton { get; set; }
		public Button CancelButton { get; set; }

		/// <summary>
		/// Titlebar.UpdateBar enables the maximize button from this value, and MaximizeButton_Click
		/// ignores clicks while it is false; invalidating the decoration makes the change visible.
		/// </summary>
		public Boolean MaximizeBox
		{
			get => _MaximizeBox;
			set
			{
				if (_MaximizeBox == value)
				{
					return;
				}

				_MaximizeBox = value;

				if (_Decoration != null)
				{
					_Decoration.Invalidate();
				}
			}
		}
		
		public Boolean CanBeActive { get; set; }
		public Boolean TopMost { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// Delegates to the desktop's active-form handling; does nothing when the form has no
		/// desktop.
		/// </summary>
		public override void BringToFront() => Desktop?.SetActiveForm_Internal(this);

		/// <summary>
		/// A FormClosing handler that sets Cancel stops the close. Otherwise the covered area is
		/// invalidated, the desktop closes the form, and FormClosed reports the reason taken from
		/// the same args.
		/// </summary>
		public virtual void Close()
		{
			FormClosingEventArgs args = new FormClosingEventArgs(ECloseReason.Form, false);
			OnFormClosing(args);

			if (args.Cancel)
			{
				return;
			}

			if (_Decoration != null)
			{
				_Decoration.Invalidate();
			}
			else
			{
				Invalidate();
			}

			Desktop.CloseForm(this);
			OnFormClosed(new FormClosedEventArgs(args.CloseReason));
		}
		/// <summary>
		/// Ignores the current control and any control that cannot be selected; null clears the
		/// selection. ActiveControl is assigned before notifying, so the old control is deactivated
		/// and the new one activated with the property already pointing to the new control.
		/// </summary>
		public virtual void SetActiveControl(Control InControl)
		{
			if (ActiveControl == InControl || (InControl != null && !InControl.CanSelect))
			{
				return;
			}

			Control oldControl = ActiveControl;
			ActiveControl = InControl;

			oldControl?.Deactivate_Internal();
			ActiveControl?.Activate_Internal();
		}

		#endregion
		#region Internal Methods

		/// <summary>
		/// The decoration is activated first so its title bar refreshes (FormDecoration.Activate
		/// calls UpdateBar), then the base state changes and Activated is raised; deactivation
		/// mirrors this.
		/// </summary>
		internal override void Activate_Internal()
		{
			_Decoration?.Activate_Internal();

			base.Activate();
			OnActivated(EventArgs.Empty);
		}
		internal override void Deactivate_Internal()
		{
			_Decoration?.Deactivate_Internal();

			base.Deactivate();
			OnDeactivated(EventArgs.Empty);
		}

		/// <summary>
		/// Runs on viewport resize and on every FormState change. In Normal state the window is
		/// only pushed back inside the viewport; otherwise the decoration, or the bare form, is set
		/// to the whole viewport rectangle.
		/// </summary>
		internal override void Graphics_Resize_Internal()
		{
			_Decoration?.Graphics_Resize_Internal();

			if (_FormState == EFormState.Normal)
			{
				KeepInBounds();
			}
			else if (_Decoration != null)
			{
				_Decoration.SetBounds_Internal(Desktop.Graphics.State.ViewportRectangle);
			}
			else
			{
				SetBounds(Desktop.Graphics.State.ViewportRectangle);
			}

			base.Graphics_Resize_Internal();
		}
		/// <summary>
		/// The decoration and the active control see the key first. If neither handled it and Alt
		/// is not held, the form claims it up front and tries Tab (Shift reverses, tab stops only,
		/// wrapping, and skipped while the active control has LockFocus), then Return, then Escape;
		/// Handled is reset when none of them applies.
		/// </summary>
		internal override void Graphics_PreviewKeyDown_Internal(PreviewKeyDownEventArgs InArgs)
		{
			_Decoration?.Graphics_PreviewKeyDown_Internal(InArgs);
			ActiveControl?.Graphics_PreviewKeyDown_Internal(InArgs);

			if (!InArgs.Handled && !InArgs.Alt)
			{
				InArgs.Handled = true;

				if (InArgs.Key == EInput.KeyTab && CanTab && (ActiveControl == null || !ActiveControl.LockFocus))
				{
					SelectNextControl(ActiveControl, !InArgs.Shift, true, true);
				}
				else if (InArgs.Key == EInput.KeyReturn && AcceptButton != null && AcceptButton.Enabled)
				{
					AcceptButton.PerformClick();
				}
				else if (InArgs.Key == EInput.KeyEscape && CancelButton != null && CancelButton.Enabled)
				{
					CancelButton.PerformClick();
				}
				else
				{
					InArgs.Handled = false;
				}
			}

			base.Graphics_PreviewKeyDown(InArgs);
		}

		/// <summary>
		/// Key press, down and up events all follow the same order: decoration, active control,
		/// base.
		/// </summary>
		internal override void Graphics_KeyPress_Internal(KeyPressEventArgs InArgs)
		{
			_Decoration?.Graphics_KeyPress_Internal(InArgs);
			ActiveControl?.Graphics_KeyPress_Internal(InArgs);

			base.Graphics_KeyPress_Internal(InArgs);
		}

		internal override void Graphics_KeyDown_Internal(KeyEventArgs InArgs)
		{
			_Decoration?.Graphics_KeyDown_Internal(InArgs);
			ActiveControl?.Graphics_KeyDown_Internal(InArgs);

			base.Graphics_KeyDown_Internal(InArgs);
		}

		internal override void Graphics_KeyUp_Internal(KeyEventArgs InArgs)
		{
			_Decoration?.Graphics_KeyUp_Internal(InArgs);
			ActiveControl?.Graphics_KeyUp_Internal(InArgs);

			base.Graphics_KeyUp_Internal(InArgs);
		}

		/// <summary>
		/// When decorated, mouse, hover, validation and tick handling start at the decoration,
		/// which holds the form among its children; otherwise the base Control handles them.
		/// </summary>
		internal override void Graphics_MouseMove_Internal(MouseEventArgs InArgs)
		{
			if (_Decoration != null)
			{
				_Decoration.Graphics_MouseMove_Internal(InArgs);
			}
			else
			{
				base.Graphics_MouseMove_Internal(InArgs);
			}
		}

		internal override void Graphics_MouseDown_Internal(MouseEventArgs InArgs)
		{
			if (_Decoration != null)
			{
				_Decoration.Graphics_MouseDown_Internal(InArgs);
			}
			else
			{
				base.Graphics_MouseDown_Internal(InArgs);
			}
		}

		internal override void Graphics_MouseUp_Internal(MouseEventArgs InArgs)
		{
			if (_Decoration != null)
			{
				_Decoration.Graphics_MouseUp_Internal(InArgs);
			}
			else
			{
				base.Graphics_MouseUp_Internal(InArgs);
			}
		}

		internal override void Graphics_MouseWheel_Internal(MouseEventArgs InArgs)
		{
			if (_Decoration != null)
			{
				_Decoration.Graphics_MouseWheel_Internal(InArgs);
			}
			else
			{
				base.Graphics_MouseWheel_Internal(InArgs);
			}
		}

		internal override void UpdateHover_Internal(MouseEventArgs InArgs, ref Boolean InOutCheckHover)
		{
			if (_Decoration != null)
			{
				_Decoration.UpdateHover_Internal(InArgs, ref InOutCheckHover);
			}
			else
			{
				base.UpdateHover_Internal(InArgs, ref InOutCheckHover);
			}
		}

		internal override void Validate_Internal(Rectangle InArea)
		{
			if (_Decoration != null)
			{
				_Decoration.Validate_Internal(InArea);
			}
			else
			{
				base.Validate_Internal(InArea);
			}
		}

		internal override void Tick_Internal(Single InDeltaTime)
		{
			if (_Decoration != null)
			{
				_Decoration.Tick_Internal(InDeltaTime);
			}
			else
			{
				base.Tick_Internal(InDeltaTime);
			}
		}

		#endregion
		#region Implementation

		/// <summary>
		/// The form starts undecorated, hidden, and not a tab stop; making it visible later
		/// triggers the first-show sequence in OnVisibleChanged.
		/// </summary>
		protected override void SetupControl()
		{
			base.SetupControl();
			FormBorderStyle = EFormBorderStyle.None;
			TextVisible = _TabStop = _Visible = false;
			MaximizeBox = true;
			CanBeActive = true;
			_ClickButtons = EInput.MouseLButton;
			_CanFocus = false;
			_IsFirstShow = true;
		}

		/// <summary>
		/// Setting these colours runs the change handlers below, which copy them onto a decoration
		/// when one exists.
		/// </summary>
		protected override void SetupStyle()
		{
			base.SetupStyle();
			ActiveBorderColor = Color.Black;
			InactiveBorderColor = Color.FromArgb(235, 235, 235);
			BackColor = Color.FromArgb(20, 20, 20);
			ForeColor = Color.FromArgb(90, 90, 90);
		}

		/// <summary>
		/// With a decoration, its KeepInBounds delegates to the title bar, which shifts the whole
		/// decoration back into the viewport.
		/// </summary>
		protected override void KeepInBounds()
		{
			if (_Decoration != null)
			{
				_Decoration.KeepInBounds_Internal();
			}
			else
			{
				base.KeepInBounds();
			}
		}

		/// <summary>
		/// The form is its own Form, so controls resolving their Form through it find this
		/// instance.
		/// </summary>
		protected override void UpdateForm() => Form = this;

		protected override void UpdateOffset()
		{
			OffsetVector = _Decoration != null ? new Vector2(_Decoration.ClientRectangle.Left, _Decoration.ClientRectangle.Top) : Vector2.Zero;
		}
		/// <summary>
		/// Anchoring and docking do nothing for the form; its placement comes from Bounds,
		/// FormState and the decoration.
		/// </summary>
		protected override void UpdateAnchors() { }
		protected override void UpdateDock() { }

		protected virtual void UpdateFormBorderStyle()
		{
			// FixedNone and SizableNoBar are treated like None here: no decoration is used.
			Boolean noDecoration = _FormBorderStyle == EFormBorderStyle.None || _FormBorderStyle == EFormBorderStyle.FixedNone || _FormBorderStyle == EFormBorderStyle.SizableNoBar;
			if (noDecoration)
			{
				// _Decoration is cleared before copying, so the forwarding setters below write to
				// the form itself instead of the old decoration; the Location copy only takes
				// effect in Normal state.
				FormDecoration previousDecoration = _Decoration;
				_Decoration = null;

				if (previousDecoration != null)
				{
					Location = previousDecoration.Location;
					MinimumSize = previousDecoration.MinimumSize;
					MaximumSize = previousDecoration.MaximumSize;
					Text = previousDecoration.Text;
				}
			}
			else
			{
				if (_Decoration == null)
				{
					// The decoration's constructor adds this form as its child and reuses the
					// existing instance on later calls.
					_Decoration = new FormDecoration(this);
				}

				// Grows the form's own rectangle by the frame extents so the client area keeps its
				// size.
				_Decoration.Bounds = _Decoration.AdjustBounds(base.Bounds);
				_Decoration.ActiveBorderColor = ActiveBorderColor;
				_Decoration.InactiveBorderColor = InactiveBorderColor;
				_Decoration.ForeColor = ForeColor;
				_Decoration.Text = Text;

				_Decoration.PerformLayout();
			}
		}

		/// <summary>
		/// Insertion sort of the direct children by TabIndex. The scan stops only at a strictly
		/// larger TabIndex, so equal values keep their child order: children with TabIndex 2, 1, 2
		/// yield [1, first 2, second 2].
		/// </summary>
		protected virtual List<Control> GetSortedControls(Control InNode)
		{
			List<Control> sortedControls = new List<Control>();

			for (Int32 i = 0; i < InNode.Controls.Count; i++)
			{
				Control childNode = InNode.Controls[i];
				Int32 insertIndex = 0;

				while (insertIndex < sortedControls.Count)
				{
					if (childNode.TabIndex < sortedControls[insertIndex].TabIndex)
					{
						break;
					}

					insertIndex++;
				}

				sortedControls.Insert(insertIndex, childNode);
			}

			return sortedControls;
		}
		/// <summary>
		/// Flattens the focusable tree, then steps one entry from InControl. An unknown or null
		/// control starts at the first entry going forward or the last going back. With 3 entries
		/// and current index 2 going forward, wrapping gives 0; without wrapping the clamp gives 2
		/// again, so nothing changes.
		/// </summary>
		protected virtual void SelectNextControl(Control InControl, Boolean InForward, Boolean InTabStopOnly, Boolean InWrap)
		{
			List<Control> controlTree = new List<Control>();
			BuildControlTree(controlTree, this, InTabStopOnly);

			if (controlTree.Count == 0)
			{
				return;
			}

			Int32 currIndex = InControl != null ? controlTree.IndexOf(InControl) : -1;
			Int32 nextIndex = currIndex;

			if (nextIndex == -1)
			{
				nextIndex = InForward ? 0 : controlTree.Count - 1;
			}
			else
			{
				nextIndex += InForward ? 1 : -1;
			}

			if (!InWrap)
			{
				nextIndex = MathHelper.Clamp(nextIndex, 0, controlTree.Count - 1);
			}
			else
			{
				if (nextIndex < 0)
				{
					nextIndex = controlTree.Count - 1;
				}
				else if (nextIndex >= controlTree.Count)
				{
					nextIndex = 0;
				}
			}

			if (currIndex == nextIndex)
			{
				return;
			}

			SetActiveControl(controlTree[nextIndex]);
		}

		/// <summary>
		/// Depth-first pre-order walk with children in TabIndex order. A hidden or disabled node
		/// prunes its whole subtree; a node is added only if it can focus and, when InTabStopOnly
		/// is set, is a tab stop.
		/// </summary>
		protected virtual void BuildControlTree(List<Control> InTree, Control InNode, Boolean InTabStopOnly)
		{
			if (InNode == null || !InNode.Visible || !InNode.Enabled)
			{
				return;
			}

			if (InNode.CanFocus && (InNode.TabStop || !InTabStopOnly))
			{
				InTree.Add(InNode);
			}

			List<Control> sortedControls = GetSortedControls(InNode);
			for (Int32 i = 0; i < sortedControls.Count; i++)
			{
				BuildControlTree(InTree, sortedControls[i], InTabStopOnly);
			}
		}

		protected override void OnVisibleChanged(EventArgs InArgs)
		{
			base.OnVisibleChanged(InArgs);
			CheckDisposed();

			// Load runs before centering, so Load handlers can still change the size that
			// centering uses.
			if (_Visible && _IsFirstShow)
			{
				OnLoad(EventArgs.Empty);

				if (StartPosition == EFormStartPosition.CenterScreen)
				{
					Size screenSize = Desktop.Graphics.Size;
					Size formSize = ClientSize;

					// Example: a 1920×1080 screen and a 400×300 client size place the form at
					// (760, 390), before the Bounds setter adds any frame.
					Bounds = new Rectangle((screenSize.Width - formSize.Width) / 2, (screenSize.Height - formSize.Height) / 2, formSize.Width, formSize.Height);
				}

				Desktop.ShowForm(this);
				// Applied after ShowForm, because the FormState setter only stores the request
				// while the form is missing from Desktop.Forms.
				FormState = _StartWindowState;
				_IsFirstShow = false;

				OnShown(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Colour and text changes rebuild the decoration so it picks up the new values; for styles
		/// without decoration this only re-runs the removal branch.
		/// </summary>
		protected override void OnActiveBorderColorChanged(EventArgs InArgs)
		{
			base.OnActiveBorderColorChanged(InArgs);
			UpdateFormBorderStyle();
		}
		protected override void OnInactiveBorderColorChanged(EventArgs InArgs)
		{
			base.OnInactiveBorderColorChanged(InArgs);
			UpdateFormBorderStyle();
		}
		protected override void OnForeColorChanged(EventArgs InArgs)
		{
			base.OnForeColorChanged(InArgs);
			UpdateFormBorderStyle();
		}
		protected override void OnTextChanged(EventArgs InArgs)
		{
			base.OnTextChanged(InArgs);
			UpdateFormBorderStyle();
		}

		protected virtual void OnActivated(EventArgs InArgs) => Activated?.Invoke(this, InArgs);
		protected virtual void OnDeactivated(EventArgs InArgs) => Deactivated?.Invoke(this, InArgs);

		protected virtual void OnLoad(EventArgs InArgs) => Load?.Invoke(this, InArgs);
		protected virtual void OnShown(EventArgs InArgs) => Shown?.Invoke(this, InArgs);

		/// <summary>
		/// Handlers get the same args object that Close inspects for Cancel.
		/// </summary>
		protected virtual void OnFormClosing(FormClosingEventArgs InArgs) => FormClosing?.Invoke(this, InArgs);
		protected virtual void OnFormClosed(FormClosedEventArgs InArgs) => FormClosed?.Invoke(this, InArgs);

		#endregion
	}
}
