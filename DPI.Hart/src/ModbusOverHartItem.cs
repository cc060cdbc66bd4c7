/*
 * Bundles one Modbus command definition from configuration with the request frame built for it and
 * the response frame received back, so they travel together through one exchange. ToString shows
 * the definition's name, or an empty string when no definition is set.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Core;

namespace SOLRELIO.HART
{
    public class ModbusOverHartItem : IDisposable
    {
        /// <summary>
        /// 紀錄<see cref="SOLRELIO.Configuration.ModbusOverHartCommandDefinition"/>檔案內的Modbus Command項目
        /// </summary>
        public ModbusOverHartCommandDefinition Tag { get; set; }
        /// <summary>
        /// 紀錄產生的0 0 17 133要求封包
        /// </summary>
        public ModbusOverHartFrame RequestFrame { get; set; }

        /// <summary>
        /// 紀錄收到0 0 17 133回應封包
        /// </summary>
        public ModbusOverHartFrame ResponseFrame { get; set; }


        public ModbusOverHartItem()
        {
        }

        /// <summary>
        /// Only the definition is set here; both frames stay null until assigned.
        /// </summary>
        public ModbusOverHartItem(ModbusOverHartCommandDefinition tag)
        {
            Tag = tag;
        }

        public override string ToString()
        {
            if (Tag != null)
            {
                return Tag.Name;
            }
            return string.Empty;
        }
        #region "Dispose"
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The item owns all three objects: each is disposed, then set to null so a repeated
        /// Dispose skips it, and a frame shared with other code is disposed here as well.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (Tag != null)
                {
                    Tag.Dispose();
                    Tag = null;
                }
                if (RequestFrame != null)
                {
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
