/*
 * Selectable hash sizes: four SHA variants, plus FOLD32 and FOLD16.
 */
namespace ZenvoRix.InstallKey.Common
{
    public enum EnumHashSize
    {
        SHA1, SHA256, SHA384, SHA512, FOLD32, FOLD16
    }
}
