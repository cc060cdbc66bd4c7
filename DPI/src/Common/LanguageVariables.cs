/*
 * Holds string keys for localized text, each value spelled exactly like its constant's name, so
 * renaming a constant does not change the key it looks up.
 */
namespace SOLRELIO.Common
{
    /// <summary>
    /// Constant class for FDA Language variables referenced throughout DTM, when there is a need to do some custom action for the particular variable/s
    /// </summary>
    public static class LanguageVariables
    {
        /// <summary>
        /// These two are bare prefixes rather than full keys; every other constant in this class
        /// begins with the first one.
        /// </summary>
        public const string res_ = "res_";
        public const string dnt_ = "dnt_";
        public const string res_ServiceIsNotRunning = "res_ServiceIsNotRunning";
        public const string res_FailedToSaveData = "res_FailedToSaveData";
        /// <summary>
        /// Keys for page sizes and output document types.
        /// </summary>
        public const string res_Letter = "res_Letter";
        public const string res_A4 = "res_A4";
        public const string res_PDF = "res_PDF";
        public const string res_WordDocument = "res_WordDocument";
        /// <summary>
        /// Keys for communication mode names, several of which share names with members of the
        /// Modes enumeration.
        /// </summary>
        public const string res_ModbusMaster = "res_ModbusMaster";
        public const string res_XTERS232 = "res_XTERS232";
        public const string res_ModbusTCP = "res_ModbusTCP";
        public const string res_RDMSlave = "res_RDMSlave";
        public const string res_Bluetooth = "res_Bluetooth";
        public const string res_None = "res_None";
        public const string res_Even = "res_Even";
        public const string res_Odd = "res_Odd";
        public const string res_SaveChangesWarning = "res_SaveChangesWarning";
        public const string res_ApplicationTitle = "res_ApplicationTitle";
        public const string res_TransmitterWriteFailedOnClose = "res_TransmitterWriteFailedOnClose";
        public const string res_RTSACP = "res_RTSACP";
        /// <summary>
        /// Message keys about whether a communication setting exists, as the three names state.
        /// </summary>
        public const string res_CommunicationSettingExist = "res_CommunicationSettingExist";
        public const string res_CommunicationSettingNotExist = "res_CommunicationSettingNotExist";
        public const string res_CommunicationSettingNotDeleteExist = "res_CommunicationSettingNotDeleteExist";
    }
}
