/*
 * A plain holder for values read from a response frame: four single bytes named UNLOCK_KEY_1 to
 * UNLOCK_KEY_4, a run of integer fields for addressing, sizes, status and checksums, and byte
 * arrays for build date and time. Every property only reads or writes its backing field, with no
 * checks or conversions, so the object carries whatever the filling code stored.
 */
namespace SOLRELIO.Data
{
    public class FWDResponseResult
    {
        /// <summary>
        /// The four UNLOCK_KEY values are separate bytes rather than an array, so they are set and
        /// read one by one.
        /// </summary>
        private byte _UNLOCK_KEY_1;
        private byte _UNLOCK_KEY_2;
        private byte _UNLOCK_KEY_3;
        private byte _UNLOCK_KEY_4;

        /// <summary>
        /// Integer fields default to 0, so a value that was never set cannot be told apart from a
        /// real 0.
        /// </summary>
        private int _MessageID;
        private int _SlaveAddress;
        private int _FunctionCode;
        /// <summary>
        /// ComputedCRC and FrameCRC sit side by side, but nothing here compares them; any match
        /// check is left to callers.
        /// </summary>
        private int _ComputedCRC;
        private int _FrameCRC;
        private int _ModeStatus;
        private int _BootloaderSize;
        private int _ApplicationSize;
        private int _PartID;
        /// <summary>
        /// The four byte arrays start null, and their getters return the stored array itself, so
        /// changing an element changes it for every holder of that reference.
        /// </summary>
        private byte[] _ApplicationBuildDate;
        private byte[] _BootloaderBuildDate;
        private byte[] _ApplicationBuildTime;
        private byte[] _BootloaderBuildTime;
        /// <summary>
        /// FinalAddress, PreviousAddress and NextAddress are independent ints; no code here keeps
        /// them in order or in step.
        /// </summary>
        private int _FinalAddress;
        private int _PreviousAddress;
        private int _nextAddress;
        private int _LoadBlockStatus;
        /// <summary>
        /// Header and computed checksums are kept as pairs for bootloader and application, again
        /// with no comparison in this class.
        /// </summary>
        private int _BootloaderHeaderCRC;
        private int _BootloaderComputedCRC;
        private int _ApplicationHeaderCRC;
        private int _ApplicationComputedCRC;

        /// <summary>
        /// The setters accept any byte; no range or combination rule is enforced.
        /// </summary>
        public byte UNLOCK_KEY_1
        {
            get { return _UNLOCK_KEY_1; }
            set { _UNLOCK_KEY_1 = value; }
        }
        public byte UNLOCK_KEY_2
        {
            get { return _UNLOCK_KEY_2; }
            set { _UNLOCK_KEY_2 = value; }
        }
        public byte UNLOCK_KEY_3
        {
            get { return _UNLOCK_KEY_3; }
            set { _UNLOCK_KEY_3 = value; }
        }
        public byte UNLOCK_KEY_4
        {
            get { return _UNLOCK_KEY_4; }
            set { _UNLOCK_KEY_4 = value; }
        }
        public int MessageID
        {
            get { return _MessageID; }
            set { _MessageID = value; }
        }
        public int ModeStatus
        {
            get { return _ModeStatus; }
            set { _ModeStatus = value; }
        }
        public int BootloaderSize
        {
            get { return _BootloaderSize; }
            set { _BootloaderSize = value; }
        }
        public int ApplicationSize
        {
            get { return _ApplicationSize; }
            set { _ApplicationSize = value; }
        }
        public int PartID
        {
            get { return _PartID; }
            set { _PartID = value; }
        }
        public byte[] BootloaderBuildDate
        {
            get { return _BootloaderBuildDate; }
            set { _BootloaderBuildDate = value; }
        }
        public byte[] BootloaderBuildTime
        {
            get { return _BootloaderBuildTime; }
            set { _BootloaderBuildTime = value; }
        }
        public byte[] ApplicationBuildTime
        {
            get { return _ApplicationBuildTime; }
            set { _ApplicationBuildTime = value; }
        }
        public byte[] ApplicationBuildDate
        {
            get { return _ApplicationBuildDate; }
            set { _ApplicationBuildDate = value; }
        }
        public int LoadBlockStatus
        {
            get { return _LoadBlockStatus; }
            set { _LoadBlockStatus = value; }
        }
        public int FinalAddress
        {
            get { return _FinalAddress; }
            set { _FinalAddress = value; }
        }
        public int PreviousAddress
        {
            get { return _PreviousAddress; }
            set { _PreviousAddress = value; }
        }
        public int NextAddress
        {
            get { return _nextAddress; }
            set { _nextAddress = value; }
        }
        public int BootloaderHeaderCRC
        {
            get { return _BootloaderHeaderCRC; }
            set { _BootloaderHeaderCRC = value; }
        }
        public int BootloaderComputedCRC
        {
            get { return _BootloaderComputedCRC; }
            set { _BootloaderComputedCRC = value; }
        }
        public int ApplicationHeaderCRC
        {
            get { return _ApplicationHeaderCRC; }
            set { _ApplicationHeaderCRC = value; }
        }
        public int ApplicationComputedCRC
        {
            get { return _ApplicationComputedCRC; }
            set { _ApplicationComputedCRC = value; }
        }

        public int SlaveAddress
        {
            get { return _SlaveAddress; }
            set { _SlaveAddress = value; }
        }
        public int FunctionCode
        {
            get { return _FunctionCode; }
            set { _FunctionCode = value; }
        }
        public int ComputedCRC
        {
            get { return _ComputedCRC; }
            set { _ComputedCRC = value; }
        }
        public int FrameCRC
        {
            get { return _FrameCRC; }
            set { _FrameCRC = value; }
        }
    }
}
