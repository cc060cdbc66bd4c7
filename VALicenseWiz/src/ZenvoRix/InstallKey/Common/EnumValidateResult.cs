/*
 * Validation outcomes starting at Ok = 1, so the default zero matches none.
 */
namespace ZenvoRix.InstallKey.Common
{
    public enum EnumValidateResult
    {
        Ok = 1,
        Violation,
        InvalidKey,
        Revoked,
        PreValidateFailure
    }
}
