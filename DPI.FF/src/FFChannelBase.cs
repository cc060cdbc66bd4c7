/*
 * Base for Foundation Fieldbus channels: joins ChannelBase with IFFChannel, passes connection
 * properties through, and defaults ConnectFF to Good with null diagnostics for subclasses to
 * override.
 */
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    public class FFChannelBase : ChannelBase, IFFChannel
    {
        public FFChannelBase(NamedProperties connectionProperties)
            : base(connectionProperties)
        {

        }

        public FFChannelBase()
        {
        }

        public virtual StatusCode ConnectFF(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            return StatusCode.Good;
        }
    }
}
