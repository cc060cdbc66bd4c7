/*
 * Describes one port as reported by PortStatusFinder; Status takes one of the three values defined
 * as statics below.
 */
namespace SOLRELIO.Util
{
    public class PortStatus
    {
        #region STATICS

        /// <summary>
        /// Status holds one of these plain int values; PortStatusFinder sets 1 when a registered
        /// channel names the port.
        /// </summary>
        public static readonly int Available = 0;
        public static readonly int InUseByServer = 1;
        public static readonly int InUse = 2;

        #endregion

        #region Private

        private string _Name;
        private int _PortType;
        private int _Status;
        private string _Description;
        private string _FriendlyName;

        #endregion

        #region Properties

        public string Name { get { return _Name; } set { _Name = value; } }
        public int PortType { get { return _PortType; } set { _PortType = value; } }
        public int Status { get { return _Status; } set { _Status = value; } }
        public string FriendlyName { get { return _FriendlyName; } set { _FriendlyName = value; } }
        public string Description { get { return _Description; } set { _Description = value; } }

        #endregion
    }
}
