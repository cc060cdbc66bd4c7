using System;
using System.Text;
using SOLRELIO.Core;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Identifies an item by name and optional path, plus opaque client and server handles.
    /// </summary>
    public class ItemIdentifier : SOLRELIOBase, System.ICloneable
    {
        #region Private Fields Area
        private string _ItemName;
        private string _ItemPath;
        private object _ClientHandle;
        private object _ServerHandle;
        #endregion

        /// <summary>
        /// Gets the name of the item or sets the value.
        /// </summary>
        public string Name
        {
            get { return _ItemName;}
            set {_ItemName = value;}
        }

        /// <summary>
        /// Gets or sets the Item path
        /// </summary>
        public string ItemPath
        {
            get { return _ItemPath; }
            set { _ItemPath = value; }
        }

        /// <summary>
        /// Gets or sets the value of the client handle.
        /// </summary>
        public object ClientHandle
        {
            get { return _ClientHandle; }
            set { _ClientHandle = value;}
        }

        /// <summary>
        /// Gets or sets the server handle.
        /// </summary>
        public object ServerHandle
        {
            get { return _ServerHandle; }
            set { _ServerHandle = value;}
        }

        /// <summary>
        /// Gets the key value as a combination of item path and name.
        /// </summary>
        public string Key
        {
            get
            {
                // Joins Name and ItemPath with CRLF and writes "null" for a missing part. For
                // example, Name "Temp" with no path gives "Temp\r\nnull", the same key as a path
                // holding the text "null".
                return new StringBuilder(64)
                    .Append(Name == null ? "null" : Name).Append("\r\n")
                    .Append(ItemPath == null ? "null" : ItemPath)
                    .ToString();
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the ItemIdentifier class.
        /// </summary>
        public ItemIdentifier()
		{
		}

        /// <summary>
        /// Initializes the name of the Item.
        /// </summary>
        /// <param name="itemName">The string inidcates name of the item.</param>
        public ItemIdentifier(string itemName)
        {
            this.ItemPath = null;
            this.Name = itemName;
        }

        /// <summary>
        /// Initializes the name and path of the item.
        /// </summary>
        /// <param name="itemPath">The string value of the item path.</param>
        /// <param name="itemName">The string value of the item name.</param>
        public ItemIdentifier(string itemPath, string itemName)
        {
            this.ItemPath = itemPath;
            this.Name = itemName;
        }

        /// <summary>
        /// Initializes the name and path and client handle.
        /// </summary>
        /// <param name="itemID">The ItemIdentifier class passing in the value.</param>
        public ItemIdentifier(ItemIdentifier itemID)
        {
            // A null source leaves every field at its default instead of throwing.
            if (itemID != null)
            {
                this.ItemPath = itemID.ItemPath;
                this.Name = itemID.Name;
                this.ClientHandle = itemID.ClientHandle;
                this.ServerHandle = itemID.ServerHandle;
            }
        }
        #endregion

        #region ICloneable Users

        public virtual object Clone()
        {
            // Shallow copy: the clone shares the same handle objects.
            return MemberwiseClone();
        }

        #endregion
    }
}
