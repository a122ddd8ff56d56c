/*
 * Serves as the base form for the game's UI. The constructor calls the virtual Setup and then
 * SetupUI, so subclasses set flags in Setup and build controls in SetupUI, and IsSetup becomes
 * true only after both. Every such form raises the static opened and closed events. An overlay
 * form hides itself when the player hides overlays. A form centers the cursor when it is the only
 * one consuming input. On close, it tells PlayerInput not to unlock the cursor once no form
 * consumes input in a loaded world.
 */
using System;
using dalbeVia.Config;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class CubyForm : Form, ICubyConfigClass
    {
        protected const int SPACE = 4;
        protected const int CHECKBOX_WIDTH = 16;
        protected const int BUTTON_WIDTH = 192;
        protected const int SMALL_BUTTON_WIDTH = 128;
        protected const int BUTTON_HEIGHT = 32;
        protected const int TEXTBOX_HEIGHT = 24;
        protected const int OTHER_HEIGHT = 20;
        
        protected Language Lang;

        public static event EventHandler CubyFormOpened;
        public static event EventHandler CubyFormClosed;

        public virtual bool IsTyping
        {
            // Reports typing whenever the focused control is a TextBox.
            get { return ActiveControl != null && ActiveControl is TextBox; }
        }

        public bool ConsumesInput { get; protected set; }
        public bool EscapeClose { get; protected set; }
        public bool IsCenteringCursor { get; protected set; }
        public bool IsOverlay { get; protected set; }

        protected bool IsSetup { get; private set; }

        public CubyForm(Desktop InDesktop) : base(InDesktop)
        {
            // These virtual calls run before any derived constructor body, so fields that
            // subclasses assign in their constructors are still unset inside Setup and SetupUI.
            Setup();
            SetupUI();

            IsSetup = true;
        }

        public virtual void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
        {
            SharedCore.SetConfigDefaults(this, InManager);
        }

        public virtual void SetConfigDefaults()
        {
        }

        public virtual void SetLanguageDefaults()
        {
        }

        protected override void OnShown(EventArgs InArgs)
        {
            base.OnShown(InArgs);

            CubyFormOpened?.Invoke(this, EventArgs.Empty);
            
            // An overlay is hidden right after the opened event fires, and cursor centering is
            // skipped for it.
            if (IsOverlay == true && GameCore.Player.HideOverlays == true)
            {
                Hide();
                return;
            }

            if (IsCenteringCursor == true && PlayerInput.GetNumConsumingForms() == 1)
            {
                GameCore.Instance.Window.CenterCursor();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs InArgs)
        {
            base.OnFormClosed(InArgs);

            CubyFormClosed?.Invoke(this, EventArgs.Empty);
            
            // Leaves the cursor alone when no world is loaded or when another form still consumes
            // input.
            if (SharedCore.World == null || SharedCore.World.IsLoaded == false || PlayerInput.IsInputConsumedByForms() == true)
            {
                return;
            }

            PlayerInput.Instance.SetShouldUnlockCursor(false);
        }

        protected virtual void Setup()
        {
            Lang = SharedCore.Language;

            // Defaults for every form; subclasses override them after calling base.Setup.
            ConsumesInput = true;
            EscapeClose = true;
            IsCenteringCursor = true;
        }

        protected virtual void SetupUI()
        {
        }
    }
}
