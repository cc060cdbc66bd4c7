using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;

namespace SOLRELIO
{
    /// <summary>
    /// Proxy to the OPC server that the AMS channels talk through.
    /// </summary>
    public class OPCProxyServer
    {
        /// <summary>
        /// Connection property that holds the device's item path on the server
        /// ("/DeviceID/{id}/Param/" for HART, "/DeviceID/{id}/BLOCK/" for Fieldbus).
        /// </summary>
        private const string HART_UNIQUE_ID = "HART_UNIQUE_ID";

        /// <summary>
        /// Connection property naming the OPC server on the plant server; without it the server's
        /// URL is the plant server name alone.
        /// </summary>
        private const string OPCMONIKER = "OPCMONIKER";

        /// <summary>
        /// Null before the first Connect, after a failed Connect and after Disconnect. Every server
        /// call goes through the Server property, which throws while this is null or disconnected.
        /// </summary>
        private Opc.Da.Server _Server;

        /// <summary>
        /// Connection properties of the device the channel serves.
        /// </summary>
        public NamedProperties ConnectionProperties { get; set; }

        /// <summary>
        /// The group whose one item carries raw HART frames to and from the device.
        /// </summary>
        public OPCClientGroup RawCmdOPCClientGrp { get; set; }

        /// <summary>
        /// Connects to the OPC server of the plant server.
        /// </summary>
        public bool Connect(string plantServer)
        {
            try
            {
                string opcServer = ConnectionProperties != null && ConnectionProperties.ContainsKey(OPCMONIKER) ? ConnectionProperties[OPCMONIKER] : string.Empty;
                Opc.URL url = new Opc.URL(string.Format("opcda://{0}/{1}", plantServer, opcServer));
                _Server = new Opc.Da.Server(new Opc.Factory(), url);
                // Any exception from building or connecting the server is caught below and
                // reported as false.
                _Server.Connect();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("OPCProxyServer :: Connect: failed to connect to the OPC server of {0}: {1}", plantServer, ex.Message));
                // Clearing the field after a failure means IsConnected reports false and the
                // Server property throws, so no half-built server is used.
                _Server = null;
                return false;
            }
        }

        public bool IsConnected()
        {
            // Both checks are needed: a server object can exist and still have lost its
            // connection.
            return _Server != null && _Server.IsConnected;
        }

        public void Disconnect()
        {
            // Calling Disconnect twice, or before Connect, does nothing.
            if (_Server != null)
            {
                _Server.Disconnect();
                _Server = null;
            }
        }

        /// <summary>
        /// Creates a group on the connected OPC server and returns the server-side group.
        /// </summary>
        public virtual object CreateGroup(string groupName)
        {
            // The group is created inactive. Its values are moved only by the explicit ReadOPCItem
            // and WriteOPCItem calls in this class. When the proxy is not connected this throws
            // ResultIDException.
            return Server.CreateSubscription(new Opc.Da.SubscriptionState { Name = groupName, Active = false });
        }

        /// <summary>
        /// Adds the items of the group to its server-side group; the item names are the device
        /// description items of the device, under the device's item path.
        /// </summary>
        public virtual void AddItems(ref OPCClientGroup opcClientGroup)
        {
            // The item path is put in front of every item name. Example: path
            // "/DeviceID/{id}/Param/" and item "PV" give "/DeviceID/{id}/Param/PV". Without
            // HART_UNIQUE_ID the item names are used as they stand.
            string devicePath = ConnectionProperties != null && ConnectionProperties.ContainsKey(HART_UNIQUE_ID) ? ConnectionProperties[HART_UNIQUE_ID] : string.Empty;
            AddServerItems(opcClientGroup, devicePath);
        }

        /// <summary>
        /// Adds the raw HART command item of the group; its item name is the full item name.
        /// </summary>
        public void AddRawHartCmd(ref OPCClientGroup opcClientGroup)
        {
            // No path is put in front, so the raw item's ItemName must already be the full item
            // name on the server.
            AddServerItems(opcClientGroup, string.Empty);
        }

