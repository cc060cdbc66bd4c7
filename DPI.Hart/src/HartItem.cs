using System;

namespace SOLRELIO.HART
{
    /// <summary>
    /// The item owns its command definition, so disposing the item disposes the definition; do not
    /// share one definition between items.
    /// </summary>
    public class HartItem : IDisposable
    {
        public HartCommandDefinition HartCommandDefinition { get; set; }

        /// <summary>
        /// This leaves the definition null. ToString then returns an empty string, and Dispose does
        /// nothing.
        /// </summary>
        public HartItem() { }

        public HartItem(HartCommandDefinition tag)
        {
            HartCommandDefinition = tag;
        }

        public override string ToString()
        {
            return HartCommandDefinition != null ? HartCommandDefinition.Name : string.Empty;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable && HartCommandDefinition != null)
            {
                HartCommandDefinition.Dispose();
                // Clearing the reference makes a second Dispose call do nothing.
                HartCommandDefinition = null;
            }
        }
    }
}
