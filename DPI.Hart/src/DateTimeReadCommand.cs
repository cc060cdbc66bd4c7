namespace SOLRELIO.HART
{
    #region Using Directives    
    using SOLRELIO.Configuration;
    using SOLRELIO.Network;
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Collections.Generic;
    using System.Collections;
    using System.Reflection;
    using System.Globalization;
    #endregion

    /// <summary>
    /// This class represents the instance of read command that contains differnt
    /// bit attributes as shown in Hart command Specs. This class mainly used 
    /// for read different status attributes from remote device and combine them 
    /// to provide the single value object.
    /// </summary>
    public class DateTimeReadCommand : CompositeIntegerReadCommand
    {
        #region Private members

        /// <summary>
        /// Left null when the single-argument constructor is used; only the four-argument
        /// constructor creates it.
        /// </summary>
        protected Dictionary<string, ConfigurationElement> _TransactionElements;

        #endregion

        /// <summary>
        /// Default constructor for the hart read command class
        /// </summary>
        /// <param name="dataSource">
        /// data source type
        /// </param> 
        public DateTimeReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }      

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="dataSource">
        /// Data source device
        /// </param>
        /// <param name="hartCommandDefinition">
        /// Command definition for read command
        /// </param>
        /// <param name="hartConfiguration">
        /// Hart Device configuration
        /// </param>
        /// <param name="channel">
        /// channel object
        /// </param>
        public DateTimeReadCommand(IHartDataSource dataSource, ModbusOverHartCommandDefinition hartCommandDefinition, IHartDeviceConfiguration hartConfiguration, IChannel channel)
            : base(dataSource, hartCommandDefinition, hartConfiguration, channel)
        {
            this._TransactionElements = new Dictionary<string, ConfigurationElement>();
        }


        /// <summary>
        /// Packs the bit items, in definition order, into bytes and formats them as "dd-MMM-yy
        /// HH:mm:ss". Bytes 0 to 5 are taken as second, minute, hour, day, month and year.
        /// </summary>
        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult ivr = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            // The indexing below reads up to bytes[5], so the bit definitions must produce at
            // least six bytes or it throws.
            int totalBits = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            int bytesCount = this.GetBytesCount(totalBits);
            byte[] bytes = new byte[bytesCount];
            int idx = 0;

            bool[] arryStream = new bool[totalBits];
                                    
            foreach (BitItemDefinition bitDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                BitArray bitstring = bitDefinition.Data as BitArray;
                if (bitstring != null)
                {
                    // Each item lands right after the previous one, so the first item fills the
                    // lowest bits of bytes[0].
                    bitstring.CopyTo(arryStream, idx);
                    idx += bitDefinition.Size;
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));                   
                    ivr.StatusCode = StatusCode.Bad.Code;
                    return ivr;
                }
            }

            BitArray bits = new BitArray(arryStream);
            bits.CopyTo(bytes, 0);
            // GetAbbreviatedMonthName rejects values outside 1 to 13, so months 1 to 12 get a
            // name. For example, bytes {30,15,9,7,3,24} give "07-Mar-24 09:15:30" in the current
            // culture.
            if (bytes[4] > 0 && bytes[4] < 13)
            {
                ivr.Value = bytes[3].ToString("00") + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(bytes[4]) + "-" + bytes[5].ToString("00") + " " + bytes[2].ToString("00") + ":" + bytes[1].ToString("00") + ":" + bytes[0].ToString("00");
            }
            else
            {
                ivr.Value = bytes[3].ToString("00") + "-" + bytes[4].ToString("00") + "-" + bytes[5].ToString("00") + " " + bytes[2].ToString("00") + ":" + bytes[1].ToString("00") + ":" + bytes[0].ToString("00");
            }
            return ivr;           
        }
    }
}
