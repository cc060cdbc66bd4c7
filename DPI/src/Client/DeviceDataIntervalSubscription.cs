/*
 * Polls a device asynchronously and hands each complete read result to subscribers, whether or not
 * values changed. Execute builds an OperationContext from the subscription's priority and session
 * ID and starts ReadAsync. It then blocks, checking every 5 ms, until the returned operation
 * reports completion. The callback stores the result on the base class, calls
 * UpdateVariableCollection, and raises the event.
 */
using System;
using System.Linq;

using System.Xml.Serialization;

using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Network;

using System.Timers;
using System.Threading;


namespace SOLRELIO.Client
{
    public class DeviceDataIntervalSubscription : DeviceDataSubscription, IDeviceDataSubscription
    {
        #region Methods



        public DeviceDataIntervalSubscription(IDevice device)
            : base(device)
        { }

        public DeviceDataIntervalSubscription(string name , IDevice device)
            : base(name,device)
        { }

        /// <summary>
        /// Only this constructor sets the session ID. The others leave whatever the base class
        /// holds.
        /// </summary>
        public DeviceDataIntervalSubscription(string name, IDevice device, Guid sessionID)
            : base(name, device)
        {
            _SessionID = sessionID;
        }

        public void Execute()
        {
            if (_ItemsToSubscribeCollection == null || _ItemsToSubscribeCollection.Count < 1)
            {
                return;
            }

            if(_IsActive)
            if (DeviceSubscriptionEvent != null)
            {

                OperationContext opCtx = new OperationContext();                
                opCtx.Priority = this.Priority;
                opCtx.SessionID = _SessionID;

                if (_Device == null)
                {
                    return;
                }
                
                
                var ar = _Device.ReadAsync(opCtx, _ItemsToSubscribeCollection, (response) =>
                {


                    // Checked again in the callback, because the subscription may be deactivated
                    // or lose its handlers while the read is in flight.
                    if(_IsActive)
                        if (DeviceSubscriptionEvent != null)
                        {
                            if(response != null && response.ResultCollection !=null)
                            {
                                ResultCollection = response.ResultCollection;

                                IsUpdatedOnce = true;

                                // The result is stored and this update runs before the handlers
                                // are called.
                                UpdateVariableCollection(response.ResultCollection);

                                SubscriptionEvent se = new SubscriptionEvent(response,_Device);

                                DeviceSubscriptionEvent(this, se);
                            }

                        }


                });

                // Busy-waits on the thread that called Execute. No timeout applies here, so
                // Execute returns only once the async result reports completion.
                while (ar.IsCompleted != true)
                {
                    Thread.Sleep(5);                
                }

                // Stamped after completion. The change subscription instead stamps when its
                // synchronous read returns.
                _LastReadTime = DateTime.Now;
            }
        }

        
        /// <summary>
        /// The field target puts the attribute on the event's backing delegate field, so attached
        /// handlers are left out of binary serialization.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;


        #endregion


        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }
    }
}
