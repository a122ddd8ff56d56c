using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using dalbeVia.Core;
using dalbeVia.Graphics;

namespace dalbeVia.Forms
{
	/// <summary>
	/// Represents an implicit desktop that maintains the graphics device, window, forms, and their bindings.
	/// </summary>
	public sealed class Desktop : CoreDisposable
	{
		// Statics
		private static readonly BlendState DesktopBlendState = new BlendState()
		{
			ColorSourceBlend = EBlend.SourceAlpha,
			AlphaSourceBlend = EBlend.SourceAlpha,
			ColorDestinationBlend = EBlend.InverseSourceAlpha,
			AlphaDestinationBlend = EBlend.Zero,
		};
		/// <summary>
		/// Source rectangles of the shared desktop texture, one per built-in glyph.
		/// </summary>
		public static readonly Rectangle MinimizeSource = new Rectangle(2, 1, 26, 20);
		public static readonly Rectangle MaximizeSource = new Rectangle(29, 1, 26, 20);
		public static readonly Rectangle RestoreSource = new Rectangle(56, 1, 26, 20);
		public static readonly Rectangle CloseSource = new Rectangle(83, 1, 44, 20);
		public static readonly Rectangle ArrowSource = new Rectangle(1, 22, 18, 18);
		public static readonly Rectangle CheckSource = new Rectangle(20, 22, 16, 16);
		public static readonly Rectangle DotSource = new Rectangle(37, 22, 16, 16);
		public static readonly Rectangle WhiteSource = new Rectangle(54, 22, 16, 16);
		private static readonly Color TransparentBlack = Color.FromArgb(0, 0, 0, 0);

		// Properties
		/// <summary>
		/// Retrieves the graphics device.
		/// </summary>
		public GraphicsDevice Graphics { get; private set; }
		/// <summary>
		/// Retrieves the sprite renderer used to draw onto the graphics device.
		/// </summary>
		public SpriteRenderer SpriteRenderer { get; private set; }
		/// <summary>
		/// Retrieves a collection of forms existing on display.
		/// </summary>
		public List<Form> Forms { get; private set; }
		/// <summary>
		/// Retrieves a collection of controls that will always be drawn overtop of the forms on display.
		/// </summary>
		public List<Control> TopControls { get; private set; }
		/// <summary>
		/// Retrieves the active form.
		/// </summary>
		public Form ActiveForm { get; private set; }

		/// <summary>
		/// Retrieves a texture relating to all default graphical elements.
		/// </summary>
		public Texture2D DesktopTex { get; set; }
		/// <summary>
		/// Retrieves the default sprite font used to render text.
		/// </summary>
		public SpriteFont DefaultFont { get; set; }
		/// <summary>
		/// Retrieves the default cursor.
		/// </summary>
		public CursorType DefaultCursor { get; set; }

		/// <summary>
		/// Retrieves the mouse arguments for the last move command given.
		/// </summary>
		internal MouseEventArgs CurrentMouseArgs { get; private set; }
		/// <summary>
		/// Retrieves the mouse arguments for the state of the mouse during the last tick.
		/// </summary>
		internal MouseEventArgs LastMouseArgs { get; private set; }

		// Vars
		private Dictionary<Control, Rectangle> _InvalidControls;
		/// <summary>
		/// Rectangles that need repainting; InvalidateArea keeps none fully inside another.
		/// </summary>
		private List<Rectangle> _InvalidAreas;

		private RenderTarget _DesktopTarget;
		private RasterizerState _DesktopRasterizer;

		private Stopwatch _DoubleClickTimer;
		/// <summary>
		/// While a button is held, hover is only rechecked when forced, so a dragged control keeps
		/// its hover state.
		/// </summary>
		private Boolean _IsMouseDown;
		private Boolean _LastCheckHover;
		private EInput _LastClickedButton;
		private Point _LastClickLocation;
		private Control _LastClickedControl;

