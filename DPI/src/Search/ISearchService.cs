/*
 * Searches registered devices: devices are added or removed, and each query takes a maxCount and
 * returns a DataTable, optionally for one device.
 */
using System.Data;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Localization;

namespace SOLRELIO.Search
{
    /// <summary>
    /// Performs a search 
    /// </summary>
    public interface ISearchService
    {
        void AddDevice(IDevice device);
        void RemoveDevice(IDevice device);
        DataTable Search(string inputString, int maxCount);
        DataTable Search(string inputString, int maxCount, IDevice device);
        IResourceProvider GetResourceProvider();
    }
}
