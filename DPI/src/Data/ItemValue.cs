using System;
using SOLRELIO.Core;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The class is a wrapper of Opc Item Value. It wrapps timestamp, server handle, client handle and value as object.
    /// </summary>
    public class ItemValue : ItemIdentifier
    {
        #region Private fields area
        private object _Value;
        /// <summary>
        /// Starts at DateTime.MinValue. TimestampSpecified is what tells whether a real time was
        /// set.
        /// </summary>
        private DateTime _Timestamp = DateTime.MinValue;
        private bool _QualitySpecified;
        private bool _TimestampSpecified;
        /// <summary>
        /// Unit and Label start empty rather than null.
        /// </summary>
        private string _unit = string.Empty;
        private string _label = string.Empty;
        #endregion

        #region Constructors

        public ItemValue()
        {
        }

        /// <summary>
        /// Copies identity only. Value, timestamp, unit, label and flags stay at their defaults.
        /// </summary>
        public ItemValue(ItemIdentifier item)
        {
            if (item != null)
            {
                this.Name = item.Name;
                this.ItemPath = item.ItemPath;
                this.ClientHandle = item.ClientHandle;
                this.ServerHandle = item.ServerHandle;
            }
        }

        public ItemValue(string itemName)
            : base(itemName)
        {
        }

        public ItemValue(string itemName, object value)
            : base(itemName)
        {
            this.Value = value;
        }

        /// <summary>
        /// base(item) copies identity and tolerates null. This body copies the value fields only;
        /// Unit and Label are not copied.
        /// </summary>
        public ItemValue(ItemValue item)
            : base(item)
        {
            if (item != null)
            {
                this.Value = item.Value;
                this.QualitySpecified = item.QualitySpecified;
                this.Timestamp = item.Timestamp;
                this.TimestampSpecified = item.TimestampSpecified;
            }
        }
        #endregion

        #region Public properties area
        /// <summary>
        /// Gets the value or sets the value of the object in implicated way.
        /// </summary>
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating if the quality is specified.
        /// </summary>
        public bool QualitySpecified
        {
            get {
                return _QualitySpecified;
            }
            set {
                _QualitySpecified = value;
            }
        }

        /// <summary>
        /// Gets or sets the timestamp of the object.
        /// </summary>
        public DateTime Timestamp {
            get {
                return _Timestamp;
            }
            set {
                _Timestamp = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating if the timestamp is specified.
        /// </summary>
        public bool TimestampSpecified
        {
            get {
                return _TimestampSpecified;
            }
            set {
                _TimestampSpecified = value;
            }
        }

        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
        #endregion
        #region ICloneable Member

        public override object Clone()
        {
            ItemValue item= (ItemValue)MemberwiseClone();
            // MemberwiseClone already copied the Value reference. Assigning it again keeps the
            // same reference, so a mutable Value is shared with the clone.
            item.Value = this.Value;
            return item;
        }

        #endregion

        public override string ToString()
        {
            // No separator between name and value. For example, Name "Temp" with Value 5 gives
            // "Temp5".
            return Name + (Value == null ? "Null" : Value.ToString());
        }
    }
}
