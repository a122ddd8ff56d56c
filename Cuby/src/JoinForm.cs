/*
 * Joins a server in two stages. Connect sends a request through GameCore.Client and starts a
 * 20-second countdown shown on the progress bar. Once OnWorldCreated is called, LoadWorld
 * downloads the world with a TransferHelper and loads it into SharedCore.World. Showing the form
 * starts the connect, or closes the form at once when the address failed to parse, and the closed
 * handler then reports an invalid address. CancelConnect is the shared exit for a timeout, the
 * cancel button and a disconnect status, and it tears down whichever stage is running.
 */
using System;
using System.Net;
using System.IO;
using dalbeVia.Config;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using dalbeVia.Net.Transfer;
using dalbeVia.Forms;
using dalbeVia.Core;

namespace Cuby
{
    public class JoinForm : ProgressForm
    {
        /// <summary>
        /// Timeout for the connect stage, in seconds.
        /// </summary>
        private const float CONNECT_TIME = 20f;

        /// <summary>
        /// Set by each constructor and cleared in OnFormClosed.
        /// </summary>
        public static JoinForm Instance;

        [LocalizationVariable]
        protected string ConnectionTimeoutText;

        private TransferHelper _WorldTransferHelper;
        private TransferObject _WorldTransfer;
        private IPEndPoint _RemoteEP;
        /// <summary>
        /// Seconds left before the connect attempt times out.
        /// </summary>
        private float _ConnectTimer;
        private bool _Spectate;
        /// <summary>
        /// True from Connect until LoadWorld or a cancel. Tick counts down only while it is set.
        /// </summary>
        private bool _IsConnecting;
        
        public JoinForm(Desktop InDesktop, string InRemoteText, bool InSpectate) : base(InDesktop)
        {
            Instance = this;
            // Stays null on unparsable input, and JoinForm_Shown then closes the form.
            _RemoteEP = TryParseIP(InRemoteText);
            _Spectate = InSpectate;
        }

        public JoinForm(Desktop InDesktop, IPEndPoint InRemoteEP, bool InSpectate) : base(InDesktop)
        {
            Instance = this;
            _RemoteEP = InRemoteEP;
            _Spectate = InSpectate;
        }

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();

            ConnectionTimeoutText = string.Empty;
        }

        public virtual void OnWorldCreated()
        {
            LoadWorld();
        }

        protected override void Setup()
        {
            base.Setup();

            // Escape does not close this form, so leaving goes through the cancel button or
            // CancelConnect.
            EscapeClose = false;

            // These handlers are attached during the base constructor, before the endpoint fields
            // are assigned.
            Shown += JoinForm_Shown;
            FormClosed += JoinForm_FormClosed;
        }

        protected override void OnFormClosed(FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            Instance = null;
        }

        protected override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            if (_IsConnecting == false)
            {
                return;
            }

            _ConnectTimer -= InDeltaTime;