		/// <summary>
		/// Initialize a new instance of a desktop object.
		/// </summary>
		public Desktop(GraphicsDevice InGraphics, SpriteRenderer InSpriteRenderer, SpriteFont InDefaultFont, Texture2D InDesktopTex)
		{
			// Check graphics device
			if (InGraphics == null)
			{
				throw new ArgumentNullException("InGraphics");
			}
			// Check sprite renderer
			if (InSpriteRenderer == null)
			{
				throw new ArgumentNullException("InSpriteRenderer");
			}
			// Check desktop texture
			if (InDesktopTex == null)
			{
				throw new ArgumentNullException("InDesktopTex");
			}

			// Copy
			this.Graphics = InGraphics;
			this.SpriteRenderer = InSpriteRenderer;
			this.Forms = new List<Form>();
			this.TopControls = new List<Control>();
			this.DesktopTex = InDesktopTex;
			this.DefaultFont = InDefaultFont;
			this.DefaultCursor = dalbeVia.Graphics.Cursor.Instance.Default;
			this._InvalidControls = new Dictionary<Control, Rectangle>();
			this._InvalidAreas = new List<Rectangle>();
			
			// Allocate target
			this._DesktopTarget = RenderTargetPool.Get(this.Graphics, this.Graphics.Width, this.Graphics.Height);

			// Form rasterizer
			this._DesktopRasterizer = new RasterizerState()
			{
				ScissorEnabled = true,
			};

			// Form timer
			this._DoubleClickTimer = new Stopwatch();

			// Bind events
			this.Graphics.Window.Resize += new EventHandler(Graphics_Resize);
			this.Graphics.Window.PreviewKeyDown += new EventHandler<PreviewKeyDownEventArgs>(Graphics_PreviewKeyDown);
			this.Graphics.Window.KeyPress += new EventHandler<KeyPressEventArgs>(Graphics_KeyPress);
			this.Graphics.Window.KeyDown += new EventHandler<KeyEventArgs>(Graphics_KeyDown);
			this.Graphics.Window.KeyUp += new EventHandler<KeyEventArgs>(Graphics_KeyUp);
			this.Graphics.Window.MouseMove += new EventHandler<MouseEventArgs>(Graphics_MouseMove);
			this.Graphics.Window.MouseDown += new EventHandler<MouseEventArgs>(Graphics_MouseDown);
			this.Graphics.Window.MouseUp += new EventHandler<MouseEventArgs>(Graphics_MouseUp);
			this.Graphics.Window.MouseWheel += new EventHandler<MouseEventArgs>(Graphics_MouseWheel);
		}

		public void CreateForm<T>(params object[] InParameters)
			where T : Form
		{
			// Check
			this.CheckDisposed();

			// Create form
			Form Form = dalbeVia.Core.ObjectManager.CreateInstance(typeof(T), new object[] { this, InParameters }) as Form;
			// Show
			Form?.Show();
		}
		public void CreateForm(Type InFormType, params object[] InParameters)
		{
			// Check
			this.CheckDisposed();

			// Check type inheritance
			if (!InFormType.IsSubclassOf(typeof(Form)))
			{
				// Types not derived from Form are ignored rather than rejected with an error.
				return;
			}

			// Create form
			Form Form = dalbeVia.Core.ObjectManager.CreateInstance(InFormType, new object[] { this, InParameters }) as Form;
			// Show
			Form?.Show();
		}
		/// <summary>
		/// Closes all forms on the desktop.
		/// </summary>
		public void CloseForms()
		{
			// Check
			this.CheckDisposed();

			// Iterate
			while (this.Forms.Count > 0)
			{
				// Close first
				this.Forms[0].Close();
			}
		}

		/// <summary>
		/// Invalidates the given control for drawing.
		/// </summary>
		/// <param name="InControl">Represents the control to invalidate.</param>
		public void InvalidateControl(Control InControl)
		{
			// Check exists
			if (this._InvalidControls.ContainsKey(InControl))
			{
				// The bounds are captured at the first invalidation, so Render can also repaint
				// the old area if the control moves or resizes.
				return;
			}

			// Add to invalid control collection
			this._InvalidControls.Add(InControl, InControl.ClippedBounds);

			// Request re-draw
			this.Graphics.Window.Invalidate();
		}
		/// <summary>
		/// Invalidates the given area for drawing.
		/// </summary>
		/// <param name="InArea">Represents the area to invalidate.</param>
		public void InvalidateArea(Rectangle InArea)
		{
			// Loop through the areas
			for (int i = 0; i < this._InvalidAreas.Count; i++)
			{
				Rectangle Area = this._InvalidAreas[i];

				// Check if it already exists
				if (Area.Contains(InArea))
				{
					return;
				}
				// Check if we need to remove an invalid area
				else if (InArea.Contains(Area))
				{
					this._InvalidAreas.RemoveAt(i--);
				}
			}

			// Add
			this._InvalidAreas.Add(InArea);
		}

