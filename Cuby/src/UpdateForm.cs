/*
 * Checks for updates and, if the user accepts, starts an updater and exits the game. When shown,
 * CheckAsync scans the game files on a background task, posts the resulting form data to the
 * update server and parses the reply, while Tick counts down a 20 second limit and cancels when it
 * expires. An accepted ConfirmForm leads to ConfirmComplete, which launches a temp copy of the
 * executable with the reply. _WasCancelled is shared by these paths so a cancelled check stops
 * after each await.
 */
using dalbeVia;
using Core = dalbeVia.Core;
using Forms = dalbeVia.Forms;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cuby
{
    public class UpdateForm : ProgressForm
    {
        private const float CHECK_TIME = 20f;

        private static readonly string[] GameFilePaths = new [] { "./Content" };
        private static readonly string[] GameFileExclusions = new [] { ".log", ".lnk", ".bat", ".sh" };
        private static readonly string[] UserFiles = new [] { ".map" };
        private static readonly string UpdateServer = "https://updates.example/update/";

        private const char DOUBLE_QUOTE = '"';
        private const char SPACE_CHAR = ' ';

        /// <summary>
        /// Static, so the last scan is shared by all instances and replaced by each check.
        /// </summary>
        private static List<Core.GameFile> GameFiles;

        private HttpClient _HttpClient;

        private string _UpdateResponse;
        private float _CheckTimer;
        private bool _WasCancelled;

        public UpdateForm(Forms.Desktop InDesktop) :
            base(InDesktop)
        {
        }

        protected override void Tick(float InDeltaTime)
        {
            base.Tick(InDeltaTime);

            // The client exists only from the start of the request until the form closes, so the
            // countdown runs only in that window.
            if (_HttpClient == null)
                return;

            _CheckTimer -= InDeltaTime;

            if (_CheckTimer <= 0f)
            {
                this.CancelButton_Click(this, EventArgs.Empty);

                Core.ObjectManager.CreateInstance<MessageForm>(Desktop, Lang.NoWebServer).Show();
                return;
            }

            // Shows the remaining share of CHECK_TIME: with 5 seconds left and a Maximum of 100
            // the bar reads 25 and the text reads 5.0s.
            ProgressBar.Value = (int)(_CheckTimer / CHECK_TIME * ProgressBar.Maximum);
            ProgressBar.Text = _CheckTimer.ToString("0.0") + "s";
        }

        protected override void OnShown(EventArgs InArgs)
        {
            base.OnShown(InArgs);
            this.CheckAsync();
        }
        protected override void OnFormClosed(Core.FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            if (_HttpClient != null)
            {
                _HttpClient.Dispose();
                _HttpClient = null;
            }
        }

		protected override void CancelButton_Click(object InSender, EventArgs InArgs)
		{
            this.CancelCheck();
            this.Close();
		}

        private Task<FormUrlEncodedContent> GetCheckDataAsync()
        {
            return Task.Factory.StartNew<FormUrlEncodedContent>(() =>
            {
                GameFiles = Core.GameFile.GetGameFiles(GameFilePaths, GameFileExclusions);
                return Core.UpdateHelper.GetCheckData(Core.AppManager.Instance.ProductName, GameFiles, UserFiles);
            });
        }
        private async void CheckAsync()
        {
            _UpdateResponse = String.Empty;
            SetProgressText(Lang.GatherGameData);

            // Scanning runs off the UI thread; a cancel made during it is caught by the flag check
            // after the await.
            FormUrlEncodedContent content = await GetCheckDataAsync();

            if (_WasCancelled == true)
                return;

            _CheckTimer = CHECK_TIME;
            _HttpClient = new HttpClient();
            SetProgressText(Lang.UpdatesChecking);

            string response = String.Empty;

            try
            {
                response = await (await _HttpClient.PostAsync(UpdateServer, content)).Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                // CancelCheck sets the flag before cancelling requests, so a timeout that already
                // showed its message does not show a second one here.
                if (_WasCancelled == false)
                    Core.ObjectManager.CreateInstance<MessageForm>(Desktop, Lang.NoWebServer).Show();
                return;
            }
            finally
            {
                this.Close();
            }

            if (_WasCancelled == true)
                return;

            // A usable reply has four parts split on ::, the first an integer passed to
            // ToSizeText; for 2048::a::b::c the value is 2048. Any other reply counts as no
            // update.
            string[] data = response.Split(new [] { "::" }, StringSplitOptions.None);

            int value = 0;

            if (Int32.TryParse(data[0], out value) == false || data.Length != 4)
            {
                Core.ObjectManager.CreateInstance<MessageForm>(Desktop, Lang.NoUpdates).Show();
                return;
            }

            _UpdateResponse = response;

            string text = Lang.UpdatesAvailable + '\n' + "(" + Core.Core_NumberExtensions.ToSizeText(value, 2, false) + ")";

            ConfirmForm confirm = Core.ObjectManager.CreateInstance<ConfirmForm>(Desktop, text);
            confirm.Complete += this.ConfirmComplete;
            confirm.Show();
        }
        private void CancelCheck()
        {
            // Setting the flag first means the awaits in CheckAsync see the cancel even if no
            // request is running yet.
            _WasCancelled = true;

            if (_HttpClient != null)
                _HttpClient.CancelPendingRequests();
        }

        /// <summary>
        /// Escapes text for one quoted command-line argument: backslashes before a quote are
        /// doubled and the quote escaped, so a\"b becomes a\\\"b, and trailing backslashes are
        /// doubled so c:\dir\ becomes c:\dir\\ and cannot escape the closing quote.
        /// </summary>
        private static string EscapeArgument(string InValue)
        {
            string escaped = Regex.Replace(InValue, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        private void ConfirmComplete(object InSender, CompletedEventArgs InArgs)
        {
            this.Close();

            if (InArgs.Result == false)
                return;

            Process proc = Process.GetCurrentProcess();
            String temp = Path.GetTempPath();
            String thisProc = Path.GetFileName(proc.MainModule.FileName);

            // The executable is copied by file name, relative to the current directory, into the
            // temp folder, overwriting any earlier copy; if the copy fails the update is
            // abandoned.
            try { File.Copy(thisProc, temp + thisProc, overwrite: true); }
            catch(Exception)
            {
                Core.ObjectManager.CreateInstance<MessageForm>(Desktop, Lang.TempCopyFailed).Show();
                return;
            }

            String path = Environment.CurrentDirectory.Replace("\\", "/") + "/";

            StringBuilder sb = new StringBuilder();
            // The temp copy receives four quoted arguments: the literal updater, the original
            // executable path, the current directory with forward slashes and a trailing slash,
            // and the escaped reply.
            sb.Append(DOUBLE_QUOTE + "updater" + DOUBLE_QUOTE + SPACE_CHAR);
            sb.Append(DOUBLE_QUOTE + proc.MainModule.FileName + DOUBLE_QUOTE + SPACE_CHAR);
            sb.Append(DOUBLE_QUOTE + path + DOUBLE_QUOTE + SPACE_CHAR);
            sb.Append(DOUBLE_QUOTE + EscapeArgument(_UpdateResponse) + DOUBLE_QUOTE);

            Process.Start(temp + thisProc, sb.ToString());
            GameCore.Instance.Exit();
        }
    }
}
