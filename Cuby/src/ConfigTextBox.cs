/*
 * A text box editor for a config entry, whose MaxLength is the setting's Max and whose text is
 * converted to the entry's type on read.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class ConfigTextBox : TextBox, IConfigControl
    {
        public static Control Create(ConfigEntry InEntry)
        {
            return new ConfigTextBox
            {
                Text = InEntry.Value.ToString(),
                MaxLength = InEntry.Setting.Max
            };
        }

        public virtual object GetConfigValue(ConfigEntry InEntry)
        {
            return this.Text.ToNumber(InEntry.Type);
        }
    }
}