		/// <summary>
		/// Updates the hovering of all the forms.
		/// </summary>
		public void UpdateHover(Boolean InForceCheck)
		{
			// Check
			this.CheckDisposed();

			// Check hover
			Boolean ValidatingHover = (this._IsMouseDown == false) || InForceCheck;
			for (int i = 0; i < this.TopControls.Count; i++)
			{
				// Each control that takes the hover clears the shared flag, so controls below it
				// are not hovered.
				this.TopControls[i].UpdateHover_Internal(this.CurrentMouseArgs, ref ValidatingHover);
			}
			for (int i = this.Forms.Count - 1; i >= 0; i--)
			{
				Form Form = this.Forms[i];
				
				if (Form.TopMost)
				{
					Form.UpdateHover_Internal(this.CurrentMouseArgs, ref ValidatingHover);
				}
			}
			for (int i = this.Forms.Count - 1; i >= 0; i--)
			{
				Form Form = this.Forms[i];

				if (Form.TopMost == false)
				{
					Form.UpdateHover_Internal(this.CurrentMouseArgs, ref ValidatingHover);
				}
			}
			
			// Check no controls were hovered
			if (ValidatingHover && this._LastCheckHover == false)
			{
				// Set default
				this.Graphics.Window.CursorType = this.DefaultCursor;
			}

			// Store
			this._LastCheckHover = ValidatingHover;
		}
		/// <summary>
		/// Updates anything that isn't directly rendering-related.
		/// </summary>
		/// <param name="InDeltaTime">Represents the time since the last update in seconds.</param>
		public void Tick(float InDeltaTime)
		{
			// Check
			this.CheckDisposed();

			// Update forms
			for (int i = 0; i < this.Forms.Count; i++)
			{
				this.Forms[i].Tick_Internal(InDeltaTime);
			}

			// Update top controls
			for (int i = 0; i < this.TopControls.Count; i++)
			{
				this.TopControls[i].Tick_Internal(InDeltaTime);
			}
		}
		/// <summary>
		/// Renders onto the graphics device.
		/// </summary>
		/// <param name="InDeltaTime">Represents the time since the last render in seconds.</param>
		public void Render(float InDeltaTime)
		{
			// Check
			this.CheckDisposed();
			
			// Check count
			if (this.Forms.Count <= 0 && this.TopControls.Count <= 0)
			{
				return;
			}

			// Check controls that may have their area expanded or shrunk
			foreach (KeyValuePair<Control, Rectangle> Pair in this._InvalidControls)
			{
				// If the control's current clipped bounds is not the same as the bounds we cached, refresh the previous area & the current
				if (Pair.Value != Pair.Key.ClippedBounds)
				{
					// Update event
					this.InvalidateArea(Pair.Value);
					// Update event
					this.InvalidateArea(Pair.Key.ClippedBounds);
				}
				else
				{
					// Update event
					this.InvalidateArea(Pair.Key.ClippedBounds);
				}
			}
			// Clear
			this._InvalidControls.Clear();

			// We need to update the desktop first
			if (this._InvalidAreas.Count > 0)
			{
				// Start
				RasterizerState LastRasterizerState = this.Graphics.State.Rasterizer;
				// Scissoring limits each clear and draw to the current invalid area.
				this.Graphics.State.Rasterizer = this._DesktopRasterizer;

				// Bind
				this.Graphics.SetRenderTarget(this._DesktopTarget);
				
				// Refresh
				this.SpriteRenderer.Begin(DesktopBlendState);

				// Loop through each area
				while (this._InvalidAreas.Count > 0)
				{
					// Within each area, plain forms are drawn before top-most forms, and top
					// controls last, so later ones cover earlier ones.
					Rectangle Area = this._InvalidAreas[0];

					// Set scissor
					this.SpriteRenderer.SetScissorRectangle(Area);
					// Set
					this.SpriteRenderer.Clear(TransparentBlack);
					
					// Loop forward
					foreach (Form Form in this.Forms)
					{
						// Check if top-most
						if (Form.TopMost == false)
						{
							// Draw
							Form.Validate_Internal(Area);
						}
					}

					// Loop forward top-most forms
					foreach (Form Form in this.Forms)
					{
						// Check if top-most
						if (Form.TopMost == true)
						{
							// Draw
							Form.Validate_Internal(Area);
						}
					}

					// Loop forward top controls
					foreach (Control Control in this.TopControls)
					{
						// Draw
						Control.Validate_Internal(Area);
					}

					// Remove
					this._InvalidAreas.RemoveAt(0);
				}

				// End
				this.SpriteRenderer.End();

				// Release
				this.Graphics.SetRenderTarget(null);

				// Restore viewport
				this.Graphics.State.ViewportRectangle = new Rectangle(Point.Empty, this.Graphics.Size);
				// The device state is restored so the later drawing is not scissored.
				this.Graphics.State.ScissorRectangle = Rectangle.Empty;
				this.Graphics.State.Rasterizer = LastRasterizerState;
			}

			// Begin SpriteRenderer
			this.SpriteRenderer.Begin(dalbeVia.Graphics.BlendState.AlphaBlend);

			// Blit desktop over target
			this.SpriteRenderer.Draw(this._DesktopTarget.Textures[0], System.Numerics.Vector2.Zero, this.Graphics.Size.ToVector2(), System.Numerics.Vector4.One, System.Numerics.Vector2.Zero, dalbeVia.Graphics.ESpriteEffectFlags.FlipVertically, 0.0f);

			// End
			this.SpriteRenderer.End();

			// Begin SpriteRenderer
			this.SpriteRenderer.Begin();

			// Loop forward and draw non-cached controls
			foreach (Form Form in this.Forms)
			{
				// Check if top-most
				if (Form.TopMost == false)
				{
					// Render to overlay
					Form.RenderOverlay_Internal(InDeltaTime);
				}
			}

			// Loop forward forms that are top-most
			foreach (Form Form in this.Forms)
			{
				// Check if top-most
				if (Form.TopMost == true)
				{
					// Render topmost to overlay
					Form.RenderOverlay_Internal(InDeltaTime);
				}
			}

			// End
			this.SpriteRenderer.End();
		}
		
