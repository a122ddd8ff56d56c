/*
 * A slider editor for a config entry, in which float values are kept as integer hundredths.
 */
using dalbeVia;
using dalbeVia.Forms;

namespace Cuby
{
    public class ConfigSlider : Slider, IConfigControl
    {
        public static Control Create(ConfigEntry InEntry)
        {
            var ConfigValue = InEntry.Value;
            bool ValueIsFloat = InEntry.Type == typeof(float);

            ConfigSlider Slider = new ConfigSlider
            {
                Minimum = InEntry.Setting.Min,
                Maximum = InEntry.Setting.Max,
                Value = ValueIsFloat ? (int)((float)ConfigValue * 100.0f) : (int)ConfigValue
            };

            if (ValueIsFloat)
            {
                Slider.Scroll += ((Sender, Args) =>
                {
                    // Shows the real value, so position 75 is displayed as "0.75".
                    Args.ValueText = (Args.NewValue / 100.0f).ToString("0.00");
                });
            }

            return Slider;
        }

        public virtual object GetConfigValue(ConfigEntry InEntry)
        {
            // Returns the raw integer; ConfigEntry.SetConfigValue divides it by 100 for float
            // members.
            return Value;
        }
    }
}
