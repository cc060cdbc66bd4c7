using SOLRELIO.Util;
using System.IO.Ports;
using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The Modbus channel performs two-way communication with the device.
    /// </summary>
    public abstract class ModbusChannelBase : SOLRELIO.DataAccess.ChannelBase
    {
		/// <summary>
		/// Holds the actual implementation of the serial port to be used
		/// </summary>
		protected SerialPort _SerialPort;

        /// <summary>
        /// Indicates if the background thread is being executed
        /// </summary>
        protected bool _ThreadStarted;

		/// <summary>
		/// These fields hold receive-side framing state; Reset clears the cursors and the buffer.
		/// </summary>
		protected IEnumerator<ModbusFrameState> _FrameEnum;

		protected ModbusMasterRequestState _SendState;

		protected int _FrameStart;
		protected int _CurrentPosition;
		protected int _ProcessCursorPosition;
		protected ModbusFrameState _FrameState;
		protected uint _ErrorCode;
		protected ModbusFrame _ResponseFrame;
		protected HiPerfTimer _Timer = new HiPerfTimer();

		/// <summary>
		/// Holds the response timeout
		/// </summary>
		protected int _TimeoutPeriod = 1000;
		/// <summary>
		/// The buffer is sized from MaxBuffSize, which is declared below it. Static fields are set
		/// before instance fields, so the buffer is not created with length zero.
		/// </summary>
		protected byte[] _DataBuffer = new byte[MaxBuffSize];
		protected int _TransmissionMode = ModbusTransmissionMode.Rtu;

        protected static readonly int MaxBuffSize = 10024;

        public delegate void MasterClosingDelegate(SOLRELIO.Network.IChannel channel);

        /// <summary>
        /// Constructs an instance of the Channel with defauilt properties
        /// </summary>
        public ModbusChannelBase()
        {
        }

        /// <summary>
        /// Constructs a Channel initializes with the specified properties
        /// </summary>
        public ModbusChannelBase(SOLRELIO.Common.NamedProperties connectionProperties) : base(connectionProperties)
        {
        }

        protected MasterClosingDelegate _MasterClosing;
        public MasterClosingDelegate MasterClosing
        {
            get { return _MasterClosing; }
            set { _MasterClosing = value; }
        }

        /// <summary>
        /// When this is set, ReleaseChannel clears the running flag so that its wait can end.
        /// </summary>
        public bool StopMaster
        {
            get { return _StopMaster; }
            set { _StopMaster = value; }
        }

        /// <summary>
        /// Releases the channel, closes the serial port, notifies the closing handler
        /// and, when requested, waits for the background thread to stop.
        /// </summary>
        public override void ReleaseChannel(SOLRELIO.Network.IDataSource dataSource)
        {
            // The serial port is closed before the closing handler runs, so the handler sees a
            // channel that can no longer talk to the device.
            base.ReleaseChannel(dataSource);
			if (_SerialPort != null)
			{
				_SerialPort.Close();
			}
            if (_MasterClosing != null)
            {
                _MasterClosing(this);
            }
            if (_StopMaster)
            {
                _IsRunning = false;
            }
            // This blocks the caller in 10 ms steps until the background thread reports that it
            // stopped. If StopMaster is false and nothing else stops the thread, it waits forever.
            while (IsRunning)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// This zeroes the whole buffer of 10024 bytes, not only the used part, so old bytes cannot
        /// leak into the next frame.
        /// </summary>
        protected void Reset()
        {
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            for (int i = 0; i < _DataBuffer.Length; i++)
            {
                _DataBuffer[i] = 0;
            }
        }

        /// <summary>
        /// Owned enumerator and frame are disposed before the references are dropped; base disposal
        /// runs last.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_FrameEnum != null)
                {
                    _FrameEnum.Dispose();
                    _FrameEnum = null;
                }
                if (_ResponseFrame != null)
                {
                    _ResponseFrame.Dispose();
                    _ResponseFrame = null;
                }
                _DataBuffer = null;
                _Timer = null;
                _MasterClosing = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
