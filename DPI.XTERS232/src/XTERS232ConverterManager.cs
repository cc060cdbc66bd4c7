/*
 * Turns raw bytes from device replies into host values and paces retries of requests that the
 * device answers late. Each converter class has a single Convert method that reads from a
 * MemoryStream and writes the decoded result into the Value of the item passed by reference.
 * Fixed-width converters call ReadByte from the stream's current position, so several items can be
 * decoded in turn from one reply. The string, hex, BCD, time and sbyte converters call ToArray,
 * which takes the whole buffer no matter where the position is. DelayedResponseManager raises its
 * event on a timer whose period doubles as it keeps firing, and the float converter needs
 * Initialize before Convert.
 */
using SOLRELIO.Util;
using System;
using System.IO;
using System.Globalization;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Raises DRRequestExecution from a timer that starts at one second and doubles its period
    /// after every ten ticks. It stops raising once the period is over 32 seconds. Each tick turns
    /// the timer off, so the caller must call SetDRExecutionCycle to arm the next one.
    /// </summary>
    internal class DelayedResponseManager : IDelayedResponseManager, IDisposable
    {
        #region ::: Private Members :::

        /// <summary>
        /// Passed once to _TimeOutTimer.Start in the constructor; IsDRActive reads that timer's
        /// expiry.
        /// </summary>
        private const int Timeout = 1200000; //20 minutes
        /// <summary>
        /// Fires the handler that raises the event; its Interval field also stores the backoff
        /// step.
        /// </summary>
        private System.Timers.Timer _ExecutionTimer = null;
        private HiPerfTimer _TimeOutTimer = null;
        /// <summary>
        /// Counts ticks at the current interval; reaching 10 doubles the interval and resets it to
        /// 0.
        /// </summary>
        private int _DRCounter = 0;

        #endregion    ::: Private Members :::

        #region ::: Constructor :::

        /// <summary>
        /// Both timers start here, so the first tick comes about one second after construction with
        /// no separate start call.
        /// </summary>
        public DelayedResponseManager()
        {
            _ExecutionTimer = new System.Timers.Timer(1000);
            _ExecutionTimer.Elapsed += new System.Timers.ElapsedEventHandler(_DRExecutionTimer_Elapsed);
            _ExecutionTimer.Start();

            _TimeOutTimer = new HiPerfTimer();
            _TimeOutTimer.Start(Timeout);
        }

        #endregion ::: Constructor :::

        #region ::: Properties :::

        /// <summary>
        /// False when the timeout timer is null, otherwise the inverse of its IsExpired flag; the
        /// handler stops that timer once the backoff runs out.
        /// </summary>
        public bool IsDRActive { get { return (_TimeOutTimer != null) ? !_TimeOutTimer.IsExpired : false; } }

        #endregion ::: Properties :::

        #region ::: Methods :::

        /// <summary>
        /// Re-arms the timer that each tick turns off; the next tick comes one full current
        /// interval after this call.
        /// </summary>
        public void SetDRExecutionCycle()
        {
            _ExecutionTimer.Enabled = true;
        }

        /// <summary>
        /// After releasing the timer it forces a full collection and waits for it to finish.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.Collect();
            try
            {
                GC.WaitForFullGCComplete();
            }
            catch (NotImplementedException)
            {
                // Mono lacks it; GC.Collect has finished the collection already.
            }
        }

        /// <summary>
        /// Only the execution timer is released here; it is unhooked before Dispose so no later
        /// tick can call into this object.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_ExecutionTimer != null)
                {
                    // A new delegate built from the same target and method compares equal, so this
                    // removes the handler added in the constructor.
                    _ExecutionTimer.Elapsed -= new System.Timers.ElapsedEventHandler(_DRExecutionTimer_Elapsed);
                    _ExecutionTimer.Dispose();
                    _ExecutionTimer = null;
                }
            }
        }

        #endregion ::: Methods :::

        #region ::: Handlers :::

        /// <summary>
        /// Backing field for the event; the custom add and remove accessors combine into it, and it
        /// stays null until someone subscribes.
        /// </summary>
        private DRRequestExecutionDelegate _DRRequestExecution = null;

        public event DRRequestExecutionDelegate DRRequestExecution
        {
            add { _DRRequestExecution += value; }
            remove { _DRRequestExecution -= value; }
        }

        /// <summary>
        /// System.Timers.Timer with no SynchronizingObject raises Elapsed on a thread-pool thread,
        /// so subscribers run there and not on the caller's thread.
        /// </summary>
        private void _DRExecutionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Turning the timer off makes it one-shot; without SetDRExecutionCycle no further tick
            // and no further event occurs.
            _ExecutionTimer.Enabled = false;

            // Interval is in milliseconds; dividing by 1000 gives whole seconds, e.g. 4000 ms
            // gives 4.
            int CurrentInterval = (int)(_ExecutionTimer.Interval / 1000);
            // Intervals of 1, 2, 4, 8, 16 and 32 s each get ten ticks. After the tenth tick at 32
            // s the interval becomes 64 s, and the next tick takes the branch below. That branch
            // stops the timeout timer and returns without raising the event. From then on every
            // tick takes the same branch.
            if (CurrentInterval <= 32)
            {
                _DRCounter++;
                if (_DRCounter == 10)
                {
                    // Doubles the interval, e.g. 2000 ms becomes 4000 ms after the tenth tick at 2
                    // s.
                    _ExecutionTimer.Interval = _ExecutionTimer.Interval + _ExecutionTimer.Interval;
                    _DRCounter = 0;
                }
            }
            else
            { _TimeOutTimer.Stop(); return; }

            // The event is raised after the backoff bookkeeping, so a subscriber that calls
            // SetDRExecutionCycle already gets the new interval.
            if (_DRRequestExecution != null)
            {
                _DRRequestExecution();
            }
        }

        #endregion ::: Handlers :::
    }

    /// <summary>
    /// Masks for single bits of one status byte; each is a distinct power of two, so a status byte
    /// can be tested with a bitwise AND against any of them.
    /// </summary>
    internal class DeviceStatusCode
    {
        #region Public Fields

        /// <summary>
        /// Highest bit of the byte; the rest go down to the lowest bit, 0x01.
        /// </summary>
        public static readonly byte DEVICE_MALFUNCTION = 0x80;//128
        public static readonly byte CONFIG_CHANGED = 0x40;//64
        public static readonly byte COLD_START = 0x20;//32
        public static readonly byte MORE_STATUS = 0x10;//16
        public static readonly byte PV_AO_FIXED = 0x08;//8
        public static readonly byte PV_AO_SATURATED = 0x04;//4
        public static readonly byte NPV_OOL = 0x02;//2
        public static readonly byte PV_OOL = 0x01;// 1

        #endregion Public Fields
    }

    /// <summary>
    /// Decodes four bytes into a float, placing each stream byte into the slot that the selected
    /// byte-order pattern names.
    /// </summary>
    public class DeviceToHostFloatConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Protected Fields

        /// <summary>
        /// Filled by Initialize; each entry packs four slot numbers, one per byte, with the lowest
        /// byte giving the slot for the first stream byte.
        /// </summary>
        protected uint[] _FloatByteOrders;
        /// <summary>
        /// Selects which pattern in _FloatByteOrders is used; it must stay within the bounds of
        /// that array.
        /// </summary>
        protected int _FloatByteOrder = 0;

        #endregion Protected Fields

        #region Public Constructors

        public DeviceToHostFloatConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Must run before Convert, which indexes this array and fails while it is still null.
        /// </summary>
        public override void Initialize()
        {
            _FloatByteOrders = new uint[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };
        }

        /// <summary>
        /// Converts the message stream to an float value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            var FloatBytes = new byte[4];
            // The pattern is unpacked one byte at a time: a shift of 0, 8, 16 or 24 then a mask of
            // 0xff yields the destination index for the first to fourth stream byte.
            uint byteOrder = _FloatByteOrders[_FloatByteOrder];
            // At the end of the stream ReadByte returns -1, which the cast turns into 0xFF, so a
            // short reply still yields a value and does not throw.
            FloatBytes[(int)((byteOrder >> 0) & 0xff)] = (byte)messageStream.ReadByte();
            FloatBytes[(int)((byteOrder >> 8) & 0xff)] = (byte)messageStream.ReadByte();
            FloatBytes[(int)((byteOrder >> 16) & 0xff)] = (byte)messageStream.ReadByte();
            FloatBytes[(int)((byteOrder >> 24) & 0xff)] = (byte)messageStream.ReadByte();

            // BitConverter reads the rearranged bytes in the host's own byte order.
            dataItem.Value = BitConverter.ToSingle(FloatBytes, 0);
        }

        /// <summary>
        /// Drops the pattern table before base cleanup; Convert cannot run after this.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _FloatByteOrders = null;
            }

            base.Dispose(isDisposable);
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Maps one byte to a bool: zero is false, anything else is true.
    /// </summary>
    public class DeviceToHostBoolConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostBoolConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an bool value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            // A negative result means ReadByte hit the end of the stream; the log line casts the
            // item's Tag to ConfigurationElement to get its name, so Tag must be of that type on
            // this path.
            int iValue = messageStream.ReadByte();
            if (iValue < 0) Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Device return negative value for " + ((SOLRELIO.Configuration.ConfigurationElement)dataItem.Tag).Name + " bit value = " + iValue);
            // The end-of-stream value -1 is nonzero, so after logging the item still becomes true.
            dataItem.Value = (iValue != 0) ? true : false;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Stores the next stream byte unchanged; past the end of the stream the cast of -1 gives 255.
    /// </summary>
    public class DeviceToHostByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an byte value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            byte value = (byte)messageStream.ReadByte();
            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Reads the next byte as signed, so 0x80 gives -128 and 0xFF gives -1. The result is stored as
    /// a short, not an sbyte.
    /// </summary>
    public class DeviceToHostSByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostSByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an sbyte value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            // The cast to sbyte wraps the 0 to 255 result of ReadByte into the range -128 to 127;
            // the end-of-stream value -1 stays -1.
            short value = (sbyte)messageStream.ReadByte();
            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Copies the next 132 bytes from the current position into a new array, which becomes the
    /// value.
    /// </summary>
    public class DeviceToHost132ByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHost132ByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an byte[132] value.
        /// </summary>
        /// <param name="messageStream">the message stream to covert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            var buffer = new byte[132];
            var sRemainingData = new byte[messageStream.Length];

            // Slots read past the end of the stream get 0xFF, and the array is always 132 long.
            for (int i = 0; i < 132; i++)
            {
                buffer[i] = (byte)messageStream.ReadByte();
            }

            dataItem.Value = buffer;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Same as the 132-byte converter, with 20 bytes taken from the current position.
    /// </summary>
    public class DeviceToHost20ByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHost20ByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the memory stream to an byte[20] value.
        /// </summary>
        /// <param name="memoryStream">the memory stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream memoryStream, ref XTERS232ItemValueResult dataItem)
        {
            var buffer = new byte[20];
            var sRemainingData = new byte[memoryStream.Length];

            for (int i = 0; i < 20; i++)
            {
                buffer[i] = (byte)memoryStream.ReadByte();
            }

            dataItem.Value = buffer;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Same as the 132-byte converter, with 32 bytes taken from the current position.
    /// </summary>
    public class DeviceToHost32ByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHost32ByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the memory stream to an byte[32] value.
        /// </summary>
        /// <param name="memoryStream">the memory stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream memoryStream, ref XTERS232ItemValueResult dataItem)
        {
            var buffer = new byte[32];
            var sRemainingData = new byte[memoryStream.Length];

            for (int i = 0; i < 32; i++)
            {
                buffer[i] = (byte)memoryStream.ReadByte();
            }

            dataItem.Value = buffer;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Same as the 132-byte converter, with 128 bytes taken from the current position.
    /// </summary>
    public class DeviceToHost128ByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHost128ByteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the memory stream to an byte[128] value.
        /// </summary>
        /// <param name="memoryStream">the memory stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream memoryStream, ref XTERS232ItemValueResult dataItem)
        {
            var buffer = new byte[128];
            var sRemainingData = new byte[memoryStream.Length];

            for (int i = 0; i < 128; i++)
            {
                buffer[i] = (byte)memoryStream.ReadByte();
            }

            dataItem.Value = buffer;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Builds a signed 16-bit value from two big-endian bytes, e.g. 0x12 0x34 gives 4660.
    /// </summary>
    public class DeviceToHostInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostInt16Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            short value = 0;

            // The shift on a short is truncated back to 16 bits. This keeps the sign: 0xFF 0xFE
            // gives 255, then 255 << 8 = 0xFF00 = -256, then -256 | 0xFE = -2.
            for (int i = 0; i < 2; i++)
            {
                value <<= 8;
                value |= (short)messageStream.ReadByte();
            }

            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Builds a 24-bit value from three big-endian bytes into an int with no sign extension, so the
    /// result is 0 to 16777215 (0xFF 0xFF 0xFF gives 16777215, not -1).
    /// </summary>
    public class DeviceToHostInt24Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostInt24Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            int value = 0;

            for (int i = 0; i < 3; i++)
            {
                value <<= 8;
                // Casting to byte keeps an end-of-stream -1 from setting every bit; it adds 0xFF
                // instead.
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Builds an int from four big-endian bytes; a first byte of 0x80 or more gives a negative
    /// result, e.g. four 0xFF bytes give -1.
    /// </summary>
    public class DeviceToHostInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostInt32Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            int value = 0;

            for (int i = 0; i < 4; i++)
            {
                value <<= 8;
                // The unchecked shift drops the top byte's overflow instead of throwing.
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// This class convert string value
    /// </summary>
    public class DeviceToHostStringConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostStringConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult iconRS232Item)
        {
            // ToArray returns every byte in the stream, including any already consumed with
            // ReadByte.
            byte[] buffer = messageStream.ToArray();
            // Bytes are decoded with code page 437, and all NUL characters are then removed, so
            // zero-padded fields shrink to their text.
            string value = System.Text.Encoding.GetEncoding("437").GetString(buffer);
            iconRS232Item.Value = value.Replace("\0", string.Empty);
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert string value
    /// </summary>
    public class DeviceToHostHexStringConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostHexStringConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region IDeviceToHostConverter Members

        /// <summary>
        /// Converts the memory stream to an Hex string.
        /// </summary>
        /// <param name="messageStream">the memory stream to convert.</param>
        /// <param name="iconRS232Item">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult iconRS232Item)
        {
            // Takes the whole buffer regardless of position; each byte becomes two lower-case hex
            // digits, e.g. 0x0A 0xFF gives "0aff".
            byte[] buffer = messageStream.ToArray();

            if ((buffer != null) && (buffer.Length > 0))
            {
                // Capacity is preset to two characters per byte, which is the exact output length.
                System.Text.StringBuilder hex = new System.Text.StringBuilder(buffer.Length * 2);
                foreach (byte b in buffer)
                    hex.AppendFormat("{0:x2}", b);

                iconRS232Item.Value = hex.ToString();
            }
            else
            {
                iconRS232Item.Value = string.Empty;
            }
        }

        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert DateTime value
    /// </summary>
    public class DeviceToHostBCDDateConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostBCDDateConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }
        #region IDeviceToHostConverter Members

        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult XTERS232Item)
        {
            // Accepts either ASCII text held in reverse order or three BCD bytes; any '/' byte
            // selects the text form.
            byte[] buffer = messageStream.ToArray();
            int iResult = 0;
            string val = string.Empty;
            bool IsBinary = true;

            for (int i = 0; i < buffer.Length; i++)
            {
                // On the text path the whole buffer is reversed and read as ASCII, so bytes
                // "3/2/1" become "1/2/3".
                if (buffer[i].Equals((byte)47))  //47 Return is "/"
                {
                    Array.Reverse(buffer, 0, buffer.Length);
                    val = System.Text.Encoding.ASCII.GetString(buffer);
                    IsBinary = false;
                    break;
                }
            }

            if (IsBinary)
            {
                try
                {
                    // BCD decoding prints a byte in hex and parses those digits as decimal, so
                    // 0x37 becomes "37" and then 37. Byte 2 is the year offset from 2000, byte 1
                    // comes first in the text and byte 0 second, each padded to two digits. A
                    // nibble above 9, e.g. 0x1A, fails the parse, and so does a buffer shorter
                    // than three bytes; both fall to the catch and give an empty string.
                    iResult = (System.Convert.ToInt16(buffer[2].ToString("X")) + 2000);
                    //BCD to Date Time Format
                    val = System.Convert.ToInt16(buffer[1].ToString("X")).ToString("00") + "/" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString("00") + "/" + (iResult.ToString());
                }
                catch
                { val = string.Empty; }
            }
            // NULs become spaces; this mainly affects the text path, since the BCD output holds
            // only digits and '/'.
            XTERS232Item.Value = val.ToString().Replace("\0", " ");
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert Time value
    /// </summary>
    public class DeviceToHostBCDTimeConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostBCDTimeConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }
        #region IDeviceToHostConverter Members

        /// <summary>
        /// Same text-or-BCD choice as the date converter, but a reply of exactly two bytes is
        /// always read as minutes and seconds with the hour set to zero.
        /// </summary>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult XTERS232Item)
        {
            byte[] buffer = messageStream.ToArray();
            int iResult = 0;
            string val = string.Empty;
            bool IsBinary = true;

            // For three or more bytes, byte 2 is hours, byte 1 minutes and byte 0 seconds. Shorter
            // replies of zero or one byte miss index 2 and end in the catch with an empty string.
            if (messageStream.Length != 2)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].Equals((byte)47))  //47 Return is "/"
                    {
                        Array.Reverse(buffer, 0, buffer.Length);
                        val = System.Text.Encoding.ASCII.GetString(buffer);
                        IsBinary = false;
                        break;
                    }
                }

                if (IsBinary)
                {
                    try
                    {
                        // BCD digits are read by hex printing, as in the date converter: 0x09
                        // becomes 9 and is padded to "09".
                        iResult = System.Convert.ToInt16(buffer[2].ToString("X"));
                        //BCD to Date Time Format
                        val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString("X")).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString().PadLeft(2, '0');
                    }
                    catch
                    { val = string.Empty; }
                }
            }
            else
            {
                // In the two-byte order byte 0 is minutes and byte 1 is seconds, e.g. 0x15 0x30
                // gives "00:15:30".
                try
                {
                    iResult = 0;
                    //BCD to Date Time Format
                    val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString("X")).ToString().PadLeft(2, '0');
                }
                catch
                { val = string.Empty; }
            }
            XTERS232Item.Value = val.ToString().Replace("\0", " ");
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// Same layout as the BCD time converter, but each byte is taken as a plain binary number, so
    /// 0x17 gives 23, not 17.
    /// </summary>
    public class DeviceToHostSecTo24HrTimeConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostSecTo24HrTimeConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }
        #region IDeviceToHostConverter Members

        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult XTERS232Item)
        {
            byte[] buffer = messageStream.ToArray();
            int iResult = 0;
            string val = string.Empty;
            bool IsBinary = true;

            if (messageStream.Length != 2)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].Equals((byte)47))  //47 Return is "/"
                    {
                        Array.Reverse(buffer, 0, buffer.Length);
                        val = System.Text.Encoding.ASCII.GetString(buffer);
                        IsBinary = false;
                        break;
                    }
                }

                if (IsBinary)
                {
                    try
                    {
                        // A byte always parses as a number here, so only a buffer too short for
                        // index 2 reaches the catch. Values are not range-checked, e.g. a byte of
                        // 60 passes into the text as "60".
                        iResult = System.Convert.ToInt16(buffer[2].ToString());
                        //BCD to Date Time Format
                        val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString()).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString()).ToString().PadLeft(2, '0');
                    }
                    catch
                    { val = string.Empty; }
                }
            }
            else
            {
                try
                {
                    // The two-byte form again puts zero hours first, then byte 0 and byte 1.
                    iResult = 0;
                    //BCD to Date Time Format
                    val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString()).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString()).ToString().PadLeft(2, '0');
                }
                catch
                { val = string.Empty; }
            }
            XTERS232Item.Value = val.ToString().Replace("\0", " ");
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert Time value
    /// </summary>
    public class DeviceToHostBCDTime12HrFormateConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostBCDTime12HrFormateConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }
        #region IDeviceToHostConverter Members

        /// <summary>
        /// Decodes like the BCD time converter, then parses the text and prints it on a 12-hour
        /// clock, e.g. "13:05:09" becomes "01:05:09 PM".
        /// </summary>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult XTERS232Item)
        {
            byte[] buffer = messageStream.ToArray();
            int iResult = 0;
            string val = string.Empty;
            bool IsBinary = true;

            if (messageStream.Length != 2)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].Equals((byte)47))  //47 Return is "/"
                    {
                        Array.Reverse(buffer, 0, buffer.Length);
                        val = System.Text.Encoding.ASCII.GetString(buffer);
                        IsBinary = false;
                        break;
                    }
                }
                if (IsBinary)
                {
                    try
                    {
                        iResult = System.Convert.ToInt16(buffer[2].ToString("X"));
                        //BCD to Date Time Format
                        val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString("X")).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString().PadLeft(2, '0');
                    }
                    catch
                    { val = string.Empty; }
                }
            }
            else
            {
                try
                {
                    iResult = 0;
                    //BCD to Date Time Format
                    val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString("X")).ToString().PadLeft(2, '0');
                }
                catch
                { val = string.Empty; }
            }

            if (!string.IsNullOrEmpty(val))
            {
                // Text the BCD step let through but that is not a valid time (hour 25, or reversed
                // '/' text) gives an empty string.
                System.DateTime parsedTime;
                // Parsing uses the invariant culture. The output format passes no provider, so the
                // AM/PM mark in "tt" comes from the current culture.
                if (System.DateTime.TryParse(val.ToString().Replace("\0", " "), System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                    val = parsedTime.ToString("hh:mm:ss tt");
                else
                    val = string.Empty;
            }
            // Unlike the other time converters, NULs are replaced only for the parse, and an empty
            // result is stored unchanged.
            XTERS232Item.Value = val;
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert sbyte value
    /// </summary>
    public class DeviceToHostSbyteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostSbyteConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region IDeviceToHostConverter Members

        /// <summary>
        /// Converts the first byte of the memory stream to an sbyte value.
        /// </summary>
        /// <param name="messageStream">the memory stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            // Takes the first byte of the whole buffer, not the byte at the current position; an
            // empty stream has no index 0 and throws.
            byte[] buffer = messageStream.ToArray();
            dataItem.Value = (sbyte)buffer[0];
        }

        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// Builds an unsigned 16-bit value from two big-endian bytes, e.g. 0xFF 0xFE gives 65534.
    /// </summary>
    public class DeviceToHostUInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostUInt16Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            ushort value = 0;

            for (int i = 0; i < 2; i++)
            {
                value <<= 8;
                // The shift on a ushort is truncated back to 16 bits, so only the last two bytes
                // read remain.
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = (UInt16)value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Builds an unsigned 32-bit value from four big-endian bytes, e.g. four 0xFF bytes give
    /// 4294967295.
    /// </summary>
    public class DeviceToHostUInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostUInt32Converter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            uint value = 0;

            for (int i = 0; i < 4; i++)
            {
                value <<= 8;
                // Each byte is masked through the byte cast before the OR, so an end-of-stream -1
                // adds 0xFF.
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = (UInt32)value;
        }

        #endregion Public Methods
    }

    public class DeviceToHostDoubleConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostDoubleConverter(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an double value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            // Eight bytes are read, into slots 7 down to 0, so the big-endian device value is
            // placed in little-endian host order.
            var DoubleBytes = new byte[8];
            // Counts down from the last slot, so the first stream byte lands in DoubleBytes[7].
            int iDoubleBytes = 7;

            for (int i = 0; i < 8; i++)
            {
                DoubleBytes[iDoubleBytes--] = (byte)messageStream.ReadByte();
            }

            // BitConverter reads the array in machine byte order, so this reversal gives the
            // device's value only on a little-endian host.
            dataItem.Value = BitConverter.ToDouble(DoubleBytes, 0);
        }

        #endregion Public Methods
    }
}