		/// <summary>
		/// Sets the currently active form on the desktop.
		/// </summary>
		/// <param name="InActiveForm">Represents the form you wish to set active.</param>
		internal void SetActiveForm_Internal(Form InActiveForm)
		{
			// Check for nothing to do
			if (this.ActiveForm == InActiveForm || (InActiveForm != null && InActiveForm.CanBeActive == false))
			{
				// Forms that cannot be active are refused; null is allowed and clears the active
				// form.
				return;
			}

			// Deactivate the current form
			if (this.ActiveForm != null)
			{
				this.ActiveForm.Deactivate_Internal();
			}

			// Set new active form
			this.ActiveForm = InActiveForm;

			// Preparation
			if (this.ActiveForm != null)
			{
				// Get index
				int Index = this.Forms.IndexOf(this.ActiveForm);
				// Remove
				if (Index != -1)
				{
					// The active form is moved to the end of Forms, which is the top of the
					// drawing order and is hit-tested first.
					this.Forms.RemoveAt(Index);
				}
				// Add
				this.Forms.Add(this.ActiveForm);

				// Activate
				this.ActiveForm.Activate_Internal();
			}
		}

		/// <summary>
		/// Shows the given form on the desktop.
		/// </summary>
		/// <param name="InForm">Represents the form to show.</param>
		internal void ShowForm(Form InForm)
		{
			// Check for nothing to do
			if (InForm == null || this.Forms.IndexOf(InForm) != -1)
			{
				return;
			}

			// Add form to forms
			this.Forms.Add(InForm);

			// Set active
			this.SetActiveForm_Internal(InForm);

			// Inform
			this.Graphics_Resize(this, EventArgs.Empty);
			// Sizes the new form to the surface and repaints, then replays the last mouse move so
			// hover covers the new form.
			this.Graphics_MouseMove(this, this.LastMouseArgs);
		}
		/// <summary>
		/// Closes the given form on the desktop and disposes it.
		/// </summary>
		/// <param name="InForm">Represents the form to close.</param>
		internal void CloseForm(Form InForm)
		{
			// Check if it already exists
			int Index = this.Forms.IndexOf(InForm);
			if (Index == -1)
			{
				// Abort
				return;
			}

			// Remove from desktop
			this.Forms.RemoveAt(Index);

			// Dispose form
			InForm.Dispose();

			// Check if we need to shift active form
			if (this.ActiveForm == InForm)
			{
				// Locate
				Form NewActiveForm = null;
				// Picks the highest form that can be active, or null if none can.
				for (int i = this.Forms.Count - 1; i >= 0; i--)
				{
					Form Form = this.Forms[i];

					// Check if it can be active
					if (Form.CanBeActive == true)
					{
						// Set
						NewActiveForm = Form;
						break;
					}
				}

				// Activate
				this.SetActiveForm_Internal(NewActiveForm);
			}

			// Redraw
			this.Graphics_MouseMove(this, this.LastMouseArgs);
		}

