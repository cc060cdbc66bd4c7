/*
 * Serializable description of an object item. It holds handles from the base identifier plus name,
 * position, size, scaling, mask, value and frame flags, mapped to and from ObjectItem. The two
 * clone methods copy the same fifteen properties in each direction by plain assignment, so Value
 * and the handles end up shared between the two objects. A property added here must also be added
 * to both methods and to ObjectItem, or it is lost in one direction.
 */
using System.Runtime.Serialization;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfObjectItem : WcfObjectItemIdentifier
    {
        #region Properties
        private string _name;
        /// <summary>
        /// This Name hides the Name declared in WcfObjectItemIdentifier and stores into its own
        /// field. Code holding the object as a WcfObjectItemIdentifier reads the base field, which
        /// neither clone method sets.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private int _objectID;
        [DataMember]
        public int ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        private bool _IsMultiParamObject;
        [DataMember]
        public bool IsMultiParamObject
        {
            get { return _IsMultiParamObject; }
            set { _IsMultiParamObject = value; }
        }

        private string _dataType;
        [DataMember]
        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        private int _byteIndex;
        [DataMember]
        public int ByteIndex
        {
            get { return _byteIndex; }
            set { _byteIndex = value; }
        }

        private int _bitLength;
        [DataMember]
        public int BitLength
        {
            get { return _bitLength; }
            set { _bitLength = value; }
        }

        private int _length;
        [DataMember]
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        private int _scalingFactor;
        [DataMember]
        public int ScalingFactor
        {
            get { return _scalingFactor; }
            set { _scalingFactor = value; }
        }

        private int _mask;
        [DataMember]
        public int Mask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        private object _value;
        /// <summary>
        /// Held as object and copied by reference in both clone methods, so a mutable value is
        /// shared, not duplicated, between the WCF and internal items.
        /// </summary>
        [DataMember]
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private bool _isCustomFrame;
        [DataMember]
        public bool IsCustomFrame
        {
            get { return _isCustomFrame; }
            set { _isCustomFrame = value; }
        }

        private bool _isFreeFrame;
        [DataMember]
        public bool IsFreeFrame
        {
            get { return _isFreeFrame; }
            set { _isFreeFrame = value; }
        }

        private string _subset;
        [DataMember]
        public string Subset
        {
            get { return _subset; }
            set { _subset = value; }
        }
        #endregion

        #region Constructor
        public WcfObjectItem()
        {
        }
        #endregion

        /// <summary>
        /// Reads every field of this instance into a new ObjectItem, including ClientHandle and
        /// ServerHandle from the base class. It has no null case since it runs on an existing
        /// instance.
        /// </summary>
        public ObjectItem CloneToObjectItem()
        {
            var objectItem = new ObjectItem();

            objectItem.ClientHandle = ClientHandle;
            objectItem.Name = Name;
            objectItem.ServerHandle = ServerHandle;
            objectItem.ObjectID = ObjectID;
            objectItem.IsMultiParamObject = IsMultiParamObject;
            objectItem.DataType = DataType;
            objectItem.ByteIndex = ByteIndex;
            objectItem.BitLength = BitLength;
            objectItem.Length = Length;
            objectItem.ScalingFactor = ScalingFactor;
            objectItem.Mask = Mask;
            objectItem.Value = Value;
            objectItem.IsCustomFrame = IsCustomFrame;
            objectItem.IsFreeFrame = IsFreeFrame;
            objectItem.Subset = Subset;
            return objectItem;
        }

        /// <summary>
        /// Returns null for a null item. Otherwise it mirrors CloneToObjectItem property for
        /// property, so a round trip gives back equal scalars and the same Value and handle
        /// references.
        /// </summary>
        public static WcfObjectItem CloneToWcfObjectItem(ObjectItem objectItem)
        {
            if (objectItem == null)
            {
                return null;
            }

            return new WcfObjectItem()
            {
                ClientHandle = objectItem.ClientHandle,
                Name = objectItem.Name,
                ServerHandle = objectItem.ServerHandle,
                ObjectID = objectItem.ObjectID,
                IsMultiParamObject = objectItem.IsMultiParamObject,
                DataType = objectItem.DataType,
                ByteIndex = objectItem.ByteIndex,
                BitLength = objectItem.BitLength,
                Length = objectItem.Length,
                ScalingFactor = objectItem.ScalingFactor,
                Mask = objectItem.Mask,
                Value = objectItem.Value,
                IsCustomFrame = objectItem.IsCustomFrame,
                IsFreeFrame = objectItem.IsFreeFrame,
                Subset = objectItem.Subset
            };
        }
    }
}