        /// <summary>
        /// Removes a group that CreateGroup returned.
        /// </summary>
        public void RemoveGroup(object group)
        {
            Opc.Da.ISubscription subscription = group as Opc.Da.ISubscription;
            // A group that is not a subscription, or a call after Disconnect, is ignored and
            // nothing is thrown.
            if (subscription != null && _Server != null)
            {
                _Server.CancelSubscription(subscription);
            }
        }

        /// <summary>
        /// Reads the items of the group into their values and results. Returns 0 when every item
        /// was read, else the HRESULT of the first item that failed.
        /// </summary>
        public long ReadOPCItem(OPCClientGroup opcClientGroup)
        {
            Opc.Da.ISubscription subscription = SubscriptionOf(opcClientGroup);
            // Server items are matched to client items by client handle, so items[i] belongs to
            // ItemCollection[i]. The results below rely on that index match.
            Opc.Da.Item[] items = ServerItemsOf(opcClientGroup, subscription);
            if (items == null)
            {
                // If one client item was never added to the server group, the whole read fails and
                // the server is not called.
                return Opc.ResultID.Da.E_UNKNOWN_ITEM_NAME.Code;
            }

            // The results are taken to follow the order of the items passed in, which is the order
            // of ItemCollection.
            Opc.Da.ItemValueResult[] results = subscription.Read(items);
            long status = 0;
            for (int i = 0; i < results.Length; i++)
            {
                OPCClientSideItem clientItem = opcClientGroup.ItemCollection[i];
                clientItem.ResultID = results[i].ResultID;
                // Only a good read replaces the value. A failed item keeps its previous value, but
                // its ResultID shows the failure.
                if (results[i].ResultID == Opc.ResultID.S_OK)
                {
                    clientItem.Value = results[i].Value;
                }
                else if (status == 0)
                {
                    status = results[i].ResultID.Code;
                }
            }
            return status;
        }

        /// <summary>
        /// Writes the values of the group's items. Returns 0 when every item was written, else the
        /// HRESULT of the first item that failed.
        /// </summary>
        public long WriteOPCItem(OPCClientGroup opcClientGroup)
        {
            Opc.Da.ISubscription subscription = SubscriptionOf(opcClientGroup);
            Opc.Da.Item[] items = ServerItemsOf(opcClientGroup, subscription);
            if (items == null)
            {
                return Opc.ResultID.Da.E_UNKNOWN_ITEM_NAME.Code;
            }

            Opc.Da.ItemValue[] values = new Opc.Da.ItemValue[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // Each value is built from the matching server item, so the values follow
                // ItemCollection order.
                values[i] = new Opc.Da.ItemValue(items[i]) { Value = opcClientGroup.ItemCollection[i].Value };
            }

            Opc.IdentifiedResult[] results = subscription.Write(values);
            long status = 0;
            for (int i = 0; i < results.Length; i++)
            {
                opcClientGroup.ItemCollection[i].ResultID = results[i].ResultID;
                // As in ReadOPCItem, the first failing item decides the return value and every
                // item keeps its own result.
                if (results[i].ResultID != Opc.ResultID.S_OK && status == 0)
                {
                    status = results[i].ResultID.Code;
                }
            }
            return status;
        }

        /// <summary>
        /// Sends a HART command with its data to the device through the raw command item and
        /// reads back the reply: command, byte count, response code, device status and data.
        /// Returns 0 when both went through, else the HRESULT of the failure.
        /// </summary>
        public long WriteHARTFrameItem(byte[] data, short cmd, out byte[] reply)
        {
            // reply stays null on every failure path, including a failed read-back after a good
            // write.
            reply = null;
            if (RawCmdOPCClientGrp == null || RawCmdOPCClientGrp.ItemCollection == null || RawCmdOPCClientGrp.ItemCollection.Count == 0)
            {
                return Opc.ResultID.Da.E_UNKNOWN_ITEM_NAME.Code;
            }

            // Frame layout: command byte, data length byte, then the data. Example: cmd 3 with
            // data {0x10, 0x20} gives the four-byte frame {3, 2, 0x10, 0x20}. data must not be
            // null. An empty array gives a two-byte frame.
            byte[] frame = new byte[data.Length + 2];
            frame[0] = (byte)cmd;
            frame[1] = (byte)data.Length;
            Array.Copy(data, 0, frame, 2, data.Length);

            // Only the first item of the raw command group carries frames, and the same item is
            // written and then read back.
            OPCClientSideItem rawItem = RawCmdOPCClientGrp.ItemCollection[0];
            rawItem.Value = frame;
            // The read-back is done only after the write has gone through, so a failed write never
            // returns a stale reply.
            long status = WriteOPCItem(RawCmdOPCClientGrp);
            if (status != 0)
            {
                return status;
            }

            status = ReadOPCItem(RawCmdOPCClientGrp);
            if (status == 0)
            {
                // If the value read is not a byte array, reply stays null even though the status
                // is 0.
                reply = rawItem.Value as byte[];
            }
            return status;
        }

