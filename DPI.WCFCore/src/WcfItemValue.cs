using System;
using System.Runtime.Serialization;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// ItemValue as sent across the service boundary: the identifier plus value, timestamp,
    /// quality flag, unit and label.
    /// </summary>
    [DataContract]
    public class WcfItemValue : WcfItemIdentifier
    {
        #region Private fields area
        private object _Value;
        /// <summary>
        /// Timestamp and TimestampSpecified are set independently; nothing here ties one to the
        /// other.
        /// </summary>
        private DateTime _Timestamp = DateTime.MinValue;
        private bool _QualitySpecified;
        private bool _TimestampSpecified;
        /// <summary>
        /// The serializer does not run field initializers, so on a received instance that lacks
        /// these members Unit and Label are null, not empty.
        /// </summary>
        private string _unit = string.Empty;
        private string _label = string.Empty;
        #endregion

        #region Public properties area
        [DataMember]
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        [DataMember]
        public bool QualitySpecified
        {
            get { return _QualitySpecified; }
            set { _QualitySpecified = value; }
        }

        [DataMember]
        public DateTime Timestamp
        {
            get { return _Timestamp; }
            set { _Timestamp = value; }
        }

        [DataMember]
        public bool TimestampSpecified
        {
            get { return _TimestampSpecified; }
            set { _TimestampSpecified = value; }
        }

        [DataMember]
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        [DataMember]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
        #endregion

        /// <summary>
        /// Copies every member into a new ItemValue; Value is shared by reference.
        /// </summary>
        public ItemValue CloneToItemValue()
        {
            var itemValue = new ItemValue();
            // CopyTo is shared with WcfItemValueResult, so a member added to this class must be
            // added to both CopyTo and CopyFrom.
            CopyTo(itemValue);
            return itemValue;
        }

        /// <summary>
        /// Null in gives null out; otherwise the member-for-member reverse of CloneToItemValue.
        /// </summary>
        public static WcfItemValue CloneToWcfItemValue(ItemValue itemValue)
        {
            if (itemValue == null)
            {
                return null;
            }

            var wcfItemValue = new WcfItemValue();
            wcfItemValue.CopyFrom(itemValue);
            return wcfItemValue;
        }

        /// <summary>
        /// Copies the identifier and value members into an ItemValue or a class derived from it.
        /// </summary>
        protected void CopyTo(ItemValue itemValue)
        {
            // Handles and Value are assigned by reference; Timestamp is a struct and is copied.
            itemValue.Name = Name;
            itemValue.ItemPath = ItemPath;
            itemValue.ClientHandle = ClientHandle;
            itemValue.ServerHandle = ServerHandle;
            itemValue.Value = Value;
            itemValue.QualitySpecified = QualitySpecified;
            itemValue.Timestamp = Timestamp;
            itemValue.TimestampSpecified = TimestampSpecified;
            itemValue.Unit = Unit;
            itemValue.Label = Label;
        }

        /// <summary>
        /// Copies the identifier and value members from an ItemValue or a class derived from it.
        /// </summary>
        protected void CopyFrom(ItemValue itemValue)
        {
            // Keep this list the mirror of CopyTo, or a round trip loses the missing member.
            Name = itemValue.Name;
            ItemPath = itemValue.ItemPath;
            ClientHandle = itemValue.ClientHandle;
            ServerHandle = itemValue.ServerHandle;
            Value = itemValue.Value;
            QualitySpecified = itemValue.QualitySpecified;
            Timestamp = itemValue.Timestamp;
            TimestampSpecified = itemValue.TimestampSpecified;
            Unit = itemValue.Unit;
            Label = itemValue.Label;
        }
    }
}
