/*
 * Models one entry in a bindable device tree: identity, display data, icons and communication
 * settings, with each property setter raising a change notification under the property's own name.
 * Children are kept in a List<INode> created by the constructor. The two add methods skip a child
 * that matches an existing one on key fields. RemoveChild and UpdateChild instead find the child
 * through the list's Equals-based Contains. Disposing a node disposes its children in turn and
 * drops the list. ProtocolNode is a Node preset to the Protocol type with the placeholder icon.
 */
namespace SOLRELIO.Windows
{
    using SOLRELIO.Core;
    using SOLRELIO.Common;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Linq;
    using System;

    /// <summary>
    /// Holds one tree element; the topology factories create instances of it, or of derived types,
    /// through reflection and then fill its properties.
    /// </summary>
    public class Node : SOLRELIOBase, INode
    {
        #region Private Variables
        private string _DisplayString;
        private NodeTypes _Type;
        private string _ID;
        private string _Name;
        private string _Label;
        private ImageSource _Icon;
        private ImageSource _Icon2;
        private ImageSource _CustomIcon;
        private string _ComPort;
        private string _BaudRate;
        private int _Mode;
        private string _Parity;
        private string _StopBit;
        private string _Delay;
        private bool _IsEncrypted;
        /// <summary>
        /// Starts as true, so a new node shows expanded until IsExpanded is set otherwise.
        /// </summary>
        private bool _IsExpanded = true;
        private bool _IsSupported;
        /// <summary>
        /// Created in the constructor and set to null by Dispose; after disposal, the methods that
        /// use it without a null check throw.
        /// </summary>
        private List<INode> _Childrens;
        private string _IPAddress;
        private string _IPPort;
        private bool _IsSelected;
        private int _Address;
        private Guid _Guid;
        private string _MasterType;
        private string _Acceleration;
        private DeviceTag _DeviceTag;
        private string _MultiplexerAddressRange;
        private bool _IsMultidropEnabled;
        private string _ProtocolTag;
        private string _UserName;
        private string _OperatorID;
        private string _UserLevel;
        private string _UserPassword;
        private int _PrimaryKey;
        /// <summary>
        /// Starts as an empty string, unlike the other string fields, which start as null.
        /// </summary>
        private string _Label2 = string.Empty;
        private bool _IsPowerModeEnabled;
        private bool _IsSchedulerEnabled;
        private bool _IsDTM;
        private bool _BluetoothCOMPort;
        #endregion

        #region Properties
        public string DisplayString { get { return _DisplayString; } set { _DisplayString = value; OnPropertyChanged("DisplayString"); } }
        public NodeTypes Type { get { return _Type; } set { _Type = value; OnPropertyChanged("Type"); } }
        public string ID { get { return _ID; } set { _ID = value; OnPropertyChanged("ID"); } }
        public string Name { get { return _Name; } set { _Name = value; OnPropertyChanged("Name"); } }
        public string Label { get { return _Label; } set { _Label = value; OnPropertyChanged("Label"); } }
        public ImageSource Icon { get { return _Icon; } set { _Icon = value; OnPropertyChanged("Icon"); } }
        public ImageSource Icon2 { get { return _Icon2; } set { _Icon2 = value; OnPropertyChanged("Icon2"); } }
        public ImageSource CustomIcon { get { return _CustomIcon; } set { _CustomIcon = value; OnPropertyChanged("CustomIcon"); } }
        public string ComPort { get { return _ComPort; } set { _ComPort = value; OnPropertyChanged("ComPort"); } }
        public string BaudRate { get { return _BaudRate; } set { _BaudRate = value; OnPropertyChanged("BaudRate"); } }
        public int Mode { get { return _Mode; } set { _Mode = value; OnPropertyChanged("Mode"); } }
        public string Parity { get { return _Parity; } set { _Parity = value; OnPropertyChanged("Parity"); } }
        public string StopBit { get { return _StopBit; } set { _StopBit = value; OnPropertyChanged("StopBit"); } }
        public string Delay { get { return _Delay; } set { _Delay = value; OnPropertyChanged("Delay"); } }
        public bool IsExpanded { get { return _IsExpanded; } set { _IsExpanded = value; OnPropertyChanged("IsExpanded"); } }
        public bool IsEncrypted { get { return _IsEncrypted; } set { _IsEncrypted = value; OnPropertyChanged("IsEncrypted"); } }
        public bool IsSupported { get { return _IsSupported; } set { _IsSupported = value; OnPropertyChanged("IsSupported"); } }
        /// <summary>
        /// Only replacing the whole list raises "Childrens"; adding to or removing from the list in
        /// place raises no notification.
        /// </summary>
        public List<INode> Childrens { get { return _Childrens; } set { _Childrens = value; OnPropertyChanged("Childrens"); } }
        public string IPAddress { get { return _IPAddress; } set { _IPAddress = value; OnPropertyChanged("IPAddress"); } }
        public string IPPort { get { return _IPPort; } set { _IPPort = value; OnPropertyChanged("IPPort"); } }
        public bool IsSelected { get { return _IsSelected; } set { _IsSelected = value; OnPropertyChanged("IsSelected"); } }
        public int Address { get { return _Address; } set { _Address = value; OnPropertyChanged("Address"); } }
        public Guid Guid { get { return _Guid; } set { _Guid = value; OnPropertyChanged("Guid"); } }
        public string MasterType { get { return _MasterType; } set { _MasterType = value; OnPropertyChanged("MasterType"); } }
        public string Acceleration { get { return _Acceleration; } set { _Acceleration = value; OnPropertyChanged("Acceleration"); } }
        public DeviceTag DeviceTag { get { return _DeviceTag; } set { _DeviceTag = value; OnPropertyChanged("DeviceTag"); } }
        public string MultiplexerAddressRange { get { return _MultiplexerAddressRange; } set { _MultiplexerAddressRange = value; OnPropertyChanged("MultiplexerAddressRange"); } }
        public bool IsMultidropEnabled { get { return _IsMultidropEnabled; } set { _IsMultidropEnabled = value; OnPropertyChanged("IsMultidropEnabled"); } }
        public string ProtocolTag { get { return _ProtocolTag; } set { _ProtocolTag = value; OnPropertyChanged("ProtocolTag"); } }
        public string UserName { get { return _UserName; } set { _UserName = value; OnPropertyChanged("UserName"); } }
        public string OperatorID { get { return _OperatorID; } set { _OperatorID = value; OnPropertyChanged("OperatorID"); } }
        public string UserLevel { get { return _UserLevel; } set { _UserLevel = value; OnPropertyChanged("UserLevel"); } }
        public string UserPassword { get { return _UserPassword; } set { _UserPassword = value; OnPropertyChanged("UserPassword"); } }
        public int PrimaryKey { get { return _PrimaryKey; } set { _PrimaryKey = value; OnPropertyChanged("PrimaryKey"); } }
        public string Label2 { get { return _Label2; } set { _Label2 = value; OnPropertyChanged("Label2"); } }
        public bool IsPowerModeEnabled { get { return _IsPowerModeEnabled; } set { _IsPowerModeEnabled = value; OnPropertyChanged("IsPowerModeEnabled"); } }
        public bool IsSchedulerEnabled { get { return _IsSchedulerEnabled; } set { _IsSchedulerEnabled = value; OnPropertyChanged("IsSchedulerEnabled"); } }
        public bool IsDTM { get { return _IsDTM; } set { _IsDTM = value; OnPropertyChanged("IsDTM"); } }
        public bool BluetoothCOMPort { get { return _BluetoothCOMPort; } set { _BluetoothCOMPort = value; OnPropertyChanged("BluetoothCOMPort"); } }
        #endregion

