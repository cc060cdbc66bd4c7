/*
 * Abstract base for the transport channels. It validates and holds four millisecond timings and a
 * timer flag, and exposes the open flag and speed that subclasses set. Subclasses implement open,
 * close, send and receive, and report failures with the nested exception types declared here,
 * whose messages come from LanguageManager. A negative timing, whether passed to the constructor
 * or a setter, is rejected with InvalidTimeException and leaves the stored value unchanged. A
 * static helper formats byte arrays as decimal text.
 */
using Belreto.Lantavo.SEHAManager.Domain.Language;
using System;
using System.Text;
using System.Windows;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public abstract class ChannelBase
    {
        #region Member
        /// <summary>
        /// All four timings are in milliseconds and are always zero or more, because the
        /// constructor and the setters reject negatives.
        /// </summary>
        private int m_iFlushWaitingTime;
        private int m_iReadWaitingTime;
        private int m_iWriteWaitingTime;
        private int m_iChannelTimeout;
        /// <summary>
        /// Stored and exposed through HasTimer only; it has no setter.
        /// </summary>
        private bool m_HasTimer;
        #endregion

        #region Protected Member
        /// <summary>
        /// Subclasses set this in their open and close methods; isOpen reports it.
        /// </summary>
        protected bool m_boIsOpen;
        /// <summary>
        /// Set by subclass constructors, as a constant or from the port's baud rate, and exposed as
        /// currentSpeed.
        /// </summary>
        protected long m_lChannelSpeed;
        #endregion

        #region Exception
        /// <summary>
        /// The nested exceptions carry only a message string, so callers tell which operation
        /// failed by catching the exception type.
        /// </summary>
        public class ChannelOpeningException : Exception
        {
            public ChannelOpeningException(string strErrorMessage) : base(strErrorMessage) { }
        }

        public class ChannelClosingException : Exception
        {
            public ChannelClosingException(string strErrorMessage) : base(strErrorMessage) { }
        }

        public class ChannelSendingException : Exception
        {
            public ChannelSendingException(string strErrorMessage) : base(strErrorMessage) { }
        }

        public class ChannelReceivingException : Exception
        {
            public ChannelReceivingException(string strErrorMessage) : base(strErrorMessage) { }
        }

        /// <summary>
        /// Raised by the constructor and the timing setters for negative values; zero is accepted.
        /// </summary>
        public class InvalidTimeException : Exception
        {
            public InvalidTimeException(string strErrorMessage) : base(strErrorMessage) { }
        }
        #endregion

        #region Methods
        /// <summary>
        /// BluetoothChannel and SerialPort232Channel throw ChannelOpeningException both when the
        /// channel is already open and when opening fails.
        /// </summary>
        public abstract void OpenChannel(IDeviceInfo device);

        public abstract void CloseChannel();

        public abstract void SendData(byte[] bTxBuffer, int iNumByte);

        /// <summary>
        /// Returns how many bytes were copied into bRxBuffer from iOffset. In BluetoothChannel and
        /// SerialPort232Channel this can be fewer than iNumByte, including 0 when nothing is
        /// waiting.
        /// </summary>
        public abstract int ReceiveData(byte[] bRxBuffer, int iOffset, int iNumByte);
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize an instancy of class Channel
        /// </summary>
        /// <param name="iFlushWaitingTime">Time in ms</param>
        /// <param name="iReadWaitingTime">Time in ms</param>
        /// <param name="iWriteWaitingTime">Time in ms</param>
        /// <param name="iChannelTimeout">Time in ms</param>
        public ChannelBase(int iFlushWaitingTime,
                           int iReadWaitingTime,
                           int iWriteWaitingTime,
                           int iChannelTimeout,
                           bool hasTimer)
        {
            // The checks run in field order and throw before anything is stored, so with several
            // negative values only the first, starting with Flush, is reported.
            if (iFlushWaitingTime < 0)
                throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "Flush"));

            if (iReadWaitingTime < 0)
                throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "Read"));

            if (iWriteWaitingTime < 0)
                throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "Write"));

            if (iChannelTimeout < 0)
                throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "ChannelTimeout"));

            m_iFlushWaitingTime = iFlushWaitingTime;
            m_iReadWaitingTime = iReadWaitingTime;
            m_iWriteWaitingTime = iWriteWaitingTime;
            m_iChannelTimeout = iChannelTimeout;
            m_HasTimer = hasTimer;
        }
        #endregion

        #region Properties
        public bool isOpen
        {
            get
            {
                return m_boIsOpen;
            }
        }

        public long currentSpeed
        {
            get
            {
                return m_lChannelSpeed;
            }
        }

        /// <summary>
        /// Property representing the time to allow for flushing the output buffer in ms.
        /// </summary>
        public int FlushWaitingTime
        {
            get
            {
                return m_iFlushWaitingTime;
            }
            set
            {
                // Same rule as the constructor: a negative value throws and the previous value
                // stays.
                if (value < 0)
                    throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "Flush"));
                m_iFlushWaitingTime = value;
            }
        }

        /// <summary>
        /// Read waiting time in ms.
        /// </summary>
        public int ReadWaitingTime
        {
            get
            {
                return m_iReadWaitingTime;
            }
            set
            {
                if (value < 0)
                    throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "Read"));

                m_iReadWaitingTime = value;
            }
        }

        /// <summary>
        /// Write waiting time in ms.
        /// </summary>
        public int WriteWaitingTime
        {
            get
            {
                return m_iWriteWaitingTime;
            }
            set
            {
                if (value < 0)
                    throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "Write"));

                m_iWriteWaitingTime = value;
            }
        }

        /// <summary>
        /// Defines the timeout for the pause before trying to send another message
        /// </summary>
        public int Channel_Timeout
        {
            get
            {
                return m_iChannelTimeout;
            }
            set
            {
                // Zero is allowed; only negatives are refused, and the old timeout is kept.
                if (value < 0)
                    throw new InvalidTimeException(LanguageManager.GetString(LanguageManager.Message.ChannelTimeNotValid, "ChannelTimeout"));

                m_iChannelTimeout = value;
            }
        }

        public bool HasTimer
        {
            get
            {
                return m_HasTimer;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Writes each byte as its decimal value followed by a space. For example, {1, 255} becomes
        /// "1 255 " with a trailing space, and an empty array gives an empty string.
        /// </summary>
        public static string BytesArrayToCharList(Byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int iLoop = 0; iLoop < bytes.GetLength(0); iLoop++)
            { sb.Append(string.Format("{0} ", bytes[iLoop])); }
                return (sb.ToString());
        }
        #endregion

    }
}
