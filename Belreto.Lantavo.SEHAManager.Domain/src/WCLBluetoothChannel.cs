using System;
using System.Threading;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Communication;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using wcl;
using System.Windows;
using System.Windows.Threading;

namespace Belreto.Lantavo.SEHAManager.Domain
{
    /// <summary>
    ///  implementazione canale seriale
    /// </summary>
    public class WCLBluetoothChannel : Communication.ChannelBase
    {
        /// <summary>
        /// Connection target, UI dispatcher and message-pump callback; every WCL call and every
        /// pump in this channel goes through this object.
        /// </summary>
        private WCLAddressAndRadioDTO wclAddressAndRadioDto;
        /// <summary>
        /// One synchronous client per channel; its OnConnect/OnDisconnect handlers are detached in
        /// CloseChannel, so a channel reopened after closing has no handlers attached.
        /// </summary>
        private wcl.wclSyncClient client;
        //________________________________________________________________________		
        //  COSTRUTTORE

        public WCLBluetoothChannel(WCLAddressAndRadioDTO device, int iFlushWaitingTime, int iReadWaitingTime,
         int iWriteWaitingTime, int iChannelTimeout, bool hasTimer) :
            base(iFlushWaitingTime, iReadWaitingTime, iWriteWaitingTime, iChannelTimeout, hasTimer)
        {
            this.wclAddressAndRadioDto = device;

            // Istanziate i manager, assegnate gli eventi necessari
            client = new wcl.wclSyncClient();
            // The handlers are empty, so the open path learns of the connection only by polling
            // client.State.
            client.OnConnect += new wclConnectEventHandler(client_OnConnect);
            client.OnDisconnect += new EventHandler(client_OnDisconnect);

            // Tutti i dispositivi bluetooth sulla stack WCL BlueTools all'apertura sono settati a questa velocità
            m_lChannelSpeed = 115200;
        }

        //________________________________________________________________________		
        //  APERTURA E CHIUSURA DEL CANALE DI COMUNICAZIONE

