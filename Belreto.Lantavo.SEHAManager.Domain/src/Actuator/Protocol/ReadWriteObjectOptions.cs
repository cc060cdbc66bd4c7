using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol
{
    /// <summary>
    /// Serve ad indicare cosa il generico servizio del protocollo vuole da uno specifico oggeto.
    /// </summary>
    public enum ReadWriteObjectOptions : byte
    {
        /// <summary>
        /// Update Master request.
        /// </summary>
        R = (byte)'R',
        /// <summary>
        /// Power On request.
        /// </summary>
        P = (byte)'P',
        /// <summary>
        /// Update None request. (Stop)
        /// </summary>
        N = (byte)'N',
        /// <summary>
        /// Queue request.
        /// </summary>
        Q = (byte)'Q',
        /// <summary>
        /// Read Generic request.
        /// </summary>
        r = (byte)'r',
        /// <summary>
        /// Read Identification.
        /// </summary>
        I = (byte)'I',
        /// <summary>
        /// Read identification.
        /// </summary>
        i = (byte)'i',
        /// <summary>
        /// Identification request.
        /// </summary>
        W = (byte)'W',
        /// <summary>
        /// Read that leaves the device's security state as it is: the generic read request.
        /// </summary>
        DO_NOT_RESET_SECURITY = r
    }
}
