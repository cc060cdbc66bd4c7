using System;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Builds a request frame from either one item value or a collection of them.
    /// </summary>
    public interface IRTSACPWriteRequestFrameBuilder : IDisposable
    {
        RTSACPFrame BuildFrame(RTSACPItemValue item);
        RTSACPFrame BuildFrame(RTSACPItemValueCollection itemCollection);
    }
}
