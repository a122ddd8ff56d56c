/*
 * Shows the crash log and lets the user post it to a report server. A send does a form-encoded
 * POST with the product name and log. Meanwhile a 100 ms timer counts down a 10-second window on
 * the progress bar and cancels the pending request once that window has run out. The response
 * body, parsed as a boolean, decides success. OK closes the whole crash window through
 * CrashCore.Instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;

using dalbeVia.Core;
using dalbeVia.Forms;

using Timer = System.Timers.Timer;

namespace dalbeVia.Extra;

// ********************************************************************************
public class CrashForm : Form
{
    // ********************************************************************************
    private const string CRASH_SERVER = "https://reports.example/Crash/";

    /// <summary>
    /// Seconds a send may take before SendTimer_Elapsed cancels it.
    /// </summary>
    private const float SEND_TIME = 10.0f;

    // ********************************************************************************
    private TextBox _CrashBox;
    private ProgressBar _SendBar;
    private Button _OkButton;
    private Button _SendButton;

    // ********************************************************************************
    private Timer _UpdateTimer;

    // ********************************************************************************
    private System.Diagnostics.Stopwatch _SendTimer;
    /// <summary>
    /// One client lives as long as the form, so CancelPendingRequests reaches the POST in flight.
    /// </summary>
    private HttpClient _HttpClient;

    // ********************************************************************************
    public CrashForm(Desktop InDesktop) : base(InDesktop)
    {
        Setup();
        SetupUI();
    }

    // ********************************************************************************
    private void Setup()
    {
        _SendTimer = new System.Diagnostics.Stopwatch();

        _UpdateTimer = new Timer();
        // Ticks every 100 ms to refresh the countdown.
        _UpdateTimer.Interval = 100;
        _UpdateTimer.Elapsed += SendTimer_Elapsed;

        _HttpClient = new HttpClient();
    }

    // ********************************************************************************
    private void SetupUI()
    {
        BackColor = Color.FromArgb(20, 20, 20);

        FormBorderStyle = EFormBorderStyle.FixedNone;
        FormState = EFormState.Maximized;

        _CrashBox = new TextBox();
        _SendBar = new ProgressBar();
        _OkButton = new Button();
        _SendButton = new Button();

        _CrashBox.Location = new Point(12, 12);
        _CrashBox.Size = new Size(616, 258);
        _CrashBox.ScrollBars = EScrollBars.Vertical;
        _CrashBox.Multiline = true;
        _CrashBox.ReadOnly = true;

        _SendBar.Location = new Point(324, 276);
        _SendBar.Size = new Size(304, 32);
        _SendBar.Value = 100;

        _OkButton.Location = new Point(12, 276);
        _OkButton.Size = new Size(150, 32);
        _OkButton.Text = "OK";
        _OkButton.Click += (_InSender, _InArgs) =>
        {
            CrashCore.Instance.Window.Close();
        };

        _SendButton.Location = new Point(168, 276);
        _SendButton.Size = new Size(150, 32);
        _SendButton.Text = "Send Report";
        _SendButton.Click += SendButton_Click;

        Controls.Add(_CrashBox);
        Controls.Add(_SendBar);
        Controls.Add(_OkButton);
        Controls.Add(_SendButton);

        _CrashBox.Text = CrashCore.Instance.CrashLog;
        _CrashBox.Select(_CrashBox.Text.Length, 0);
    }

    // ********************************************************************************
    private async void SendButton_Click(object InSender, EventArgs InArgs)
    {
        // The bar starts full and drains as the countdown runs.
        _SendBar.Value = _SendBar.Maximum;
        _SendButton.Enabled = false;
        _SendTimer.Start();
        _UpdateTimer.Start();

        FormUrlEncodedContent Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("ProjectName", CrashCore.Instance.ProductName),
            new KeyValuePair<string, string>("Log", _CrashBox.Text)
        });

        string Response = string.Empty;

        try
        {
            var Post = await _HttpClient.PostAsync(CRASH_SERVER, Content);
            Response = await Post.Content.ReadAsStringAsync();
        }
        catch (HttpRequestException e)
        {
            // The exception message becomes the text shown on the bar, and it can't parse as true.
            Response = e.Message;
        }
        catch (TaskCanceledException e)
        {
            // Also reached when SendTimer_Elapsed cancels the request after SEND_TIME.
            Response = e.Message;
        }

        bool Success;
        // Only a body reading "true" (case-insensitive, surrounding whitespace allowed) counts as
        // success; anything else leaves Success false.
        bool.TryParse(Response, out Success);

        _SendTimer.Reset();
        _UpdateTimer.Stop();
        // Send is re-enabled only after a failure, so a report can be retried but not sent twice.
        _SendButton.Enabled = !Success;
        _SendBar.Text = Success ? "Success!" : "Error! (" + Response + ")";
        _SendBar.Value = _SendBar.Maximum;
    }

    // ********************************************************************************
    private void SendTimer_Elapsed(object InSender, EventArgs InArgs)
    {
        // Once time runs out, each tick cancels pending requests again until the click handler
        // stops the timer.
        if (_SendTimer.Elapsed.TotalSeconds >= SEND_TIME)
        {
            _HttpClient?.CancelPendingRequests();
            return;
        }

        float Value = SEND_TIME - (float)_SendTimer.Elapsed.TotalSeconds;
        // Example: 2.5 s elapsed leaves 7.5 s, so a Maximum of 100 gives 75.
        _SendBar.Value = (int)((Value / SEND_TIME) * _SendBar.Maximum);
        _SendBar.Text = "Sending [" + Value.ToString("0.0") + "s]";
    }
}
