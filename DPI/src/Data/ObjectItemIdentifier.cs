using System;
using SOLRELIO.Core;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Like ItemIdentifier but without a path or Key. It has only Name and the two handles.
    /// </summary>
    public class ObjectItemIdentifier : SOLRELIOBase, System.ICloneable
    {
        #region Private fields area

        private string _objectName;
        private object _ClientHandle;
        private object _ServerHandle;

        #endregion

        #region Public peroperty fields 
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        public string Name
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        /// <summary>
        /// Gets or sets client handle.
        /// </summary>
        public object ClientHandle
        {
            get { return _ClientHandle; }
            set { _ClientHandle = value; }
        }

        /// <summary>
        /// Gets or sets Server handle.
        /// </summary>
        public object ServerHandle
        {
            get { return _ServerHandle; }
            set { _ServerHandle = value; }
        }

        #endregion

        #region Constructor

        public ObjectItemIdentifier()
        {
        }

        #endregion

       #region ICloneable Member

        public virtual object Clone()
        {
            // Shallow copy: the clone shares the handle objects with the original.
            return MemberwiseClone();
        }

        #endregion
    }
}
