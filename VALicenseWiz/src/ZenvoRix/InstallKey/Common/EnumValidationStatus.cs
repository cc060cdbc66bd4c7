/*
 * Validation status where None is 0 and the default, and Ok is 1.
 */
namespace ZenvoRix.InstallKey.Common
{
    public enum EnumValidationStatus
    {
        None = 0,
        Ok
    }
}
