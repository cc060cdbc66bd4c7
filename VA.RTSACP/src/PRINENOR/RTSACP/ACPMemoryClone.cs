/*
 * Fills in the register-mapping XML with live values read from the device, then writes the file
 * back. ReadAndUpdateXML drives the whole process: Load parses the mapping into _XmlContentObject,
 * ReadEntireModbusMap runs seven update steps in a fixed order, and SaveXML serializes the object
 * over the same file. Each update step reads one register block through GetSuperSetData, which
 * splits the range into chunked reads built by BuildFrame and sent by ReadRegistersInChunk. The
 * step then decodes bytes into parameter, option, category or command entries. The order matters:
 * format data must be set before min/max decoding, and option masks must be read before category
 * visibility.
 */
namespace PRINENOR.RTSACP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.IO;
    using System.Threading;
    using System.Xml.Serialization;
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.RTSACP.XML;
    using SOLRELIO.RTSACP;


    public class ACPMemoryClone : IDisposable
    {
        /// <summary>
        /// Set only by ReadAndUpdateXML through an "as" cast. Any other IRTSACPDataSource
        /// implementation leaves it null, so every read throws inside ReadRegistersInChunk, is
        /// logged, and returns null.
        /// </summary>
        private RTSACPDataSource _RTSACPDataSource = null;
        /// <summary>
        /// The in-memory mapping that Load creates, every update step changes in place, and SaveXML
        /// writes out. Each step returns false while it is null.
        /// </summary>
        private RegisterMapping _XmlContentObject = null;
        /// <summary>
        /// Returns true only if load, full read and save all succeed. The &amp;&amp; chain
        /// short-circuits, so a failed load skips reading and a failed read skips saving, which
        /// leaves the file on disk untouched.
        /// </summary>
        public bool ReadAndUpdateXML(IRTSACPDataSource rtsACPDataSource)
        {
            _RTSACPDataSource = rtsACPDataSource as RTSACPDataSource;

            bool returnValue = false;

            // The mapping file is located relative to the folder of the running assembly, not the
            // working directory.
            string fileDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (Load(fileDirectory) && ReadEntireModbusMap() && SaveXML(fileDirectory))
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Succeeds when XML_Operation returns a non-null mapping for RegisterMapping.xml under
        /// Devices\RTS\RegisterMapping, which it is given along with the file name
        /// RegisterMappingSchema.xsd. The result replaces any previously loaded object.
        /// </summary>
        public bool Load(String fileDirectory)
        {
            bool returnValue = false;

            XML_Operation xmlOperation = new XML_Operation();
            _XmlContentObject = xmlOperation.LoadDataFromXML(fileDirectory + @"\Devices\RTS\RegisterMapping\", "RegisterMapping.xml", "RegisterMappingSchema.xsd");
            if (_XmlContentObject != null)
            {
                returnValue = true;
            }

            Thread.Sleep(100);

            return returnValue;
        }

        /// <summary>
        /// Overwrites the same RegisterMapping.xml that Load read, because FileMode.Create
        /// truncates an existing file. Returns false without touching the file when nothing is
        /// loaded.
        /// </summary>
        bool SaveXML(string fileDirectory)
        {
            bool returnValue = false;
            if (_XmlContentObject != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RegisterMapping));

                using (FileStream fStream = File.Open(fileDirectory + @"\Devices\RTS\RegisterMapping\RegisterMapping.xml", FileMode.Create))
                {
                    serializer.Serialize(fStream, _XmlContentObject);
                    fStream.Close();

                    returnValue = true;

                    Thread.Sleep(100);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Runs the update steps in sequence and stops at the first one that returns false. Steps
        /// already run keep their changes in _XmlContentObject, but the caller then skips saving. A
        /// 100 ms pause separates consecutive device reads.
        /// </summary>
        bool ReadEntireModbusMap()
        {
            bool returnValue = false;
            //Update the values in _XMLContentObject

            Thread.Sleep(100);
            // Must run before the minimum and maximum steps, because it sets the Formatter,
            // DataType, IsValueSigned, ScalingFactor and Length-dependent data they decode with.
            if (ReadAndUpdateFormatUnit())
            {
                Thread.Sleep(100);
                if (ReadAndUpdateMinimum())
                {
                    Thread.Sleep(100);
                    if (ReadAndUpdateMaximum())
                    {
                        Thread.Sleep(100);
                        if (ReadAndUpdateFunctionPermission())
                        {
                            Thread.Sleep(100);
                            // Option masks are read before category visibility, because that step
                            // copies IsActivated from the OptionMask entries this one fills.
                            if (ReadAndUpdateOptionMask())
                            {
                                Thread.Sleep(100);
                                if (ReadAndUpdateParameterCategoryVisibility())
                                {
                                    Thread.Sleep(100);
                                    if (ReadAndUpdateCommandPermission())
                                    {
                                        if (_XmlContentObject != null)
                                        {
                                            returnValue = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 4002 to 4511, which is 510 registers or 1020 bytes, and sets each
        /// parameter's format and unit from its two bytes. An out-of-range parameter is logged and
        /// skipped, and the step still returns true once the block was read.
        /// </summary>
        bool ReadAndUpdateFormatUnit()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                int superSetOffsetValue = 0;

                int startRegisterFormatID = 4002;
                int endRegisterFormatID = 4511;

                byte[] superDataSet = GetSuperSetData(startRegisterFormatID, endRegisterFormatID);                

                if (superDataSet != null)
                {
                    foreach (var eachParameter in _XmlContentObject.Parameters)
                    {
                        // Parameter register numbers count from 1002, so the entry for parameter
                        // register N sits at register N+3000 of this block. For example,
                        // RegisterNumber 1010 gives offset (1010-1002)*2 = 16, which holds the
                        // bytes of register 4010.
                        superSetOffsetValue = (eachParameter.RegisterNumber - 1002) * 2;

                        if (superSetOffsetValue + 1 < superDataSet.Length)
                        {
                            // The first byte of the register selects the format entry and the
                            // second byte selects the unit entry.
                            SetFormatString(superDataSet[superSetOffsetValue], eachParameter);

                            SetUnitString(superDataSet[superSetOffsetValue + 1], eachParameter);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                "superDataSet.Length: " + superDataSet.Length.ToString() + ", index: " + superSetOffsetValue.ToString());
                        }
                    }
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Copies the description of the first unit whose Value equals the byte. With no match, the
        /// parameter's Unit keeps whatever the XML already held.
        /// </summary>
        void SetUnitString(byte unitByte, RegisterMappingParameter singleParam)
        {
            foreach (RegisterMappingUnit eachUnit in _XmlContentObject.Units)
            {
                if (eachUnit.Value == unitByte)
                {
                    singleParam.Unit = eachUnit.Description;
                    break;
                }
            }
        }

        /// <summary>
        /// Copies six display and scaling fields from the first format whose Value equals the byte.
        /// With no match, all six keep their loaded values, and min/max decoding then uses those.
        /// </summary>
        void SetFormatString(byte formatByte, RegisterMappingParameter singleParam)
        {
            foreach (RegisterMappingFormat eachFormat in _XmlContentObject.Formats)
            {
                if (eachFormat.Value == formatByte)
                {
                    singleParam.DataType = eachFormat.DataType;
                    singleParam.IsValueSigned = eachFormat.IsValueSigned;
                    singleParam.FormatString = eachFormat.FormatString;
                    singleParam.Formatter = eachFormat.Formatter;
                    singleParam.IncrementBy = eachFormat.IncrementBy;
                    singleParam.ScalingFactor = eachFormat.ScalingFactor;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the minimum block, registers 2002 to 2511, at the same (RegisterNumber-1002)*2
        /// offsets, so parameter N's minimum starts at register N+1000. Each parameter is wrapped
        /// in its own try/catch, so one bad entry is logged and the rest are still processed.
        /// </summary>
        bool ReadAndUpdateMinimum()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                int superSetOffsetValue = 0;

                int startRegisterMinimumID = 2002;
                int endRegisterMinimumID = 2511;

                byte[] superDataSet = GetSuperSetData(startRegisterMinimumID, endRegisterMinimumID);

                if (superDataSet != null)
                {
                    foreach (var eachParameter in _XmlContentObject.Parameters)
                    {
                        try
                        {
                            superSetOffsetValue = (eachParameter.RegisterNumber - 1002) * 2;

                            // Only two bytes are checked here. A Length that reaches past the
                            // buffer makes Array.Copy throw, and the catch below logs it.
                            if (superSetOffsetValue + 1 < superDataSet.Length)
                            {
                                byte[] paramMinByteSize = new byte[eachParameter.Length];
                                Array.Copy(superDataSet, superSetOffsetValue, paramMinByteSize, 0, eachParameter.Length);

                                string minimumValue = "0";

                                if (eachParameter.Formatter.Equals("KKSCompactString"))
                                {
                                    // The KKSCompactString case takes the first two bytes in host
                                    // byte order as a signed 16-bit value and divides it by
                                    // ScalingFactor.
                                    float paramResolution = Convert.ToInt16(BitConverter.ToInt16(paramMinByteSize, 0)) / eachParameter.ScalingFactor;
                                    eachParameter.MinValue = paramResolution.ToString();
                                }
                                else if (eachParameter.DataType.Equals("IPString"))
                                {
                                    eachParameter.MinValue = string.Join<byte>(".", paramMinByteSize);
                                }
                                else
                                {
                                    // Lengths other than 2 or 4 fall through with minimumValue
                                    // still "0".
                                    if (eachParameter.Length == 4)
                                    {
                                        byte[] newParamMinByteSize = new byte[4];

                                        if (paramMinByteSize != null && paramMinByteSize.Length == 4)
                                        {
                                            // The bytes are reversed unconditionally, so on a
                                            // little-endian host they are read as big-endian. For
                                            // example, 00 00 01 F4 becomes F4 01 00 00, which
                                            // reads as 500; with ScalingFactor 10 the result is
                                            // "50".
                                            newParamMinByteSize[0] = paramMinByteSize[3];
                                            newParamMinByteSize[1] = paramMinByteSize[2];
                                            newParamMinByteSize[2] = paramMinByteSize[1];
                                            newParamMinByteSize[3] = paramMinByteSize[0];
                                        }

                                        if (eachParameter.IsValueSigned)
                                        {
                                            minimumValue = (BitConverter.ToInt32(newParamMinByteSize, 0) / eachParameter.ScalingFactor).ToString();
                                        }
                                        else
                                        {
                                            minimumValue = (BitConverter.ToUInt32(newParamMinByteSize, 0) / eachParameter.ScalingFactor).ToString();
                                        }
                                    }
                                    else if (eachParameter.Length == 2)
                                    {
                                        // The two-byte path reverses only on little-endian hosts,
                                        // which gives a big-endian reading on any host. For
                                        // example, 00 64 reads as 100.
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            Array.Reverse(paramMinByteSize);
                                        }

                                        if (eachParameter.IsValueSigned)
                                        {
                                            minimumValue = (BitConverter.ToInt16(paramMinByteSize, 0) / eachParameter.ScalingFactor).ToString();
                                        }
                                        else
                                        {
                                            minimumValue = (BitConverter.ToUInt16(paramMinByteSize, 0) / eachParameter.ScalingFactor).ToString();
                                        }
                                    }
                                    eachParameter.MinValue = minimumValue;
                                }


                            }
                            else
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                "superDataSet.Length: " + superDataSet.Length.ToString() + ", index: " + superSetOffsetValue.ToString());

                            }
                        }
                        catch (Exception)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "ReadAndUpdateMinimum not working for parameter: " + eachParameter.Name);
                        }
                    }
                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Mirrors ReadAndUpdateMinimum over registers 3002 to 3511, so parameter N's maximum
        /// starts at register N+2000, and it writes MaxValue instead. In the four- and two-byte
        /// signed paths, the quotient passes through a float before being turned into text.
        /// </summary>
        bool ReadAndUpdateMaximum()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                int superSetOffsetValue = 0;

                int startRegisterMaximumID = 3002;
                int endRegisterMaximumID = 3511;

                byte[] superDataSet = GetSuperSetData(startRegisterMaximumID, endRegisterMaximumID);

                if (superDataSet != null)
                {
                    foreach (var eachParameter in _XmlContentObject.Parameters)
                    {
                        try
                        {
                            superSetOffsetValue = (eachParameter.RegisterNumber - 1002) * 2;

                            if (superSetOffsetValue + 1 < superDataSet.Length)
                            {
                                byte[] paramMaxByteSize = new byte[eachParameter.Length];
                                Array.Copy(superDataSet, superSetOffsetValue, paramMaxByteSize, 0, eachParameter.Length);

                                string maximumValue = "0";

                                if (eachParameter.Formatter.Equals("KKSCompactString"))
                                {
                                    float paramResolution = Convert.ToInt16(BitConverter.ToInt16(paramMaxByteSize, 0)) / eachParameter.ScalingFactor;
                                    eachParameter.MaxValue = paramResolution.ToString();
                                }
                                else if (eachParameter.DataType.Equals("IPString"))
                                {
                                    eachParameter.MaxValue = string.Join<byte>(".", paramMaxByteSize);
                                }
                                else
                                {
                                    if (eachParameter.Length == 4)
                                    {
                                        // Despite the name, this holds the reversed maximum bytes.
                                        // The result is big-endian on a little-endian host,
                                        // exactly as in the minimum step.
                                        byte[] newParamMinByteSize = new byte[4];

                                        if (paramMaxByteSize != null && paramMaxByteSize.Length == 4)
                                        {
                                            newParamMinByteSize[0] = paramMaxByteSize[3];
                                            newParamMinByteSize[1] = paramMaxByteSize[2];
                                            newParamMinByteSize[2] = paramMaxByteSize[1];
                                            newParamMinByteSize[3] = paramMaxByteSize[0];
                                        }

                                        if (eachParameter.IsValueSigned)
                                        {
                                            float minimumSignedValue = BitConverter.ToInt32(newParamMinByteSize, 0) / eachParameter.ScalingFactor;
                                            maximumValue = (minimumSignedValue).ToString();
                                        }
                                        else
                                        {
                                            float minimumUnsignedValue = BitConverter.ToUInt32(newParamMinByteSize, 0) / eachParameter.ScalingFactor;
                                            maximumValue = (minimumUnsignedValue).ToString();
                                        }
                                    }
                                    else if (eachParameter.Length == 2)
                                    {
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            Array.Reverse(paramMaxByteSize);
                                        }

                                        if (eachParameter.IsValueSigned)
                                        {
                                            float resolutionValue = BitConverter.ToInt16(paramMaxByteSize, 0) / eachParameter.ScalingFactor;
                                            maximumValue = (resolutionValue).ToString();
                                        }
                                        else
                                        {
                                            maximumValue = (BitConverter.ToUInt16(paramMaxByteSize, 0) / eachParameter.ScalingFactor).ToString();
                                        }
                                    }
                                    eachParameter.MaxValue = maximumValue.ToString();
                                }

                                
                            }
                            else
                            {
                                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                "superDataSet.Length: " + superDataSet.Length.ToString() + ", index: " + superSetOffsetValue.ToString());

                            }
                        }
                        catch (Exception)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "ReadAndUpdateMaximum not working for parameter: " + eachParameter.Name);
                        }
                    }
                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads registers 5002 to 5511 and takes access levels from the second byte of parameter
        /// N's register at N+4000.
        /// </summary>
        bool ReadAndUpdateFunctionPermission()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                int superSetOffsetValue = 0;

                int startRegisterPermissionID = 5002;
                int endRegisterPermissionID = 5511;

                byte[] superDataSet = GetSuperSetData(startRegisterPermissionID, endRegisterPermissionID);

                if (superDataSet != null)
                {
                    foreach (var eachParameter in _XmlContentObject.Parameters)
                    {
                        superSetOffsetValue = (eachParameter.RegisterNumber - 1002) * 2;

                        if (superSetOffsetValue + 1 < superDataSet.Length)
                        {
                            // Bits 4-6 give the read level, bits 0-2 the write level, and bit 3
                            // the smart-code flag. For example, 0x5B (0101 1011) yields read 5,
                            // write 3 and flag true.
                            int dataValue = Convert.ToInt16(superDataSet[superSetOffsetValue + 1]);

                            eachParameter.ReadUserLevel = (byte)((dataValue >> 4) & 7);

                            eachParameter.WriteUserLevel = (byte)(dataValue & 7);

                            eachParameter.IsSmartCodeApplicable = Convert.ToBoolean((dataValue >> 3) & 1);

                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "superDataSet.Length: " + superDataSet.Length.ToString() + ", index: " + superSetOffsetValue.ToString());
                        }
                    }
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 6002 to 6511 in four chunks of 127, 127, 127 and 129, which totals 510
        /// registers. Unlike the other steps, the offset does not come from RegisterNumber. It
        /// walks through the parameters in list order, advancing by each one's Length.
        /// </summary>
        bool ReadAndUpdateParameterMask()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                int superSetOffsetValue = 0;

                RTSACPFrame Response1 = ReadRegistersInChunk(6002, 127);
                RTSACPFrame Response2 = ReadRegistersInChunk(6129, 127);
                RTSACPFrame Response3 = ReadRegistersInChunk(6256, 127);
                RTSACPFrame Response4 = ReadRegistersInChunk(6383, 129);

                if ((Response1 != null && Response1.Data != null) &&
                    (Response2 != null && Response2.Data != null) &&
                    (Response3 != null && Response3.Data != null) &&
                    (Response4 != null && Response4.Data != null))
                {
                    byte[] superDataSet = new byte[Response1.Data.Length + Response2.Data.Length + Response3.Data.Length + Response4.Data.Length];

                    Response1.Data.CopyTo(superDataSet, 0);
                    Response2.Data.CopyTo(superDataSet, Response1.Data.Length);
                    Response3.Data.CopyTo(superDataSet, Response1.Data.Length + Response2.Data.Length);
                    Response4.Data.CopyTo(superDataSet, Response1.Data.Length + Response2.Data.Length + Response3.Data.Length);

                    foreach (var eachParameter in _XmlContentObject.Parameters)
                    {
                        // Stores the first two bytes at the running offset as a big-endian number
                        // in text form. For example, 0x01 0x02 gives "258".
                        eachParameter.UpdateMask = ((superDataSet[superSetOffsetValue] << 8) | superDataSet[superSetOffsetValue + 1]).ToString();

                        superSetOffsetValue = superSetOffsetValue + eachParameter.Length;
                    }

                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 7000 to 7014, which is 15 registers or 30 bytes. Each option mask is
        /// activated when the second byte of its register is non-zero, since
        /// Convert.ToBoolean(byte) is true for any non-zero value.
        /// </summary>
        bool ReadAndUpdateOptionMask()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                byte[] superDataSet = GetSuperSetData(7000, 7014);

                if (superDataSet != null && superDataSet.Length > 0)
                {
                    int offset = 0;

                    foreach (var eachParameter in _XmlContentObject.OptionMask)
                    {
                        offset = (eachParameter.RegisterNumber - 7000) * 2;

                        if (offset + 1 < superDataSet.Length)
                        {
                            eachParameter.IsActivated = Convert.ToBoolean(superDataSet[offset + 1]);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "response.Length: " + superDataSet.Length.ToString() + ", index: " + offset.ToString());

                        }
                    }
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 8001 to 8053, which is 53 registers or 106 bytes, and decodes two
        /// visibility levels per category from the second byte of its register.
        /// </summary>
        bool ReadAndUpdateParameterCategoryVisibility()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                // The initial 1 is replaced inside the loop before it is ever used.
                int offset = 1;

                byte[] superDataSet = GetSuperSetData(8001, 8053);

                if (superDataSet != null && superDataSet.Length > 0)
                {
                    foreach (var eachParameter in _XmlContentObject.ParameterCategories)
                    {
                        offset = (eachParameter.RegisterNumber - 8001) * 2;

                        if (offset + 1 < superDataSet.Length)
                        {
                            int dataValue = Convert.ToInt32(superDataSet[offset + 1]);

                            // Bits 0-2 give parameter visibility and bits 4-6 give category
                            // visibility. For example, 0x35 yields 5 and 3.
                            eachParameter.ParametersVisibility = (byte)(dataValue & 7);

                            eachParameter.CategoryVisibility = (byte)((dataValue >> 4) & 7);

                            //Based on the OptionMaskStatus Visibilty would be changed dynamically
                            if (!(eachParameter.OptionMaskReference.Equals("Default")))
                            {
                                // FirstOrDefault returns false when no option mask has a matching
                                // Name, which deactivates the category.
                                eachParameter.IsActivated = (from x in _XmlContentObject.OptionMask where x.Name.Equals(eachParameter.OptionMaskReference) select x.IsActivated).FirstOrDefault();
                            }
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "responseSet1.Length: " + superDataSet.Length.ToString() + ", index: " + offset.ToString());
                        }
                    }
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 8500 to 8536, which is 37 registers, and sets each command's write level
        /// from the low three bits of the second byte of its register.
        /// </summary>
        bool ReadAndUpdateCommandPermission()
        {
            bool returnValue = false;

            if (_XmlContentObject != null)
            {
                byte[] superDataSet = GetSuperSetData(8500, 8536);

                if (superDataSet != null && superDataSet.Length > 0)
                {
                    int offset = 0;

                    ushort refNum = 8500;
                    
                    foreach (var eachParameter in _XmlContentObject.Commands)
                    {
                        offset = (eachParameter.RegisterNumber - refNum) * 2;

                        if (offset + 1 < superDataSet.Length)
                        {
                            eachParameter.WriteUserLevel = (byte)(superDataSet[offset + 1] & 7);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    "response.Length: " + superDataSet.Length.ToString() + ", index: " + offset.ToString());

                        }
                    }

                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads an inclusive register range and returns it as one byte array of two bytes per
        /// register. Returns null as soon as any chunk read fails, so the calling step reports
        /// failure.
        /// </summary>
        byte[] GetSuperSetData(int startingRegisterNumber, int lastRegisterNumber)
        {
            // The range is inclusive. For example, 4002 to 4511 gives (509+1)*2 = 1020 bytes.
            byte[] superDataSet = new byte[((lastRegisterNumber - startingRegisterNumber) + 1) * 2];
            int pos = 0;

            // For 4002 to 4511, four chunks of 125 registers end at 4501 and the loop moves to
            // 4502. The remaining difference is 9, so the last chunk reads 10 registers and the
            // total is 510. When start equals last, the loop body does not run and the zeroed
            // buffer is returned.
            while (startingRegisterNumber < lastRegisterNumber)
            {
                int numberOfReadableRegisters = 0;

                if ((lastRegisterNumber - startingRegisterNumber) > 125)
                {
                    numberOfReadableRegisters = 125;//Byte Issue hence 125 (Max 256>>1)
                }
                else
                {
                    numberOfReadableRegisters = (lastRegisterNumber - startingRegisterNumber) + 1;
                }

                RTSACPFrame response = ReadRegistersInChunk(startingRegisterNumber, numberOfReadableRegisters);

                if (response != null && response.Data != null)
                {
                    // Each chunk lands at twice the number of registers already read, which keeps
                    // register i of the range at byte offset (i-start)*2.
                    response.Data.CopyTo(superDataSet, pos * 2);
                }
                else
                {
                    return null;
                }

                pos = pos + numberOfReadableRegisters;
                startingRegisterNumber = startingRegisterNumber + numberOfReadableRegisters;
            }
            return superDataSet;
        }

        /// <summary>
        /// Returns the response frame only when the data source reports a good status. A bad status
        /// or any exception yields null, and exceptions are logged with the start address and
        /// count.
        /// </summary>
        RTSACPFrame ReadRegistersInChunk(int StartAddress, int RegisterChunksToRead)
        {
            RTSACPFrame response = null;

            try
            {
                DiagnosticInfo diagInfo = null;

                RTSACPFrame request = BuildFrame(StartAddress, RegisterChunksToRead);

                if (!StatusCode.IsGood(_RTSACPDataSource.Read(
                    new OperationContext(),
                    request,
                    out response,
                    out diagInfo)))
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                @"Exception raised while reading registers from start address." 
                + StartAddress.ToString() + " Number of registers to read-" + RegisterChunksToRead.ToString(), e);

                return null;
            }

            return response;
        }

        /// <summary>
        /// Builds a read request with function 0x01 and encryption on. The four data bytes hold the
        /// start address and the quantity, each high byte first. For example, start 4002 (0x0FA2)
        /// with 125 registers gives 0F A2 00 7D.
        /// </summary>
        RTSACPFrame BuildFrame(int startRegister, int noOfRegisters)
        {
            RTSACPFrame frame = new RTSACPFrame();
            frame.Function = 0x01;
            frame.Quantity = (short)noOfRegisters;
            frame.IsEncryptionOn = true;
            frame.Data = new byte[4];
            frame.Data[0] = (byte)(startRegister >> 8);
            frame.Data[1] = (byte)(startRegister & 0xFF);

            frame.Data[2] = (byte)(frame.Quantity >> 8);
            frame.Data[3] = (byte)(frame.Quantity & 0xFF);

            return frame;
        }

        /// <summary>
        /// Only drops the references to the mapping and the data source. It does not dispose or
        /// close the data source itself.
        /// </summary>
        public void Dispose()
        {
            if (_XmlContentObject != null)
            {
                _XmlContentObject = null;
            }

            if (_RTSACPDataSource != null)
            {
                _RTSACPDataSource = null;
            }
        }
    }
}
