/*
 * Describes one action key binding: the action name, the trigger input, the modifier keys and
 * whether a press, a release or both fire it.
 */
using System;

namespace Cuby
{
    public class ActionMapping
        : InputMapping
    {
        [dalbeVia.Config.ConfigVariable]
        public dalbeVia.Core.EKeyModifiers Modifiers { get; protected set; }

        [dalbeVia.Config.ConfigVariable]
        public EInputType Type { get; protected set; }

        public ActionMapping(string InName, dalbeVia.Core.EInput InKey, dalbeVia.Core.EKeyModifiers InModifiers, EInputType InType)
            : base(InName, InKey)
        {
            Modifiers = InModifiers;
            Type = InType;
        }

        public override string ToString()
        {
            // Modifiers are left out when None, e.g. "Alt+KeyReturn => ToggleFullScreen (Pressed)"
            // versus "KeyReturn => Talk (Pressed)".
            string ModStr = Modifiers != dalbeVia.Core.EKeyModifiers.None ? $"{Modifiers}+" : string.Empty;
            return $"{ModStr}{Input} => {Name} ({Type})";
        }
    }
}
