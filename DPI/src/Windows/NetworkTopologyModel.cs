/*
 * Builds device nodes for a network topology tree and holds that tree's root. Each static factory
 * creates a node of a caller-given runtime type by reflection. It copies that node's serial, IP or
 * multiplexer settings from mostly string arguments, gets display text from a resource provider,
 * and picks an icon from application resources, falling back to a placeholder. The factories share
 * no state with an instance; they only call GetImageSource. An instance owns a root ComputerNode
 * and a timer: BuildNetworkTopology empties the root, and Dispose closes the timer.
 */
namespace SOLRELIO.Windows
{
    using SOLRELIO.Core;
    using SOLRELIO.Common;
    using SOLRELIO.Localization;
    using System.Collections.Generic;
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Holds the root of the topology tree; the static CreateXxx methods can be used without an
    /// instance.
    /// </summary>
    public class NetworkTopologyModel : SOLRELIOBase, IDisposable
    {
        #region Private variables
        protected ComputerNode _Root;
        protected int _NodeIndex;

        /// <summary>
        /// Created with a 100 ms interval in the constructor and released in Dispose.
        /// </summary>
        private Timer _RefreshTimer;
        #endregion

        #region Properties
        /// <summary>
        /// The private setter raises a change notification, but the constructor writes _Root
        /// directly, so no notification fires for the initial root.
        /// </summary>
        public ComputerNode Root { get { return _Root; } private set { _Root = value; OnPropertyChanged("Root"); } }
        #endregion

        #region Constructor, Dispose, Static methods
        public NetworkTopologyModel()
            : base()
        {
            _Root = new ComputerNode();
            _RefreshTimer = new Timer(100);

        }

        /// <summary>
        /// The object parameter is not read, and the signature fits the WaitCallback delegate
        /// shape. The only effect is Reset, which leaves the root with no children.
        /// </summary>
        public void BuildNetworkTopology(object stateInfo)
        {
            this.Reset();
        }

        /// <summary>
        /// Serial node with an encryption flag. Activator.CreateInstance needs a public
        /// parameterless constructor, and "as Node" gives null for a type outside Node's hierarchy,
        /// which makes the next line throw. DisplayString holds the localized text for label, while
        /// Label keeps the key itself.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string comPort, string baudRate, string mode, string parity, string stopBit, string delay, string imageSource, bool isEncrypted)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = comPort;
            node.BaudRate = baudRate;
            // Convert.ToInt16 turns null into 0, throws FormatException on non-numeric text and
            // throws OverflowException outside -32768..32767; for example "3" gives Mode 3.
            node.Mode = Convert.ToInt16(mode);
            node.Parity = parity;
            node.StopBit = stopBit;
            node.Delay = delay;
            node.Icon = GetImageSource(imageSource);
            node.IsEncrypted = isEncrypted;
            return node;
        }

