namespace dalbeVia.Core
{
    /// <summary>
    /// Every key, mouse button and mouse axis a window reports. The platform key enums of the
    /// graphics part are mapped onto these values by member name (EnumMapper), so each input has
    /// exactly one name here. Mouse buttons are single bits so that they combine into a button set.
    /// Key1 to Key9 and Key0 are consecutive, in the order of the keyboard row.
    /// </summary>
    public enum EInput : int
    {
        None = 0,
        Invalid = 1,

        KeyA = 10, KeyB, KeyC, KeyD, KeyE, KeyF, KeyG, KeyH, KeyI, KeyJ, KeyK, KeyL, KeyM,
        KeyN, KeyO, KeyP, KeyQ, KeyR, KeyS, KeyT, KeyU, KeyV, KeyW, KeyX, KeyY, KeyZ,

        Key1 = 40, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9, Key0,

        KeyF1 = 60, KeyF2, KeyF3, KeyF4, KeyF5, KeyF6, KeyF7, KeyF8, KeyF9, KeyF10, KeyF11, KeyF12,

        KeyEscape = 80, KeyReturn, KeyTab, KeySpace, KeyBack, KeyDelete, KeyInsert, KeyHome, KeyEnd,
        KeyPageUp, KeyPageDown, KeyLeft, KeyRight, KeyUp, KeyDown,
        KeyLShift, KeyRShift, KeyLControl, KeyRControl, KeyLAlt, KeyRAlt, KeyLWindows, KeyRWindows, KeyApps,
        KeyCapsLock, KeyNumLock, KeyScrollLock, KeyPrintScreen, KeyPause,
        KeyTilde, KeyMinus, KeyEquals, KeyLBracket, KeyRBracket, KeyBackslash, KeySemicolon, KeyApostrophe,
        KeyComma, KeyPeriod, KeySlash,

        KeyNumPad0 = 140, KeyNumPad1, KeyNumPad2, KeyNumPad3, KeyNumPad4, KeyNumPad5, KeyNumPad6, KeyNumPad7,
        KeyNumPad8, KeyNumPad9, KeyNumPadAdd, KeyNumPadSubtract, KeyNumPadMultiply, KeyNumPadDivide,
        KeyNumPadDecimal, KeyNumPadEnter,

        MouseMoveX = 200, MouseMoveY, MouseWheel, MouseWheelUp, MouseWheelDown,

        MouseLButton = 1 << 16,
        MouseRButton = 1 << 17,
        MouseMButton = 1 << 18,
        MouseXButton1 = 1 << 19,
        MouseXButton2 = 1 << 20,
        AnyClick = MouseLButton | MouseRButton | MouseMButton | MouseXButton1 | MouseXButton2,
    }
}
