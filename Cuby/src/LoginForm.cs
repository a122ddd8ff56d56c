/*
 * Login screen that sends an account name and password to the master server and switches between a
 * logged-out and a logged-in layout. A login click packs the credentials into the connection data,
 * disables the inputs and starts a countdown that Tick advances. The master-connection events then
 * either finish the login through OnLogin or undo it through CancelLogin, and the countdown
 * cancels it when it runs out. Remembered credentials are read from a file during setup, shown by
 * SetAccountInfo, and rewritten or deleted by HandleRememberAccount after each successful login.
 * The SharedCore handlers are attached on load and detached on close, and the static Instance
 * points at the live form in between.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;
using dalbeVia.Graphics;
using dalbeVia.Net;
using dalbeVia.Net.Replication;

namespace Cuby;

public class LoginForm : CubyForm
{
    /// <summary>
    /// Seconds a connection attempt may take before Tick cancels it; also the full-scale value for
    /// the progress bar.
    /// </summary>
    public const float CONNECTION_TIME = 20.0f;
    private const int MAIN_WIDTH = 260;
    private const int MAIN_BUTTON_WIDTH = 128;
    private const int MAIN_HEIGHT = 156;
    /// <summary>
    /// Set by the constructor and cleared when the form closes.
    /// </summary>
    public static LoginForm Instance;
    
    /// <summary>
    /// Progress bar text colour for a failed or timed-out login.
    /// </summary>
    private static readonly Color ErrorColor = Color.FromArgb(255, 128, 128);
    
    [LocalizationVariable]
    protected string ConnectionTimeoutText;
    [LocalizationVariable]
    protected string InvalidCredentialsText;
    [LocalizationVariable]
    protected string AccountText;
    [LocalizationVariable]
    protected string PasswordText;
    [LocalizationVariable]
    protected string RememberAccountText;
    [LocalizationVariable]
    protected string LoginSuccessText;
    [LocalizationVariable]
    protected string LoginText;
    [LocalizationVariable]
    protected string LogoutText;
    [LocalizationVariable]
    protected string CancelText;
    [LocalizationVariable]
    protected string ServerBrowserText;
    [LocalizationVariable]
    protected string SettingsText;
    [LocalizationVariable]
    protected string ExitText;
    [LocalizationVariable]
    protected string SiteText;
    [LocalizationVariable]
    protected string GuestText;
    
    private Label _AccountLabel;
    private Label _PasswordLabel;
    private Label _RememberAccountLabel;
    private TextBox _AccountBox;
    private TextBox _PasswordBox;
    private CheckBox _RememberAccountBox;
    private Button _LoginButton;
    private Button _CancelLoginButton;
    private Button _SettingsButton;
    private Button _ExitButton;
    private Button _SiteButton;
    private Button _VersionButton;
    private ProgressBar _LoginBar;
    
    private ToolTip _ToolTip;

    /// <summary>
    /// Decoded remembered account name and password, at most two entries, or null when nothing is
    /// remembered or the file could not be decoded.
    /// </summary>
    private string[] _AccountDataLines;
    
    private static readonly string AccountDataFileName = "Configs/AccountData";
    
    /// <summary>
    /// Seconds left in the current connection attempt; only counts down while _IsConnecting is
    /// true.
    /// </summary>
    private float _LoginTimer;
    private int _RememberAccountWidth;
    /// <summary>
    /// True from the Connect call until login succeeds, is cancelled or times out; Tick and
    /// CancelLogin do nothing while it is false.
    /// </summary>
    private bool _IsConnecting;
    
    public LoginForm(Desktop InDesktop) : base(InDesktop)
    {
        Instance = this;
    }

    public override void SetLanguageDefaults()
    {
        base.SetLanguageDefaults();

        ConnectionTimeoutText = InvalidCredentialsText = AccountText = PasswordText = RememberAccountText = LoginSuccessText = LoginText = LogoutText = CancelText = ServerBrowserText = SettingsText = ExitText = SiteText = GuestText = string.Empty;
    }

    /// <summary>
    /// Aborts an attempt in progress: it disconnects the master client, restores the logged-out
    /// controls and shows InErrorText on an emptied bar. Returns at once when no attempt is
    /// running, so a timeout and a late disconnect event cannot both run it.
    /// </summary>
    public virtual void CancelLogin(string InErrorText)
    {
        if (!_IsConnecting)
        {
            return;
        }
        
        GameCore.DisconnectClient(ref SharedCore.MasterClient, EDisconnectReason.User);
        
        // Cancel is disabled again, and everything else is re-enabled.
        SetControls(true, true, true, true, false, true, true);
        
        CancelButton = _ExitButton;

        _IsConnecting = false;
        
        // An empty text keeps the current colour (white from the login click), so a user cancel
        // shows no error styling.
        if (!string.IsNullOrEmpty(InErrorText))
        {
            _LoginBar.ForeColor = ErrorColor;
        }
        
        _LoginBar.Text = InErrorText;
        _LoginBar.Value = 0;
    }

    protected override void Setup()
    {
        base.Setup();
        
        TryReadAccountData();
        
        EscapeClose = false;
        
        IsCenteringCursor = false;
        
        Load += LoginForm_Load;
        FormClosed += LoginForm_FormClosed;
    }
    
    protected override void SetupUI()
    {
        // Measured once from the localized text, so the remember label and checkbox centring use
        // this width even if the text changes later.
        _RememberAccountWidth = TextRenderer.MeasureText(RememberAccountText, Desktop.DefaultFont, 0).Width;
        
        FormBorderStyle = EFormBorderStyle.None;
        FormState = EFormState.Popup;
        NoFocusReorder = true;
        
        _AccountLabel = new Label();
        _PasswordLabel = new Label();
        _RememberAccountLabel = new Label();
        
        _AccountBox = new TextBox();
        _PasswordBox = new TextBox();
        
        _RememberAccountBox = new CheckBox();
        
        _LoginButton = new Button();
        _CancelLoginButton = new Button();
        _SettingsButton = new Button();
        _ExitButton = new Button();
        _SiteButton = new Button();
        _VersionButton = new Button();
        
        _LoginBar = new ProgressBar();
        
        _ToolTip = new ToolTip();
        
        _AccountLabel.TextAlign = EContentAlignment.MiddleCenter;
        _AccountLabel.Size = new Size(MAIN_WIDTH, 20);
        _AccountLabel.Text = AccountText;
        
        _AccountBox.TextAlign = EContentAlignment.MiddleCenter;
        _AccountBox.Size = new Size(MAIN_WIDTH, 24);
        // A 20-character limit for names and 32 for passwords; OnLogin later fills the password
        // box with exactly 32 asterisks.
        _AccountBox.MaxLength = 20;
        _AccountBox.TabIndex = 0;
        
        _PasswordLabel.TextAlign = EContentAlignment.MiddleCenter;
        _PasswordLabel.Size = new Size(MAIN_WIDTH, 20);
        _PasswordLabel.Text = PasswordText;
        
        _PasswordBox.TextAlign = EContentAlignment.MiddleCenter;
        _PasswordBox.Size = new Size(MAIN_WIDTH, 24);
        _PasswordBox.UseSystemPasswordChar = true;
        _PasswordBox.MaxLength = 32;
        _PasswordBox.TabIndex = 1;
        
        _RememberAccountBox.BorderStyle = EBorderStyle.FixedSingle;
        _RememberAccountBox.Size = new Size(16, 16);
        _RememberAccountBox.Border = new Padding(1);
        _RememberAccountBox.TabIndex = 2;
        
        _RememberAccountLabel.TextAlign = EContentAlignment.MiddleCenter;
        _RememberAccountLabel.Size = new Size(_RememberAccountWidth, 24);
        _RememberAccountLabel.Text = RememberAccountText;
        
        _LoginButton.Size = new Size(MAIN_BUTTON_WIDTH, 32);
        _LoginButton.Text = LoginText;
        _LoginButton.TabIndex = 3;
        _LoginButton.Click += LoginButton_Click;
        
        _CancelLoginButton.Size = new Size(MAIN_BUTTON_WIDTH, 32);
        _CancelLoginButton.Text = CancelText;
        _CancelLoginButton.TabIndex = 4;
        _CancelLoginButton.Click += CancelLoginButton_Click;
        
        _LoginBar.Size = new Size(MAIN_WIDTH, 20);
        // With a maximum of 1000, Tick can show the remaining time in thousandths of
        // CONNECTION_TIME.
        _LoginBar.Maximum = 1000;
        
        _SettingsButton.Anchor = EAnchorStyles.Bottom | EAnchorStyles.Right;
        // Right column: settings sits 72 pixels above the bottom edge and exit 36, each 4 pixels
        // in from the right; the anchors keep them there when the form resizes.
        _SettingsButton.Location = new Point(Width - 192 - 4, Height - 64 - 8);
        _SettingsButton.Size = new Size(192, 32);
        _SettingsButton.Text = SettingsText;
        _SettingsButton.TabIndex = 5;
        _SettingsButton.Click += SettingsButton_Click;
        
        _ExitButton.Anchor = EAnchorStyles.Bottom | EAnchorStyles.Right;
        _ExitButton.Location = new Point(Width - 192 - 4, Height - 32 - 4);
        _ExitButton.Size = new Size(192, 32);
        _ExitButton.Text = ExitText;
        _ExitButton.TabIndex = 6;
        _ExitButton.Click += ExitButton_Click;
        
        _SiteButton.Anchor = EAnchorStyles.Bottom | EAnchorStyles.Left;
        _SiteButton.Location = new Point(4, Height - 64 - 8);
        _SiteButton.Size = new Size(192, 32);
        _SiteButton.Text = SiteText;
        _SiteButton.TabIndex = 7;
        _SiteButton.Click += SiteButton_Click;
        
        _VersionButton.Anchor = EAnchorStyles.Bottom | EAnchorStyles.Left;
        _VersionButton.Location = new Point(4, Height - 32 - 4);
        _VersionButton.Size = new Size(192, 32);
        _VersionButton.Text = SharedCore.VERSION;
        _VersionButton.TabIndex = 8;
        _VersionButton.Click += VersionButton_Click;

        _ToolTip.SetToolTip(_SiteButton, "https://game.example/");

        Controls.Add(_AccountLabel);
        Controls.Add(_PasswordLabel);
        Controls.Add(_RememberAccountLabel);
        
        Controls.Add(_AccountBox);
        Controls.Add(_PasswordBox);
        
        Controls.Add(_RememberAccountBox);
        
        Controls.Add(_LoginButton);
        Controls.Add(_CancelLoginButton);
        Controls.Add(_SettingsButton);
        Controls.Add(_ExitButton);
        Controls.Add(_SiteButton);
        Controls.Add(_VersionButton);
        
        Controls.Add(_LoginBar);
        
        // Fills the fields from any remembered data and chooses the first focused control.
        SetAccountInfo();
    }

    protected override void UpdateContent()
    {
        base.UpdateContent();
        
        // Top-left corner of the centred login block, which is MAIN_WIDTH wide; each control below
        // is stacked from the bottom of the one above it.
        int offsetX = Width / 2 - MAIN_WIDTH / 2;
        int offsetY = Height / 2 - MAIN_HEIGHT / 2;
        
        _AccountLabel.Location = new Point(offsetX, offsetY);
        _AccountBox.Location = new Point(offsetX, _AccountLabel.Bottom);
        
        _PasswordLabel.Location = new Point(offsetX, _AccountBox.Bottom);
        _PasswordBox.Location = new Point(offsetX, _PasswordLabel.Bottom);
        
        // Centres the checkbox, a 4-pixel gap and the label as one row of width
        // _RememberAccountWidth + 20. For a label 100 pixels wide the row is 120, so X = offsetX +
        // 130 - 60 = offsetX + 70. The checkbox sits 8 pixels below the password box.
        _RememberAccountBox.Location = new Point(offsetX + MAIN_WIDTH / 2 - (_RememberAccountWidth + 20) / 2, _PasswordBox.Bottom + 4 + 12 - 8);
        // The label starts after the 16-pixel checkbox and the 4-pixel gap.
        _RememberAccountLabel.Location = new Point(_RememberAccountBox.Location.X + 16 + 4, _PasswordBox.Bottom);
        
        _LoginButton.Location = new Point(offsetX, _RememberAccountLabel.Bottom + 4);
        _CancelLoginButton.Location = new Point(offsetX + MAIN_BUTTON_WIDTH + 4, _LoginButton.Top);
        
        _LoginBar.Location = new Point(offsetX, _CancelLoginButton.Bottom + 4);
    }
    
    protected override void Tick(float InDeltaTime)
    {
        base.Tick(InDeltaTime);
        
        if (!_IsConnecting)
        {
            return;
        }

        _LoginTimer -= InDeltaTime;

        if (_LoginTimer <= 0.0f)
        {
            CancelLogin(ConnectionTimeoutText);

            return;
        }

        // The bar drains as time runs out: with 5 seconds left, 5 / 20 * 1000 = 250, and the text
        // reads "5.0s".
        _LoginBar.Value = (int)(_LoginTimer / CONNECTION_TIME * _LoginBar.Maximum);
        _LoginBar.Text = _LoginTimer.ToString("0.0") + "s";
    }
    
    /// <summary>
    /// Reads the remember file, in which each line is Base64 of UTF-8 text. A read IOException
    /// leaves the data null, so nothing is prefilled.
    /// </summary>
    protected virtual void TryReadAccountData()
    {
        if (File.Exists(AccountDataFileName))
        {
            try
            {
                _AccountDataLines = File.ReadAllLines(AccountDataFileName);
            }
            catch (IOException) { }
            
            if (_AccountDataLines != null)
            {
                try
                {
                    for (int i = 0; i < _AccountDataLines.Length; i++)
                    {
                        // Decodes in place. Any line that is not valid Base64 throws
                        // FormatException, which discards the whole array, not just that line.
                        _AccountDataLines[i] = Encoding.UTF8.GetString(Convert.FromBase64String(_AccountDataLines[i]));
                    }
                    
                    // Only the name and password lines are kept; extra lines are dropped.
                    if (_AccountDataLines.Length > 2)
                    {
                        Array.Resize(ref _AccountDataLines, 2);
                    }
                }
                catch (FormatException)
                {
                    _AccountDataLines = null;
                }
            }
        }
    }
    
    /// <summary>
    /// Runs after a successful login. Unchecked with a file present, it forgets the data and
    /// deletes the file; checked, it stores the name the server returned plus the typed password.
    /// Unchecked with no file, nothing happens. The in-memory copy is what SetAccountInfo shows
    /// after a later logout.
    /// </summary>
    protected virtual void HandleRememberAccount()
    {
        if (!_RememberAccountBox.Checked && File.Exists(AccountDataFileName))
        {
            _AccountDataLines = null;
            
            try
            {
                File.Delete(AccountDataFileName);
            }
            catch (IOException) { }
        }
        else if (_RememberAccountBox.Checked)
        {
            // Uses GameCore.SessionName rather than the typed text, so the saved name is the one
            // the server approved.
            _AccountDataLines = new string[] { GameCore.SessionName, _PasswordBox.Text };

            try
            {
                File.WriteAllLines(AccountDataFileName, new string[] { Convert.ToBase64String(Encoding.UTF8.GetBytes(_AccountDataLines[0])), Convert.ToBase64String(Encoding.UTF8.GetBytes(_AccountDataLines[1])) });
            }
            catch (IOException) { }
        }
    }
    
    /// <summary>
    /// Arguments map in order to the account box, password box, remember checkbox, login, cancel,
    /// settings and version buttons. The exit and site buttons are never changed here.
    /// </summary>
    protected virtual void SetControls(bool InAccount, bool InPassword, bool InRemember, bool InLogin, bool InCancel, bool InSettings, bool InVersion)
    {
        _AccountBox.Enabled = InAccount;
        _PasswordBox.Enabled = InPassword;
        _RememberAccountBox.Enabled = InRemember;
        _LoginButton.Enabled = InLogin;
        _CancelLoginButton.Enabled = InCancel;
        _SettingsButton.Enabled = InSettings;
        _VersionButton.Enabled = InVersion;
    }
    
    /// <summary>
    /// The checkbox is ticked exactly when remembered data exists. The length checks cover a file
    /// with zero or one line, which leaves the missing fields empty.
    /// </summary>
    protected virtual void SetAccountInfo()
    {
        _RememberAccountBox.Checked = _AccountDataLines != null;
        
        _AccountBox.Text = _RememberAccountBox.Checked && _AccountDataLines.Length > 0 ? _AccountDataLines[0] : string.Empty;
        _PasswordBox.Text = _RememberAccountBox.Checked && _AccountDataLines.Length > 1 ? _AccountDataLines[1] : string.Empty;

        // With remembered data the login button gets focus, so a single confirm logs in; otherwise
        // typing starts in the account box.
        SetActiveControl(!_RememberAccountBox.Checked ? _AccountBox : _LoginButton);
    }
    
    /// <summary>
    /// Disconnects the master client only when it still holds a server connection, so Connect
    /// starts from a disconnected client.
    /// </summary>
    private void CreateMasterClient()
    {
        if (SharedCore.MasterClient.ServerConnection == null)
        {
            return;
        }
        
        GameCore.DisconnectClient(ref SharedCore.MasterClient, EDisconnectReason.User);
    }
    
    private void OnLogin()
    {
        // Saving or deleting the remembered data happens here, so it only follows an approved
        // login.
        HandleRememberAccount();

        _AccountBox.Text = GameCore.SessionName;

        if (GameCore.IsGuest)
        {
            _AccountBox.Text += " (" + GuestText + ")";
        }

        // Placeholder only; the real password is not kept in the box while logged in.
        _PasswordBox.Text = new string('*', 32);
        _LoginButton.Text = LogoutText;
        _CancelLoginButton.Text = ServerBrowserText;
        
        // Inputs are locked while logged in. Login (now logout) and cancel (now server browser)
        // stay enabled.
        SetControls(false, false, false, true, true, true, true);
        
        _LoginBar.ForeColor = CubyColor.Lime;
        _LoginBar.Text = LoginSuccessText;
        _LoginBar.Value = 0;

        // Stops Tick from counting down and CancelLogin from acting on a finished login.
        _IsConnecting = false;
        
        // The logout button becomes the cancel button; no accept button is set while logged in.
        AcceptButton = null;
        CancelButton = _LoginButton;
        
        SetActiveControl(_CancelLoginButton);
    }

    private void OnLogout()
    {
        // Refills the fields from the in-memory remembered data, or clears them when nothing is
        // remembered.
        SetAccountInfo();
        
        _LoginBar.Text = string.Empty;
        _LoginButton.Text = LoginText;
        _CancelLoginButton.Text = CancelText;
        
        SetControls(true, true, true, true, false, true, true);
        
        AcceptButton = _LoginButton;
        CancelButton = _ExitButton;
    }
    
    private void LoginForm_Load(object InSender, EventArgs InArgs)
    {
        // SharedCore events are static, so these handlers must be removed in LoginForm_FormClosed
        // or they keep running against a closed form.
        SharedCore.MasterStatusChanged += SharedCore_MasterStatusChanged;
        SharedCore.MasterConnectionApproved += SharedCore_MasterConnectionApproved;

        // A session that already exists, for example when the form is opened while logged in, is
        // shown in the logged-in layout without reconnecting.
        if (GameCore.SessionHash != null)
        {
            OnLogin();
        }
        else
        {
            OnLogout();
        }
    }
    
    private void LoginForm_FormClosed(object InSender, EventArgs InArgs)
    {
        Instance = null;
        
        SharedCore.MasterStatusChanged -= SharedCore_MasterStatusChanged;
        SharedCore.MasterConnectionApproved -= SharedCore_MasterConnectionApproved;
    }
    
    private void SharedCore_MasterStatusChanged(object InSender, StatusChangedEventArgs InArgs)
    {
        // Relies on the ENetStatus order: Disconnecting and every later status count as a lost
        // connection. The previous status decides whether a login attempt failed or an established
        // session ended.
        if (InArgs.NewStatus >= ENetStatus.Disconnecting)
        {
            string reason = SharedCore.GetDisconnectReason(InArgs);
            
            if (InArgs.LastStatus == ENetStatus.Connecting)
            {
                CancelLogin(reason);
            }
            else if (InArgs.LastStatus == ENetStatus.Connected)
            {
                OnLogout();
            }
        }
    }

    private void SharedCore_MasterConnectionApproved(object InSender, ConnectionApprovalEventArgs InArgs)
    {
        // Reads the approval payload in a fixed order: a hash of HASH_SIZE bytes, the session
        // name, then the guest flag. The sender must write the fields in the same order.
        GameCore.SessionHash = InArgs.Data.ReadBytes(SharedCore.HASH_SIZE);
        GameCore.SessionName = InArgs.Data.ReadString();
        GameCore.IsGuest = InArgs.Data.ReadBoolean();
        
        // An empty name or a missing hash is not treated as a login; the client is disconnected
        // instead.
        if (string.IsNullOrEmpty(GameCore.SessionName) || GameCore.SessionHash == null)
        {
            GameCore.DisconnectClient(ref SharedCore.MasterClient, EDisconnectReason.User);
        }
        else
        {
            OnLogin();
        }
    }

    private void LoginButton_Click(object InSender, EventArgs InArgs)
    {
        // While logged in, this button logs out: it closes any server browser, disconnects and
        // restores the login layout.
        if (GameCore.SessionHash != null)
        {
            ServerBrowserForm.Instance?.Close();
            
            GameCore.DisconnectClient(ref SharedCore.MasterClient, EDisconnectReason.User);
            
            OnLogout();
        }
        else
        {
            if (string.IsNullOrEmpty(_AccountBox.Text))
            {
                // Sets the flag first so that CancelLogin's guard passes and the
                // invalid-credentials message is shown.
                _IsConnecting = true;
                CancelLogin(InvalidCredentialsText);

                return;
            }
            
            // Connection data is a leading zero byte followed by the account and password strings.
            NetBuffer buffer = new NetBuffer(Array.Empty<byte>());
            buffer.AppendByte(0);
            buffer.AppendString(_AccountBox.Text);
            buffer.AppendString(_PasswordBox.Text);
            
            _LoginBar.ForeColor = Color.White;
            // While connecting, the cancel-login button becomes the form's cancel button; settings
            // and version stay usable.
            CancelButton = _CancelLoginButton;

            SetControls(false, false, false, false, true, true, true);
            CreateMasterClient();
            
            SharedCore.MasterClient.Connect("game.example", SharedCore.DEFAULT_MASTER_PORT, buffer);
            
            // The timer is reset after Connect, so the 20-second limit counts from this point.
            _LoginTimer = CONNECTION_TIME;
            _IsConnecting = true;
        }
    }
    
    private void CancelLoginButton_Click(object InSender, EventArgs InArgs)
    {
        // Logged out, this button cancels the attempt with no message. Logged in, it opens the
        // server browser, at most one at a time.
        if (GameCore.SessionHash == null)
        {
            CancelLogin(string.Empty);
        }
        else
        {
            if (ServerBrowserForm.Instance != null)
            {
                return;
            }

            ServerBrowserForm browserForm = ObjectManager.CreateInstance<ServerBrowserForm>(new object[] { Desktop });
            browserForm.Show();
        }
    }
    
    private void SettingsButton_Click(object InSender, EventArgs InArgs)
    {
        if (SettingsForm.Instance != null)
        {
            return;
        }

        SettingsForm settingsForm = ObjectManager.CreateInstance<SettingsForm>(new object[] { Desktop });
        settingsForm.Show();
    }
    
    /// <summary>
    /// Closes the form, then exits the game.
    /// </summary>
    private void ExitButton_Click(object InSender, EventArgs InArgs)
    {
        Close();
        GameCore.Instance.Exit();
    }
    
    private void SiteButton_Click(object InSender, EventArgs InArgs)
    {
        try
        {
            // Shell execute lets the system open the site; a Win32Exception, for example when
            // nothing can handle it, is ignored.
            Process.Start(new ProcessStartInfo("https://game.example/") { UseShellExecute = true });
        }
        catch (Win32Exception) { }
    }
    
    private void VersionButton_Click(object InSender, EventArgs InArgs)
    {
        // Opens a new update form on every click, with no single-instance check.
        UpdateForm updateForm = ObjectManager.CreateInstance<UpdateForm>(new object[] { Desktop });
        updateForm.Show();
    }
}
