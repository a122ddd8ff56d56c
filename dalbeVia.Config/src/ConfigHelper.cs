/*
 * Holds the default "Configs/" folder, the IConfigClass type used in registration checks, and two
 * reflection helpers for config members.
 */
using System;
using System.Reflection;
using dalbeVia.Core;

namespace dalbeVia.Config;

public static class ConfigHelper
{
    #region Properties and Fields

    public const string DEFAULT_CONFIG_DIR = "Configs/";
    public static readonly Type InterfaceType = typeof(IConfigClass);

    #endregion // Properties and Fields


    #region Methods

    public static Type GetReflectedType(Type InVarType)
    {
        return InVarType.IsArray ? InVarType.GetElementType() : InVarType;
    }

    /// <summary>
    /// Checks if a variable is a <see cref="IConfigClass"/>.
    /// </summary>
    public static bool IsValidConfigType(MemberInfo InMemberInfo)
    {
        Type variableType = InMemberInfo.GetVariableType();
        // Returns true only when the member's type does not implement IConfigClass; members that
        // pass are kept as config variables.
        return !InterfaceType.IsAssignableFrom(variableType);
    }

    #endregion // Methods
}
