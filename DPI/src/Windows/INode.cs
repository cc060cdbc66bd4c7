using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using SOLRELIO.Common;

namespace SOLRELIO.Windows
{
  /// <summary>
  /// An interface for the Node that can be used in the Tree View.
  /// </summary>
  public interface INode : IDisposable
  {
    /// <summary>
    /// A Property that displays the computer name or IP Address.
    /// </summary>
    String ID { get; set; }

    /// <summary>
    /// Integer key that identifies the node, kept apart from ID, which holds a computer name or IP
    /// address.
    /// </summary>
    int PrimaryKey { get; set; }

    /// <summary>
    /// A Property that displays the Node.Name
    /// </summary>
    String Name { get; set; }

    /// <summary>
    /// A Property that holds the user name of the Node
    /// </summary>
    String UserName { get; set; }

    /// <summary>
    /// Numeric address of the node.
    /// </summary>
    int Address { get; set; }

    /// <summary>
    /// A Property that displays the as a string
    /// </summary>
    String Label { get; set; }

    /// <summary>
    /// Serial connection settings for the node, stored as strings as entered. They apply to nodes
    /// that use a COM port.
    /// </summary>
    String ComPort { get; set; }

    /// <summary>
    /// Baud rate, held as a string.
    /// </summary>
    String BaudRate { get; set; }

    /// <summary>
    /// Mode of the node, held as an integer.
    /// </summary>
    int Mode { get; set; }

    /// <summary>
    /// Parity setting, held as a string.
    /// </summary>
    String Parity { get; set; }

    /// <summary>
    /// Stop bit setting, held as a string.
    /// </summary>
    String StopBit { get; set; }

    /// <summary>
    /// Delay setting, held as a string.
    /// </summary>
    String Delay { get; set; }

    /// <summary>
    /// True when the node's connection is marked as encrypted.
    /// </summary>
    bool IsEncrypted { get; set; }

    /// <summary>
    /// A Property for expanding the node in the Tree view
    /// </summary>
    bool IsExpanded { get; set; }

    /// <summary>
    /// Network settings for nodes reached over IP. The port is held as a string.
    /// </summary>
    String IPAddress { get; set; }

    /// <summary>
    /// IP port, held as a string.
    /// </summary>
    String IPPort { get; set; }

    /// <summary>
    /// A Property to determine If the Node is selected in the Tree
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// Whether the node is marked as supported.
    /// </summary>
    bool IsSupported { get; set; }

    /// <summary>
    /// Acceleration setting, held as a string.
    /// </summary>
    String Acceleration { get; set; }

    /// <summary>
    /// Master type of the node, held as a string.
    /// </summary>
    String MasterType { get; set; }

    /// <summary>
    /// A property that contains the string to display in the Tree View as a label.
    /// </summary>
    String DisplayString { get; set; }

    /// <summary>
    /// A Property that determines the Icon Image for the node in the Tree.
    /// </summary>
    ImageSource Icon { get; set; }

    /// <summary>
    /// A enum member to end the node type in the tree
    /// </summary>
    NodeTypes Type { get; set; }

    /// <summary>
    /// Device information attached to the node.
    /// </summary>
    DeviceTag DeviceTag { get; set; }

    /// <summary>
    /// A property holding the class guid associated with the Node in the tree.
    /// </summary>
    Guid Guid { get; set; }

    /// <summary>
    /// A Property that contains the Node Childrens.
    /// </summary>
    List<INode> Childrens { get; set; }

    /// <summary>
    /// Multidrop settings. The address range is held as a string.
    /// </summary>
    bool IsMultidropEnabled { get; set; }

    /// <summary>
    /// Address range used for multidrop, held as a string.
    /// </summary>
    String MultiplexerAddressRange { get; set; }

    /// <summary>
    /// True when the node is marked as a DTM.
    /// </summary>
    bool IsDTM { get; set; }

    /// <summary>
    /// True when the scheduler is enabled for this node.
    /// </summary>
    bool IsSchedulerEnabled { get; set; }

    /// <summary>
    /// A method for adding Childrens to the Tree.
    /// </summary>
    /// <param name="children">A Node Object</param>
    void AddChild(INode children);

    /// <summary>
    /// A method for removing Childrens from the Tree.
    /// </summary>
    /// <param name="children">A Node Object</param>
    /// <returns>A boolean value that indicates the result.</returns>
    bool RemoveChild(INode children);

    /// <summary>
    /// A method for updating children in the tree.
    /// </summary>
    /// <param name="children">An INode object</param>
    /// <returns>A boolean flag with success or failure.</returns>
    bool UpdateChild(INode children);
  }

  /// <summary>
  /// The Node Type Enum specifies the type of node in the Tree.
  /// </summary>
  public enum NodeTypes
  {
    /// <summary>
    /// The Node has a class Guid called Computer
    /// </summary>
    Computer,

    /// <summary>
    /// The Node has a class Guid called Protcol
    /// </summary>
    Protocol,

    /// <summary>
    /// The Node has a class Guid called Com Port
    /// </summary>
    ComPort,

    /// <summary>
    /// The Node has a class Guid called Device
    /// </summary>
    Device,

    /// <summary>
    /// The Node has a class Guid called Database
    /// </summary>
    Database,

    /// <summary>
    /// The Node has a class Guid called Directory
    /// </summary>
    Directory,

    /// <summary>
    /// The Node has a class Guid called IO Port
    /// </summary>
    IOPort
  }

}
