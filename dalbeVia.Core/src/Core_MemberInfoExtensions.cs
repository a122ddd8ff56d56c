/*
 * Treats properties and fields alike through MemberInfo: reading the member type, getting a value
 * and setting a value. A property is tried first, a field second, and any other member kind throws
 * InvalidOperationException.
 */
using System;
using System.Reflection;

namespace dalbeVia.Core
{
    public static class Core_MemberInfoExtensions
    {
        public static Type GetVariableType(this MemberInfo InMI)
        {
            PropertyInfo InInfo1 = InMI as PropertyInfo;
            if (InInfo1 != null)
            {
                return InInfo1.PropertyType;
            }

            FieldInfo InInfo2 = InMI as FieldInfo;
            if (InInfo2 != null)
            {
                return InInfo2.FieldType;
            }

            throw new InvalidOperationException();
        }
        /// <summary>
        /// InObject is the instance to read from; reflection expects null for a static member.
        /// </summary>
        public static object GetVariableValue(this MemberInfo InMI, object InObject)
        {
            PropertyInfo InInfo1 = InMI as PropertyInfo;
            if (InInfo1 != null)
            {
                return InInfo1.GetValue(InObject);
            }

            FieldInfo InInfo2 = InMI as FieldInfo;
            if (InInfo2 != null)
            {
                return InInfo2.GetValue(InObject);
            }

            throw new InvalidOperationException();
        }
        /// <summary>
        /// The value must be assignable to the member's type or reflection throws; a property
        /// without a setter cannot be written and throws ArgumentException.
        /// </summary>
        public static void SetVariableValue(this MemberInfo InMI, object InObject, object InValue)
        {
            PropertyInfo InInfo1 = InMI as PropertyInfo;
            if (InInfo1 != null)
            {
                InInfo1.SetValue(InObject, InValue);
                return;
            }

            FieldInfo InInfo2 = InMI as FieldInfo;
            if (InInfo2 != null)
            {
                InInfo2.SetValue(InObject, InValue);
                return;
            }

            throw new InvalidOperationException();
        }
    }
}
