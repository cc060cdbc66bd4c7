/*
 * Hook given keyset name, sure key, install Guid and property bag that returns Continue or Fail.
 */
using System;
using System.Collections.Generic;

namespace ZenvoRix.InstallKey.Common
{
    public interface IPreValidate
    {
        EnumPreValidationResult PreValidate(string keysetName, string sureKey, System.Guid installGuid, IDictionary<string, object> propertyBag);
    }
}