        /// <summary>
        ///  apre il canale di comunicazione seriale 
        /// </summary>
        public override void OpenChannel(IDeviceInfo device)
        {
            // Opening an already open channel throws instead of reusing the link.
            if (!m_boIsOpen)         // se il canale è chiuso lo apro
            {
                try
                {
                    // The connect runs inside a dispatcher delegate, where an exception would
                    // surface in a different form; it is captured here and rethrown on the calling
                    // thread.
                    Exception uiException = null;

                    // Tentativo di connessione al dispositivo
                    wclAddressAndRadioDto.UIDispatcher
                                         .Invoke(new Action(() =>
                                                           {
                                                               try
                                                               {
                                                                   // The address and radio come from the device passed
                                                                   // in, not from the DTO given to the constructor, so
                                                                   // getInfo must return a WCLAddressAndRadioDTO or the
                                                                   // cast throws.
                                                                   client.BluetoothParams.Address = ((WCLAddressAndRadioDTO)device.getInfo()).Address;
                                                                   client.BluetoothParams.Radio = ((WCLAddressAndRadioDTO)device.getInfo()).Radio;
                                                                   client.BluetoothParams.Authentication = false;
                                                                   client.BluetoothParams.Service = wclUUIDs.SerialPortServiceClass_UUID;
                                                                   client.Transport = wclTransport.trRFCOMM;
                                                                   // A non-zero status is a WCL error code and is
                                                                   // turned into its text message.
                                                                   int status = client.Connect();
                                                                   if (status != 0)
                                                                   {
                                                                       throw new Exception(wclErrors.wclGetErrorMessage(status));
                                                                   }
                                                               }
                                                               catch (Exception e)
                                                               {
                                                                   uiException = e;
                                                               }
                                                           }),
                                                         System.Windows.Threading.DispatcherPriority.Normal);

                    // Blocco se si sono palesati problemi
                    if (uiException != null)
                    {
                        // This is caught by the outer catch below, so the message ends up wrapped
                        // twice by ErrorOpening.
                        throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.ErrorOpening, uiException.Message));
                    }

                    // Attesa apertura connessione
                    int attemptCounter = 0;

                    // Connect may return before the state is csConnected; poll up to
                    // BtWclConnWaitAttempt times, pumping UI events and sleeping between checks.
                    // For example, 10 attempts with 200 ms sleep give up after about 2 s.
                    while (client.State != wclClientState.csConnected)
                    {
                        attemptCounter++;

                        // Both settings are converted on every pass; a non-numeric value throws
                        // FormatException, which also ends up as a ChannelOpeningException.
                        if (attemptCounter > Convert.ToInt32(ActuatorConfigurationManager.BtWclConnWaitAttempt))
                        {
                            throw new ArgumentException(string.Format("Max connection attempts reached ({0})", ActuatorConfigurationManager.BtWclConnWaitAttempt));
                        }
                        else
                        {
                            wclAddressAndRadioDto.UIDoEvents();
                            Thread.Sleep(Convert.ToInt32(ActuatorConfigurationManager.BtWclConnWaitSleepTime));
                        }
                    }

                    // Pulisco il buffer a prescindere
                    CleanOutBuffer();

                    // The channel is marked open only after the connection is up and the stale
                    // input has been drained, so a failure anywhere above leaves it closed.
                    m_boIsOpen = true;
                }
                catch (Exception ex)
                {
                    // CloseChannel skips a channel not marked open, so a link already up is dropped here.
                    client.Disconnect();
                    throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.ErrorOpening, ex.Message));
                }
            }
            else
            {
                // The "Sp.PortName" text is passed literally as the message argument.
                throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.AlreadyOpened, "Sp.PortName"));
            }
        }

        // chiude il canale di comunicazione
        public override void CloseChannel()
        {
            // Closing a channel that is not open throws, just as opening twice does.
            if (m_boIsOpen)		// se il canale è aperto lo chiudo
            {
                try
                {
                    // Chiusura connessione
                    client.Disconnect();
                    // Detaching here means the client in this instance no longer raises these
                    // handlers.
                    client.OnConnect -= new wclConnectEventHandler(client_OnConnect);
                    client.OnDisconnect -= new EventHandler(client_OnDisconnect);

                    // reset variabili di stato
                    m_boIsOpen = false;
                }
                catch (Exception ex)
                { throw new ChannelClosingException(LanguageManager.GetString(LanguageManager.Message.ErrorClosing, ex.Message)); }
            }
            else
                throw new ChannelClosingException(LanguageManager.GetString(LanguageManager.Message.NotOpened, "Sp.PortName"));
        }

        //________________________________________________________________________
        //  RICEZIONE E INVIO DEI DATI

        /// <summary>
        ///  riceve uno o più byte dalla seriale
        /// </summary>
        /// <param name="bRxBuffer">buffer dove inserire i dati ricevuti</param>
        /// <param name="iOffset">offset nell'array in cui inserire i nuovi dati ricevuti</param>
        /// <param name="iNumByte">numero massimo di byte da leggere</param>
        /// <returns>numero di byte ricevuti</returns>
        public override int ReceiveData(byte[] bRxBuffer, int iOffset, int iNumByte)
        {
            // Pumps UI messages before the blocking read so the dispatcher stays responsive.
            wclAddressAndRadioDto.UIDoEvents();
            int bytesRead = 0;

            try
            {
                // The read asks for iNumByte; sizeToRead comes back with the count the driver filled.
                byte[] data = new byte[iNumByte];
                uint sizeToRead = (uint)iNumByte;

                int status = client.Read(ref data, ref sizeToRead, ActuatorConfigurationManager.BtWclReadTimeout);
                if (status != 0)
                {
                    throw new Exception(wclErrors.wclGetErrorMessage(status));
                }

                // Copies and reports only the bytes the driver filled.
                Array.Copy(data, 0, bRxBuffer, iOffset, (int)sizeToRead);
                bytesRead = (int)sizeToRead;
            }
            // wcl-fix è un timeout, ma che separa byte bufferizzati, non è una eccezione
            catch (Exception ex)
            {
                // A WCL error whose message starts with "TIMEOUT" separates bursts of buffered
                // bytes rather than failing; it returns 0 instead of throwing. Any other error
                // becomes ChannelReceivingException.
                if (!ex.Message.ToUpper().Trim().StartsWith("TIMEOUT"))
                {
                    throw new ChannelReceivingException(LanguageManager.GetString(LanguageManager.Message.ErrorReceiving, ex.Message));
                }
            }

            return bytesRead;
        }

        /// <summary>
        ///  invia uno o più byte all'apparecchio
        /// </summary>
        /// <param name="bTxBuffer">array di byte</param>
        /// <param name="iNumByte">numero di byte da trasmettere</param>
        public override void SendData(byte[] bTxBuffer, int iNumByte)
        {
            try
            {
                // Pumps UI events before and after the write because the WCL calls block the
                // calling thread.
                wclAddressAndRadioDto.UIDoEvents();

                // 20220427 - Svuoto il buffer di ricezione prima di ogni invio, in questo modo si evita la sovrapposizione dei frame di risposta
                CleanOutBuffer();

                // 20220202 - Il brano di codice seguente è diverso da quello del progetto Platform perchè necessita di un wait per la lentezza del driver wcl
                // che fa si che dopo l'invio inserisca automaticamente una pesante attesa.
                int status = client.Write(bTxBuffer, Convert.ToUInt32(iNumByte));
                // The sleep runs even when the write failed; the status is checked only
                // afterwards, so a failing send still costs FlushWaitingTime.
                Thread.Sleep(this.FlushWaitingTime);
              
                wclAddressAndRadioDto.UIDoEvents();
                if (status != 0)
                {
                    throw new Exception(wclErrors.wclGetErrorMessage(status));
                }
            }
            catch (Exception ex)
            {
                throw new ChannelSendingException(LanguageManager.GetString(LanguageManager.Message.ErrorSending, ex.Message));
            }
        }

        /// <summary>
        /// Reads and discards whatever the client has already buffered; does nothing when no data
        /// is waiting.
        /// </summary>
        public void CleanOutBuffer()
        {
            if (client.DataAvailable)
            {
                byte[] buffer = new byte[client.DataSize];
                // DataSize is read again here, after the buffer was sized; bytes that arrive in
                // between can make the count differ from the buffer length and Array.Copy would
                // then throw.
                ReceiveData(buffer, 0, (int)client.DataSize);
            }
        }

        void client_OnConnect(object sender, wclConnectEventArgs e)
        {
        }

        void client_OnDisconnect(object sender, EventArgs e)
        {
        }
    }
}
