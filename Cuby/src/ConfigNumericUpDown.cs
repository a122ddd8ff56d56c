/*
 * A numeric up-down editor for a config entry, limited to the setting's Min and Max, with two
 * decimals for float or double members and none otherwise.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class ConfigNumericUpDown : NumericUpDown, IConfigControl
    {
        public static Control Create(ConfigEntry InEntry)
        {
            var VarType = InEntry.Member.GetVariableType();

            // A value that cannot be parsed leaves Value at 0, and the clamp then moves it into
            // range, so with Min 5 it becomes 5.
            decimal.TryParse(InEntry.Value.ToString(), out var Value);
            Value = MathHelper.Clamp<decimal>(Value, InEntry.Setting.Min, InEntry.Setting.Max);

            return new ConfigNumericUpDown()
            {
                DecimalPlaces = VarType == typeof(float) || VarType == typeof(double) ? 2 : 0,
                Minimum = InEntry.Setting.Min,
                Maximum = InEntry.Setting.Max,
                Value = Value
            };
        }

        public virtual object GetConfigValue(ConfigEntry InEntry)
        {
            // The displayed text is converted to the member's type.
            return this.Text.ToNumber(InEntry.Type);
        }
    }
}
