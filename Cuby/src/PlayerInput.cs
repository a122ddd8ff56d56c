/*
 * Routes keyboard and mouse input to actors and the console through a single instance that holds
 * the configured axis and action mappings. Key events arrive through the window's Input event:
 * Escape may close a form, typing forms take keystrokes, and otherwise each matching action
 * mapping is offered to actors' input components and then executed as a console command. Axis
 * mappings are instead polled every Tick and sent to actors, and Tick also decides cursor locking
 * from form state and three flags. The exec methods edit the mapping arrays by replacing them with
 * copies and write the result back to config.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Config;
using dalbeVia.Net;
using dalbeVia.Net.Replication;
using Core = dalbeVia.Core;
using Graphics = dalbeVia.Graphics;
using Forms = dalbeVia.Forms;

namespace Cuby
{
    public sealed class PlayerInput
        : ICubyConfigClass
    {
        /// <summary>
        /// Set once by Create; a second call to Create throws, so other code can rely on a single
        /// instance.
        /// </summary>
        public static PlayerInput Instance { get; private set; }

        /// <summary>
        /// Shared console form reference, created and closed by ToggleConsole.
        /// </summary>
        public static ConsoleForm ConsoleForm;

        /// <summary>
        /// Both mapping arrays must be filled, by config or by SetConfigDefaults, before Tick or a
        /// key event runs, because their foreach loops throw on null. The arrays are replaced whole
        /// and never edited in place.
        /// </summary>
        [ConfigVariable]
        public AxisMapping[] AxisMappings { get; private set; }

        [ConfigVariable]
        public ActionMapping[] ActionMappings { get; private set; }

        public bool IsCursorForceUnlocked { get { return _ForceUnlockCursor; } }

        /// <summary>
        /// UpdateCommandHistory trims this list to the configured count, keeping the entries at the
        /// front.
        /// </summary>
        public List<string> CommandHistory { get; private set; }
        
        private Graphics.Window _Window;

        /// <summary>
        /// Force-unlock centres the cursor when it is set, should-unlock also keeps the cursor
        /// free, and should-show keeps the cursor visible while locked; Tick combines all three.
        /// </summary>
        private bool _ForceUnlockCursor, _ShouldUnlockCursor, _ShouldShowCursor;

        /// <summary>
        /// Counts forms whose ConsumesInput is set; IsInputConsumedByForms asks the same question
        /// but stops at the first match.
        /// </summary>
        public static int GetNumConsumingForms()
        {
            int Num = 0;
            foreach(Forms.Form Form in GameCore.Desktop.Forms)
                if((Form as CubyForm).ConsumesInput)
                    ++Num;
            return Num;
        }

        public static bool IsInputConsumedByForms()
        {
            // Check forms first, if any form wants to consume the
            // input, then skip Actor input processing.
            foreach(Forms.Form Form in GameCore.Desktop.Forms)
                if((Form as CubyForm).ConsumesInput)
                    return true;
            return false;
        }


        /// <summary>
        /// Throws InvalidOperationException if an instance already exists. The constructor is
        /// private, so instances come from here.
        /// </summary>
        public static void Create(Graphics.Window InWindow)
        {
            if(Instance != null)
                throw new InvalidOperationException("Instance");
            Instance = Core.ObjectManager.CreateInstance<PlayerInput>(InWindow);
        }

        /// <summary>
        /// Rejects a null window and hooks Window_Input to the window's Input event, so key events
        /// start arriving as soon as the instance exists.
        /// </summary>
        private PlayerInput(Graphics.Window InWindow)
        {
            if(InWindow == null)
                throw new ArgumentNullException("InWindow");

            CommandHistory = new List<string>();

            _Window = InWindow;
            _Window.Input += Window_Input;
        }

        /// <summary>
        /// Handles one input change. Events are dropped while the window lacks focus, and events
        /// whose amount equals the previous amount are ignored, so only changes in amount reach the
        /// mappings.
        /// </summary>
        private void Window_Input(object InSender, Graphics.InputEventArgs InArgs)
        {
            if(!GameCore.Instance.Window.Focused)
                return;

            // Without this check we get a lot of recirc.
            if(InArgs.Amount == InArgs.LastAmount)
                return;

            // An Escape press first closes the last form that allows it and stops there. With no
            // such form it falls through, so the ShowMidGameForm mapping on Escape can run.
            if(InArgs.Input == EInput.KeyEscape && InArgs.Amount != 0.0f)
            {
                CubyForm CloseForm = GetNextEscapeCloseForm();
                if(CloseForm != null)
                {
                    CloseForm.Close();
                    InArgs.Handled = true;
                    return;
                }
            }

            // Special case: Send everything as textinput if any form/control 
            // is expecting it, except if Alt is held.
            CubyForm ActiveForm = GameCore.Desktop.ActiveForm as CubyForm;
            // While the active form is typing, the event returns with no mapping processed;
            // holding Alt bypasses this, so Alt+Return still reaches ToggleFullScreen.
            if(ActiveForm != null && ActiveForm.IsTyping &&
                !InArgs.Modifiers.HasFlag(EKeyModifiers.Alt))
                return;

            // See if any form wants to consume input.
            bool IsInputConsumed = IsInputConsumedByForms();

            // Grab all mappings for given input.
            ProcessActionMapping(ActionMappings, InArgs, IsInputConsumed);
        }

        /// <summary>
        /// Walks the mappings in array order and stops at the first one that gets handled, so order
        /// sets priority when several mappings share an input. A non-zero amount counts as a press
        /// and zero as a release, and a mapping with no modifiers matches any modifier state.
        /// Example: Alt+Return checks ToggleFullScreen (Alt) first, and if that is handled, Talk
        /// (no modifiers) never runs; a plain Return skips ToggleFullScreen and reaches Talk.
        /// </summary>
        private void ProcessActionMapping(ActionMapping[] InActionMappings,
            Graphics.InputEventArgs InArgs, bool InIsInputConsumed)
        {
            // Grab all mappings for given input.
            foreach(ActionMapping Mapping in ActionMappings)
            {
                // Skip if key was pressed but press is not assigned.
                if(InArgs.Amount != 0.0f
                    && !Mapping.Type.HasFlag(EInputType.Pressed))
                    continue;
                // Skip if key was released but release is not assigned.
                if(InArgs.Amount == 0.0f
                    && !Mapping.Type.HasFlag(EInputType.Released))
                    continue;

                // Check if mapped input matches current.
                if(Mapping.Input != InArgs.Input)
                    continue;

                // Check if modifiers match (or are zero).
                if(Mapping.Modifiers != InArgs.Modifiers
                    && Mapping.Modifiers != EKeyModifiers.None)
                    continue;

                // Check if any form wants to consume the input, 
                // otherwise go ahead.
                if(!InIsInputConsumed)
                {
                    // First try sending to actors, then to console.
                    // Find first actor whose InputComponent handles it.
                    foreach(Actor A in SharedCore.Actors)
                        if(A.InputComponent != null 
                            && A.InputComponent.Enabled
                            && A.InputComponent.ProcessActionMapping(Mapping))
                        {
                            // Actors are tried in SharedCore.Actors order, and only the first one
                            // whose component has a handler for the name takes the mapping.
                            // Consumed input skips actors entirely but still falls to the console
                            // step below, where the mapping name itself is executed as a command.
                            InArgs.Handled = true;
                            break;
                        }
                }

                // Actors and forms have first chance to consume input, 
                // but otherwise we still need to recirc.
                if(!InArgs.Handled)
                    InArgs.Handled = GameConsole.Execute(Mapping.Name, true);
                
                // If handled, break out of loop.
                if(InArgs.Handled)
                    break;
            }
        }

        /// <summary>
        /// The generic overload hands this object and the given config manager to SharedCore's
        /// default-setting routine.
        /// </summary>
        public void SetConfigDefaults<T>(dalbeVia.Config.ConfigManager<T> InManager)
            where T : dalbeVia.Config.ConfigVariableBase
        {
            SharedCore.SetConfigDefaults(this, InManager);
        }

        /// <summary>
        /// Replaces both mapping arrays with the built-in defaults, discarding any custom bindings.
        /// </summary>
        public void SetConfigDefaults()
        {
            AxisMappings = GetDefaultAxisMappings();
            ActionMappings = GetDefaultActionMappings();
        }

        public void SetLanguageDefaults()
        {

        }

        /// <summary>
        /// Centres the cursor only on the change to true; a repeated call with the same value
        /// returns early and does nothing.
        /// </summary>
        public void SetForceUnlockCursor(bool InForceUnlockCursor)
        {
            if(_ForceUnlockCursor == InForceUnlockCursor)
                return;
            _ForceUnlockCursor = InForceUnlockCursor;
            if(_ForceUnlockCursor)
                GameCore.Instance.Window.CenterCursor();
        }

        public void SetShouldUnlockCursor(bool InShouldUnlockCursor)
        {
            _ShouldUnlockCursor = InShouldUnlockCursor;
        }

        public void SetShouldShowCursor(bool InShouldShowCursor)
        {
            _ShouldShowCursor = InShouldShowCursor;
        }

        /// <summary>
        /// Returns at once when the window lacks focus, leaving cursor lock and visibility as last
        /// set. Axes are polled rather than driven by events, so each bound handler receives the
        /// input's current amount on every tick, not only when it changes.
        /// </summary>
        public void Tick(float InDeltaTime)
        {
            if(!GameCore.Instance.Window.Focused)
                return;

            // See if any form wants to consume input.
            bool IsInputConsumed = IsInputConsumedByForms();

            // Refresh analog input, but only if forms don't get input
            // captured.
            if(!IsInputConsumed)
                foreach(var Mapping in AxisMappings)
                {
                    // Each axis mapping goes to the first actor that has a NetOwner, an enabled
                    // component and a handler for the name. Mappings that share a key are
                    // processed separately, so LControl drives both MoveDown (-1) and Crouch (+1).
                    var Input = _Window.GetInputAmount(Mapping.Input);
                    foreach(var A in SharedCore.Actors)
                        if(A.NetOwner != null && A.InputComponent != null
                            && A.InputComponent.Enabled
                            && A.InputComponent.ProcessAxisMapping(Mapping, Input))
                            break;
                }

            // The cursor is locked only when no form consumes input and neither unlock flag is
            // set. When unlocked it is always shown, and when locked it is shown only if
            // _ShouldShowCursor is set.
            bool CanLockCursor = !IsInputConsumed && !_ForceUnlockCursor && !_ShouldUnlockCursor;
            GameCore.Instance.Window.ContainCursor = CanLockCursor;
            GameCore.Instance.Window.ShowCursor = !CanLockCursor || _ShouldShowCursor;
        }

        /// <summary>
        /// Keeps the first HistoryCount entries: 12 entries with a limit of 10 lose indices 10 and
        /// 11. A list at or under the limit is left untouched.
        /// </summary>
        public void UpdateCommandHistory()
        {
            int HistoryCount = SharedCore.Config.CommandHistoryCount;
            if(CommandHistory.Count > HistoryCount)
                    CommandHistory.RemoveRange(HistoryCount, CommandHistory.Count - HistoryCount);
        }



        /// <summary>
        /// Default axis bindings. A negative scale flips the sign, so a full press of S under
        /// MoveBackward sends -1.
        /// </summary>
        private AxisMapping[] GetDefaultAxisMappings()
        {
            var Mappings = new List<AxisMapping>();
            Mappings.Add(new AxisMapping("TurnRight", EInput.MouseMoveX, 1.0f));
            Mappings.Add(new AxisMapping("LookDown", EInput.MouseMoveY, 1.0f));
            Mappings.Add(new AxisMapping("MoveForward", EInput.KeyW, 1.0f));
            Mappings.Add(new AxisMapping("MoveBackward", EInput.KeyS, -1.0f));
            Mappings.Add(new AxisMapping("MoveLeft", EInput.KeyA, 1.0f));
            Mappings.Add(new AxisMapping("MoveRight", EInput.KeyD, -1.0f));
            Mappings.Add(new AxisMapping("MoveUp", EInput.KeySpace, 1.0f));
            Mappings.Add(new AxisMapping("MoveDown", EInput.KeyLControl, -1.0f));
            Mappings.Add(new AxisMapping("Crouch", EInput.KeyLControl, 1.0f));
            Mappings.Add(new AxisMapping("Walk", EInput.KeyLShift, 1.0f));
            Mappings.Add(new AxisMapping("Haste", EInput.KeyLShift, 1.0f));
            
            // Q, like Space for Jump, also has an action mapping. Axes and actions run on separate
            // paths, so one press can drive both.
            Mappings.Add(new AxisMapping("ToggleBuildForm", EInput.KeyQ, 1.0f));
            Mappings.Add(new AxisMapping("UnlockCursor", EInput.KeyTab, 1.0f));

            return Mappings.ToArray();
        }

        /// <summary>
        /// Default action bindings. Order matters where inputs overlap, because
        /// ProcessActionMapping stops at the first handled mapping.
        /// </summary>
        private ActionMapping[] GetDefaultActionMappings()
        {
            var Mappings = new List<ActionMapping>();

            Mappings.Add(new ActionMapping("ShowMidGameForm", EInput.KeyEscape, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ToggleFullScreen", EInput.KeyReturn, EKeyModifiers.Alt, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ToggleConsole", EInput.KeyTilde, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("Talk", EInput.KeyReturn, EKeyModifiers.None, EInputType.Pressed));

            Mappings.Add(new ActionMapping("Fire 0", EInput.MouseLButton, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("Fire 1", EInput.MouseRButton, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("StopFire 0", EInput.MouseLButton, EKeyModifiers.None, EInputType.Released));
            Mappings.Add(new ActionMapping("StopFire 1", EInput.MouseRButton, EKeyModifiers.None, EInputType.Released));
            
            Mappings.Add(new ActionMapping("NextWeapon", EInput.MouseWheelUp, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("PrevWeapon", EInput.MouseWheelDown, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("Jump", EInput.KeySpace, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("Suicide", EInput.KeyC, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("Walk", EInput.KeyI, EKeyModifiers.None, EInputType.Pressed));
            
            Mappings.Add(new ActionMapping("Fly False", EInput.KeyO, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("Fly True", EInput.KeyP, EKeyModifiers.None, EInputType.Pressed));

            Mappings.Add(new ActionMapping("ShowBlockForm", EInput.KeyE, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ToggleSpectatorForm", EInput.KeyQ, EKeyModifiers.None, EInputType.Pressed));

            // Both mappings use the same button, so DeleteSpawn runs only when SetSpawn is not
            // handled by an actor or the console.
            Mappings.Add(new ActionMapping("SetSpawn", EInput.MouseXButton1, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("DeleteSpawn", EInput.MouseXButton1, EKeyModifiers.None, EInputType.Pressed));

            // Keys 1 to 10 are taken as consecutive EInput values from Key1, so "SwitchWeapon 10"
            // gets Key1 plus 9 (Key0).
            for(int i = 1; i <= 10; ++i)
                Mappings.Add(new ActionMapping("SwitchWeapon " + i,
                    (EInput)((int)EInput.Key1 + (i - 1)), EKeyModifiers.None, EInputType.Pressed));

            Mappings.Add(new ActionMapping("ToggleScoreBoard", EInput.KeyF1, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ShowChatForm", EInput.KeyF2, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ToggleDebugInfo", EInput.KeyF3, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ToggleHUD", EInput.KeyF4, EKeyModifiers.None, EInputType.Pressed));
            Mappings.Add(new ActionMapping("ToggleReady", EInput.KeyF5, EKeyModifiers.None, EInputType.Pressed));
            
            Mappings.Add(new ActionMapping("SaveScreenShot", EInput.KeyF9, EKeyModifiers.None, EInputType.Pressed));

            return Mappings.ToArray();
        }


        /// <summary>
        /// Passed to RemoveWhere in the name and key unbind commands and called directly by
        /// UnbindAxis(int); it logs the mapping it is given.
        /// </summary>
        private void OnAxisMappingRemoved(AxisMapping InMapping)
        {
            Core.Log.Default.WriteLine($"Removed AxisMapping: {InMapping}");
        }

        private void OnActionMappingRemoved(ActionMapping InMapping)
        {
            Core.Log.Default.WriteLine($"Removed ActionMapping: {InMapping}");
        }


    #region EXEC
        /// <summary>
        /// Flips the windowed flag in config; returns false only when no config exists.
        /// </summary>
        [ExecMethod]
        bool ToggleFullScreen()
        {
            if(SharedCore.Config == null)
                return false;
            SharedCore.Config.Windowed = !SharedCore.Config.Windowed;
            return true;
        }

        /// <summary>
        /// Creates and shows the console form while the static reference is null; otherwise it
        /// closes the referenced form.
        /// </summary>
        [ExecMethod]
        bool ToggleConsole()
        {
            if(ConsoleForm == null)
            {
                ConsoleForm = Core.ObjectManager.CreateInstance<ConsoleForm>(GameCore.Desktop);
                ConsoleForm.Show();
            }
            else
                ConsoleForm.Close();
            return true;
        }

        /// <summary>
        /// Returns false only when there is no config. A failed capture inside the try shows a
        /// message form instead and still returns true.
        /// </summary>
        [ExecMethod]
        bool SaveScreenShot()
        {
            if(SharedCore.Config == null)
                return false;
            // The directory is created outside the try, so a failure here is not caught by the
            // message-form handler.
            if(!Directory.Exists(SharedCore.Config.ScreenShotDirectory))
                Directory.CreateDirectory(SharedCore.Config.ScreenShotDirectory);
            try
            {
                // The mask is formatted with the current time and appended directly to the
                // directory string, so that string needs its own trailing separator.
                string FilePath = SharedCore.Config.ScreenShotDirectory
                    + string.Format(SharedCore.Config.ScreenShotMask, DateTime.Now) + ".png";
                GameCore.Instance.Graphics.SaveScreenShot(FilePath);
                NoticeForm.Create<ScreenShotForm>(GameCore.Desktop);
            }
            catch
            {
                Core.ObjectManager.CreateInstance<MessageForm>(GameCore.Desktop,
                    SharedCore.Language.ScreenShotFailed).Show();
            }
            
            return true;
        }

        /// <summary>
        /// Exit and Quit both call GameCore.Instance.Exit and always return true.
        /// </summary>
        [ExecMethod]
        bool Exit()
        {
            GameCore.Instance.Exit();
            return true;
        }

        [ExecMethod]
        bool Quit()
        {
            GameCore.Instance.Exit();
            return true;
        }


        /// <summary>
        /// Searches backwards from the last form and returns the first form flagged EscapeClose;
        /// entries that are not CubyForms are skipped.
        /// </summary>
        private static CubyForm GetNextEscapeCloseForm()
        {
            for(int i = GameCore.Desktop.Forms.Count - 1; i >= 0; --i)
            {
                CubyForm Form = GameCore.Desktop.Forms[i] as CubyForm;
                if(Form != null && Form.EscapeClose)
                    return Form;
            }
            return null;
        }

        /// <summary>
        /// The two-argument form binds with scale 1.0.
        /// </summary>
        [ExecMethod]
        bool BindAxis(string InName, EInput InKey)
        {
            return BindAxis(InName, InKey, 1.0f);
        }

        /// <summary>
        /// Appends a new mapping even when the name or key is already bound, so duplicates build up
        /// and are all polled; the updated object is then written back through the config manager.
        /// </summary>
        [ExecMethod]
        bool BindAxis(string InName, EInput InKey, float InScale)
        {
            var Mappings = new List<AxisMapping>(AxisMappings);

            var Mapping = new AxisMapping(InName, InKey, InScale);
            Mappings.Add(Mapping);

            AxisMappings = Mappings.ToArray();
            Core.Log.Default.WriteLine($"Bound Axis: {Mapping}");
            SharedCore.ConfigManager.WriteObject(this);
            return true;
        }

        /// <summary>
        /// These shorter overloads fill in no modifiers and a Pressed trigger.
        /// </summary>
        [ExecMethod]
        bool BindAction(string InName, EInput InKey)
        {
            return BindAction(InName, InKey, EKeyModifiers.None, EInputType.Pressed);
        }

        [ExecMethod]
        bool BindAction(string InName, EInput InKey, EKeyModifiers InModifiers)
        {
            return BindAction(InName, InKey, InModifiers, EInputType.Pressed);
        }

        [ExecMethod]
        bool BindAction(string InName, EInput InKey, EInputType InType)
        {
            return BindAction(InName, InKey, EKeyModifiers.None, InType);
        }

        /// <summary>
        /// Copies the array, appends, swaps in the new array and saves; like BindAxis, it never
        /// checks for an identical existing binding.
        /// </summary>
        [ExecMethod]
        bool BindAction(string InName, EInput InKey, EKeyModifiers InModifiers, EInputType InType)
        {
            var Mappings = new List<ActionMapping>(ActionMappings);

            var Mapping = new ActionMapping(InName, InKey, InModifiers, InType);
            Mappings.Add(Mapping);

            ActionMappings = Mappings.ToArray();
            Core.Log.Default.WriteLine($"Bound Action: {Mapping}");
            SharedCore.ConfigManager.WriteObject(this);
            return true;
        }

        /// <summary>
        /// Indices match the ListBinds output. An out-of-range index logs a message and still
        /// returns true, leaving the mappings and config untouched.
        /// </summary>
        [ExecMethod]
        bool UnbindAxis(int InIndex)
        {
            if(InIndex < 0 || InIndex >= AxisMappings.Length)
            {
                Core.Log.Default.WriteLine("Invalid Index!");
                return true;
            }

            AxisMapping Mapping = AxisMappings[InIndex];
            OnAxisMappingRemoved(Mapping);

            var Mappings = new List<AxisMapping>(AxisMappings);
            Mappings.RemoveAt(InIndex);

            AxisMappings = Mappings.ToArray();
            SharedCore.ConfigManager.WriteObject(this);
            return true;
        }

        /// <summary>
        /// Removes every mapping whose name matches ignoring case; config is written only when the
        /// count RemoveWhere returns is above zero.
        /// </summary>
        [ExecMethod]
        bool UnbindAxis(string InName)
        {
            var Mappings = new List<AxisMapping>(AxisMappings);
            if(Mappings.RemoveWhere(X => string.Compare(X.Name, InName, true) == 0,
                OnAxisMappingRemoved) > 0)
            {
                AxisMappings = Mappings.ToArray();
                SharedCore.ConfigManager.WriteObject(this);
            }
            return true;
        }

        /// <summary>
        /// The same index rules as UnbindAxis(int), applied to the action array.
        /// </summary>
        [ExecMethod]
        bool UnbindAction(int InIndex)
        {
            if(InIndex < 0 || InIndex >= ActionMappings.Length)
            {
                Core.Log.Default.WriteLine("Invalid Index!");
                return true;
            }

            ActionMapping Mapping = ActionMappings[InIndex];
            OnActionMappingRemoved(Mapping);

            var Mappings = new List<ActionMapping>(ActionMappings);
            Mappings.RemoveAt(InIndex);

            ActionMappings = Mappings.ToArray();
            SharedCore.ConfigManager.WriteObject(this);
            return true;
        }

        /// <summary>
        /// Case-insensitive removal by name, mirroring UnbindAxis(string).
        /// </summary>
        [ExecMethod]
        bool UnbindAction(string InName)
        {
            var Mappings = new List<ActionMapping>(ActionMappings);
            if(Mappings.RemoveWhere(X => string.Compare(X.Name, InName, true) == 0,
                OnActionMappingRemoved) > 0)
            {
                ActionMappings = Mappings.ToArray();
                SharedCore.ConfigManager.WriteObject(this);
            }
            return true;
        }

        /// <summary>
        /// Removes a key from both arrays. The two removal counts are summed, so a match in either
        /// list rewrites both arrays and saves once.
        /// </summary>
        [ExecMethod]
        bool UnbindKey(EInput InKey)
        {
            var AxisMappingList = new List<AxisMapping>(AxisMappings);
            var ActionMappingList = new List<ActionMapping>(ActionMappings);

            Core.Log.Default.WriteLine($"Unbinding Key: {InKey}");

            if(AxisMappingList.RemoveWhere(X => X.Input == InKey, OnAxisMappingRemoved)
                + ActionMappingList.RemoveWhere(X => X.Input == InKey, OnActionMappingRemoved) > 0)
            {
                AxisMappings = AxisMappingList.ToArray();
                ActionMappings = ActionMappingList.ToArray();
                SharedCore.ConfigManager.WriteObject(this);
            }
            return true;
        }

        /// <summary>
        /// Prints every mapping with its index, which is the index UnbindAxis and UnbindAction
        /// take.
        /// </summary>
        [ExecMethod]
        bool ListBinds()
        {
            for(int i = 0; i < AxisMappings.Length; ++i)
                Core.Log.Default.WriteLine($"[{i}] AxisMapping: {AxisMappings[i]}");
            for(int i = 0; i < ActionMappings.Length; ++i)
                Core.Log.Default.WriteLine($"[{i}] ActionMapping: {ActionMappings[i]}");
            return true;
        }

        /// <summary>
        /// Filters by key but prints each mapping's position in the full array, so the numbers stay
        /// valid for the index-based unbind commands.
        /// </summary>
        [ExecMethod]
        bool ListBinds(EInput InKey)
        {
            var AxisKeys = AxisMappings.Where(X => X.Input == InKey);
            var ActionKeys = ActionMappings.Where(X => X.Input == InKey);

            foreach(var Mapping in AxisKeys)
                Core.Log.Default.WriteLine($"[{Array.IndexOf(AxisMappings, Mapping)}] AxisMapping: {Mapping}");
            foreach(var Mapping in ActionKeys)
                Core.Log.Default.WriteLine($"[{Array.IndexOf(ActionMappings, Mapping)}] ActionMapping: {Mapping}");

            return true;
        }
        #endregion

    #region NETDEBUGEXEC
        /// <summary>
        /// Logs each replicator with its ID, adding the owner and channel handle only when present.
        /// </summary>
        [ExecMethod]
        bool LogReplicators()
        {
            foreach(Replicator Rep in SharedCore.RepManager.Replicators)
            {
                string Str = $"{Rep} | ID: {Rep.Id}";
                if(Rep.Owner != null)
                    Str += $" | Owner: {Rep.Owner}";
                NetObject NetObj = Rep as NetObject;
                if(NetObj != null && NetObj.ChannelHandle != null)
                    Str += $" | Channel: {NetObj.ChannelHandle.Handle}";
                Core.Log.Default.WriteLine(Str);
            }

            return true;
        }

        /// <summary>
        /// Does nothing and returns true when there is no net controller; otherwise it logs each
        /// connection, then each of its channels with its key and sequence-init state.
        /// </summary>
        [ExecMethod]
        bool LogNetChannels()
        {
            if(SharedCore.RepManager.NetController == null)
                return true;

            foreach(NetConnection Con in SharedCore.RepManager.NetController.Connections)
            {
                Core.Log.Default.WriteLine($"Connection: {Con.RemoteEP}, Status: {Con.Status}, Channels: {Con.Channels.Count}");
                foreach(var Ch in Con.Channels)
                {
                    var Channel = Ch.Value;
                    Core.Log.Default.WriteLine($"Channel: {Channel.Name} / ID: {Ch.Key} / Initialized: {Channel.IsSeqInit}");
                }
            }

            return true;
        }

        [ExecMethod]
        bool ToggleNet()
        {
            // Returns the new DebugStop value, so the command returns true when DebugStop becomes
            // set and false when it is cleared.
            return SharedCore.RepManager.DebugStop = !SharedCore.RepManager.DebugStop;
        }
#endregion
    }
}
