using System.Collections.Generic;

using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Configuration of one HART command: its number, frame form, transactions (children with
    /// Request, Reply and ExtensionReply parameters) and the meaning of its response codes.
    /// </summary>
    public class HartCommandDefinition : CommandDefinition
    {
        /// <summary>
        /// The dictionary is created with the object and only cleared by Dispose, never replaced,
        /// so CommandStatus never returns null.
        /// </summary>
        private Dictionary<uint, ErrorDefinition> _CommandStatus = new Dictionary<uint, ErrorDefinition>();

        /// <summary>
        /// HART command number.
        /// </summary>
        [ConfigXMLField("number")]
        public int Number { get; set; }

        /// <summary>
        /// "Long" for the 5-byte unique address; any other value or none gives the short frame.
        /// </summary>
        [ConfigXMLField("frameType")]
        public string FrameType { get; set; }

        [ConfigXMLField("readCommand")]
        public string ReadCommand { get; set; }

        [ConfigXMLField("writeCommand")]
        public string WriteCommand { get; set; }

        [ConfigXMLField("deviceToHostConverter")]
        public string DeviceToHostConverter { get; set; }

        [ConfigXMLField("hostToDeviceConverter")]
        public string HostToDeviceConverter { get; set; }

        /// <summary>
        /// Converters default to the data type name only when not already set.
        /// </summary>
        [ConfigXMLField("dataType")]
        public override string DataType
        {
            get { return base.DataType; }
            set
            {
                base.DataType = value;
                // Because of the null checks, the first DataType wins. A later DataType assignment
                // leaves converters filled from an earlier one unchanged, while a converter
                // attribute applied after dataType still overrides it.
                if (DeviceToHostConverter == null)
                {
                    DeviceToHostConverter = value;
                }
                if (HostToDeviceConverter == null)
                {
                    HostToDeviceConverter = value;
                }
            }
        }

        [ConfigXMLField("minimum")]
        public int Minimum { get; set; }

        [ConfigXMLField("maximum")]
        public int Maximum { get; set; }

        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

        [ConfigXMLField("parameterType")]
        public string ParameterType { get; set; }

        /// <summary>
        /// Response codes of the command by code, filled from its CommandStatus element when the
        /// device configuration is initialized.
        /// </summary>
        public Dictionary<uint, ErrorDefinition> CommandStatus
        {
            get { return _CommandStatus; }
        }

        /// <summary>
        /// These defaults are set before any configuration attribute is applied, and an attribute
        /// that is present replaces them. The converters get no default here and are filled from
        /// DataType instead.
        /// </summary>
        public HartCommandDefinition()
        {
            ReadCommand = "ReadCommand";
            WriteCommand = "WriteCommand";
            ScalingFactor = "100";
        }

        /// <summary>
        /// Only the entries are dropped and the instance stays, so CommandStatus still returns an
        /// empty dictionary after Dispose.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && _CommandStatus != null)
            {
                _CommandStatus.Clear();
            }

            base.Dispose(isDisposable);
        }
    }
}
