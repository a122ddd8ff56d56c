/*
 * Draws the in-game overlay for the local player: a chat log that trims and clears itself, a
 * command line with history, a crosshair, the target name and distance, the spectated player's
 * name, a round timer, team scores, a network-congestion warning and an optional debug readout.
 * Setup creates the content manager before calling the LoadContent hook. SetupUI builds the
 * controls, and UpdateContent lays them out whenever the form's content changes. Tick refreshes
 * the labels each frame and then traces from the camera. The result of that trace is read on the
 * next tick. The command box's visibility drives cursor unlocking, input capture and IsTyping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Numerics;

using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Config;
using dalbeVia.Graphics;
using dalbeVia.Forms;
using dalbeVia.Net;

namespace Cuby
{
	/// <summary>
	/// HUD class.
	/// </summary>
	public abstract class HUD : CubyForm
	{
		private const string ROUND_FORMAT		= "0.00";
		private const string TIME_FORMAT		= "0.00 ms";

		private const float CHAT_TIME			= 5.0f;

		private const int CONGESTION_TRESHOLD	= 30;

		private const int CHAT_OFFSET			= 360;
		private const int COMMAND_BOX_OFFSET	= 128;
		private const int SPECTATOR_INFO_OFFSET	= 128;

		/// <summary>
		/// Ten '=' characters, placed on each side of a section title in the debug readout.
		/// </summary>
		private static readonly string Separator = new string( '=', 10 );
		
		private	Label	_ChatLabel;
		private	Label	_ConnectionProblemLabel;
		private	Label	_TargetInfoLabel;
		private	Label	_SpectatorInfoLabel;
		private	Label	_RemainingSecondsLabel;
		private	Label	_TeamScoreInfoLabel;

		private	TextBox		_CommandBox;
		private	PictureBox	_CrossHair;

		[LocalizationVariable]
		protected	string		ConnectionProblemText;

		private	Texture2D	_CrossHairTex;

		private	Process		_Process;

		/// <summary>
		/// Seconds left before the chat is cleared. Zero or less means no countdown is running, so
		/// TickChat does nothing.
		/// </summary>
		private	float		_ChatTimer;

		/// <summary>
		/// Position in PlayerInput's CommandHistory while browsing with Up and Down. -1 means the
		/// fresh, empty line below the newest entry.
		/// </summary>
		private	int			_CommandIndex;

		/// <summary>
		/// Result of the camera trace from the last Tick. TickTargetInfo reads it before Tick
		/// replaces it, so the target label lags one tick behind.
		/// </summary>
		private	TraceResult	_TargetInfo;

		private float	_MaxTargetDistance;


		public	override bool	CanTab		{ get { return false; } }

		/// <summary>
		/// True exactly while the command box is shown. ShowCommandBox and HideCommandBox are the
		/// only places here that toggle it.
		/// </summary>
		public	override bool	IsTyping	{ get { return _CommandBox.Visible; } }


		protected	virtual bool	ShowTimer		{ get { return false; } }
		protected	virtual bool	ShowTeamScores	{ get { return false; } }


		protected	Player				Owner	{ get; private set; }
		protected	ContentManager	Content	{ get; private set; }


		/// <summary>
		/// HUD constructor.
		/// </summary>
		/// <param name="InDesktop">Desktop.</param>
		protected HUD( Desktop InDesktop )
			: base( InDesktop )
		{
			// The player is captured once, here. Later changes to GameCore.Player are not picked
			// up by this form.
			this.Owner = GameCore.Player;
		}

		/// <summary>
		/// Method to set language defaults.
		/// </summary>
		public override void SetLanguageDefaults()
		{
			base.SetLanguageDefaults();

			this.ConnectionProblemText = string.Empty;
		}

		/// <summary>
		/// Method to retrieve a chat color.
		/// </summary>
		/// <param name="InTypeID">Chat type ID.</param>
		/// <returns></returns>
		public virtual string GetChatColor( byte InTypeID )
		{
			// Returns the colour's "C" string for the chat type. Server, All and Team each get
			// their own colour, and any other type falls back to white like All.
			switch( InTypeID )
			{
				case ChatType.Server:
				{
					return CubyColor.Orange.ToString( "C" );
				}
				case ChatType.All:
				{
					return CubyColor.White.ToString( "C" );
				}
				case ChatType.Team:
				{
					return CubyColor.LightGray.ToString( "C" );
				}
				default:
				{
					return CubyColor.White.ToString( "C" );
				}
			}
		}

		/// <summary>
		/// Method to add a chat line.
		/// </summary>
		/// <param name="InChat">Chat instance.</param>
		public virtual void AddChatLine( Chat InChat )
		{
			// Each line is appended with a leading newline, so RemoveChatLine can drop the oldest
			// line by cutting up to the first '\n'.
			this._ChatLabel.Text += "\n" + InChat.Text;

			// The label is resized before the loop because the loop measures ContentSize to count
			// rendered lines.
			this.UpdateChatLabel();

			// Drops the oldest lines while the rendered height, divided by the font's line height,
			// exceeds the configured line count. The break on a false return stops the loop once
			// the text is empty, so it cannot spin forever.
			while( this._ChatLabel.ContentSize.Height / this._ChatLabel.Font.TextHeight > SharedCore.Config.NumChatLines )
			{
				if( !this.RemoveChatLine() )
				{
					break;
				}
			}

			// Every new line restarts the full visible time, so the chat disappears only after a
			// quiet period.
			this._ChatTimer = SharedCore.Config.ChatVisibleTime;
		}

		/// <summary>
		/// Method to show the command box.
		/// </summary>
		/// <param name="InText">Text.</param>
		public virtual void ShowCommandBox( string InText )
		{
			CubyForm ActiveCubyForm = this.Desktop.ActiveForm as CubyForm;

			// Opens only while the HUD is visible and the active form is an overlay CubyForm. With
			// another non-overlay form in front, the call does nothing.
			if( !this.Visible || ActiveCubyForm == null || !ActiveCubyForm.IsOverlay )
			{
				return;
			}

			if( ActiveCubyForm != this )
			{
				this.BringToFront();
			}

			this._CommandBox.Text				= InText;
			// Puts the caret after the inserted text so typing continues at the end. This matters
			// when a history entry is loaded.
			this._CommandBox.SelectionStart	= this._CommandBox.Text.Length;
			this._CommandBox.ScrollToCaret();

			// The unlock, input capture, focus and index reset run only on the first show. Later
			// calls from SetPreviousCommand or SetNextCommand only swap the text, so the history
			// position survives while browsing.
			if( !this._CommandBox.Visible )
			{
				PlayerInput.Instance.SetShouldUnlockCursor( true );
				this._CommandBox.Visible	= true;
				this.ConsumesInput			= true;
				this.SetActiveControl( _CommandBox );
				this._CommandIndex			= -1;
			}
		}

		/// <summary>
		/// Method to hide the command box.
		/// </summary>
		public virtual void HideCommandBox()
		{
			// Returns early when the box is already hidden, so calls from OnVisibleChanged or
			// Escape are harmless.
			if( !this._CommandBox.Visible )
			{
				return;
			}

			// The cursor is centred before it is locked again, so the next mouse delta starts from
			// the middle of the window.
			GameCore.Instance.Window.CenterCursor();
			PlayerInput.Instance.SetShouldUnlockCursor( false );
			this._CommandBox.Text	= string.Empty;
			this._CommandBox.Visible	= false;
			this.ConsumesInput		= false;
		}

		/// <summary>
		/// Method to update the cross hair.
		/// </summary>
		public virtual void UpdateCrossHair()
		{
			// UpdateContent calls this method, so the previous texture is released each time
			// before the configured crosshair is reloaded.
			this._CrossHairTex?.Dispose();

			string TexPath = "Content/Textures/Crosshairs/" + SharedCore.Config.CrossHairName + ".png";
			// With no file for the configured name, the image becomes null and no crosshair is
			// drawn.
			this._CrossHairTex = File.Exists( TexPath ) ? this.Content.Load<Texture2D>( TexPath, new TextureOptions( ETextureFlags.None ) ) : null;

			this._CrossHair.Image		= this._CrossHairTex;
			this._CrossHair.Size		= new Size( (int)SharedCore.Config.CrossHairSize, (int)SharedCore.Config.CrossHairSize );
			// Centres the box on the client area. For example, a 1920x1080 client with a size of
			// 32 gives (944, 524).
			this._CrossHair.Location	= new Point( this.ClientSize.Width / 2 - this._CrossHair.Width / 2, this.ClientSize.Height / 2 - this._CrossHair.Height / 2 );
			this._CrossHair.ImageColor	= Color.FromArgb( SharedCore.Config.CrossHairRed, SharedCore.Config.CrossHairGreen, SharedCore.Config.CrossHairBlue );
		}

		/// <summary>
		/// Method to set remaining seconds.
		/// </summary>
		/// <param name="InRemainingSeconds">Remaining seconds.</param>
		public virtual void SetRemainingSeconds( int InRemainingSeconds )
		{
			TimeSpan RemainingTime = TimeSpan.FromSeconds( InRemainingSeconds );

			// The "c" TimeSpan format gives hh:mm:ss. For example, 125 seconds shows as 00:02:05.
			this._RemainingSecondsLabel.Text	= $"{RemainingTime:c}";
			// The timer stays hidden at zero or below, and for HUDs whose ShowTimer is false.
			this._RemainingSecondsLabel.Visible	= this.ShowTimer && InRemainingSeconds > 0;
		}


		protected override void Setup()
		{
			base.Lang		= SharedCore.Language;
			base.NoFocusReorder	= true;

			this.IsOverlay = true;

			// The content manager has to exist before LoadContent runs, because subclasses load
			// their assets through Content. OnFormClosed disposes it.
			this.Content = new ContentManager();
			this.Content.RegisterDevice<GraphicsDevice>( GameCore.Instance.Graphics );

			// Kept so the debug readout can show this process's working set.
			this._Process = Process.GetCurrentProcess();

			// The trace reach used in Tick. Divided by 64 in TickTargetInfo, this caps the
			// displayed distance at 12.00m.
			this._MaxTargetDistance = 768.0f;

			this.LoadContent();
		}

		protected override void SetupUI()
		{
			base.FormBorderStyle	= EFormBorderStyle.None;
			base.FormState			= EFormState.Maximized;
			base.BackColor			= Color.Transparent;

			this._ChatLabel					= new Label();
			this._ConnectionProblemLabel	= new Label();
			this._TargetInfoLabel			= new Label();
			this._SpectatorInfoLabel		= new Label();
			this._RemainingSecondsLabel		= new Label();
			this._TeamScoreInfoLabel		= new Label();

			this._CommandBox				= new TextBox();

			this._CrossHair				= new PictureBox();

			this._ChatLabel.Font					= GameCore.Instance.ChatFont;

			this._ConnectionProblemLabel.Font		= GameCore.Instance.ChatFont;
			this._ConnectionProblemLabel.ForeColor	= CubyColor.Red;
			// The text is taken from the localization variable at build time, and the size is
			// measured from it once. A later text change would not resize the label.
			this._ConnectionProblemLabel.Text		= this.ConnectionProblemText;
			this._ConnectionProblemLabel.Size		= TextRenderer.MeasureText( this._ConnectionProblemLabel.Text, this._ConnectionProblemLabel.Font );
			this._ConnectionProblemLabel.Visible	= false;

			this._TargetInfoLabel.Font				= GameCore.Instance.ChatFont;
			this._TargetInfoLabel.ForeColor		= CubyColor.Lime;

			this._SpectatorInfoLabel.Font			= GameCore.Instance.ChatFont;
			this._SpectatorInfoLabel.TextWordBreak	= false;

			this._RemainingSecondsLabel.TextAlign		= EContentAlignment.MiddleCenter;
			this._RemainingSecondsLabel.Size				= new Size( 144, 48 );
			this._RemainingSecondsLabel.BackColor		= CubyColor.BlackTrans;
			this._RemainingSecondsLabel.Font			= GameCore.Instance.ChatFont;
			this._RemainingSecondsLabel.TextWordBreak	= false;
			this._RemainingSecondsLabel.Visible			= false;

			this._TeamScoreInfoLabel.TextAlign		= EContentAlignment.MiddleCenter;
			this._TeamScoreInfoLabel.BackColor	= CubyColor.BlackTrans;
			this._TeamScoreInfoLabel.Font			= GameCore.Instance.ChatFont;
			this._TeamScoreInfoLabel.TextWordBreak	= false;
			this._TeamScoreInfoLabel.Visible		= this.ShowTeamScores;

			this._CommandBox.Anchor		= EAnchorStyles.Left | EAnchorStyles.Bottom;
			this._CommandBox.Size			= new Size( 384, 32 );
			// The bottom anchor keeps the gap when the window resizes.
			this._CommandBox.Location	= new Point( 4, this.Height - COMMAND_BOX_OFFSET );
			this._CommandBox.Font			= GameCore.Instance.ChatFont;
			// Caps a typed command at 512 characters.
			this._CommandBox.MaxLength	= 512;
			this._CommandBox.Visible		= false;

			this._CrossHair.ImageSizeMode = EImageSizeMode.CenterImage;
			this._CrossHair.Size			= new Size( (int)SharedCore.Config.CrossHairSize, (int)SharedCore.Config.CrossHairSize );
			this._CrossHair.BackColor	= Color.Transparent;

			this.Controls.Add( this._ChatLabel );
			this.Controls.Add( this._ConnectionProblemLabel );
			this.Controls.Add( this._TargetInfoLabel );
			this.Controls.Add( this._SpectatorInfoLabel );
			this.Controls.Add( this._RemainingSecondsLabel );
			this.Controls.Add( this._TeamScoreInfoLabel );
			this.Controls.Add( this._CommandBox );
			this.Controls.Add( this._CrossHair );
		}

		protected override void UpdateContent()
		{
			base.UpdateContent();

			// Skips layout until setup has finished. The controls used below come from SetupUI.
			if( !this.IsSetup )
			{
				return;
			}

			// Centres the warning horizontally with its bottom edge at 45% of the height. For
			// example, a height of 1000 and a label height of 20 give y = 430.
			this._ConnectionProblemLabel.Location	= new Point( this.Width / 2 - this._ConnectionProblemLabel.Width / 2, (int)( this.Height * 0.45f - this._ConnectionProblemLabel.Height ) );

			// Pins the timer to the top-right corner.
			this._RemainingSecondsLabel.Location	= new Point( this.Width - this._RemainingSecondsLabel.Width, 0 );

			this.UpdateCrossHair();
			this.UpdateChatLabel();
			this.UpdateTeamScoreLabel();
		}

		protected override void Tick( float InDeltaTime )
		{
			base.Tick( InDeltaTime );

			// The warning shows only while the owner's connection reports a congestion value above
			// 30.
			this._ConnectionProblemLabel.Visible = Owner.NetOwner.PacketCongestion > CONGESTION_TRESHOLD;

			this.TickChat( InDeltaTime );
			this.TickTargetInfo( InDeltaTime );
			this.TickSpectatorInfo( InDeltaTime );
			this.TickTeamScoreInfo( InDeltaTime );

			Camera Cam = GameCore.ModelRenderer.Camera;

			Vector3 Begin	= Cam.Position;
			// Casts a ray from the camera along its forward vector for _MaxTargetDistance units.
			// Owner.ViewTarget is passed to Actor.Trace with the visible-only and
			// fast-actor-collision flags.
			Vector3 End		= Begin + Cam.Forward * this._MaxTargetDistance;
			this._TargetInfo	= Actor.Trace( Owner.ViewTarget, ref Begin, ref End, ETraceFlags.OnlyVisible | ETraceFlags.FastActorCollision );
		}

		protected override void RenderOverlay( float InDeltaTime )
		{
			base.RenderOverlay( InDeltaTime );

			if( Owner.ShowDebugInfo )
			{
				this.RenderDebugInfo();
			}
		}

		protected override void OnFormClosed( FormClosedEventArgs InArgs )
		{
			base.OnFormClosed( InArgs );

			// Releases the content manager created in Setup, including the crosshair texture it
			// loaded.
			this.Content.Dispose();
		}

		protected override void OnVisibleChanged( EventArgs InArgs )
		{
			base.OnVisibleChanged( InArgs );

			if( !this.Visible )
			{
				// Hiding the HUD also closes the command box, which relocks the cursor and stops
				// input capture.
				this.HideCommandBox();
			}
		}

		protected override void OnPreviewKeyDown( PreviewKeyDownEventArgs InArgs )
		{
			if( InArgs.Handled )
			{
				return;
			}

			// Keys are intercepted when the box is open and no modifier is held, or whenever
			// Control is held even with the box closed. Control+Up therefore opens the box with
			// history through ShowCommandBox, while Control+Return and Control+Escape do nothing
			// when it is closed.
			if( ( this._CommandBox.Visible && InArgs.Modifiers == EKeyModifiers.None ) || InArgs.Modifiers == EKeyModifiers.Control )
			{
				InArgs.Handled = true;

				if( InArgs.Key == EInput.KeyEscape )
				{
					this.HideCommandBox();
				}
				else if( InArgs.Key == EInput.KeyReturn )
				{
					this.PerformCommand();
				}
				else if( InArgs.Key == EInput.KeyUp )
				{
					this.SetPreviousCommand();
				}
				else if( InArgs.Key == EInput.KeyDown )
				{
					this.SetNextCommand();
				}
				else
				{
					// Any other key is released so the text box and the base form still receive
					// it, for example letters typed into the command.
					InArgs.Handled = false;
				}
			}

			base.OnPreviewKeyDown( InArgs );
		}


		protected virtual string GetTeamScoreText()
		{
			List<Team> Teams = SharedCore.GameState?.TeamList;

			// Returns an empty string when there is no game state or fewer than two teams, so
			// single-team modes show no score.
			if( Teams == null || Teams.Count <= 1 )
			{
				return string.Empty;
			}

			string Result = string.Empty;

			foreach( Team T in Teams )
			{
				// Adds one entry per team, in list order: a white colour code, then the team's
				// colour code and score.
				Result += $" {CubyColor.White.ToString( "C" )}: {T.Color.ToString( "C" )}{T.Score}";
			}

			// Removes a fixed seven characters from the front of the joined text. Any change to
			// the entry's leading text changes what this cut removes.
			Result = Result.Substring( 7 );
			
			return Result;
		}

		protected virtual bool RemoveChatLine()
		{
			// Returns false only on empty text. AddChatLine and TickChat use this to end their
			// loops.
			if( string.IsNullOrEmpty( this._ChatLabel.Text ) )
			{
				return false;
			}

			int LineIndex = this._ChatLabel.Text.IndexOf( '\n' );

			if( LineIndex < 0 )
			{
				// A single remaining line is cleared outright, because there is no newline to cut
				// after.
				this._ChatLabel.Text = string.Empty;

				return true;
			}

			this._ChatLabel.Text = this._ChatLabel.Text.Substring( LineIndex + 1 );

			this.UpdateChatLabel();

			return true;
		}

		protected virtual void TickChat( float InDeltaTime )
		{
			if( this._ChatTimer <= 0.0f )
			{
				return;
			}

			// Counts down only while a countdown runs. Once the time passes zero, the timer is
			// clamped to zero and every line is removed. For example, 0.1 left with a delta of
			// 0.25 reaches -0.15, which clears the chat.
			this._ChatTimer -= InDeltaTime;

			if( this._ChatTimer > 0.0f )
			{
				return;
			}

			this._ChatTimer = 0.0f;

			while( this.RemoveChatLine() );
		}

		protected virtual void TickTargetInfo( float InDeltaTime )
		{
			// The label empties unless the last trace hit a Pawn that has a PlayerState.
			Pawn PawnInfo = _TargetInfo?.Object as Pawn;

			if( PawnInfo == null || PawnInfo.PlayerState == null )
			{
				this._TargetInfoLabel.Text = string.Empty;

				return;
			}

			// The trace distance is divided by 64 and printed with two decimals and a literal m.
			// For example, a distance of 160 shows as "Name (2.50m)".
			string Text = PawnInfo.PlayerState.PlayerName + " (" + ( _TargetInfo.Distance / 64.0f ).ToString( "0.00m" ) + ")";
			Size TextSize = TextRenderer.MeasureText( Text, GameCore.Instance.ChatFont );

			// Centres the label horizontally at 55% of the height, just below the warning line at
			// 45%.
			this._TargetInfoLabel.Location = new Point( this.Width / 2 - TextSize.Width / 2, (int)( this.Height * 0.55f ) );
			this._TargetInfoLabel.Size     = TextSize;
			this._TargetInfoLabel.Text     = Text;
		}

		protected virtual void TickSpectatorInfo( float InDeltaTime )
		{
			Pawn PawnInfo = Owner.ViewTarget as Pawn;

			// The name is shown only when the owner is a spectator watching a Pawn that has a
			// player state and is not owned by the owner.
			if( Owner?.PlayerState == null || !Owner.PlayerState.IsSpectator || PawnInfo == null || PawnInfo.PlayerState == null || PawnInfo.Owner == Owner )
			{
				this._SpectatorInfoLabel.Text = string.Empty;

				return;
			}

			string Text = PawnInfo.PlayerState.PlayerName;
			Size TextSize = TextRenderer.MeasureText( Text, GameCore.Instance.ChatFont );

			// Centred horizontally, with its bottom edge 128 pixels above the bottom of the form.
			this._SpectatorInfoLabel.Location	= new Point( this.Width / 2 - TextSize.Width / 2, this.Height - TextSize.Height - SPECTATOR_INFO_OFFSET );
			this._SpectatorInfoLabel.Size		= TextSize;
			this._SpectatorInfoLabel.Text		= Text;
		}

		protected virtual void TickTeamScoreInfo( float InDeltaTime )
		{
			string TeamScoreText = this.GetTeamScoreText();

			// Re-lays out only when the text changes, so an unchanged score costs no measuring
			// each tick.
			if( this._TeamScoreInfoLabel.Text == TeamScoreText )
			{
				return;
			}

			this._TeamScoreInfoLabel.Text = TeamScoreText;

			this.UpdateTeamScoreLabel();
		}

		protected virtual void UpdateChatLabel()
		{
			// Does nothing until SetupUI has created both controls, because AddChatLine or
			// UpdateContent can reach this method earlier.
			if( this._ChatLabel == null || this._CommandBox == null )
			{
				return;
			}

			// Measures the wrapped height at the label's current content width with no height
			// limit. AddChatLine divides that height by the line height.
			Size ChatLabelSize = TextRenderer.MeasureText( this._ChatLabel.Text, this._ChatLabel.Font, new Size( this._ChatLabel.ContentSize.Width, int.MaxValue ), ETextFormatFlags.WordBreak );
			this._ChatLabel.Size		= new Size( this.Width - 8, ChatLabelSize.Height );
			// Keeps 4-pixel margins at the sides and sits the label's bottom edge 4 pixels above
			// the command box, so the chat grows upward.
			this._ChatLabel.Location	= new Point( 4, this._CommandBox.Location.Y - this._ChatLabel.Height - 4 );
		}

		protected virtual void UpdateTeamScoreLabel()
		{
			if( this._TeamScoreInfoLabel == null )
			{
				return;
			}

			int Offset = 8;

			Size TextSize = TextRenderer.MeasureText( this._TeamScoreInfoLabel.Text, this._TeamScoreInfoLabel.Font );
			// Pads the text by 16 on each side and 8 above and below. For example, a 200x20 text
			// gives a 232x36 label.
			Size Size = new Size( TextSize.Width + Offset * 4, TextSize.Height + Offset * 2 );
			this._TeamScoreInfoLabel.Size		= new Size( Size.Width, Size.Height );
			// Centred horizontally and 8 pixels below the top edge.
			this._TeamScoreInfoLabel.Location	= new Point( this.Width / 2 - Size.Width / 2, Offset );
		}

		/// <summary>
		/// An empty hook, called at the end of Setup once Content exists.
		/// </summary>
		protected virtual void LoadContent()
		{

		}

		protected virtual void RenderDebugInfo()
		{
			Window Win				= GameCore.Instance.Window;
			GraphicsDeviceState State	= GameCore.Instance.Graphics.State;

			int LineCounter = 0;

			// Sections are stacked through the shared line counter. Each bare increment between
			// sections leaves a blank line.
			this.RenderDebugLine( HUD.Separator + " General " + HUD.Separator, ref LineCounter );
			this.RenderDebugLine( $"FPS: {Win.AverageFPS.ToString( HUD.ROUND_FORMAT )}", ref LineCounter );
			this.RenderDebugLine( "Mem: " + this._Process.WorkingSet64.ToSizeText(), ref LineCounter );
			this.RenderDebugLine( $"API Calls: {State.NumApiCalls} (Draw: {State.NumApiDrawCalls} | Other: {State.NumApiCalls - State.NumApiDrawCalls})", ref LineCounter );
			this.RenderDebugLine( $"Tick: {GameCore.Instance.AvgTickTime.ToString( HUD.TIME_FORMAT )} (Net: {GameCore.Instance.TickNetPrc}% | Forms: {GameCore.Instance.TickFormsPrc}% | Actors: {GameCore.Instance.TickGamePrc}%)", ref LineCounter );
			this.RenderDebugLine( $"Render: {GameCore.Instance.AvgRenderTime.ToString( HUD.TIME_FORMAT )} (World: {GameCore.Instance.RenderWorldPrc}% | Overlay: {GameCore.Instance.RenderOverlayPrc}% | Forms: {GameCore.Instance.RenderFormsPrc}%)", ref LineCounter );
			this.RenderDebugLine( $"FrameTime: {Win.FrameTime.ToString( HUD.TIME_FORMAT )} (Min: {Win.MinFrameTime.ToString( HUD.TIME_FORMAT )} / Max: {Win.MaxFrameTime.ToString( HUD.TIME_FORMAT )})", ref LineCounter );
			LineCounter++;
			this.RenderDebugLine( HUD.Separator + " Rendering " + HUD.Separator, ref LineCounter );
			this.RenderDebugLine( $"Triangles (World): {SharedCore.World.NumNodeTriangles:#,0} (Nodes: {SharedCore.World.NumNodesRendered})", ref LineCounter );
			this.RenderDebugLine( $"Triangles (Actors): {SharedCore.World.NumMeshTriangles:#,0} (Meshes: {SharedCore.World.NumMeshesRendered})", ref LineCounter );
			this.RenderDebugLine( $"SortTime (World): {SharedCore.World.NodeSortTime.ToString( TIME_FORMAT )}", ref LineCounter );
			this.RenderDebugLine( $"SortTime (Actors): {SharedCore.World.MeshSortTime.ToString( TIME_FORMAT )}", ref LineCounter );
			this.RenderDebugLine( $"BufferRebuilds: {GameCore.ModelRenderer.NumBufferRebuilds}", ref LineCounter );
			this.RenderDebugLine( $"VertexBufferAdjustments: {GameCore.ModelRenderer.NumVertexBufferAdjustments}", ref LineCounter );
			this.RenderDebugLine( $"IndexBufferAdjustments: {GameCore.ModelRenderer.NumIndexBufferAdjustments}", ref LineCounter );

			// The network section appears only with an owner. NetChannels sums the channels of
			// every connection, not only the owner's.
			if( Owner != null )
			{
				NetConnection NetOwner	= Owner.NetOwner;

				int NumChannels = 0;

				foreach( NetConnection Connection in SharedCore.RepManager.NetController.Connections )
				{
					NumChannels += Connection.Channels.Count;
				}

				LineCounter++;
				this.RenderDebugLine( HUD.Separator + " Net " + HUD.Separator, ref LineCounter );
				this.RenderDebugLine( $"Ping: {(int)NetOwner.Ping} ms", ref LineCounter );
				this.RenderDebugLine( $"ProcessTime: {(int)NetOwner.ProcessTime} ms", ref LineCounter );
				this.RenderDebugLine( $"NetObjects: {SharedCore.RepManager.NumNetObjects}", ref LineCounter );
				this.RenderDebugLine( $"NetComponents: {SharedCore.RepManager.NumNetComponents}", ref LineCounter );
				this.RenderDebugLine( $"NetChannels: {NumChannels}", ref LineCounter );
				this.RenderDebugLine( $"Packet Congestion: {NetOwner.PacketCongestion}", ref LineCounter );
				this.RenderDebugLine( $"Movement Corrections: {Owner.NumMovementCorrections}", ref LineCounter );

				// Per-channel lines are added only when the owner's debug level is above zero.
				// They print sent and received counts and sequence numbers from three per-mode
				// array slots.
				if( Owner.DebugLevel > 0 )
				{
					foreach( KeyValuePair<NetChannelHandle, NetChannel> Pair in NetOwner.Channels )
					{
						NetChannel Channel = Pair.Value;

						byte PacketMode			= 1;
						byte OrderPacketMode	= 2;
						byte BundlePacketMode	= 4;

						string ChannelDebugStr = $"NetChannel: {Channel.Name} | {Pair.Key} | {Channel.IsSeqInit} | {Channel.SentPackets[PacketMode]}/{Channel.ReceivedPackets[PacketMode]} - {Channel.SentPackets[OrderPacketMode]}/{Channel.ReceivedPackets[OrderPacketMode]}/{Channel.SeqNumbers[OrderPacketMode]}/{Channel.RemoteSeqNumbers[OrderPacketMode]} - {Channel.SentPackets[BundlePacketMode]}/{Channel.ReceivedPackets[BundlePacketMode]}/{Channel.SeqNumbers[BundlePacketMode]}/{Channel.RemoteSeqNumbers[BundlePacketMode]}";
						this.RenderDebugLine( ChannelDebugStr, ref LineCounter );
					}
				}
			}

			LineCounter++;
			this.RenderDebugLine( HUD.Separator + " Game " + HUD.Separator, ref LineCounter );
			this.RenderDebugLine( $"Actors: {SharedCore.Actors.Count}", ref LineCounter );

			if( Owner != null )
			{
				Camera Cam = GameCore.ModelRenderer.Camera;

				this.RenderDebugLine( $"Player: {Owner} (CamPos: {Cam.Position} | CamForward: {Cam.Forward})", ref LineCounter );

				if( Owner.PlayerState != null )
				{
					this.RenderDebugLine( $"PlayerState: {Owner.PlayerState} (Name: {Owner.PlayerState.PlayerName} | Spectator: {Owner.PlayerState.IsSpectator})", ref LineCounter );
				}

				if( Owner.Pawn?.RootComponent != null )
				{
					this.RenderDebugLine( $"Pawn: {Owner.Pawn} (Pos: {Owner.Pawn.Position} | Rot: {Owner.Pawn.Rotation})", ref LineCounter );

					if( Owner.Pawn.Movement != null )
					{
						this.RenderDebugLine( $"Movement: {Owner.Pawn.Movement}", ref LineCounter );
					}

					HumanPawnMovementComponent Movement = Owner.Pawn.Movement as HumanPawnMovementComponent;

					if( Movement != null )
					{
						this.RenderDebugLine( "BaseBlock: " + ( Movement.BaseBlock?.ToString() ?? "None" ), ref LineCounter );
					}
				}

				if( Owner.ViewTarget?.RootComponent != null )
				{
					string Speed1DStr	= Owner.ViewTarget.Velocity.Length().ToString( HUD.ROUND_FORMAT );
					// The 2D speed uses only X and Z. For example, a velocity of (3, 4, 0) shows
					// Speed 5.00 and Speed2D 3.00.
					string Speed2DStr	= new Vector2( Owner.ViewTarget.Velocity.X, Owner.ViewTarget.Velocity.Z ).Length().ToString( HUD.ROUND_FORMAT );

					LineCounter++;
					this.RenderDebugLine( $"ViewTarget: {Owner.ViewTarget}", ref LineCounter );
					this.RenderDebugLine( $"-> Size: {Owner.ViewTarget.Scale}", ref LineCounter );
					this.RenderDebugLine( $"-> Position: {Owner.ViewTarget.Position}", ref LineCounter );
					this.RenderDebugLine( $"-> Rotation: {Owner.ViewTarget.Rotation}", ref LineCounter );
					this.RenderDebugLine( $"-> Acceleration: {Owner.ViewTarget.Acceleration}", ref LineCounter );
					this.RenderDebugLine( $"-> Velocity: {Owner.ViewTarget.Velocity} Speed: {Speed1DStr} Speed2D: {Speed2DStr}", ref LineCounter );
				}
			}
		}

		protected virtual void RenderDebugLine( string InText, ref int InLineCounter )
		{
			// Each line is drawn one font height below the previous one, and the post-increment
			// advances the caller's counter. For example, a line height of 16 and a counter of 3
			// draw at y = 48 and leave the counter at 4.
			TextRenderer.DrawText( this.Desktop.SpriteRenderer, InText, GameCore.Instance.DesktopFont, Vector2.UnitY * GameCore.Instance.DesktopFont.TextHeight * InLineCounter++, Vector4.One );
		}


		private void PerformCommand()
		{
			if( !this._CommandBox.Visible )
			{
				return;
			}

			// The text is read before HideCommandBox clears it.
			string Command = this._CommandBox.Text;

			this.HideCommandBox();

			if( !string.IsNullOrEmpty( Command ) )
			{
				// The newest command goes to index 0, so history index 0 is always the most recent
				// entry. Empty input is neither stored nor executed.
				PlayerInput.Instance.CommandHistory.Insert( 0, Command );
				PlayerInput.Instance.UpdateCommandHistory();

				GameConsole.Execute( Command, false );
			}
		}

		private void SetPreviousCommand()
		{
			// Up moves to older entries and stops at the oldest. For example, with 3 entries,
			// index 2 becomes 3, is clamped back to 2, and nothing changes. With an empty history,
			// -1 becomes 0 and is reset to -1.
			if( ++this._CommandIndex >= PlayerInput.Instance.CommandHistory.Count )
			{
				this._CommandIndex = PlayerInput.Instance.CommandHistory.Count - 1;

				return;
			}

			this.ShowCommandBox( PlayerInput.Instance.CommandHistory[this._CommandIndex] );
		}

		private void SetNextCommand()
		{
			// Down moves toward newer entries. Reaching -1 shows an empty line, and going further
			// is clamped at -1.
			if( --this._CommandIndex < -1 )
			{
				this._CommandIndex = -1;

				return;
			}

			this.ShowCommandBox( this._CommandIndex >= 0 ? PlayerInput.Instance.CommandHistory[this._CommandIndex] : string.Empty );
		}
	}
}
