/*
 * Ties one field or property of an object, reached through reflection helpers, to its
 * SettingAttribute, and writes values read from editor controls back into it.
 */
using System;
using System.Reflection;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    public class ConfigEntry
    {
        public MemberInfo Member
        {
            get;
            private set;
        }

        public SettingAttribute Setting
        {
            get;
            private set;
        }

        public object Object
        {
            get;
            private set;
        }

        /// <summary>
        /// With a null Member, Type and Value both return null and setting Value does nothing.
        /// </summary>
        public Type Type => Member?.GetVariableType();

        public object Value
        {
            get
            {
                return Member?.GetVariableValue(Object);
            }
            set
            {
                Member?.SetVariableValue(Object, value);
            }
        }

        public ConfigEntry(MemberInfo InInfo, SettingAttribute InSetting, object InObject)
        {
            Member = InInfo;
            Setting = InSetting;
            Object = InObject;
        }

        /// <summary>
        /// Writes to the given object, not the bound Object, and throws when that object is null.
        /// </summary>
        public void SetValue(object InObject, object InValue)
        {
            if (InObject == null)
            {
                throw new ArgumentNullException("InObject");
            }

            Member?.SetVariableValue(InObject, InValue);
        }

        /// <summary>
        /// Falls back to the first child so that a control wrapped in a panel, as ConfigCheckBox
        /// is, can still be found; returns null when none implements IConfigControl.
        /// </summary>
        public object GetControlValue(Control InControl)
        {
            if (InControl is IConfigControl IConfigControl)
            {
                return IConfigControl.GetConfigValue(this);
            }

            if (InControl.Controls.Count > 0)
            {
                return GetControlValue(InControl.Controls[0]);
            }

            return null;
        }

        public void SetConfigValue(object InValue)
        {
            if (InValue == null || Type == null)
                return;

            // Float and double members come back from sliders as whole hundredths: 150 becomes
            // 1.5f. The cast throws unless InValue is a boxed int.
            if (Type == typeof(float) || Type == typeof(double))
            {
                InValue = (int)InValue / 100.0f;
            }

            Value = InValue;
        }
    }
}
