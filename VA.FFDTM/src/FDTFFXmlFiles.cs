/*
 * Exposes three request-name string constants, each equal to its own field name.
 */
namespace SOLRELIO.FFDTM
{
    public class FDTFFXmlFiles
    {
        public const string GetReadRequest = "GetReadRequest";
        public const string GetWriteRequest = "GetWriteRequest";
        public const string GetFmsODRequest = "GetFmsODRequest";
    }
}