		internal bool IsDoubleClick(Control InControl)
		{
			// Check for nothing to do
			if (InControl == null || InControl != this._LastClickedControl || this.CurrentMouseArgs.Button != this._LastClickedButton || this._DoubleClickTimer.IsRunning == false)
			{
				return false;
			}

			// Check duration
			int Time = dalbeVia.Graphics.SystemInformation.Instance.DoubleClickTime;
			if (this._DoubleClickTimer.Elapsed.TotalMilliseconds > Time)
			{
				return false;
			}

			// Calculate moving bounds
			Size DragSize = dalbeVia.Graphics.SystemInformation.Instance.DoubleClickSize;
			// The allowed drift spans DoubleClickSize on each side of the first click, e.g. 4x4
			// gives an 8x8 box.
			Rectangle DragBounds = new Rectangle(this._LastClickLocation.X - DragSize.Width, this._LastClickLocation.Y - DragSize.Height, DragSize.Width * 2, DragSize.Height * 2);

			// Check bounds
			return DragBounds.Contains(this.CurrentMouseArgs.Location);
		}
		internal void StartDoubleClickTimer(Control InControl, MouseEventArgs InArgs)
		{
			// Check for nothing to do
			if (InControl == null)
			{
				return;
			}

			// Restart
			this._DoubleClickTimer.Restart();

			// Check args
			if (InArgs != null)
			{
				this._LastClickLocation = InArgs.Location;
			}
			// With null args the earlier location is kept and the button becomes None, which only
			// matches a None button.
			this._LastClickedButton = (InArgs != null ? InArgs.Button : EInput.None);
			this._LastClickedControl = InControl;
		}
		internal void ResetDoubleClickTimer()
		{
			// Reset
			this._DoubleClickTimer.Reset();
		}

		// Overrides
		/// <summary>
		/// Disposes managed and unmanaged resources.
		/// </summary>
		/// <param name="InDisposing">Represents a flag as to whether or not this message is being taken during the normal disposal phase, or a result of garbage collection.</param>
		protected override void Dispose(Boolean InDisposing)
		{
			if (InDisposing)
			{
				this.Graphics.Window.Resize -= new EventHandler(Graphics_Resize);
				this.Graphics.Window.PreviewKeyDown -= new EventHandler<PreviewKeyDownEventArgs>(Graphics_PreviewKeyDown);
				this.Graphics.Window.KeyPress -= new EventHandler<KeyPressEventArgs>(Graphics_KeyPress);
				this.Graphics.Window.KeyDown -= new EventHandler<KeyEventArgs>(Graphics_KeyDown);
				this.Graphics.Window.KeyUp -= new EventHandler<KeyEventArgs>(Graphics_KeyUp);
				this.Graphics.Window.MouseMove -= new EventHandler<MouseEventArgs>(Graphics_MouseMove);
				this.Graphics.Window.MouseDown -= new EventHandler<MouseEventArgs>(Graphics_MouseDown);
				this.Graphics.Window.MouseUp -= new EventHandler<MouseEventArgs>(Graphics_MouseUp);
				this.Graphics.Window.MouseWheel -= new EventHandler<MouseEventArgs>(Graphics_MouseWheel);

				// Handlers are removed before closing forms, so no window event reaches a disposed
				// form.
				this.CloseForms();
				this.ReleaseDesktopTarget();
				this._DoubleClickTimer.Reset();
			}
		}

