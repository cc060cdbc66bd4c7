using System;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// One RTS-ACP data item: its command definition and the request/response frames exchanged for it.
    /// </summary>
    public class RTSACPItem : IDisposable
    {
        /// <summary>
        /// Gets or sets the command definition of the item.
        /// </summary>
        public RTSACPCommandDefinition Tag { get; set; }

        /// <summary>
        /// Gets or sets the request frame built for the item.
        /// </summary>
        public RTSACPFrame RequestFrame { get; set; }

        /// <summary>
        /// Gets or sets the response frame received for the item.
        /// </summary>
        public RTSACPFrame ResponseFrame { get; set; }

        /// <summary>
        /// With no Tag, ToString returns an empty string.
        /// </summary>
        public RTSACPItem()
        {
        }

        public RTSACPItem(RTSACPCommandDefinition tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Used wherever the item is shown as text. An item without a definition shows as an empty
        /// string, not as the type name.
        /// </summary>
        public override string ToString()
        {
            if (Tag != null)
            {
                return Tag.Name;
            }
            return string.Empty;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // The item has no finalizer here. The call lets a derived class that adds one skip it
            // after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the frames; the definition belongs to the device configuration and is shared, so it is not disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            // When called with false, the frames are left for the garbage collector and nothing is
            // touched.
            if (isDisposable)
            {
                RequestFrame = null;
                ResponseFrame = null;
            }
        }

        #endregion
    }
}
