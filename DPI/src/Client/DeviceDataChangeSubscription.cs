/*
 * Polls a device synchronously and raises an event only for items that are new or whose value
 * changed since the last poll. Execute reads every subscribed item and stores the full result on
 * the base class. It then checks each item against a per-name baseline held in a private
 * collection. New or differing items go into one ReadResponse, which carries the read's status and
 * diagnostics. A poll with no changes raises nothing, and the baseline lasts until Dispose.
 */
using System;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;

using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;
namespace SOLRELIO.Client
{
    public class DeviceDataChangeSubscription : DeviceDataSubscription, IDeviceDataSubscription
    {
       
        #region Fields
        /// <summary>
        /// Last value seen for each item name. The first read of a name adds that result item here,
        /// and later reads overwrite its Value.
        /// </summary>
        private ItemValueResultCollection _CurrentValueResultCollection = new ItemValueResultCollection();

       

        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;
        #endregion

        #region Methods

        public DeviceDataChangeSubscription(IDevice device)
            : base(device)
        { 

            // Both constructors set PublishingInterval to 10. The base class holds the value.
            PublishingInterval = 10;
        }

        public DeviceDataChangeSubscription(string name, IDevice device)
            : base(name,device)
        { 
            PublishingInterval = 10;
        }

      
        public void Execute()
        {

            
            StatusCode serviceResult;
            DiagnosticInfoCollection diagnosicInfoCollection = null;

            ItemValueResultCollection resultCollection = null;


            if (_ItemsToSubscribeCollection.Count < 1)
                return;


            // While the subscription is inactive or has no handler, nothing is read and the
            // baseline does not advance. A change made meanwhile is reported on the next active
            // poll.
            if(_IsActive)
              if (DeviceSubscriptionEvent != null)
            {

                
                serviceResult = _Device.Read(new OperationContext(), _ItemsToSubscribeCollection, out resultCollection, out diagnosicInfoCollection);
                


                // Stamped after the call returns, even when the result collection is null.
                _LastReadTime = DateTime.Now;

                if (resultCollection != null)
                {

                    ResultCollection = resultCollection;

                    IsUpdatedOnce = true;

                    ItemValueResultCollection changedResultCollection = new ItemValueResultCollection();

                    foreach (var resultItem in resultCollection)
                    {
                        bool publish = false;

                        // An unseen name is always published, whatever its value.
                        if (!_CurrentValueResultCollection.Contains(resultItem.Name))
                        {
                            _CurrentValueResultCollection.Add(resultItem);
                            publish = true;
                        }

                        // For a name just added, this is the new value itself, so the test below
                        // finds no difference. Publish is already true.
                        object currentValue = _CurrentValueResultCollection[resultItem.Name].Value;

                        // Compares the stored value with the new one; either may be null.
                        if (!object.Equals(currentValue, resultItem.Value))
                        {
                            publish = true;
                        }

                        if (publish)
                        {
                            changedResultCollection.Add(resultItem);
                        }

                        currentValue = resultItem.Value;

                        
                        if(_CurrentValueResultCollection.Contains(resultItem.Name))
                        {
                            // Moves the baseline forward so the next poll compares against this
                            // read. Example: stored 5 and read 6 publishes 6 and stores 6; a
                            // following read of 6 publishes nothing.
                            _CurrentValueResultCollection[resultItem.Name].Value = resultItem.Value;
                        }


                    }


                    if (changedResultCollection.Count > 0)
                    { 

                        ReadResponse response = new ReadResponse(serviceResult, changedResultCollection, diagnosicInfoCollection);

                        SubscriptionEvent subEvent = new SubscriptionEvent(response,_Device);
                        

                        // Handlers run synchronously on the thread that called Execute.
                        DeviceSubscriptionEvent(this,subEvent);
                    }

                }
            }
        }
        #endregion

        
        protected override void Dispose(bool isDisposable)
        {
            // The base Dispose runs after this whether or not the flag is true.
            if (isDisposable == true)
            {

                _CurrentValueResultCollection.Dispose();
                _CurrentValueResultCollection = null;
            }

            base.Dispose(isDisposable);
        }
    }
}
