// Stand-in for the Opc.Da namespace of the OPC .NET API (OpcNetApi.dll): the Data Access server,
// its subscriptions (groups) and item types that SOLRELIO.OPCProxyServer uses. The server behind
// them is the simulated plant of SimulatedPlant.cs instead of a DCOM OPC server.
using System;
using System.Collections.Generic;

namespace Opc.Da
{
    [Serializable]
    public class Item : ItemIdentifier
    {
        public Item()
        {
        }

        public Item(ItemIdentifier item)
            : base(item)
        {
        }
    }

    [Serializable]
    public class ItemResult : Item
    {
        public ItemResult(ItemIdentifier item, ResultID resultID)
            : base(item)
        {
            ResultID = resultID;
        }

        public ResultID ResultID { get; set; }
    }

    [Serializable]
    public class ItemValue : ItemIdentifier
    {
        public ItemValue()
        {
        }

        public ItemValue(ItemIdentifier item)
            : base(item)
        {
        }

        public object Value { get; set; }

        public DateTime Timestamp { get; set; }
    }

    [Serializable]
    public class ItemValueResult : ItemValue
    {
        public ItemValueResult(ItemIdentifier item, ResultID resultID)
            : base(item)
        {
            ResultID = resultID;
        }

        public ResultID ResultID { get; set; }
    }

    /// <summary>
    /// Settings of a subscription (an OPC group).
    /// </summary>
    [Serializable]
    public class SubscriptionState
    {
        public string Name { get; set; }

        public bool Active { get; set; }
    }

    /// <summary>
    /// A group of items on the server, read and written synchronously.
    /// </summary>
    public interface ISubscription : IDisposable
    {
        string Name { get; }

        Item[] Items { get; }

        ItemResult[] AddItems(Item[] items);

        ItemValueResult[] Read(Item[] items);

        IdentifiedResult[] Write(ItemValue[] items);
    }

    public class Subscription : ISubscription
    {
        private readonly Server _Server;
        private readonly SubscriptionState _State;
        private readonly List<Item> _Items = new List<Item>();

        internal Subscription(Server server, SubscriptionState state)
        {
            _Server = server;
            _State = state;
        }

        public string Name
        {
            get { return _State.Name; }
        }

        public Item[] Items
        {
            get
            {
                lock (_Items)
                {
                    return _Items.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds the items; an item the server does not know gets E_UNKNOWN_ITEM_NAME and is not added.
        /// </summary>
        public ItemResult[] AddItems(Item[] items)
        {
            SimulatedPlant plant = _Server.Plant;
            ItemResult[] results = new ItemResult[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                ResultID resultID = plant.Exists(items[i].ItemName) ? ResultID.S_OK : ResultID.Da.E_UNKNOWN_ITEM_NAME;
                results[i] = new ItemResult(items[i], resultID);
                if (resultID == ResultID.S_OK)
                {
                    Item added = new Item(items[i]);
                    added.ServerHandle = items[i].ItemName;
                    lock (_Items)
                    {
                        _Items.Add(added);
                    }
                    results[i].ServerHandle = added.ServerHandle;
                }
            }
            return results;
        }

        public ItemValueResult[] Read(Item[] items)
        {
            SimulatedPlant plant = _Server.Plant;
            ItemValueResult[] results = new ItemValueResult[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                object value;
                // Read and Write go by ItemName here, so items never added still work; OPC servers
                // look items up by the server handle AddItems returned.
                ResultID resultID = plant.Read(items[i].ItemName, out value);
                results[i] = new ItemValueResult(items[i], resultID);
                results[i].Value = value;
                results[i].Timestamp = DateTime.Now;
            }
            return results;
        }

        public IdentifiedResult[] Write(ItemValue[] items)
        {
            SimulatedPlant plant = _Server.Plant;
            IdentifiedResult[] results = new IdentifiedResult[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                results[i] = new IdentifiedResult(items[i], plant.Write(items[i].ItemName, items[i].Value));
            }
            return results;
        }

        public void Dispose()
        {
            lock (_Items)
            {
                _Items.Clear();
            }
        }
    }

    /// <summary>
    /// An OPC Data Access server reached through its URL.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly Factory _Factory;
        private readonly URL _Url;
        private readonly List<ISubscription> _Subscriptions = new List<ISubscription>();
        private SimulatedPlant _Plant;

        public Server(Factory factory, URL url)
        {
            _Factory = factory;
            _Url = url;
        }

        public URL Url
        {
            get { return _Url; }
        }

        public bool IsConnected
        {
            get { return _Plant != null; }
        }

        internal SimulatedPlant Plant
        {
            get
            {
                if (_Plant == null)
                {
                    throw new ResultIDException(ResultID.E_FAIL, "The server is not connected.");
                }
                return _Plant;
            }
        }

        /// <summary>
        /// Connects; throws ResultIDException(E_NETWORK_ERROR) when the host's plant server is not running.
        /// </summary>
        public void Connect()
        {
            SimulatedPlant plant = _Factory.CreateInstance(_Url);
            if (plant == null || !plant.IsRunning)
            {
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "No OPC server at " + _Url);
            }
            _Plant = plant;
        }

        public void Disconnect()
        {
            lock (_Subscriptions)
            {
                foreach (ISubscription subscription in _Subscriptions)
                {
                    subscription.Dispose();
                }
                _Subscriptions.Clear();
            }
            _Plant = null;
        }

        public ISubscription CreateSubscription(SubscriptionState state)
        {
            // Checks the connection.
            SimulatedPlant plant = Plant;
            Subscription subscription = new Subscription(this, state);
            lock (_Subscriptions)
            {
                _Subscriptions.Add(subscription);
            }
            return subscription;
        }

        public void CancelSubscription(ISubscription subscription)
        {
            lock (_Subscriptions)
            {
                _Subscriptions.Remove(subscription);
            }
            subscription.Dispose();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
