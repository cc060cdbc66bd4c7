using System;
using SOLRELIO.Configuration;
using SOLRELIO.Core;

namespace SOLRELIO.FF
{
    /// <summary>
    /// One Modbus register item: its definition plus the request and response frames exchanged for
    /// it.
    /// </summary>
    public class ModbusOverFFItem : IDisposable
    {
        /// <summary>
        /// The register command definition of the item (<see cref="ModbusOverFFCommandDefinition"/>).
        /// </summary>
        public ModbusOverFFCommandDefinition Tag { get; set; }
        /// <summary>
        /// The request frame built for the item.
        /// </summary>
        public ModbusOverFFFrame RequestFrame { get; set; }

        /// <summary>
        /// The response frame received for the item.
        /// </summary>
        public ModbusOverFFFrame ResponseFrame { get; set; }


        /// <summary>
        /// Leaves Tag null, so ToString returns empty text until a definition is set.
        /// </summary>
        public ModbusOverFFItem()
        {
        }

        public ModbusOverFFItem(ModbusOverFFCommandDefinition tag)
        {
            Tag = tag;
        }

        public override string ToString()
        {
            if (Tag != null)
            {
                // The item displays as the name of its definition.
                return Tag.Name;
            }
            // With no definition, as after Dispose, the item displays as empty text.
            return string.Empty;
        }
        #region "Dispose"
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The item owns its definition and both frames: each is disposed here, so a
                // definition shared with other items must not be passed in.
                if (Tag != null)
                {
                    Tag.Dispose();
                    // Each field is set to null so a second Dispose call skips it instead of
                    // disposing it twice.
                    Tag = null;
                }
                if (RequestFrame != null)
                {
                    // Disposing a frame also drops its Data buffer.
                    RequestFrame.Dispose();
                    RequestFrame = null;
                }
                if (ResponseFrame != null)
                {
                    ResponseFrame.Dispose();
                    ResponseFrame = null;
                }

            }
        }

        #endregion
    }
}
