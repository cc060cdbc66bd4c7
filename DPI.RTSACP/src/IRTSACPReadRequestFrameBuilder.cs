using System;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Builds one request frame for an item collection, given the encryption state.
    /// </summary>
    public interface IRTSACPReadRequestFrameBuilder : IDisposable
    {
        RTSACPFrame BuildFrame(RTSACPItemCollection itemCollection, bool EncryptionStarted);
    }
}
