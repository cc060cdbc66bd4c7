/*
 * Converts a received message stream into a result item that is passed by reference.
 */
using System;
using System.IO;
namespace SOLRELIO.RTSACP
{
    public interface IDeviceToHostConverter : IDisposable
    {
        void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem);
        void Initialize();
    }
}
