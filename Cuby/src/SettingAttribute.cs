/*
 * Attribute for config properties that carries the settings tab, a control kind and numeric
 * bounds; it also maps each config entry to a settings control. An explicit control kind wins;
 * otherwise the kind is chosen from the entry's value type, and the matching control's Create
 * method builds the control from the entry.
 */
using System;
using dalbeVia;
using dalbeVia.Forms;

namespace Cuby
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingAttribute : Attribute
    {
        public ESettingTab Tab;
        public ESettingControlType ControlType;
        public int Min;
        public int Max;

        /// <summary>
        /// Without arguments, Min stays 0, Max is int.MaxValue and the control kind is left as
        /// Default, so it is picked by type.
        /// </summary>
        public SettingAttribute()
        {
            ControlType = ESettingControlType.Default;
            Max = int.MaxValue;
        }

        /// <summary>
        /// Checks run in order. Anything that is not a string, float, bool or enum gets a
        /// NumericUpDown, such as GameConfig's ushort FPS or byte FOV; its float volumes get a
        /// Slider.
        /// </summary>
        public static ESettingControlType GetDefaultType(Type InType)
        {
            if (InType == typeof(string))
            {
                return ESettingControlType.TextBox;
            }

            if (InType == typeof(float))
            {
                return ESettingControlType.Slider;
            }

            if (InType == typeof(bool))
            {
                return ESettingControlType.CheckBox;
            }

            if (InType.IsEnum)
            {
                return ESettingControlType.ComboBox;
            }

            return ESettingControlType.NumericUpDown;
        }

        public static Control GetConfigControl(ConfigEntry InEntry)
        {
            ESettingControlType type;

            if (InEntry.Setting.ControlType != ESettingControlType.Default)
            {
                type = InEntry.Setting.ControlType;
            }
            else
            {
                type = GetDefaultType(InEntry.Type);
            }

            // Any control kind without a case here yields an empty Panel.
            switch (type)
            {
                case ESettingControlType.TextBox:
                    return ConfigTextBox.Create(InEntry);
                case ESettingControlType.NumericUpDown:
                    return ConfigNumericUpDown.Create(InEntry);
                case ESettingControlType.Slider:
                    return ConfigSlider.Create(InEntry);
                case ESettingControlType.CheckBox:
                    return ConfigCheckBox.Create(InEntry);
                default:
                    return new Panel();
            }
        }
    }
}
