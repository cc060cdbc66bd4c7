/*
 * Surety property value types; only String, numbered 1, is defined.
 */
using System;

namespace ZenvoRix.InstallKey.Common
{
    public enum EnumSuretyPropertyType
    {
        String = 1
    }
}
