/*
 * Pairs a reflected field or property with the config attribute that tagged it; the constructor
 * rejects null for either.
 */
using System;
using System.Reflection;
using dalbeVia.Core;

namespace dalbeVia.Config;

public class ConfigVariableInfo
{
    public MemberInfo MI;
    public ConfigVariableBase CVB;

    public ConfigVariableInfo(MemberInfo InMI, ConfigVariableBase InCVB)
    {
        if (InMI == null)
            throw new ArgumentNullException(nameof(InMI));

        if (InCVB == null)
            throw new ArgumentNullException(nameof(InCVB));

        MI = InMI;
        CVB = InCVB;
    }
}
