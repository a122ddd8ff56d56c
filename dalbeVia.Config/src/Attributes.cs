using System;
using dalbeVia.Core;

namespace dalbeVia.Config;

/// <summary>
/// Marks a field or property for storage; a manager handles only one concrete subclass, set by its
/// type argument.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public abstract class ConfigVariableBase : Attribute
{
    #region Fields

    /// <summary>
    /// Name of the group in a config document.
    /// Used for separating groups of configs.
    /// </summary>
    public string Group;

    #endregion // Fields
}

/// <summary>
/// Marker used with a manager whose type argument is ConfigVariable.
/// </summary>
public class ConfigVariable : ConfigVariableBase
{
    #region Constructors and Destructor

    public ConfigVariable() { }

    #endregion // Constructors and Destructors
}

/// <summary>
/// Separate marker so a second manager can keep these members in their own documents.
/// </summary>
public class LocalizationVariable : ConfigVariableBase
{
    #region Constructors and Destructor

    public LocalizationVariable() { }
    #endregion // Constructors and Destructor
}
