// Stand-in for the Opc namespace of the OPC .NET API (OpcNetApi.dll): the exception, server URL,
// factory and item identifier types that SOLRELIO.OPCProxyServer uses.
using System;

namespace Opc
{
    /// <summary>
    /// Thrown by a server call that fails as a whole; Result says why.
    /// </summary>
    [Serializable]
    public class ResultIDException : ApplicationException
    {
        private readonly ResultID _Result;

        public ResultIDException(ResultID result)
            : base(result.ToString())
        {
            _Result = result;
        }

        public ResultIDException(ResultID result, string message)
            : base(message)
        {
            _Result = result;
        }

        public ResultID Result
        {
            get { return _Result; }
        }
    }

    /// <summary>
    /// Address of an OPC server: scheme://host/path, e.g. opcda://plant1/AmsOpc.
    /// </summary>
    [Serializable]
    public class URL
    {
        public URL(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            string rest = url;
            int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
            Scheme = schemeEnd >= 0 ? rest.Substring(0, schemeEnd) : "opcda";
            rest = schemeEnd >= 0 ? rest.Substring(schemeEnd + 3) : rest;

            int pathStart = rest.IndexOf('/');
            HostName = pathStart >= 0 ? rest.Substring(0, pathStart) : rest;
            Path = pathStart >= 0 ? rest.Substring(pathStart + 1) : string.Empty;
        }

        public string Scheme { get; set; }

        public string HostName { get; set; }

        public string Path { get; set; }

        public override string ToString()
        {
            return string.Format("{0}://{1}/{2}", Scheme, HostName, Path);
        }
    }

    /// <summary>
    /// Creates the connection to a server from its URL. Here the connection is to the simulated
    /// plant server of that host (see Opc.Da.SimulatedPlant).
    /// </summary>
    [Serializable]
    public class Factory
    {
        internal virtual Da.SimulatedPlant CreateInstance(URL url)
        {
            return Da.SimulatedPlant.Get(url.HostName);
        }
    }

    /// <summary>
    /// Names an item on the server; the client handle is the caller's own object for the item.
    /// </summary>
    [Serializable]
    public class ItemIdentifier
    {
        public ItemIdentifier()
        {
        }

        public ItemIdentifier(string itemName)
        {
            ItemName = itemName;
        }

        public ItemIdentifier(ItemIdentifier itemID)
        {
            if (itemID != null)
            {
                ItemName = itemID.ItemName;
                ItemPath = itemID.ItemPath;
                ClientHandle = itemID.ClientHandle;
                ServerHandle = itemID.ServerHandle;
            }
        }

        public string ItemName { get; set; }

        public string ItemPath { get; set; }

        public object ClientHandle { get; set; }

        public object ServerHandle { get; set; }
    }

    /// <summary>
    /// Result of an operation on one item.
    /// </summary>
    [Serializable]
    public class IdentifiedResult : ItemIdentifier
    {
        public IdentifiedResult(ItemIdentifier item, ResultID resultID)
            : base(item)
        {
            ResultID = resultID;
        }

        public ResultID ResultID { get; set; }
    }
}
