using System;
using System.Windows.Threading;
using wcl;

namespace Belreto.Lantavo.SEHAManager.Domain
{
    /// <summary>
    /// DTO utilizzato per richiamare in modo tipizzato i dati utili a gestire la comunicazione Bluetooth sullo stack WCL
    /// </summary>
    public class WCLAddressAndRadioDTO
    {
        /// <summary>
        /// Dispatcher and DoEvents callback are fixed at construction; the channel uses them to run
        /// the WCL connect on the UI thread and to pump messages during blocking waits.
        /// </summary>
        public WCLAddressAndRadioDTO(string address, wclBluetoothRadio radio, Dispatcher uiDispatcher, Action uiDoEvents)
        {
            this.address = address;
            this.radio = radio;
            this.UIDispatcher = uiDispatcher;
            this.UIDoEvents = uiDoEvents;
        }

        /// <summary>
        /// Address and radio stay writable, but OpenChannel reads them from the device info rather
        /// than from this instance.
        /// </summary>
        private string address;

        /// <summary>
        /// MAC Address
        /// </summary>
        public string Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        private wclBluetoothRadio radio;

        /// <summary>
        /// Informazioni radio aperte
        /// </summary>
        public wclBluetoothRadio Radio
        {
            get { return this.radio; }
            set { this.radio = value; }
        }

        public Dispatcher UIDispatcher { get; }

        public Action UIDoEvents { get; }
    }
}
