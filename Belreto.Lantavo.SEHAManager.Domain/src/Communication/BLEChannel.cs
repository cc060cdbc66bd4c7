/*
 * Runs a serial-style byte channel over one BLE GATT service. OpenChannel connects to the device
 * by its numeric address, looks up six characteristics and subscribes to their notifications. It
 * then writes an MTU suggestion and an initial credit count, and only then marks the channel open.
 * Incoming data indications are appended to _DataBuffer under a lock, and ReceiveData reads
 * forward through that buffer from readFromBufferIndex. SendData first clears the buffer through
 * Reset, then writes the payload in chunks no larger than MAX_MTU_SIZE, which the TX MTU
 * notification can raise. Both sides keep credit counters: received packets spend local credits
 * and trigger a refill write, while remote credit notifications add to _remoteCredits and each
 * successful write subtracts one.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    /// <summary>
    /// Keeps the device address and the base channel settings; no connection is made until
    /// OpenChannel, and CloseChannel can be called at any stage to release whatever was acquired.
    /// </summary>
    public class BLEChannel : ChannelBase
    {
        #region Private Members
        /// <summary>
        /// Must be the decimal text of the 64-bit Bluetooth address, because ConnectBLETelitDevice
        /// parses it with UInt64.TryParse; hex or colon-separated text fails the parse, and the
        /// connect then returns false without trying the device.
        /// </summary>
        private string m_DeviceAddress;
        /// <summary>
        /// Set and cleared by ConnectionStatusChanged and cleared by CloseChannel; SendData writes
        /// nothing unless it is true.
        /// </summary>
        private bool _isDeviceConnected;
        private BluetoothLEDevice _telitBLEDeviceClient = null;
        /// <summary>
        /// Service and characteristic handles are filled in by ConnectBLETelitDevice and set back
        /// to null by CloseChannel; the characteristics come from this service and are only used
        /// while it is held.
        /// </summary>
        GattDeviceService TERMINAL_IO_GATT_Service = null;
        GattCharacteristic UART_TX_CREDIT_characteristic = null;
        GattCharacteristic UART_TX_DATA_characteristic = null;
        GattCharacteristic UART_RX_CREDIT_characteristic = null; 
        GattCharacteristic UART_RX_DATA_characteristic = null;
        GattCharacteristic UART_TX_MTU_characteristic = null;
        GattCharacteristic UART_RX_MTU_characteristic = null;

        private const string TERMINAL_IO_GATT_SERVICE_UUID = "0000fefb-0000-1000-8000-00805f9b34fb";
        private const string UART_RX_UUID = "00000001-0000-1000-8000-008025000000";
        private const string UART_TX_UUID = "00000002-0000-1000-8000-008025000000";
        private const string UART_RX_CREDITS_UUID = "00000003-0000-1000-8000-008025000000";
        private const string UART_TX_CREDITS_UUID = "00000004-0000-1000-8000-008025000000";
        private const string UART_RX_MTU_UUID = "00000009-0000-1000-8000-008025000000";
        private const string UART_TX_MTU_UUID = "0000000A-0000-1000-8000-008025000000";

        /// <summary>
        /// Local credits are topped up to 64 once they fall to 16 or below; the same 64 also caps
        /// the remote credit count.
        /// </summary>
        const int MAX_RX_CREDITS_COUNT = 64;
        const int MIN_RX_CREDITS_COUNT = 16;

        /// <summary>
        /// One-byte credit grant written to the RX credit characteristic as the last step of
        /// connecting.
        /// </summary>
        private byte MAX_CREDITS_ALLOWED = 255;
        /// <summary>
        /// Chunk size used by SendData; it starts at 20 and is changed only by the TX MTU
        /// notification handler.
        /// </summary>
        private int MAX_MTU_SIZE = 20;

        /// <summary>
        /// Receive capacity since the last Reset; the data handler drops any bytes that would go
        /// past 3024.
        /// </summary>
        protected static readonly int MaxBuffSize = 3024;
        protected byte[] _DataBuffer = new byte[MaxBuffSize];
        /// <summary>
        /// Count of valid bytes in _DataBuffer; the data handler appends at this position and
        /// ReceiveData compares it with readFromBufferIndex plus the requested count.
        /// </summary>
        private int _telitBLENumberOfBytesRecieved = 0;

        private int _localCredits = 0;
        private int _remoteCredits = 0;
        /// <summary>
        /// Static, so the data handlers of every BLEChannel instance take the same lock and run one
        /// after another.
        /// </summary>
        private static object lockObj = new object();
        private int readFromBufferIndex = 0;

        /// <summary>
        /// Called by SendData before each send so that the reply is stored from index 0; the buffer
        /// is replaced by a new zeroed array of the same length, which also clears _DataBuffer[0]
        /// that ReceiveData tests.
        /// </summary>
        protected void Reset()
        {
            readFromBufferIndex = 0;
            _telitBLENumberOfBytesRecieved = 0;
            if (this._DataBuffer != null)
            { 
                this._DataBuffer = Enumerable.Repeat<byte>(0, this._DataBuffer.Length).ToArray<byte>();
            }
        }

        #endregion

        #region "Constructures and Destructures"
        /// <summary>
        /// Only stores settings; the speed value is fixed at 115200 whatever the address.
        /// </summary>
        public BLEChannel(string bleDeviceAddress, int iFlushWaitingTime, int iReadWaitingTime, int iWriteWaitingTime, int iChannelTimeout, bool hasTimer)
            : base(iFlushWaitingTime, iReadWaitingTime, iWriteWaitingTime, iChannelTimeout, hasTimer)
        {
            this.m_DeviceAddress = bleDeviceAddress;
            this.m_lChannelSpeed = 115200;//for client, Speed is not set
        }

        #endregion

        /// <summary>
        /// Blocks the calling thread on Task.Run(...).Result until the whole connect sequence ends;
        /// the device argument is not used, and when the connect returns false m_boIsOpen keeps its
        /// previous value.
        /// </summary>
        public override void OpenChannel(IDeviceInfo device)
        {
            if (Task.Run(async () => { return await this.ConnectBLETelitDevice(); }).Result)
            {
                m_boIsOpen = true;
            }
        }

        /// <summary>
        /// Unsubscribes the notifications, releases the GATT service and the device, and marks the
        /// channel closed. It is also called while connecting, when the service lacks a characteristic.
        /// </summary>
        public override void CloseChannel()
        {
            // Handlers are detached before the references are dropped, so later notifications no
            // longer reach this instance.
            if (UART_TX_MTU_characteristic != null)
                UART_TX_MTU_characteristic.ValueChanged -= UART_TX_MTU_characteristic_ValueChanged;
            if (UART_TX_CREDIT_characteristic != null)
                UART_TX_CREDIT_characteristic.ValueChanged -= UART_TX_CREDIT_characteristic_ValueChanged;
            if (UART_TX_DATA_characteristic != null)
                UART_TX_DATA_characteristic.ValueChanged -= UART_TX_DATA_characteristic_ValueChanged;

            UART_TX_MTU_characteristic = null;
            UART_RX_MTU_characteristic = null;
            UART_TX_CREDIT_characteristic = null;
            UART_TX_DATA_characteristic = null;
            UART_RX_CREDIT_characteristic = null;
            UART_RX_DATA_characteristic = null;

            // The service is disposed before the device it came from, then the device's status
            // handler is removed and the device disposed.
            if (TERMINAL_IO_GATT_Service != null)
            {
                TERMINAL_IO_GATT_Service.Dispose();
                TERMINAL_IO_GATT_Service = null;
            }

            if (_telitBLEDeviceClient != null)
            {
                _telitBLEDeviceClient.ConnectionStatusChanged -= this.ConnectionStatusChanged;
                _telitBLEDeviceClient.Dispose();
                _telitBLEDeviceClient = null;
            }

            _isDeviceConnected = false;
            m_boIsOpen = false;
        }

        /// <summary>
        /// Returns true only after every step succeeds: address parse, device lookup, service
        /// lookup, all six characteristics, the credit and data subscriptions, the MTU write and
        /// the credit write. CloseChannel is called here only when a characteristic lookup fails; a
        /// failure in a later subscription or write returns false and leaves the device and
        /// handlers attached until CloseChannel runs.
        /// </summary>
        private async Task<bool> ConnectBLETelitDevice()
        {
            var rc = false;
            int retryCount = 0;
            int numberOfTimesToRetryToConnect = 3;
            UInt64 bleDeviceAddress = 0;

            // When the address does not parse, nothing is attempted and the method returns false.
            if (UInt64.TryParse(m_DeviceAddress, out bleDeviceAddress))
            {
                //Connect to Telit BLE device.  
                do
                {
                    try
                    { //Connect to Telit BLE device.  Need the address of the device which is acquired on a previous scan.

                        // A null device or an exception is followed by a 1 s pause, and at most 3
                        // attempts are made. For example, two null results and then a device take
                        // about 2 s plus the calls, and three nulls end the loop with no device,
                        // so the method returns false.
                        this._telitBLEDeviceClient = await BluetoothLEDevice.FromBluetoothAddressAsync(bleDeviceAddress);

                        if (_telitBLEDeviceClient == null)
                        {
                            await Task.Delay(1000);
                        }
                    }
                    catch(Exception)
                    {
                        await Task.Delay(1000);
                    }
                    retryCount++;
                } while (retryCount < numberOfTimesToRetryToConnect && this._telitBLEDeviceClient == null);

                if (this._telitBLEDeviceClient != null)
                {
                    //Add all BLE event handlers
                    BluetoothLEDevice bluetoothLeDevice = this._telitBLEDeviceClient;
                    // Subscribed before service discovery, so status changes during the lookups
                    // already update _isDeviceConnected.
                    bluetoothLeDevice.ConnectionStatusChanged += this.ConnectionStatusChanged;                   
                                  
                    //We need to make sure GATT services are available 
                    Guid serviceId = new Guid(TERMINAL_IO_GATT_SERVICE_UUID);
                    retryCount = 0;

                    GattDeviceServicesResult services = null;
                    do
                    {
                        // Retried up to 50 times with no delay while the status is not Success; a
                        // null result ends the loop at once.
                        services = await this._telitBLEDeviceClient.GetGattServicesForUuidAsync(serviceId);
                        retryCount++;
                    }
                    while (services != null && services.Status != GattCommunicationStatus.Success && retryCount < 50);

                    if (services != null && services.Status == GattCommunicationStatus.Success && services.Services.Count > 0)
                    {
                        // Only the first service matching the UUID is used.
                        this.TERMINAL_IO_GATT_Service = services.Services[0];

                        if (this.TERMINAL_IO_GATT_Service != null)
                        {
                            //Cache transmit charateristics 
                            Guid txMTUGuid = new Guid(UART_TX_MTU_UUID);
                            var txMtuG = await this.TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(txMTUGuid);
                            //Cache receive charateristics 
                            Guid rxMTUGuid = new Guid(UART_RX_MTU_UUID);
                            var rxMtuG = await this.TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(rxMTUGuid);
                            //Cache transmit charateristics 
                            Guid txCreditGuid = new Guid(UART_TX_CREDITS_UUID);
                            var txCreditG = await this.TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(txCreditGuid);
                            //Cache transmit charateristics 
                            Guid txGuid = new Guid(UART_TX_UUID);
                            var txG = await this.TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(txGuid);
                            //Cache receive charateristics 
                            Guid rxCreditGuid = new Guid(UART_RX_CREDITS_UUID);
                            var rxCreditsG = await this.TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(rxCreditGuid);
                            //Cache receive charateristics 
                            Guid rxGuid = new Guid(UART_RX_UUID);
                            var rxG = await this.TERMINAL_IO_GATT_Service.GetCharacteristicsForUuidAsync(rxGuid);

                            // All six lookups must succeed with at least one characteristic each;
                            // otherwise CloseChannel releases the device and the method returns
                            // false.
                            if (txMtuG.Status == GattCommunicationStatus.Success && txMtuG.Characteristics.Count > 0 &&
                                rxMtuG.Status == GattCommunicationStatus.Success && rxMtuG.Characteristics.Count > 0 &&
                                txCreditG.Status == GattCommunicationStatus.Success && txCreditG.Characteristics.Count > 0 &&
                                txG.Status == GattCommunicationStatus.Success && txG.Characteristics.Count > 0 &&
                                rxCreditsG.Status == GattCommunicationStatus.Success && rxCreditsG.Characteristics.Count > 0 &&
                                rxG.Status == GattCommunicationStatus.Success && rxG.Characteristics.Count > 0)
                            {

                                this.UART_TX_MTU_characteristic = txMtuG.Characteristics[0];
                                this.UART_RX_MTU_characteristic = rxMtuG.Characteristics[0];
                                this.UART_TX_CREDIT_characteristic = txCreditG.Characteristics[0];
                                this.UART_TX_DATA_characteristic = txG.Characteristics[0];
                                this.UART_RX_CREDIT_characteristic = rxCreditsG.Characteristics[0];
                                this.UART_RX_DATA_characteristic = rxG.Characteristics[0];

                                if (this.UART_TX_MTU_characteristic == null || this.UART_RX_MTU_characteristic == null || this.UART_TX_CREDIT_characteristic == null ||
                                    this.UART_TX_DATA_characteristic == null || this.UART_RX_CREDIT_characteristic == null || this.UART_RX_DATA_characteristic == null)
                                {
                                    rc = false;
                                    this.CloseChannel();
                                }
                                else
                                {
                                    //register all notify events
                                    UART_TX_MTU_characteristic.ValueChanged += UART_TX_MTU_characteristic_ValueChanged;
                                    // This status is overwritten by the credit subscription below,
                                    // so a failed MTU subscription does not stop the connect and
                                    // MAX_MTU_SIZE then stays at 20.
                                    var status = await UART_TX_MTU_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);

                                    UART_TX_CREDIT_characteristic.ValueChanged += UART_TX_CREDIT_characteristic_ValueChanged;
                                    status = await UART_TX_CREDIT_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                                    if (status == GattCommunicationStatus.Success)
                                    {
                                        UART_TX_DATA_characteristic.ValueChanged += UART_TX_DATA_characteristic_ValueChanged;
                                        // The data characteristic is subscribed with Indicate,
                                        // while the MTU and credit characteristics use Notify.
                                        status = await UART_TX_DATA_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Indicate);
                                        if (status == GattCommunicationStatus.Success)
                                        {
                                            //Initiate Transmit workflow on the device
                                            int MAX_MTU_SIZE_SUGGESTION = 155;
                                            var toWrite = new byte[2];
                                            toWrite[1] = (byte)(MAX_MTU_SIZE_SUGGESTION >> 8);
                                            toWrite[0] = (byte)(MAX_MTU_SIZE_SUGGESTION);

                                            var result = await UART_RX_MTU_characteristic.WriteValueWithResultAsync(toWrite.AsBuffer());
                                            if (result.Status == GattCommunicationStatus.Success)
                                            {
                                                // Grants 255 credits to the device, but
                                                // _localCredits is left at 0. The first received
                                                // packet therefore takes it to -1, which triggers a
                                                // refill of 65.
                                                byte[] data = new byte[] { MAX_CREDITS_ALLOWED };
                                                result = await UART_RX_CREDIT_characteristic.WriteValueWithResultAsync(data.AsBuffer());
                                                if (result.Status == GattCommunicationStatus.Success)
                                                {
                                                    rc = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                rc = false;
                                this.CloseChannel();
                            }
                            txMtuG = null;
                            rxMtuG = null;
                            txCreditG = null;
                            txG = null;
                            rxCreditsG = null;
                        }
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Reads a little-endian 16-bit MTU, and payloads shorter than 2 bytes are ignored. For
        /// example, {0x9B, 0x00} gives 155 and sets MAX_MTU_SIZE to 155, while {0x10, 0x00} gives
        /// 16, which is 20 or less, so the size is set back to 20.
        /// </summary>
        private void UART_TX_MTU_characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var data = args.CharacteristicValue.ToArray();
            if (data == null || data.Length < 2)
            {
                return;
            }
            int MTU_SIZE_TO_USE = 0;
            MTU_SIZE_TO_USE |= data[1] << 8;
            MTU_SIZE_TO_USE |= data[0] & 0xFF;
            if (MTU_SIZE_TO_USE > 20)
            {
                MAX_MTU_SIZE = MTU_SIZE_TO_USE;
            }
            else
            {
                MAX_MTU_SIZE = 20;
            }
        }

        /// <summary>
        /// Adds the first byte (0 to 255) to the remote count and caps it at 64; for example 50 and
        /// then 30 leave 64, not 80.
        /// </summary>
        private void UART_TX_CREDIT_characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            var data = args.CharacteristicValue.ToArray();
            if (data != null && data.Count() > 0)
            {
                _remoteCredits += data[0];
                if (_remoteCredits > MAX_RX_CREDITS_COUNT)
                {
                    _remoteCredits = MAX_RX_CREDITS_COUNT;
                }
            }
        }

        /// <summary>
        /// Runs on a GATT callback thread and holds the static lock for the copy, a possible credit
        /// refill and a 10 ms sleep. Each indication therefore occupies the lock for at least 10
        /// ms.
        /// </summary>
        private void UART_TX_DATA_characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            lock (lockObj)
            {
                try
                {
                    var data = args.CharacteristicValue.ToArray();

                    // One credit is spent per indication, even when the payload is empty or cannot
                    // be stored.
                    _localCredits = _localCredits - 1;

                    int bytesToCopy = 0;
                    if (data != null && data.Length > 0 && this._DataBuffer != null)
                    {
                        int freeSpace = this._DataBuffer.Length - _telitBLENumberOfBytesRecieved;
                        // For example, with 3000 of 3024 bytes stored, a 40-byte packet gives
                        // freeSpace 24, so 24 bytes are copied and the other 16 are lost; a full
                        // buffer copies nothing.
                        bytesToCopy = freeSpace > 0 ? Math.Min(data.Length, freeSpace) : 0;
                    }
                    if (bytesToCopy > 0)
                    {
                        if (_telitBLENumberOfBytesRecieved > 0)
                        {
                            Array.Copy(data, 0, this._DataBuffer, _telitBLENumberOfBytesRecieved, bytesToCopy);
                        }
                        else
                        {
                            Array.Copy(data, 0, this._DataBuffer, 0, bytesToCopy);
                        }
                        _telitBLENumberOfBytesRecieved += bytesToCopy;
                    }
                    // Example trace: with _localCredits at 17 a packet makes it 16, which is at or
                    // below MIN_RX_CREDITS_COUNT, so ReNew_TX_CREDIT grants 48 more and brings it
                    // back to 64.
                    if (_localCredits <= MIN_RX_CREDITS_COUNT)
                    {
                        // Waits synchronously inside the lock until the credit write completes.
                        // Any exception from it is caught by the empty handler below, and the 10
                        // ms sleep still runs.
                        this.ReNew_TX_CREDIT().Wait();
                    }
                }
                catch(Exception)
                { }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Tops the local count up to MAX_RX_CREDITS_COUNT and sends the difference as one byte;
        /// for example 16 gives 48, and -1 gives 65. The counter is raised before the write, so it
        /// reads 64 even when the write fails and false is returned.
        /// </summary>
        internal async Task<bool> ReNew_TX_CREDIT()
        {
            bool rc = false;
            var totalCreditCount = MAX_RX_CREDITS_COUNT - _localCredits;
            _localCredits = _localCredits + totalCreditCount;
            byte[] data = new byte[] { (byte)(totalCreditCount & 0xFF) };

            var result = await UART_RX_CREDIT_characteristic.WriteValueWithResultAsync(data.AsBuffer());
            if (result.Status == GattCommunicationStatus.Success)
                rc = true;
            else
                rc = false;
            return rc;
        }

        /// <summary>
        /// Only Connected and Disconnected change the flag; other statuses leave it as it was.
        /// </summary>
        private void ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            switch (sender.ConnectionStatus)
            {
                case BluetoothConnectionStatus.Connected:
                    _isDeviceConnected = true;
                    break;
                case BluetoothConnectionStatus.Disconnected:
                    _isDeviceConnected = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads sequentially from readFromBufferIndex and returns either iNumByte or 0, never a
        /// partial count. For example, with 5 bytes stored and the index at 0, a request for 5
        /// copies them and moves the index to 5; a following request for 3 then waits for 8 stored
        /// bytes.
        /// </summary>
        public override int ReceiveData(byte[] bRxBuffer, int iOffset, int iNumByte)
        {
            // Waits up to about one second in 100 ms steps for enough bytes to cover the bytes
            // already read plus count.
            for (int i = 0; _telitBLENumberOfBytesRecieved < readFromBufferIndex + iNumByte && i < 10; i++)
            {
                Thread.Sleep(100);
            }

            // If no byte has arrived by the end of the wait, the method returns 0 and the read
            // index does not change.
            if (_telitBLENumberOfBytesRecieved > 0)
            {
                if (_telitBLENumberOfBytesRecieved >= (readFromBufferIndex + iNumByte))
                {
                    Array.Copy(this._DataBuffer, readFromBufferIndex, bRxBuffer, iOffset, iNumByte);
                    readFromBufferIndex = readFromBufferIndex + iNumByte;
                    return iNumByte;
                }
                else if (this._DataBuffer[0] == 0x15 || this._DataBuffer[0] == 0x07)
                {
                    //in case of ACK/NACK, we will receive 1 byte
                    Array.Copy(this._DataBuffer, readFromBufferIndex, bRxBuffer, iOffset, iNumByte);
                    // In this branch fewer bytes arrived than requested, yet iNumByte bytes are
                    // still copied, and the index goes back to 0, so the next read starts again at
                    // the first byte of the buffer.
                    readFromBufferIndex = 0;
                    return iNumByte;
                }
            }
            // Nothing was copied.
            return 0;
        }

        private static object lockObject = new object();
        /// <summary>
        /// Being async void, it returns to the caller at the first await, so the caller gets no
        /// result and cannot tell whether or when the bytes went out. When the data characteristic
        /// is missing or the device is not connected, it does nothing.
        /// </summary>
        public override async void SendData(byte[] bTxBuffer, int iNumByte)
        {
            if (this.UART_RX_DATA_characteristic != null && 
                this._isDeviceConnected == true)
            {
                // Clears the receive buffer before writing, so that the reply to this message is
                // stored from index 0 and ReceiveData reads it from the start.
                this.Reset();

                // Only the first iNumByte bytes of the buffer are sent.
                var toWrite = bTxBuffer.Take(iNumByte).ToArray();
                // Payloads longer than MAX_MTU_SIZE are split. For example, 45 bytes with a size
                // of 20 go out as 20, 20 and 5 bytes at offsets 0, 20 and 40, and
                // totalBytesToWrite goes 45, 25, 5, -15 and ends the loop. Exactly 20 bytes take
                // the single-write branch.
                if (toWrite != null && toWrite.Length > MAX_MTU_SIZE)
                {
                    var totalBytesToWrite = toWrite.Length;
                    int offsetValue = 0;
                    while (totalBytesToWrite > 0)
                    {
                        int size = MAX_MTU_SIZE;
                        if (totalBytesToWrite < MAX_MTU_SIZE)
                        {
                            size = totalBytesToWrite;
                        }
                        byte[] bytes = new byte[size];
                        Array.Copy(toWrite, offsetValue, bytes, 0, size);
                        // Each chunk is awaited before the next, which keeps them in order; a
                        // failed chunk is not retried and the loop goes on to the next one.
                        var status = await this.UART_RX_DATA_characteristic.WriteValueAsync(bytes.AsBuffer());
                        if (status == GattCommunicationStatus.Success)
                        {
                            // The remote credit count is only decremented per successful write;
                            // sending does not wait for or check it.
                            this._remoteCredits = this._remoteCredits - 1;
                        }
                        offsetValue += MAX_MTU_SIZE;
                        totalBytesToWrite -= MAX_MTU_SIZE;
                    }
                }
                else
                {
                    // Payloads up to MAX_MTU_SIZE bytes, including an empty one, are sent as a
                    // single write.
                    var status = await this.UART_RX_DATA_characteristic.WriteValueAsync(toWrite.AsBuffer());
                    if (status == GattCommunicationStatus.Success)
                    {
                        this._remoteCredits = this._remoteCredits - 1;
                    }
                }                
                toWrite = null;
            }
        }
    }
}
