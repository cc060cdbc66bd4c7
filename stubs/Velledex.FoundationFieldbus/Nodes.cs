// Stand-in for the object tree of the Velledex 770 USB Fieldbus Interface SDK
// (Velledex.FoundationFieldbus.dll): host, segments, devices, VFDs, blocks and parameters, here
// held in memory (see Fieldbus.cs for the simulated link). Only the members the callers use.
using System;
using System.Collections.Generic;

namespace Velledex.FoundationFieldbus
{
    /// <summary>
    /// An object of the live tree; its children are the objects below it.
    /// </summary>
    public class Node
    {
        public Node(string name)
        {
            Name = name;
            Children = new List<Node>();
        }

        public string Name { get; private set; }

        public List<Node> Children { get; private set; }

        internal T Add<T>(T child) where T : Node
        {
            Children.Add(child);
            return child;
        }
    }

    /// <summary>
    /// The 770 interface (host); its children are the segments.
    /// </summary>
    public class Host : Node
    {
        public Host(string deviceId)
            : base(deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }
    }

    /// <summary>
    /// One H1 segment of the interface; its children are the live devices.
    /// </summary>
    public class Segment : Node
    {
        private int _NodeAddress;
        private bool _IsPowerSegment;

        public Segment(string deviceId, int nodeAddress)
            : base(deviceId)
        {
            DeviceId = deviceId;
            _NodeAddress = nodeAddress;
        }

        public string DeviceId { get; private set; }

        /// <summary>
        /// Node address of the interface on this segment.
        /// </summary>
        public int GetNodeAddress()
        {
            return _NodeAddress;
        }

        public void SetNodeAddress(int nodeAddress)
        {
            _NodeAddress = nodeAddress;
        }

        /// <summary>
        /// Whether the interface powers the segment.
        /// </summary>
        public bool IsPowerSegment()
        {
            return _IsPowerSegment;
        }

        public void SetPowerSegment(bool power)
        {
            _IsPowerSegment = power;
        }
    }

    /// <summary>
    /// A field device; its children are its VFDs (0 the management VFD, 1 the function block VFD).
    /// </summary>
    public class Device : Node
    {
        public Device(string deviceId, int address)
            : base(deviceId)
        {
            DeviceId = deviceId;
            Address = address;
        }

        public string DeviceId { get; private set; }

        public int Address { get; private set; }
    }

    /// <summary>
    /// A virtual field device; its children are its blocks.
    /// </summary>
    public class Vfd : Node
    {
        public Vfd(string tag)
            : base(tag)
        {
        }

        /// <summary>
        /// The encoded value of the object at the OD index.
        /// </summary>
        public byte[] ReadFromIndex(int index)
        {
            // The object belongs to the block with the greatest directory index at or below it.
            Block block = null;
            foreach (Node child in Children)
            {
                Block candidate = child as Block;
                if (candidate != null && candidate.DirectoryIndex <= index && (block == null || candidate.DirectoryIndex > block.DirectoryIndex))
                    block = candidate;
            }
            Node parameter = block == null ? null : block.GetParameterByIndex(index - block.DirectoryIndex);
            if (parameter is ParameterArray)
                return ((ParameterArray)parameter).ReadRawValues();
            if (parameter is Parameter)
                return ((Parameter)parameter).Encode();
            if (parameter is ParameterRecord)
            {
                List<byte> bytes = new List<byte>();
                foreach (Node element in parameter.Children)
                    bytes.AddRange(((Parameter)element).Encode());
                return bytes.ToArray();
            }
            throw new ArgumentException("No object at index " + index);
        }
    }

    public enum BlockType
    {
        Resource,
        Transducer,
        Function
    }

    /// <summary>
    /// A block; its children are its parameters, each at a relative index.
    /// </summary>
    public class Block : Node
    {
        private readonly Dictionary<int, Node> _Parameters = new Dictionary<int, Node>();

        public Block(string tag, BlockType type, int directoryIndex)
            : base(tag)
        {
            Type = type;
            DirectoryIndex = directoryIndex;
        }

        public BlockType Type { get; private set; }

        /// <summary>
        /// OD index of the block; parameter n of the block is at DirectoryIndex + n.
        /// </summary>
        public int DirectoryIndex { get; private set; }

        public Node GetParameterByIndex(int relativeIndex)
        {
            Node parameter;
            if (!_Parameters.TryGetValue(relativeIndex, out parameter))
                throw new ArgumentOutOfRangeException("relativeIndex", "No parameter at relative index " + relativeIndex);
            return parameter;
        }

        internal void AddParameter(int relativeIndex, Node parameter)
        {
            _Parameters[relativeIndex] = parameter;
            Add(parameter);
        }
    }
}
