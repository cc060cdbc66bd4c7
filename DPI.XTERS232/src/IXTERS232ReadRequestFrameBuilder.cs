using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Builds request frames for reads: one item, one item at an explicit address, a batch, or an
    /// EOL frame per object ID.
    /// </summary>
    public interface IXTERS232ReadRequestFrameBuilder : IDisposable
    {
        /// <summary>
        /// This method is responsible to build the frame.
        /// </summary>
        /// <param name="item">An iconRS232Item.</param>
        /// <returns>An IIconRS232Frame.</returns>
        XTERS232Frame BuildFrame(XTERS232Item item);

        //Provided for address offset read.
        /// <summary>
        /// This method is responsible to build the frame.
        /// </summary>
        /// <param name="item">An iconRS232Item.</param>
        /// <param name="addressToRead">The address to read.</param>
        /// <returns>An IIconRS232Frame.</returns>
        XTERS232Frame BuildFrame(XTERS232Item item, int addressToRead);

        /// <summary>
        /// This method is responsible to build the frame.
        /// </summary>
        /// <param name="itemCollection">A collection of IIconRS232Item.</param>
        /// <returns>An IIconRS232Frame.</returns>
        XTERS232Frame BuildFrame(XTERS232ItemCollection itemCollection);

        /// <summary>
        /// This method is responsible to build the frame.
        /// </summary>
        /// <param name="objectID">ObjectID.</param>
        /// <returns>An IIconRS232Frame.</returns>
        XTERS232Frame BuildEOLFrame(int objectID);


    }
}
