using System.Collections.Generic;

using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Configuration of one FF command: the object dictionary index and subindex of the
    /// parameter, its block (type and directory index) and DD name, the transactions (children
    /// with Request and Reply parameters) and the meaning of its status codes.
    /// </summary>
    public class FFCommandDefinition : CommandDefinition
    {
        /// <summary>
        /// Created with the object and never replaced, so CommandStatus never returns null. Dispose
        /// only empties the table.
        /// </summary>
        private Dictionary<uint, ErrorDefinition> _CommandStatus = new Dictionary<uint, ErrorDefinition>();

        /// <summary>
        /// Object dictionary index of the parameter.
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        /// <summary>
        /// Subindex (element) of the parameter; 0 addresses the whole parameter.
        /// </summary>
        [ConfigXMLField("subIndex")]
        public int SubIndex { get; set; }

        /// <summary>
        /// Name of the parameter in the device description, used when the index is not found.
        /// </summary>
        [ConfigXMLField("ddParameter")]
        public string DDParameter { get; set; }

        /// <summary>
        /// Type of the block holding the parameter: Resource, Transducer or Function.
        /// </summary>
        [ConfigXMLField("blockType")]
        public string BlockType { get; set; }

        /// <summary>
        /// Start index of the block holding the parameter.
        /// </summary>
        [ConfigXMLField("directoryIndex")]
        public int DirectoryIndex { get; set; }

        [ConfigXMLField("readCommand")]
        public string ReadCommand { get; set; }

        [ConfigXMLField("writeCommand")]
        public string WriteCommand { get; set; }

        [ConfigXMLField("deviceToHostConverter")]
        public string DeviceToHostConverter { get; set; }

        [ConfigXMLField("hostToDeviceConverter")]
        public string HostToDeviceConverter { get; set; }

        /// <summary>
        /// Minimum and Maximum default to 0 when the configuration leaves them unset.
        /// </summary>
        [ConfigXMLField("minimum")]
        public int Minimum { get; set; }

        [ConfigXMLField("maximum")]
        public int Maximum { get; set; }

        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

        [ConfigXMLField("parameterType")]
        public string ParameterType { get; set; }

        /// <summary>
        /// Status codes of the command by code, filled from its error definitions when the
        /// device configuration is initialized.
        /// </summary>
        public Dictionary<uint, ErrorDefinition> CommandStatus
        {
            get { return _CommandStatus; }
        }

        public FFCommandDefinition()
        {
            // These values stay until the configuration sets the fields: the command names
            // "ReadCommand" and "WriteCommand" and a scaling factor of "100", which is kept as
            // text.
            ReadCommand = "ReadCommand";
            WriteCommand = "WriteCommand";
            ScalingFactor = "100";
        }

        /// <summary>
        /// The status table is emptied only when isDisposable is true. The base class is disposed
        /// in either case, after the table.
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