        /// <summary>
        /// Serial variant that also carries user name, operator ID and a Bluetooth COM port flag;
        /// IsEncrypted is not set, so it keeps its default of false.
        /// </summary>
        public static object CreateXTERS232Node(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string comPort, string baudRate, string mode, string parity, string stopBit, string user, string operatorID, string delay, bool BluetoothCOMPort, string imageSource)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = comPort;
            node.BaudRate = baudRate;
            node.Mode = Convert.ToInt16(mode);
            node.Parity = parity;
            node.StopBit = stopBit;
            node.UserName = user;
            node.OperatorID = operatorID;
            node.Delay = delay;
            node.BluetoothCOMPort = BluetoothCOMPort;
            node.Icon = GetImageSource(imageSource);
            return node;
        }

        /// <summary>
        /// Same as CreateXTERS232Node without the user name and operator ID.
        /// </summary>
        public static object CreateRTSACPNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string comPort, string baudRate, string mode, string parity, string stopBit, string delay, bool BluetoothCOMPort, string imageSource)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = comPort;
            node.BaudRate = baudRate;
            node.Mode = Convert.ToInt16(mode);
            node.Parity = parity;
            node.StopBit = stopBit;
            node.Delay = delay;
            node.BluetoothCOMPort = BluetoothCOMPort;
            node.Icon = GetImageSource(imageSource);
            return node;
        }

        /// <summary>
        /// IP variant: ComPort receives the label value rather than a port name, and mode is parsed
        /// with Convert.ToInt32, so the range is wider than in the serial factories.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string mode, string ipAddres, string ipPort, string delay, string imageSource)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = label;
            node.Mode = Convert.ToInt32(mode);
            node.IPAddress = ipAddres;
            node.IPPort = ipPort;
            node.Delay = delay;
            node.Icon = GetImageSource(imageSource);
            return node;
        }

        /// <summary>
        /// IP variant that takes mode as an int, so there is no parsing, and also sets the power
        /// mode flag.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, int mode, string ipAddres, string ipPort, string delay, string imageSource, bool isPowerModeEnabled)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = label;
            node.Mode = mode;
            node.IPAddress = ipAddres;
            node.IPPort = ipPort;
            node.Delay = delay;
            node.Icon = GetImageSource(imageSource);
            node.IsPowerModeEnabled = isPowerModeEnabled;
            return node;
        }

        /// <summary>
        /// Minimal node with only identity, port and icon; Mode, baud rate and the other serial
        /// settings keep their defaults.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string imageSource, string comPort)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.ComPort = comPort;
            node.Label = label;
            node.Icon = GetImageSource(imageSource);
            return node;
        }

        /// <summary>
        /// Serial variant with no name parameter: Name is copied from comPort, so comPort "COM3"
        /// gives a node whose Name and ComPort are both "COM3".
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string label, string comPort, string baudRate, string mode, string parity, string stopBit, string delay, string imageSource)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.ComPort = comPort;
            node.BaudRate = baudRate;
            node.Mode = Convert.ToInt32(mode);
            node.Parity = parity;
            node.StopBit = stopBit;
            node.Delay = delay;
            node.Label = label;
            node.Icon = GetImageSource(imageSource);
            node.Name = comPort;
            return node;
        }

        /// <summary>
        /// The passed deviceTag replaces the NetworkDevice default that the Node constructor sets.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string imageSource, DeviceTag deviceTag)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.DeviceTag = deviceTag;
            node.Label = label;
            node.Icon = GetImageSource(imageSource);
            return node;
        }

        /// <summary>
        /// Serial master variant with acceleration and master type; Convert.ToInt32 on an int
        /// returns it unchanged.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string comPort, string baudRate, int mode, string parity, string stopBit, string delay, string imageSource, string acceleration, string masterType)
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = comPort;
            node.BaudRate = baudRate;
            node.Mode = Convert.ToInt32(mode);
            node.Parity = parity;
            node.StopBit = stopBit;
            node.Delay = delay;
            node.Icon = GetImageSource(imageSource);
            node.Acceleration = acceleration;
            node.MasterType = masterType;
            return node;
        }

        /// <summary>
        /// The multiplexer range is assigned only when it is non-empty, so the default "" leaves
        /// MultiplexerAddressRange at its null default. IsMultidropEnabled is set in every case.
        /// </summary>
        public static object CreateNode(IResourceProvider resourceProvider, Type nodeType, string id, string name, string label, string comPort, string baudRate, int mode, string parity, string stopBit, string delay, string imageSource, string acceleration, string masterType, bool multiDropEnabled, string multiplexerAddressRange = "")
        {
            Node node = Activator.CreateInstance(nodeType) as Node;
            node.ID = id;
            node.DisplayString = resourceProvider.GetString(label);
            node.Name = name;
            node.Label = label;
            node.ComPort = comPort;
            node.BaudRate = baudRate;
            node.Mode = mode;
            node.Parity = parity;
            node.StopBit = stopBit;
            node.Delay = delay;
            node.Icon = GetImageSource(imageSource);
            node.Acceleration = acceleration;
            node.MasterType = masterType;
            if (!string.IsNullOrEmpty(multiplexerAddressRange))
            {
                node.MultiplexerAddressRange = multiplexerAddressRange;
            }
            node.IsMultidropEnabled = multiDropEnabled;
            return node;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resolves a resource key to an ImageSource and never returns null while the placeholder
        /// resource exists. A null or empty key skips the lookup. A missing key, or a resource that
        /// is not an ImageSource, leaves null, and the finally block then substitutes
        /// "PlaceHolderIcon". FindResource throws if that placeholder key itself is missing.
        /// </summary>
        private static ImageSource GetImageSource(string imageSource)
        {
            ImageSource iSource = null;
            try
            {
                if (!string.IsNullOrEmpty(imageSource))
                {
                    // Indexing ResourceDictionary does not throw for an unknown key; it yields
                    // null, which the finally block then replaces.
                    iSource = Application.Current.Resources[imageSource] as ImageSource;
                }
            }
            catch (Exception ex)
            {
                // Logs with the thread ID and the assembly, type and method name before falling
                // back to the placeholder icon.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred while get Image Source: " + imageSource.ToString(), ex);
                iSource = Application.Current.FindResource("PlaceHolderIcon") as ImageSource;
            }
            finally
            {
                // Covers the non-exception cases (empty key, unknown key, wrong resource type)
                // that the catch block does not reach.
                if (iSource == null)
                {
                    iSource = Application.Current.FindResource("PlaceHolderIcon") as ImageSource;
                }
            }
            return iSource;
        }

        /// <summary>
        /// The returned list always has exactly one entry, the local machine's host name from
        /// Dns.GetHostName.
        /// </summary>
        private List<string> GetAllHostNames()
        {
            List<string> lstHosts = new List<string>();
            lstHosts.Add(System.Net.Dns.GetHostName());
            return lstHosts;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Childrens is a plain List, so clearing it raises no collection change notification, and
        /// the removed children are not disposed here.
        /// </summary>
        private void Reset()
        {
            this.Root.Childrens.Clear();
        }
        #endregion

        #region ISolrelio implementation
        /// <summary>
        /// Close and Dispose run only on the managed path; setting the field to null makes a second
        /// Dispose call skip this block. base.Dispose runs on both paths.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this._RefreshTimer != null)
                {
                    this._RefreshTimer.Close();
                    this._RefreshTimer.Dispose();
                    this._RefreshTimer = null;
                }
            }

            base.Dispose(isDisposable);
        }
        #endregion

    }
}
