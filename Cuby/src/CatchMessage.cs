/*
 * Localized broadcast message with a single case, Catcher, whose text comes from the localizable
 * CatcherText; CatchGame sends it with the new catcher's PlayerState at each round start.
 */
using dalbeVia.Config;
using dalbeVia.Net;

namespace Cuby
{
    public class CatchMessage : LocalizedMessage
    {
        public enum ID
        {
            Catcher
        }

        [LocalizationVariable]
        private string CatcherText;

        public override void SetLanguageDefaults()
        {
            base.SetLanguageDefaults();

            // Defaults to empty until localization data provides the text.
            CatcherText = string.Empty;
        }

        protected override string GetText(int InSwitch, PlayerState InPS1, PlayerState InPS2, System.Type InExtraType, NetBuffer InExtraData)
        {
            if (InSwitch == (int)ID.Catcher)
            {
                return CatcherText;
            }

            // Any other switch value falls back to the base message texts.
            return base.GetText(InSwitch, InPS1, InPS2, InExtraType, InExtraData);
        }
    }
}