		// Privates
		private void ReleaseDesktopTarget()
		{
			// Make sure we didn't already call this
			if (this._DesktopTarget == null)
			{
				return;
			}

			// Passing true always disposes the target rather than returning it to the pool.
			RenderTargetPool.Release(this._DesktopTarget, true);
			
			// Set null
			this._DesktopTarget = null;
		}

		private void Graphics_Resize(object InSender, EventArgs InArgs)
		{
			// Loop forwards
			for (int i = 0; i < this.Forms.Count; i++)
			{
				this.Forms[i].Graphics_Resize_Internal();
			}

			// Resize
			this._DesktopTarget.Resize(this.Graphics.Width, this.Graphics.Height);

			// Clear invalid areas
			this._InvalidAreas.Clear();

			// Refresh full area
			this.InvalidateArea(new Rectangle(Point.Empty, this.Graphics.Size));
		}
		private void Graphics_PreviewKeyDown(object InSender, PreviewKeyDownEventArgs InArgs)
		{
			// Key input goes only to the active form; a preview already handled is not forwarded.
			if (InArgs.Handled == false)
			{
				this.ActiveForm?.Graphics_PreviewKeyDown_Internal(InArgs);
			}
		}
		private void Graphics_KeyPress(object InSender, KeyPressEventArgs InArgs)
		{
			this.ActiveForm?.Graphics_KeyPress_Internal(InArgs);
		}
		private void Graphics_KeyDown(object InSender, KeyEventArgs InArgs)
		{
			this.ActiveForm?.Graphics_KeyDown_Internal(InArgs);
		}
		private void Graphics_KeyUp(object InSender, KeyEventArgs InArgs)
		{
			this.ActiveForm?.Graphics_KeyUp_Internal(InArgs);
		}
		private void Graphics_MouseMove(object InSender, MouseEventArgs InArgs)
		{
			// Update second stage
			this.CurrentMouseArgs = InArgs;
			// Forced, so hover is updated even while a button is held during a drag.
			this.UpdateHover(true);

			// Loop backwards for topmost controls
			for (int i = this.TopControls.Count - 1; i >= 0; i--)
			{
				this.TopControls[i].Graphics_MouseMove_Internal(this.CurrentMouseArgs);
			}

			// Loop backwards for forms
			for (int i = this.Forms.Count - 1; i >= 0; i--)
			{
				this.Forms[i].Graphics_MouseMove_Internal(this.CurrentMouseArgs);
			}

			// Store previous args
			this.LastMouseArgs = InArgs;
		}
		private void Graphics_MouseDown(object InSender, MouseEventArgs InArgs)
		{
			// Store
			this.CurrentMouseArgs = InArgs;

			// Loop topmost first
			for (int i = 0; i < this.TopControls.Count; i++)
			{
				this.TopControls[i].Graphics_MouseDown_Internal(InArgs);
			}

			// Loop forms
			for (int i = 0; i < this.Forms.Count; i++)
			{
				this.Forms[i].Graphics_MouseDown_Internal(InArgs);
			}

			// Toggle
			this._IsMouseDown = true;

			// Store previous args
			this.LastMouseArgs = InArgs;
		}
		private void Graphics_MouseUp(object InSender, MouseEventArgs InArgs)
		{
			// Store
			this.CurrentMouseArgs = InArgs;

			// Loop topmost first
			for (int i = 0; i < this.TopControls.Count; i++)
			{
				this.TopControls[i].Graphics_MouseUp_Internal(InArgs);
			}

			// Loop forms
			for (int i = 0; i < this.Forms.Count; i++)
			{
				this.Forms[i].Graphics_MouseUp_Internal(InArgs);
			}

			// Toggle
			this._IsMouseDown = false;

			// Store previous args
			this.LastMouseArgs = InArgs;
		}
		private void Graphics_MouseWheel(object InSender, MouseEventArgs InArgs)
		{
			// Store
			this.CurrentMouseArgs = InArgs;

			// Loop topmost first
			for (int i = 0; i < this.TopControls.Count; i++)
			{
				this.TopControls[i].Graphics_MouseWheel_Internal(InArgs);
			}

			// Loop forms
			for (int i = 0; i < this.Forms.Count; i++)
			{
				this.Forms[i].Graphics_MouseWheel_Internal(InArgs);
			}

			// Store previous args
			this.LastMouseArgs = InArgs;
		}
	}
}
