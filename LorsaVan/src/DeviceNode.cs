using SOLRELIO.Common;
using SOLRELIO.Windows;

namespace PRINENOR
{
    /// <summary>
    /// A device in the network tree; DeviceInfo holds its identity (DEVICETAG, address, model...).
    /// </summary>
    public class DeviceNode : Node
    {
        public DeviceNode()
            : base()
        {
            // The constructor fixes Type to Device, so tree code can tell these apart from other
            // node kinds.
            this.Type = NodeTypes.Device;
        }

        public DeviceIdentity DeviceInfo { get; set; }
    }
}
