/*
 * A named string setting. The default constructor starts both parts as empty strings, which the
 * ServerInfo reader relies on before filling them from the buffer.
 */
using System;

namespace Cuby
{
    public class SettingInfo
    {
        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public SettingInfo()
        {
            Name = string.Empty;
            Value = string.Empty;
        }

        public SettingInfo(string InName, string InValue)
        {
            // Nulls are rejected so Name and Value never start out null through this constructor.
            if (InName == null) throw new ArgumentNullException(nameof(InName));
            if (InValue == null) throw new ArgumentNullException(nameof(InValue));

            Name = InName;
            Value = InValue;
        }
    }
}
