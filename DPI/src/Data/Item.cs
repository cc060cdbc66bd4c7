using System;

namespace SOLRELIO.Data
{
    /// <summary>
    /// An item of a device to read or write: its identifier plus the request options.
    /// </summary>
    public class Item : ItemIdentifier
    {
        #region Private Fields Area
        private string _Label;
        private bool _IsModbusItem;
        private Type _ReqType;
        private int _MaxAge;
        private bool _MaxAgeSpecified;
        private bool _Active;
        private bool _ActiveSpecified;
        private float _Deadband;
        private bool _DeadbandSpecified;
        private int _SamplingRate;
        #endregion

        /// <summary>
        /// Display label of the item.
        /// </summary>
        public string Label
        {
            get { return _Label; }
            set { _Label = value; }
        }

        /// <summary>
        /// True when the item is read or written through Modbus (for example Modbus over HART or FF).
        /// </summary>
        public bool IsModbusItem
        {
            get { return _IsModbusItem; }
            set { _IsModbusItem = value; }
        }

        /// <summary>
        /// Requested data type of the value.
        /// </summary>
        public Type ReqType
        {
            get { return _ReqType; }
            set { _ReqType = value; }
        }

        /// <summary>
        /// Oldest age in milliseconds a cached value may have to be returned.
        /// </summary>
        public int MaxAge
        {
            get { return _MaxAge; }
            set { _MaxAge = value; }
        }

        /// <summary>
        /// Setting MaxAge leaves this flag unchanged. The value and its flag are set and copied
        /// separately, and the same holds for ActiveSpecified and DeadbandSpecified.
        /// </summary>
        public bool MaxAgeSpecified
        {
            get { return _MaxAgeSpecified; }
            set { _MaxAgeSpecified = value; }
        }

        /// <summary>
        /// Whether the item is active in a subscription.
        /// </summary>
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }

        public bool ActiveSpecified
        {
            get { return _ActiveSpecified; }
            set { _ActiveSpecified = value; }
        }

        /// <summary>
        /// Smallest change in percent that is reported.
        /// </summary>
        public float Deadband
        {
            get { return _Deadband; }
            set { _Deadband = value; }
        }

        public bool DeadbandSpecified
        {
            get { return _DeadbandSpecified; }
            set { _DeadbandSpecified = value; }
        }

        /// <summary>
        /// Sampling rate in milliseconds.
        /// </summary>
        public int SamplingRate
        {
            get { return _SamplingRate; }
            set { _SamplingRate = value; }
        }

        #region Constructors
        public Item()
        {
        }

        public Item(string itemName)
            : base(itemName)
        {
        }

        public Item(ItemIdentifier itemID)
            : base(itemID)
        {
        }

        /// <summary>
        /// Copies the identifier and the request options of another item.
        /// </summary>
        public Item(Item item)
            : base(item)
        {
            // With a null item every option keeps its default: Label and ReqType null, numbers
            // zero, flags false.
            if (item != null)
            {
                // Every field of this class is copied here. A field added to the class must also
                // be added to this list, or copies lose it.
                this.Label = item.Label;
                this.IsModbusItem = item.IsModbusItem;
                // ReqType is a Type reference, so the copy shares the same Type object. The other
                // fields are values or strings.
                this.ReqType = item.ReqType;
                this.MaxAge = item.MaxAge;
                this.MaxAgeSpecified = item.MaxAgeSpecified;
                this.Active = item.Active;
                this.ActiveSpecified = item.ActiveSpecified;
                this.Deadband = item.Deadband;
                this.DeadbandSpecified = item.DeadbandSpecified;
                this.SamplingRate = item.SamplingRate;
            }
        }
        #endregion
    }
}
