/*
 * Writes a string into a composite item whose characters are spread across several underlying
 * device items, one byte definition per slice. Write first builds the list of underlying items
 * through GetXTERS232ItemCollection and reads them all from the data source, so bytes the string
 * does not cover keep their device values. It then walks the composite definition's byte entries
 * in order. For each entry it takes a slice of the string, or a date slice for BCDDate, and
 * patches or replaces that item's bytes. GetHostValue then converts the bytes back. The changed
 * items are written either in one collection write or one by one, depending on the definition's
 * IsContinuous flag.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// This class is responsible to define the composite string write commands.
    /// </summary>
    public class CompositeStringWriteCommand : WriteCommand
    {
        #region Constructor
        /// <summary>
        /// Constructor for CompositeStringWriteCommand
        /// </summary>
        /// <param name="dataSource">An instance of IIconRS232DataSource</param>
        public CompositeStringWriteCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {

        }
        #endregion

        #region Method



        #region Method

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result item.</param>
        /// <param name="diagnosticInfo">The diagnostic information item</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Code, result and diagnostic all start with the bad status 0x80000000, so any early
            // return leaves result reporting failure.
            StatusCode code = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(((ItemIdentifier)itemToWrite).Name), 0x80000000u);
            diagnosticInfo = new DiagnosticInfo(0x80000000u);

            ItemValueResultCollection values = new ItemValueResultCollection();
            XTERS232ItemResult readResult = null;


            try
            {
                // The builder also sets diagnosticInfo; when the read below fails, that is the
                // diagnostic the caller receives.
                XTERS232ItemCollection itemCollection = this.GetXTERS232ItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                XTERS232ItemValueResultCollection readResultCollection = null;
                // Every underlying item is read first because its bytes seed the values that are
                // later only partly overwritten.
                code = this._DataSource.Read(context, itemCollection, out readResultCollection, out diagnosticInfoCollection);

                if (!StatusCode.IsGood(code))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              string.Format("CompositeStringWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    // The read's status is returned, while result still holds the bad status set
                    // at the top.
                    return code;
                }


                List<XTERS232ItemValue> iconRS232ItemValueCollection = new List<XTERS232ItemValue>();

                string stringToWrite = itemToWrite.Value as string;

                int index = 0;
                int subIndex = 0;
                // overFlow matters only in the BCDDate branch; it starts at Length - 4 and grows
                // by 4 per byte entry to choose which slice is taken.
                int overFlow = stringToWrite.Length - 4;

                CompositeStringCommandDefinition definition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(((ItemIdentifier)itemToWrite).Name) as CompositeStringCommandDefinition;
                if (definition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              string.Format("CompositeStringWriteCommand::Write: XTERS232CompositeStringDataItemDefinition is not defined for {0}.", itemToWrite.Name));
                    code = StatusCode.Bad;
                    return code;
                }

                foreach (ByteItemDefinition byteItemDefinition in definition.BitItemDefinitions)
                {

                    XTERS232CommandDefinition iconRS232DataItemDefinition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(byteItemDefinition.Number.ToString());

                    // Several byte entries may map to the same underlying item, so an item value
                    // already in the list is reused instead of being created and seeded again.
                    XTERS232ItemValue iconRS232ItemValue = iconRS232ItemValueCollection.Where(I => ((ConfigurationElement)I.Tag).Name == byteItemDefinition.Number).FirstOrDefault();
                    if (iconRS232ItemValue == null)
                    {
                        iconRS232ItemValue = new XTERS232ItemValue(iconRS232DataItemDefinition);

                        iconRS232ItemValueCollection.Add(iconRS232ItemValue);

                        // index advances once per byte entry, so the read result is chosen by the
                        // entry's position in BitItemDefinitions; its bytes are reversed before
                        // being stored.
                        byte[] data = readResultCollection[index].Value as byte[];
                        if (data != null)
                        {
                            iconRS232ItemValue.Value = data.Reverse().ToArray();
                        }
                    }
                    byte[] byteToWriteWithinString = null;


                    if (definition.DataType.Equals("BCDDate"))
                    {
                        // The first entry takes all but the last five characters; once overFlow
                        // has grown to equal Length, the last five are taken. For "012345678"
                        // (length 9), overFlow starts at 5, so the first entry takes "0123" and
                        // the second takes "45678". A string shorter than five characters makes
                        // Substring throw, and that exception type is not caught here.
                        string firstFourCharacterSourceString = stringToWrite.Substring(0, stringToWrite.Length - 4 - 1);
                        if (overFlow == stringToWrite.Length)
                        {
                            firstFourCharacterSourceString = stringToWrite.Substring(stringToWrite.Length - 4 - 1, 5);
                        }
                        byteToWriteWithinString = System.Text.Encoding.UTF8.GetBytes(firstFourCharacterSourceString);
                        overFlow = overFlow + 4;
                    }
                    else
                    {
                        //Current byte is within the length of strings.
                        if (subIndex <= stringToWrite.Length)
                        {
                            //Remaining characters are more than the byte length, append the byte length.
                            //else remaining characters and append space.
                            int spaceToAppend = (stringToWrite.Length - subIndex >= byteItemDefinition.Length) ? byteItemDefinition.Length : (stringToWrite.Length - subIndex);

                            //Append as per the required space.
                            string charactersToAppend = stringToWrite.Substring(subIndex, spaceToAppend);
                            // The slice holds at most the entry's Length characters. For "ABC"
                            // with two-byte entries, subIndex 0 gives "AB", subIndex 2 gives "C",
                            // and subIndex 4 falls to the else branch. When subIndex equals the
                            // length, the slice is empty and becomes two spaces.
                            if (string.IsNullOrEmpty(charactersToAppend))
                            {
                                charactersToAppend = "  ";
                            }
                            byteToWriteWithinString = System.Text.Encoding.UTF8.GetBytes(charactersToAppend);
                        }
                        //Current byte is not within the length of strings, but still within range of 4 bytes characters.
                        //Append the space.
                        else
                        {
                            // Entries past the end of the string are filled with two spaces.
                            byteToWriteWithinString = System.Text.Encoding.UTF8.GetBytes("  ");
                        }
                        if (byteToWriteWithinString == null || byteToWriteWithinString.Length == 0)
                        {
                            byteToWriteWithinString = System.Text.Encoding.UTF8.GetBytes("  ");
                        }
                    }

                    //Read the data from the device
                    byte[] byteRead = iconRS232ItemValue.Value as byte[];


                    //Collect the composite string byte locations.
                    if (!definition.DataType.Equals("BCDDate"))
                    {
                        // A two-byte entry replaces the whole buffer with the encoded slice, which
                        // is a single byte when only one character was left.
                        if (byteItemDefinition.Length == 2)
                        {
                            byteRead = byteToWriteWithinString;
                        }
                        else
                        {
                            if (byteToWriteWithinString != null)
                            {
                                // A one-byte entry patches only position 0 (Index 0) or position 1
                                // (any other Index) of the pre-read, reversed buffer with the
                                // first encoded byte. The item's other byte keeps its device
                                // value.
                                int byteLocation = (byteItemDefinition.Index == 0) ? 0 : 1;
                                byteRead[byteLocation] = byteToWriteWithinString[0];
                            }
                        }

                    }
                    else
                    {
                        byteRead = byteToWriteWithinString;

                    }
                    // The bytes are turned back into a host value through GetHostValue, which
                    // reverses them again; the converter is fetched by the definition's
                    // HostToDeviceConverter name.
                    iconRS232ItemValue.Value = GetHostValue(byteRead, definition.HostToDeviceConverter);
                    subIndex = subIndex + byteItemDefinition.Length;
                    index = index + 1;
                }

                if (definition.IsContinuous)
                {
                    XTERS232ItemValueCollection writeCollection = new XTERS232ItemValueCollection();
                    foreach (XTERS232ItemValue iconRS232ItemValue in iconRS232ItemValueCollection)
                    {
                        writeCollection.Add(iconRS232ItemValue);
                    }
                    XTERS232ItemResultCollection resultCollection = null;
                    DiagnosticInfoCollection infoCollection = null;
                    // A single write carries every item; the returned code becomes result's status
                    // and the first diagnostic entry is returned.
                    code = this._DataSource.Write(context, writeCollection, out resultCollection, out infoCollection);

                    result.StatusCode = code.Code;
                    diagnosticInfo = infoCollection[0];
                }
                else
                {
                    foreach (XTERS232ItemValue iconRS232ItemValue in iconRS232ItemValueCollection)
                    {
                        // Items are written one at a time and the loop does not stop on a failure;
                        // code, result and diagnostic are overwritten each pass, so the last
                        // write's outcome is returned.
                        code = this._DataSource.Write(context, iconRS232ItemValue, out readResult, out diagnosticInfo);
                        result.StatusCode = (uint)readResult.StatusCode;
                    }
                }

                // A failure is only logged here; the code is returned as it is.
                if (!StatusCode.IsGood(code))
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              string.Format("CompositeStringWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
            }
            catch (ConfigurationException confEx)
            {
                // A configuration error supplies the returned code, result status and diagnostic;
                // other exception types are not caught.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                             "Configuration Exception in Write:CompositeStringWriteCommand", confEx);
                code = confEx.StatusCode;
                result.StatusCode = (uint)confEx.StatusCode;
                diagnosticInfo = confEx.DiagnosticInfo;
            }
            return code;
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Converts device to host value
        /// </summary>
        /// <param name="data">The value to convert.</param>
        /// <param name="deviceToHostConverter">Name of the converter</param>
        /// <returns>
        /// Converted value
        /// </returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // The converter output is returned for the byte-reversed data; null data skips the
            // converter and returns the Value of a freshly constructed result.
            IDeviceToHostConverter converter = this._DataSource.GetDeviceToHostConvertor(deviceToHostConverter);

            XTERS232ItemValueResult hostValue = new XTERS232ItemValueResult();

            if (data != null)
            {
                MemoryStream stream = new MemoryStream(data.Reverse().ToArray());
                converter.Convert(stream, ref hostValue);
            }
            return hostValue.Value;
        }

        /// <summary>
        /// Gets iconRS232ItemCollections from the given item.
        /// </summary>
        /// <param name="itemToRead">Item with composite string.</param>
        /// <returns>Constitute byte sized item.</returns>
        private XTERS232ItemCollection GetXTERS232ItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            // The result value and diagnostic start with status 0; they change only if a
            // configuration lookup throws.
            XTERS232ItemCollection itemCollection = new XTERS232ItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            XTERS232CommandDefinition compositeStringItemDefinition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(((ItemIdentifier)itemToRead).Name);

            ItemValueResult value = new ItemValueResult(new ItemIdentifier(((ItemIdentifier)itemToRead).Name), 0u);
            DiagnosticInfo info = new DiagnosticInfo(0u);
            value.ClientHandle = itemToRead.ClientHandle;
            value.ServerHandle = itemToRead.ServerHandle;

            // Each child of the composite definition names an underlying command definition by
            // Number.
            foreach (ByteItemDefinition byteItemDefinition in compositeStringItemDefinition.GetChildren())
            {
                try
                {
                    XTERS232CommandDefinition iconRS232DataItemDefinition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(byteItemDefinition.Number.ToString());

                    if (iconRS232DataItemDefinition != null)
                    {
                        XTERS232Item iconRS232Item = new XTERS232Item(iconRS232DataItemDefinition);

                        // Items whose Tag already appears in the collection are skipped, so an
                        // item shared by several byte entries is read only once.
                        if (itemCollection.Find(p => p.Tag == iconRS232Item.Tag) == null)
                            itemCollection.Add(iconRS232Item);
                    }
                    else
                    {
                        // An unknown definition is logged at debug level and skipped, leaving that
                        // byte entry without a read item.
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                  string.Format("CompositeStringWriteCommand::GetXTERS232ItemCollection. iconRS232DataItemDefinition is not found for {0} ", byteItemDefinition.Name));
                    }
                }
                catch (ConfigurationException confEx)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                             "Configuration Exception in Write:CompositeStringWriteCommand", confEx);
                    // The error is recorded and the loop goes on; if several children fail, the
                    // last exception's status and diagnostic remain.
                    value.StatusCode = (uint)confEx.StatusCode;
                    info = confEx.DiagnosticInfo;
                }
            }

            values.Add(value);
            diagnosticInfo = info;

            return itemCollection;
        }
        #endregion

        #endregion
    }
}
