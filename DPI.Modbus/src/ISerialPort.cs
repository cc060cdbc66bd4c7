/*
 * Declares a serial port abstraction, with line settings held as readable and writable properties,
 * control lines that can only be set, and byte-level Read, Write and receive-queue length calls.
 */
namespace SOLRELIO.Modbus
{
    public interface ISerialPort
    {
        bool BeginCommStateUpdate();
        bool CompleteCommStateUpdate();
        void Close();
        uint BaudRate { get; set; }
        bool Binary { get; set; }
        bool ParityCheck { get; set; }
        bool Null { get; set; }
        byte RtsControl { get; set; }
        byte DtrControl { get; set; }
        byte ByteSize { get; set; }
        byte Parity { get; set; }
        byte StopBits { get; set; }
        string FileName { get; }
        /// <summary>
        /// Dtr and Rts have no getter, so callers must keep track of the levels they last set.
        /// </summary>
        bool Dtr { set; }
        bool Rts { set; }
        void SetReadIntervalTimeout(uint ReadIntervalTimeout);
        int Read(byte[] buffer, int index, int count);
        int ReadBufferQueueLength();
        void Write(byte[] buffer, int offset, int count);
    }
}