            if (_ConnectTimer <= 0f)
            {
                CancelConnect(ConnectionTimeoutText);
            }
            else
            {
                // Connect sets Maximum to 1000. With 15 seconds left, the bar is 15/20*1000 = 750
                // and the text is "15.0s".
                ProgressBar.Value = (int)((_ConnectTimer / CONNECT_TIME) * ProgressBar.Maximum);
                ProgressBar.Text = _ConnectTimer.ToString("0.0") + "s";
            }
        }

        protected virtual IPEndPoint TryParseIP(string InIP)
        {
            int portIndex = InIP.IndexOf(":");
            IPAddress parsedIP;
            ushort parsedPort;

            if (portIndex == -1) //No Port...
            {
                if (IPAddress.TryParse(InIP, out parsedIP) == false)
                {
                    return null;
                }
                
                parsedPort = SharedCore.DEFAULT_SERVER_PORT;
            }
            else
            {
                if (IPAddress.TryParse(InIP.Substring(0, portIndex), out parsedIP) == false)
                {
                    return null;
                }

                if (ushort.TryParse(InIP.Substring(portIndex + 1), out parsedPort) == false)
                {
                    return null;
                }
            }

            return new IPEndPoint(parsedIP, parsedPort);
        }
        
        protected virtual void CancelConnect(string InErrorText)
        {
            //Close the form regardless.
            Close();

            // The client is disconnected in both stages, before the stage-specific cleanup below.
            GameCore.DisconnectClient(ref GameCore.Client, EDisconnectReason.User);

            if (_WorldTransfer != null)
            {
                _WorldTransferHelper.CancelAsync(_WorldTransfer);
                // Calls the completed handler directly with Cancelled set. Because the handler
                // clears _WorldTransfer first, a later completion from the helper returns early.
                WorldTransferHelper_Completed(this, new TransferCompletedEventArgs() { Cancelled = true });
            }
            else
            {
                if (_IsConnecting == true)
                {
                    // Stops the countdown so Tick does not fire CancelConnect again.
                    _ConnectTimer = 0f;
                    _IsConnecting = false;
                }
            }
            
            // Timeouts can show a message; the cancel button and disconnects pass empty text, so
            // they close silently.
            if (string.IsNullOrEmpty(InErrorText) == false)
            {
                MessageForm message = ObjectManager.CreateInstance<MessageForm>(Desktop, InErrorText);
                message.Show();
            }
        }

        protected virtual void Connect()
        {
            // Without a session, all forms are closed and the login form opens with a lost-master
            // message.
            if (string.IsNullOrEmpty(GameCore.SessionName) == true || GameCore.SessionHash == null)
            {
                Desktop.CloseForms();

                LoginForm login = ObjectManager.CreateInstance<LoginForm>(Desktop);
                login.Show();

                MessageForm message = ObjectManager.CreateInstance<MessageForm>(Desktop, Lang.ClientLostMaster);
                message.Show();
                
                return;
            }

            NetBuffer request = new NetBuffer(new byte[0]);
            // The order of these appends is the layout of the connect request: version, session
            // hash, session name and spectate flag.
            request.AppendString(SharedCore.VERSION);
            request.AppendBytes(GameCore.SessionHash);
            request.AppendString(GameCore.SessionName);
            request.AppendBoolean(_Spectate);

            //Do a disconnect just in case we were connected.
            GameCore.DisconnectClient(ref GameCore.Client, EDisconnectReason.User);
            // After disconnecting any earlier client, one receive tick with zero delta runs before
            // the new connection is opened.
            SharedCore.RepManager.TickReceive(0f);

            BringToFront();

            // Subscribed before connecting, so the status changes of this attempt reach the
            // handler. JoinForm_FormClosed removes it.
            SharedCore.RepManager.StatusChanged += Manager_StatusChanged;
            GameCore.Client.Connect(_RemoteEP.Address.ToString(), (ushort)_RemoteEP.Port, request);
            
            SetProgressText(Lang.Connecting);
            // A maximum of 1000 gives the countdown fine steps. The world download later replaces
            // it with the byte total.
            ProgressBar.Maximum = 1000;

            _ConnectTimer = CONNECT_TIME;
            _IsConnecting = true;
        }

        protected virtual void LoadWorld()
        {
            // Ends the countdown, so Tick cannot time out during the world download.
            _ConnectTimer = 0f;
            _IsConnecting = false;

            SetProgressText(Lang.ClientLoading);
            
            ProgressBar.Text = Lang.RequestingWorld;
            ProgressBar.Value = 0;
            
            _WorldTransferHelper = new TransferHelper();
            _WorldTransferHelper.Progress += WorldTransferHelper_Progress;
            _WorldTransferHelper.Completed += WorldTransferHelper_Completed;

            NetBuffer request = new NetBuffer(new byte[0]);
            request.AppendString("World");

            // The returned transfer marks the download as active for CancelConnect and for the
            // completed handler.
            _WorldTransfer = _WorldTransferHelper.DownloadDataAsync(request, _RemoteEP);
        }

        protected override void CancelButton_Click(object InSender, EventArgs InArgs)
        {
            // Empty text means the user cancel shows no message.
            CancelConnect(string.Empty);
        }

        protected virtual void JoinForm_Shown(object InSender, EventArgs InArgs)
        {
            if (_RemoteEP == null)
            {
                Close();
                return;
            }

            // Runs only with a parsed endpoint.
            Connect();
        }

        protected virtual void JoinForm_FormClosed(object InSender, EventArgs InArgs)
        {
            if (_RemoteEP != null)
            {
                // Connect subscribes only after the session check passes, so removal is gated on a
                // session hash as well.
                if (GameCore.SessionHash != null)
                {
                    SharedCore.RepManager.StatusChanged -= Manager_StatusChanged;
                }

                return;
            }
            
            //This code can only be reached after opening and closing the join form without a valid IP.

            MessageForm message = ObjectManager.CreateInstance<MessageForm>(Desktop, Lang.InvalidAddress);
            message.Show();
        }

        protected virtual void Manager_StatusChanged(object InSender, StatusChangedEventArgs InArgs)
        {
            if (InArgs.NewStatus == ENetStatus.Connected)
            {
                // Connected only updates the text. The world download waits until OnWorldCreated
                // is called.
                SetProgressText(Lang.WaitReplication);
            }
            else if (InArgs.NewStatus == ENetStatus.Disconnected)
            {
                //Could still have a TimeOut reason, but we don't care about it anymore.
                CancelConnect(string.Empty);
            }
        }

        protected virtual void WorldTransferHelper_Progress(object InSender, TransferProgressEventArgs InArgs)
        {
            // Shows 250000 of 1000000 bytes as "25.00%". Maximum is set before Value, so Value
            // stays within range.
            ProgressBar.Text = (((float)InArgs.BytesTransfered / (float)InArgs.BytesTotal) * 100f).ToString("0.00") + "%";
            ProgressBar.Maximum = InArgs.BytesTotal;
            ProgressBar.Value = InArgs.BytesTransfered;
        }

        protected virtual void WorldTransferHelper_Completed(object InSender, TransferCompletedEventArgs InArgs)
        {
            // Makes the handler act once per transfer, whether it was cancelled directly or
            // completed by the helper.
            if (_WorldTransfer == null)
            {
                return;
            }

            _WorldTransfer = null;
            
            if (InArgs.Cancelled == true)
            {
                // A cancelled transfer disconnects with its own reason, and the form closes
                // without loading.
                GameCore.DisconnectClient(ref GameCore.Client, EDisconnectReason.WorldTransferCancelled);
                Close();
            }
            else
            {
                //Needed on client to guarantee world can load.
                Desktop.CloseForms();
                
                CubyWorldLoadOptions options = new CubyWorldLoadOptions() { IsEncrypted = true };
                
                using (MemoryStream ms = new MemoryStream(InArgs.Data))
                {
                    // The downloaded bytes are loaded as an encrypted world from memory. Nothing
                    // loads when SharedCore.World is null.
                    SharedCore.World?.Load(ms, options);
                }
            }
        }
    }
}
