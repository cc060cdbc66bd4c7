using System;
using System.Runtime.Serialization;
using SOLRELIO.Data;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// Item as sent across the service boundary: the identifier plus the request options.
    /// </summary>
    [DataContract]
    public class WcfItem : WcfItemIdentifier
    {
        #region Private Fields Area
        /// <summary>
        /// Label and the other request options below travel as data members, but the base
        /// identifier handles null input and name copying; every option defaults to null, false or
        /// zero.
        /// </summary>
        private string _Label;
        private bool _IsModbusItem;
        private Type _ReqType;
        private int _MaxAge;
        /// <summary>
        /// Each Specified flag is its own data member and is copied together with its value in
        /// every conversion below, so a zero value and an unset value stay distinguishable.
        /// </summary>
        private bool _MaxAgeSpecified;
        private bool _Active;
        private bool _ActiveSpecified;
        private float _Deadband;
        private bool _DeadbandSpecified;
        /// <summary>
        /// Unlike MaxAge, Active and Deadband, SamplingRate has no Specified flag, so zero is
        /// carried as an ordinary value.
        /// </summary>
        private int _SamplingRate;
        #endregion

        #region Properties
        [DataMember]
        public string Label
        {
            get { return _Label; }
            set { _Label = value; }
        }

        [DataMember]
        public bool IsModbusItem
        {
            get { return _IsModbusItem; }
            set { _IsModbusItem = value; }
        }

        /// <summary>
        /// No DataMember: a Type cannot be sent by the data contract serializer, so the value stays
        /// on the side that set it.
        /// </summary>
        public Type ReqType
        {
            get { return _ReqType; }
            set { _ReqType = value; }
        }

        [DataMember]
        public int MaxAge
        {
            get { return _MaxAge; }
            set { _MaxAge = value; }
        }

        [DataMember]
        public bool MaxAgeSpecified
        {
            get { return _MaxAgeSpecified; }
            set { _MaxAgeSpecified = value; }
        }

        [DataMember]
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }

        [DataMember]
        public bool ActiveSpecified
        {
            get { return _ActiveSpecified; }
            set { _ActiveSpecified = value; }
        }

        [DataMember]
        public float Deadband
        {
            get { return _Deadband; }
            set { _Deadband = value; }
        }

        [DataMember]
        public bool DeadbandSpecified
        {
            get { return _DeadbandSpecified; }
            set { _DeadbandSpecified = value; }
        }

        [DataMember]
        public int SamplingRate
        {
            get { return _SamplingRate; }
            set { _SamplingRate = value; }
        }
        #endregion

        #region Constructors
        public WcfItem()
        {
        }

        /// <summary>
        /// Only the identifier is copied; every request option keeps its default.
        /// </summary>
        public WcfItem(WcfItemIdentifier itemID)
            : base(itemID)
        {
        }

        /// <summary>
        /// Copies the identifier and the request options of another item; a null item leaves the
        /// defaults.
        /// </summary>
        public WcfItem(WcfItem item)
            : base(item)
        {
            // The base constructor has already handled a null item for the identifier; this guard
            // covers the option copy.
            if (item != null)
            {
                this.Label = item.Label;
                this.IsModbusItem = item.IsModbusItem;
                // ReqType has no DataMember, so on an instance received through the serializer
                // this copies null.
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

        /// <summary>
        /// Copies every member, both handles included, into a new Item.
        /// </summary>
        public Item CloneToItem()
        {
            // Both handles are object references and are shared with the new Item, not copied.
            // ReqType is null here when this instance came through the serializer.
            return new Item
            {
                Name = Name,
                ItemPath = ItemPath,
                ClientHandle = ClientHandle,
                ServerHandle = ServerHandle,
                Label = Label,
                IsModbusItem = IsModbusItem,
                ReqType = ReqType,
                MaxAge = MaxAge,
                MaxAgeSpecified = MaxAgeSpecified,
                Active = Active,
                ActiveSpecified = ActiveSpecified,
                Deadband = Deadband,
                DeadbandSpecified = DeadbandSpecified,
                SamplingRate = SamplingRate
            };
        }

        /// <summary>
        /// Null in gives null out; otherwise the member-for-member reverse of CloneToItem.
        /// </summary>
        public static WcfItem CloneToWcfItem(Item item)
        {
            // The copy below must list the same members as CloneToItem, or a round trip silently
            // drops one.
            if (item == null)
            {
                return null;
            }

            return new WcfItem
            {
                Name = item.Name,
                ItemPath = item.ItemPath,
                ClientHandle = item.ClientHandle,
                ServerHandle = item.ServerHandle,
                Label = item.Label,
                IsModbusItem = item.IsModbusItem,
                ReqType = item.ReqType,
                MaxAge = item.MaxAge,
                MaxAgeSpecified = item.MaxAgeSpecified,
                Active = item.Active,
                ActiveSpecified = item.ActiveSpecified,
                Deadband = item.Deadband,
                DeadbandSpecified = item.DeadbandSpecified,
                SamplingRate = item.SamplingRate
            };
        }
    }
}
