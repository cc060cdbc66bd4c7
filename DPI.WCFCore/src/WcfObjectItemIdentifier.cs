/*
 * Base data contract holding an object item's name and its client and server handles, with a
 * shallow clone.
 */
using System;
using System.Runtime.Serialization;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfObjectItemIdentifier : ICloneable
    {
        #region Memebrs
        private string _objectItemName;
        /// <summary>
        /// Both handles are untyped and start as null until assigned.
        /// </summary>
        private object m_ClientHandle = null;
        private object m_ServerHandle = null;
        #endregion

        #region Properties
        /// <summary>
        /// The Object Name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return _objectItemName;
            }
            set
            {
                _objectItemName = value;
            }
        }

        [DataMember]
        public object ClientHandle
        {
            get
            {
                return this.m_ClientHandle;
            }
            set
            {
                this.m_ClientHandle = value;
            }
        }

        [DataMember]
        public object ServerHandle
        {
           get
            {
                return this.m_ServerHandle;
            }
            set
            {
                this.m_ServerHandle = value;
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies the runtime type's fields, so cloning a WcfObjectItem yields a
        /// WcfObjectItem. Referenced objects such as the handles and any Value are shared, not
        /// copied. The method is virtual so a subclass can replace it.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
