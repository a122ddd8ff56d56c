/*
 * Runs a console overlay across the top half of the graphics area. It shows the default log's
 * history and each new log line, and it runs typed commands through GameConsole. When shown, it
 * turns off the player's debug info if it was on, subscribes to Log.Default and loads the history.
 * When closed, it restores the debug info, unsubscribes and clears PlayerInput.ConsoleForm. Keys
 * typed in the command box are caught in the preview stage: Return runs the command, and Up and
 * Down walk the command history held by PlayerInput.
 */
using System;
using System.Collections.Generic;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class ConsoleForm : CubyForm
    {
        private TextBox _LogBox;
        private TextBox _CommandBox;
        /// <summary>
        /// Index into PlayerInput.Instance.CommandHistory of the entry shown in the command box.
        /// The value -1 means the box is empty. Index 0 is the newest entry, because PerformCommand
        /// inserts at the front.
        /// </summary>
        private int _CommandIndex;
        /// <summary>
        /// Records whether debug info was on at open, so OnFormClosed knows whether to turn it back
        /// on.
        /// </summary>
        private bool _WasDebugVisible;

        public ConsoleForm(Desktop InDesktop) : base(InDesktop)
        {
        }

        protected override void Setup()
        {
            base.Setup();
            // Starts one step below the newest entry, so the first Up press moves to index 0.
            _CommandIndex = -1;
        }

        protected override void SetupUI()
        {
            StartPosition = EFormStartPosition.Manual;
            FormBorderStyle = EFormBorderStyle.None;
            // Takes the full width and half the height of the graphics area, so 1280x720 gives
            // 1280x360. UpdateContent repeats this on every resize.
            Size = new Size(GameCore.Instance.Graphics.Width, GameCore.Instance.Graphics.Height / 2);
            BackColor = CubyColor.BlackTrans;
            TopMost = true;

            _LogBox = new TextBox();
            _LogBox.Anchor = EAnchorStyles.Top | EAnchorStyles.Bottom | EAnchorStyles.Left | EAnchorStyles.Right;
            _LogBox.ScrollBars = EScrollBars.Vertical;
            _LogBox.Border = new Padding(0);
            _LogBox.Location = new Point(0, 0);
            // The log box fills all client space above the command box, which occupies the bottom
            // TEXTBOX_HEIGHT pixels.
            _LogBox.Size = new Size(ClientSize.Width, ClientSize.Height - TEXTBOX_HEIGHT);
            _LogBox.Font = GameCore.Instance.DesktopFont;
            _LogBox.BackColor = Color.Transparent;
            // Has no length limit, because the whole history and every later log line are appended
            // to this box.
            _LogBox.MaxLength = int.MaxValue;
            _LogBox.Multiline = true;
            _LogBox.ReadOnly = true;

            _CommandBox = new TextBox();
            _CommandBox.Anchor = EAnchorStyles.Left | EAnchorStyles.Bottom | EAnchorStyles.Right;
            _CommandBox.Location = new Point(0, ClientSize.Height - TEXTBOX_HEIGHT);
            _CommandBox.Size = new Size(ClientSize.Width, TEXTBOX_HEIGHT);
            _CommandBox.Font = GameCore.Instance.DesktopFont;
            _CommandBox.BackColor = Color.Transparent;
            _CommandBox.InactiveBorderColor = Color.Gray;

            Controls.Add(_LogBox);
            Controls.Add(_CommandBox);
        }
        
        protected override void OnShown(EventArgs InArgs)
        {
            base.OnShown(InArgs);

            if (GameCore.Player != null)
            {
                // Saved before turning debug info off, so the state at open can be restored when
                // the console closes.
                _WasDebugVisible = GameCore.Player.ShowDebugInfo;

                if (_WasDebugVisible == true)
                {
                    GameCore.Player.ToggleDebugInfo();
                }
            }

            // This handler stays attached while the console is open and is removed in
            // OnFormClosed.
            Log.Default.LogNotify += LogNotify;

            SetLog(Log.Default.History);
            SetActiveControl(_CommandBox);
        }

        protected override void OnFormClosed(FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            // Toggles only when debug info was on at open and is off now. If the player turned it
            // back on meanwhile, it is left as it is.
            if (_WasDebugVisible == true && GameCore.Player != null &&
                GameCore.Player.ShowDebugInfo == false)
            {
                GameCore.Player.ToggleDebugInfo();
            }
            
            Log.Default.LogNotify -= LogNotify;

            PlayerInput.ConsoleForm = null;
        }

        protected override void Graphics_Resize()
        {
            base.Graphics_Resize();

            UpdateContent();
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            Size = new Size(GameCore.Instance.Graphics.Width, GameCore.Instance.Graphics.Height / 2);
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs InArgs)
        {
            // Keys already handled earlier in the chain are passed over.
            if (InArgs.Handled == true)
            {
                return;
            }

            if (_CommandBox.Focused == true)
            {
                // Only plain keys or keys held with Control alone are examined; combinations with
                // Shift or Alt pass straight through.
                if (InArgs.Modifiers == EKeyModifiers.None ||
                    InArgs.Modifiers == EKeyModifiers.Control)
                {
                    // The key is marked handled up front, and the last branch resets it, so only
                    // Return, Up and Down are swallowed.
                    InArgs.Handled = true;

                    if (InArgs.Key == EInput.KeyReturn)
                    {
                        PerformCommand();
                    }
                    else if (InArgs.Key == EInput.KeyUp)
                    {
                        SetPreviousCommand();
                    }
                    else if (InArgs.Key == EInput.KeyDown)
                    {
                        SetNextCommand();
                    }
                    else
                    {
                        InArgs.Handled = false;
                    }
                }
            }
        
            base.OnPreviewKeyDown(InArgs);
        }

        protected override void Graphics_KeyDown(KeyEventArgs InArgs)
        {
            if (ActiveControl == null)
            {
                //Failsafe: Avoid a weird state.
                SetActiveControl(_CommandBox);
                // The key press that triggered the refocus is suppressed rather than passed on.
                InArgs.SuppressKeyPress = true;
            }

            base.Graphics_KeyDown(InArgs);
        }

        private string ParseLog(string InText)
        {
            // Removes the INFO tag and swaps the WARNING and ERROR tags for the strings CubyColor
            // gives for format "C". Text without these tags passes through unchanged.
            InText = InText.Replace("[INFO] ", "");
            InText = InText.Replace("[WARNING] ", CubyColor.Yellow.ToString("C"));
            return InText.Replace("[ERROR] ", CubyColor.Red.ToString("C"));
        }

        private void SetLog(List<string> InLog)
        {
            // Entries are concatenated with no separator between them. A null list leaves the box
            // empty.
            string text = string.Empty;

            if (InLog != null)
            {
                foreach (string message in InLog)
                {
                    text += ParseLog(message);
                }
            }

            _LogBox.Text = text;
            // Moves the caret to the end and scrolls to it, so the newest text is in view.
            _LogBox.SelectionStart = _LogBox.Text.Length;
            _LogBox.ScrollToCaret();
        }

        private void LogNotify(object InSender, LogEventArgs InArgs)
        {
            // Appends each new log line with the same tag handling as the history.
            _LogBox.Text += ParseLog(InArgs.Text);
            _LogBox.SelectionStart = _LogBox.Text.Length;
            _LogBox.ScrollToCaret();
        }

        private void PerformCommand()
        {
            string command = _CommandBox.Text;

            // An empty box does nothing, and the history index stays where it was.
            if (string.IsNullOrEmpty(command) == false)
            {
                // Inserting at index 0 keeps the newest command first, which is the order the Up
                // and Down navigation relies on.
                PlayerInput.Instance.CommandHistory.Insert(0, command);
                PlayerInput.Instance.UpdateCommandHistory();

                // ConsumesInput is off only while the command executes and is set back to true
                // right afterwards.
                ConsumesInput = false;

                if (GameConsole.Execute(command, false) == false)
                {
                    GameCore.ClientLog.WriteLine(Lang.UnknownCommand + ": " + command);
                }

                ConsumesInput = true;

                _CommandBox.Text = string.Empty;
                // Resets navigation, so the next Up press shows the command just run.
                _CommandIndex = -1;
            }
        }

        private void SetPreviousCommand()
        {
            // Steps to an older entry. With 3 entries, the index goes -1, 0, 1, 2. A fourth press
            // reaches 3, is clamped back to 2, and the box is left unchanged. With an empty
            // history, 0 is clamped to -1.
            if (++_CommandIndex >= PlayerInput.Instance.CommandHistory.Count)
            {
                _CommandIndex = PlayerInput.Instance.CommandHistory.Count - 1;
            }
            else
            {
                SetCommand();
            }
        }

        private void SetNextCommand()
        {
            // Steps to a newer entry. Going from 0 to -1 clears the box. Going below -1 is clamped
            // back to -1 with the text untouched.
            if (--_CommandIndex < -1)
            {
                _CommandIndex = -1;
            }
            else
            {
                SetCommand();
            }
        }

        private void SetCommand()
        {
            _CommandBox.Text = (_CommandIndex >= 0) ? PlayerInput.Instance.CommandHistory[_CommandIndex] : string.Empty;
            // Puts the caret after the recalled text.
            _CommandBox.SelectionStart = _CommandBox.Text.Length;
        }
    }
}
