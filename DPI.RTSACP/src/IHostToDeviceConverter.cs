/*
 * Writes an item value as bytes into a memory stream that is passed by reference.
 */
using System;
using System.IO;
namespace SOLRELIO.RTSACP
{
    public interface IHostToDeviceConverter : IDisposable
    {
        void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream);
        void Initialize();
    }
}