        #region Constructor
        /// <summary>
        /// Every node gets a fresh Guid here. The DeviceTag default is written to the field
        /// directly, so no "DeviceTag" notification is raised during construction.
        /// </summary>
        public Node()
            : base()
        {
            this.Icon = null;
            this.Guid = Guid.NewGuid();
            this._DeviceTag = DeviceTag.NetworkDevice;
            this._Childrens = new List<INode>();
        }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// A child counts as a duplicate when Name, ComPort and Address all match an existing
        /// child; Mode is not compared here. For example, with a child "A"/"COM1"/1 already
        /// present, a second "A"/"COM1"/1 in a different mode is dropped. When the list is null
        /// after Dispose, nothing is added.
        /// </summary>
        public void AddChild(INode children)
        {
            if (this.Childrens != null && (from N in this.Childrens
                                           where N.Name == children.Name && N.ComPort == children.ComPort && N.Address == children.Address
                                           select N).FirstOrDefault() == null)
            {
                this.Childrens.Add(children);
            }
        }

        /// <summary>
        /// Same as AddChild, but Mode is part of the duplicate key and the child is inserted at
        /// index. There is no null check on the list, and index must lie in 0..Count or Insert
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddChildWithIndex(INode children, int index)
        {
            if ((from N in this.Childrens
                 where N.Name == children.Name && N.Mode == children.Mode && N.ComPort == children.ComPort && N.Address == children.Address
                 select N).FirstOrDefault() == null)
            {
                this.Childrens.Insert(index, children);
            }
        }

        /// <summary>
        /// Returns true only when an equal entry was present; that first equal entry is removed.
        /// </summary>
        public bool RemoveChild(INode children)
        {
            bool found = false;
            if (this.Childrens.Contains(children))
            {
                this.Childrens.Remove(children);
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Removes the first equal entry and appends the passed instance, so the child ends up last
        /// in the list. Returns false and leaves the list unchanged when no equal entry exists.
        /// </summary>
        public bool UpdateChild(INode children)
        {
            bool found = false;
            if (this.Childrens.Contains(children))
            {
                this.Childrens.Remove(children);
                this.Childrens.Add(children);
                found = true;
            }
            return found;
        }
        #endregion

        #region IDPI Implementation
        /// <summary>
        /// Each non-null child is disposed before the list is cleared and set to null. Icon is
        /// released here, while Icon2 and CustomIcon are left as they are.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this._Childrens != null)
                {
                    foreach (INode node in this._Childrens)
                    {
                        if (node != null)
                        {
                            node.Dispose();
                        }
                    }
                    this._Childrens.Clear();
                    this._Childrens = null;
                }
                this._Icon = null;
            }

            base.Dispose(isDisposable);
        }
        #endregion
    }

    /// <summary>
    /// Node whose Type is fixed to Protocol at construction.
    /// </summary>
    public class ProtocolNode : Node
    {
        public ProtocolNode()
            : base()
        {
            this.Type = NodeTypes.Protocol;
            // The icon lookup runs only when a WPF Application exists, so the node can be built
            // without one; FindResource throws if "PlaceHolderIcon" is not defined.
            if (Application.Current != null)
            {
                this.Icon = Application.Current.FindResource("PlaceHolderIcon") as ImageSource;
            }
        }

        #region IDPI Implementation
        /// <summary>
        /// Adds nothing; the child nodes and the icon are released by Node's Dispose.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
