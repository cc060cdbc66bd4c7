using System;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.Client
{
    /// <summary>
    /// Groups device items under one name with a refresh interval and priority; reads are tracked
    /// by a session identifier that Unsubscribe cancels on the device.
    /// </summary>
    public class DeviceDataSubscription
    {
        #region Properties

        /// <summary>
        /// Session identifier
        /// </summary>
        protected Guid _SessionID = Guid.Empty;

        /// <summary>
        /// Device
        /// </summary>
        protected IDevice _Device;

        /// <summary>
        /// Subscription items to subscribe or publish to client
        /// </summary>
        protected ItemCollection _ItemsToSubscribeCollection = new ItemCollection();

        /// <summary>
        /// Last read operation time
        /// </summary>
        protected DateTime _LastReadTime = DateTime.MinValue;

        /// <summary>
        /// Subscription name for easy grouping
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Publishing interval
        /// </summary>
        public int PublishingInterval { get; set; }

        /// <summary>
        /// Update one time at device connection
        /// </summary>
        public bool UpdateOneTime { get; set; }

        /// <summary>
        /// Update one time at device connection completed
        /// </summary>
        public bool IsUpdatedOnce { get; set; }

        /// <summary>
        /// Is subscription active 
        /// </summary>
        protected bool _IsActive;
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        /// <summary>
        /// Subscription priority
        /// </summary>
        private int _SubscriptionPriority = 4;
        public int Priority
        {
            get { return _SubscriptionPriority; }
            set { _SubscriptionPriority = value; }
        }

        /// <summary>
        /// Subscription item expired or not
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // Expiry is measured from the last read time plus PublishingInterval seconds; with
                // the default of 10, a read at 12:00:00 expires at 12:00:10.
                DateTime expiredDateTime = _LastReadTime.AddSeconds(PublishingInterval);
                // A subscription that has never been read starts at DateTime.MinValue, so it
                // counts as expired on the first check.
                if (expiredDateTime > DateTime.Now)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Item value read result collection for each read operation
        /// </summary>
        public ItemValueResultCollection ResultCollection { get; protected set; }

        /// <summary>
        /// Subscription data only on device exceptional situation
        /// </summary>
        public bool IsExceptional { get; set; }

        /// <summary>
        /// Include if attribute
        /// </summary>
        public string IncludeIf { get; set; }

        /// <summary>
        /// DORTATRO
        /// </summary>
        public bool IsDORTATRO { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Subscription constructor
        /// </summary>
        /// <param name="device"></param>
        public DeviceDataSubscription(IDevice device)
        {
            // The default name is a fresh GUID so that unnamed subscriptions do not collide when
            // grouped by name.
            Name = Guid.NewGuid().ToString();
            // Each subscription gets its own session identifier, so cancelling requests for one
            // leaves the others running.
            _SessionID = Guid.NewGuid();

            _Device = device;

            UpdateOneTime = false;
            IsUpdatedOnce = false;

            // Interval is in seconds, as used by IsExpired.
            PublishingInterval = 10;
        }

        public DeviceDataSubscription(string name, IDevice device)
            : this(device)
        {
            // The chained constructor runs first and sets a GUID name, which is then replaced
            // here.
            this.Name = name;
        }
        #endregion

        /// <summary>
        /// Add item to subscription
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(Item item)
        {
            // Duplicate names are skipped silently, so the first item added under a name is kept.
            if (!ContainsItem(item.Name))
            {
                // Add item to subscription
                _ItemsToSubscribeCollection.Add(item);
            }
        }

        /// <summary>
        /// Returns the names of the subscription items separated by semicolons.
        /// </summary>
        /// <returns></returns>
        public new string ToString()
        {
            string returnValue = string.Empty;
            if (_ItemsToSubscribeCollection != null)
            {
                foreach (Item item in _ItemsToSubscribeCollection)
                {
                    // Every name is followed by a separator, including the last, so "A;B;" is
                    // returned for two items and an empty string for none.
                    returnValue += item.Name + ";";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Add item collection
        /// </summary>
        /// <param name="items"></param>
        public void AddItems(ItemCollection items)
        {
            if (items != null)
            {
                foreach (Item item in items)
                {
                    // Each item goes through AddItem, so duplicates within the collection being
                    // added are also dropped.
                    AddItem(item);
                }
            }
        }

        /// <summary>
        /// Check item already exists in subscription
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public bool ContainsItem(string itemName)
        {
            Item item = _ItemsToSubscribeCollection.Where(item1 => item1.Name.ToString()
                .Equals(itemName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            return _ItemsToSubscribeCollection.Contains(itemName);
        }

        /// <summary>
        /// Remove item from subscription
        /// If not found do nothing
        /// </summary>
        /// <param name="itemName"></param>
        public void RemoveItem(string itemName)
        {
            if (ContainsItem(itemName))
            {
                // Removal is by name through the collection's own lookup.
                _ItemsToSubscribeCollection.Remove(itemName);
            }
        }

        public void CheckAndRemoveItem(string itemName)
        {
            // Matches the name ignoring case, then removes that exact item instance.
            Item itemonCollection =
                _ItemsToSubscribeCollection.Where(x => x.Name.ToString()
                .Equals(itemName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            if ((itemonCollection != null) && (_ItemsToSubscribeCollection.Contains(itemonCollection)))
            {
                _ItemsToSubscribeCollection.Remove(itemonCollection);
            }
        }

        /// <summary>
        /// Remove all items
        /// </summary>
        public void RemoveAllItems()
        {
            _ItemsToSubscribeCollection.Clear();
        }

        /// <summary>
        /// Subscribe to publish data changes
        /// </summary>
        public void Subscribe()
        {
            // Only the flag changes here; nothing is read from the device at this point.
            _IsActive = true;
        }

        /// <summary>
        /// Unsubscribe from publish data changes
        /// </summary>
        public void Unsubscribe()
        {
            // The flag is cleared before the device cancels requests for this session.
            _IsActive = false;

            // Cancel active session id at the end of the subscription
            _Device.CancelRequests(_SessionID);
        }

        /// <summary>
        /// Get subscription items
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetItems()
        {
            return _ItemsToSubscribeCollection;
        }

        /// <summary>
        /// Update variable value changed events
        /// </summary>
        /// <param name="resultCollection"></param>
        protected void UpdateVariableCollection(ItemValueResultCollection resultCollection)
        {
            if (resultCollection != null)
            {
                foreach (ItemValueResult result in resultCollection)
                {
                    if ((result != null) && !string.IsNullOrEmpty(result.Name))
                    {

                        // Get or create variable on device
                        IVariable variable = _Device.GetOrCreateVariable(result.Name);
                        if (variable != null)
                        {
                            // The value is stored before the change event fires, so handlers see
                            // the new value.
                            variable.UpdateValue(result);
                            variable.FireValueChanged();
                        }
                    }
                }
            }
        }

        #region Disposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Disposes both the last read results and the item collection owned by this
                // subscription.
                if (ResultCollection != null)
                {
                    ResultCollection.Dispose();
                }

                if (_ItemsToSubscribeCollection != null)
                {
                    _ItemsToSubscribeCollection.Dispose();
                }
            }
        }

        #endregion
    }
}
