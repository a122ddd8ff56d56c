/*
 * Reflection helpers for types: listing read-write properties plus fields, finding a property or
 * field by name, counting inheritance depth, and converting text through the type's TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace dalbeVia.Core
{
    public static class Core_TypeExtensions
    {
        /// <summary>
        /// Properties come first, and only those that can be both read and written; fields are
        /// added as InFieldFlags returns them.
        /// </summary>
        public static MemberInfo[] GetVariables(this Type InType, BindingFlags InPropertyFlags, BindingFlags InFieldFlags)
        {
            PropertyInfo[] InProperties = InType.GetProperties(InPropertyFlags);

            List<MemberInfo> Infos = new List<MemberInfo>();
            foreach (PropertyInfo InProperty in InProperties)
            {
                if (InProperty.CanRead && InProperty.CanWrite)
                {
                    Infos.Add(InProperty);
                }
            }
            Infos.AddRange(InType.GetFields(InFieldFlags));

            return Infos.ToArray();
        }
        public static MemberInfo GetVariable(this Type InType, string InName)
        {
            // A public property wins over a public field of the same name; null is returned if
            // neither exists.
            MemberInfo InInfo = InType.GetProperty(InName);
            if (InInfo == null)
            {
                InInfo = InType.GetField(InName);
            }
            return InInfo;
        }
        /// <summary>
        /// Counts base types up to object: object gives 0, a class deriving directly from object 1,
        /// and int 2 through ValueType.
        /// </summary>
        public static int GetSubLevel(this Type InType)
        {
            int InLevel = 0;
            while (InType.BaseType != null)
            {
                InType = InType.BaseType;
                InLevel++;
            }
            return InLevel;
        }
        /// <summary>
        /// IsValid gates the conversion, so text the converter rejects gives false and a null
        /// result instead of an exception.
        /// </summary>
        public static bool TryConvert(this Type InType, string InText, out object OutResult)
        {
            TypeConverter InConverter = TypeDescriptor.GetConverter(InType);
            if (!InConverter.IsValid(InText))
            {
                OutResult = null;
                return false;
            }
            OutResult = InConverter.ConvertFromInvariantString(InText);
            return true;
        }
    }
}
