/*
 * Class attribute whose DocumentName selects the config document for that class.
 */
using System;
using dalbeVia.Core;

namespace dalbeVia.Config;

[AttributeUsage(AttributeTargets.Class)]
public class ConfigClassSettings : Attribute
{
    #region Fields

    public string DocumentName;

    #endregion
}