        private Opc.Da.Server Server
        {
            get
            {
                // A dropped connection shows up here as ResultIDException with E_FAIL, before any
                // call reaches the OPC library.
                if (_Server == null || !_Server.IsConnected)
                {
                    throw new Opc.ResultIDException(Opc.ResultID.E_FAIL, "The OPC server is not connected.");
                }
                return _Server;
            }
        }

        private static Opc.Da.ISubscription SubscriptionOf(OPCClientGroup opcClientGroup)
        {
            // Group must be the object that CreateGroup returned. A null group, or any other
            // object, throws ResultIDException.
            Opc.Da.ISubscription subscription = opcClientGroup == null ? null : opcClientGroup.Group as Opc.Da.ISubscription;
            if (subscription == null)
            {
                throw new Opc.ResultIDException(Opc.ResultID.E_FAIL, "The group has no server-side group.");
            }
            return subscription;
        }

        /// <summary>
        /// Adds one server item per client item; the client item is the server item's client handle.
        /// </summary>
        private static void AddServerItems(OPCClientGroup opcClientGroup, string devicePath)
        {
            Opc.Da.ISubscription subscription = SubscriptionOf(opcClientGroup);
            List<Opc.Da.Item> items = new List<Opc.Da.Item>();
            foreach (OPCClientSideItem clientItem in opcClientGroup.ItemCollection)
            {
                // The client item object itself is the client handle. ServerItemsOf finds it again
                // by reference, so the same OPCClientSideItem instance must stay in ItemCollection
                // for reads and writes to work.
                items.Add(new Opc.Da.Item { ItemName = devicePath + clientItem.ItemName, ClientHandle = clientItem });
            }

            // An item the server refuses is only logged, and its ResultID is kept. The call does
            // not fail, but later reads and writes may find the group incomplete.
            Opc.Da.ItemResult[] results = subscription.AddItems(items.ToArray());
            for (int i = 0; i < results.Length; i++)
            {
                opcClientGroup.ItemCollection[i].ResultID = results[i].ResultID;
                if (results[i].ResultID != Opc.ResultID.S_OK)
                {
                    Log.Error(string.Format("OPCProxyServer :: AddItems: the server refused the item {0}: {1}", results[i].ItemName, results[i].ResultID));
                }
            }
        }

        /// <summary>
        /// The server items of the group's client items, in their order; null when one of them was
        /// never added.
        /// </summary>
        private static Opc.Da.Item[] ServerItemsOf(OPCClientGroup opcClientGroup, Opc.Da.ISubscription subscription)
        {
            Opc.Da.Item[] serverItems = subscription.Items;
            Opc.Da.Item[] items = new Opc.Da.Item[opcClientGroup.ItemCollection.Count];
            for (int i = 0; i < items.Length; i++)
            {
                OPCClientSideItem clientItem = opcClientGroup.ItemCollection[i];
                // Matching is by reference and not by name, so a new client item with the same
                // name as an added one is not found.
                items[i] = serverItems.FirstOrDefault(I => ReferenceEquals(I.ClientHandle, clientItem));
                if (items[i] == null)
                {
                    // One missing item makes the whole lookup null. Callers then return
                    // E_UNKNOWN_ITEM_NAME without touching the server.
                    return null;
                }
            }
            return items;
        }
    }
}
