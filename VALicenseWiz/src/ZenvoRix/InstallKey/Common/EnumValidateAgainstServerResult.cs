/*
 * Outcome of server validation; None is 0, the default, and the other seven name results.
 */
namespace ZenvoRix.InstallKey.Common
{
    public enum EnumValidateAgainstServerResult
    {
        None,
        Ok,
        Violation,
        InvalidKey,
        Revoked,
        Failed,
        NotEnoughIdentifiers,
        PreValidateFailure
    }
}
