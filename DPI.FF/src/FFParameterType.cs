/*
 * Names fieldbus object kinds with explicit codes 2 to 10; the default value 0 matches no member.
 */
namespace SOLRELIO.FF
{
    public enum FFParameterType
    {
        ODT_ARRAY = 8,
        ODT_DOMAIN = 2,
        ODT_EVENT = 4,
        ODT_PI = 3,
        ODT_RECORD = 9,
        ODT_SIMPLETYPE = 5,
        ODT_SIMPLEVAR = 7,
        ODT_STRUCTTYPE = 6,
        ODT_VARLIST = 10
    }
}
