/*
 * Hook given keyset name, sure key, pkUsageValidation and property bag; it returns nothing.
 */
using System.Collections.Generic;

namespace ZenvoRix.InstallKey.Common
{
    public interface IPostValidate
    {
        void PostValidate(string keysetName, string sureKey, int pkUsageValidation, IDictionary<string, object> propertyBag);
    }
}
