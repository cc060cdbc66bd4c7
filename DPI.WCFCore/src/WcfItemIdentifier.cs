using System;
using System.Runtime.Serialization;

namespace SOLRELIO.WCFCore
{
    /// <summary>
    /// ItemIdentifier as sent across the service boundary: name, path and the client and server
    /// handles.
    /// </summary>
    [DataContract]
    public class WcfItemIdentifier : ICloneable
    {
        #region Private Fields Area
        /// <summary>
        /// The serialized member name comes from the property, Name, not from this field.
        /// </summary>
        private string _ItemName;
        private string _ItemPath;
        /// <summary>
        /// Typed as object, so the serializer writes each handle's runtime type; types other than
        /// primitives must be known to the serializer on both ends.
        /// </summary>
        private object _ClientHandle;
        private object _ServerHandle;
        #endregion

        #region Properties
        [DataMember]
        public string Name
        {
            get { return _ItemName; }
            set { _ItemName = value; }
        }

        [DataMember]
        public string ItemPath
        {
            get { return _ItemPath; }
            set { _ItemPath = value; }
        }

        [DataMember]
        public object ClientHandle
        {
            get { return _ClientHandle; }
            set { _ClientHandle = value; }
        }

        [DataMember]
        public object ServerHandle
        {
            get { return _ServerHandle; }
            set { _ServerHandle = value; }
        }
        #endregion

        #region Constructors
        public WcfItemIdentifier()
        {
        }

        /// <summary>
        /// A null source leaves every field at its default.
        /// </summary>
        public WcfItemIdentifier(WcfItemIdentifier itemID)
        {
            // Handles are copied by reference, so both instances share the same handle objects.
            if (itemID != null)
            {
                this.Name = itemID.Name;
                this.ItemPath = itemID.ItemPath;
                this.ClientHandle = itemID.ClientHandle;
                this.ServerHandle = itemID.ServerHandle;
            }
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Shallow copy: the clone shares the same handle objects.
        /// </summary>
        public virtual object Clone()
        {
            // MemberwiseClone returns the runtime type, so a derived instance clones as that
            // derived type with all its fields, its own included, copied shallowly.
            return MemberwiseClone();
        }
        #endregion
    }
}
