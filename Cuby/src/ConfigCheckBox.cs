/*
 * An editor for a boolean config entry. Create wraps a 16×16 check box in a panel, and
 * ConfigEntry.GetControlValue reaches it through the panel's first child.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class ConfigCheckBox : CheckBox, IConfigControl
    {
        public static Control Create(ConfigEntry InEntry)
        {
            Panel CBPanel = new Panel();
            // The unboxing cast throws if the entry's value is not a bool. The vertical position
            // uses the height of the new panel at this moment.
            ConfigCheckBox CheckBox = new ConfigCheckBox()
            {
                Anchor = EAnchorStyles.Left,
                Location = new Point(0, CBPanel.ClientSize.Height / 2 - 8),
                Size = new Size(16, 16),
                Checked = (bool)InEntry.Value
            };
            
            CBPanel.Controls.Add(CheckBox);
            
            return CBPanel;
        }

        public virtual object GetConfigValue(ConfigEntry InEntry)
        {
            return Checked;
        }
    }
}
