using System;

namespace SOLRELIO.FF
{
    /// <summary>
    /// The item owns its command definition, so disposing the item disposes the definition; do not
    /// share one definition between items.
    /// </summary>
    public class FFItem : IDisposable {
        
        public FFCommandDefinition FFCommandDefinition { get; set; }

        public FFItem() { }

        public FFItem(FFCommandDefinition tag) {
            FFCommandDefinition = tag;
        }

        public override string ToString() {
            return FFCommandDefinition != null ? FFCommandDefinition.Name : string.Empty;
        }

        #region ' IDispoable support '

        /// <summary>
        /// Clean up managed and unmanaged
        /// resources
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean up the held command definition
        /// </summary>
        /// <param name="isDisposable">When true, disposes the
        /// command definition</param>
        protected virtual void Dispose(bool isDisposable) {

            // need to dispose?
            if (isDisposable && FFCommandDefinition != null) {
                
                FFCommandDefinition.Dispose();
                // Clearing the reference makes a second Dispose a no-op and makes ToString return
                // an empty string.
                FFCommandDefinition = null;
            }
        }

        #endregion
    }
}
