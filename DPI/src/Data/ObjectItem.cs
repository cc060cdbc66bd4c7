namespace SOLRELIO.Data
{
    /// <summary>
    /// Holder for one object's layout and value. The setters check nothing, so ByteIndex,
    /// BitLength, Length, Mask and ScalingFactor accept any int, negative ones included. Name,
    /// ClientHandle and ServerHandle come from ObjectItemIdentifier.
    /// </summary>
    public class ObjectItem : ObjectItemIdentifier
    {
        private int _objectID;
        private string _dataType;
        private bool _IsMultiParamObject;
        private int _byteIndex;
        private int _bitLength;
        private int _length;
        private int _mask;
        private int _scalingFactor;
        /// <summary>
        /// Stored exactly as given. Nothing converts or checks it against DataType.
        /// </summary>
        private object _value;
        private bool _isCustomFrame;
        private bool _isFreeFrame;
        private string _subset;
        
        /// <summary>
        /// Gets or sets the id of the item.
        /// </summary>
        public int ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        /// <summary>
        /// Gets or sets the data type of item.
        /// </summary>
        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if it's multiparameter object.
        /// </summary>
        public bool IsMultiParamObject
        {
            get { return _IsMultiParamObject; }
            set { _IsMultiParamObject = value; }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        public int ByteIndex
        {
            get { return _byteIndex; }
            set { _byteIndex = value; }
        }

        /// <summary>
        /// Gets of sets the bit length.
        /// </summary>
        public int BitLength
        {
            get { return _bitLength; }
            set { _bitLength = value;}
        }

        /// <summary>
        /// Gets or sets the length of the item.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /// <summary>
        /// Gets or sets the mask.
        /// </summary>
        public int Mask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        /// <summary>
        /// Gets or sets the scaling factor.
        /// </summary>
        public int ScalingFactor
        {
            get { return _scalingFactor; }
            set { _scalingFactor = value; }
        }

        /// <summary>
        /// Gets or sets the value of the item as object.
        /// </summary>
        public object Value
        {
            get { return _value;  }
            set { _value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if it is a custom frame
        /// </summary>
        public bool IsCustomFrame
        {
            get { return _isCustomFrame; }
            set { _isCustomFrame = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if it is a free frame.
        /// </summary>
        public bool IsFreeFrame
        {
            get { return _isFreeFrame; }
            set { _isFreeFrame = value; }
        }

        /// <summary>
        /// Gets or sets the subset.
        /// </summary>
        public string Subset
        {
            get { return _subset; }
            set { _subset = value; }
        }
        /// <summary>
        /// Returns the name of the item
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows only Name. Value and the layout fields are left out of the text.
            return Name;
        }
    }
}
