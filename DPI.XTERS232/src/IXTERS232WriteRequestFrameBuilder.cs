using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Builds request frames for writes. The overload that takes an address writes to that address
    /// instead of the item's own address.
    /// </summary>
    public interface IXTERS232WriteRequestFrameBuilder : IDisposable
    {
        /// <summary>
        /// This method is responsible to build the frame.
        /// </summary>
        /// <param name="item">An iconRS232Item.</param>
        /// <returns>An IIconRS232Frame.</returns>
        XTERS232Frame BuildFrame(XTERS232ItemValue item);

        //Provided for address offset write.
        /// <summary>
        /// This method is responsible to build the frame.
        /// </summary>
        /// <param name="item">An iconRS232Item.</param>
        /// <param name="addressToWrite">The address to write.</param>
        /// <returns>An IIconRS232Frame.</returns>
        XTERS232Frame BuildFrame(XTERS232ItemValue item, int addressToWrite);



    }
}
