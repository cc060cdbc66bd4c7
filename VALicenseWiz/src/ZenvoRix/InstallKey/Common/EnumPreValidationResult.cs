/*
 * Pre-validation outcome returned by IPreValidate.PreValidate: Continue or Fail.
 */
namespace ZenvoRix.InstallKey.Common
{    
    public enum EnumPreValidationResult
    {
        Continue,
        Fail
    }

}
