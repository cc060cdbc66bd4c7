/*
 * Holds the raw byte buffer of one parameter from the block definitions, together with the access
 * flags, permission levels and block and tab names parsed from its definition strings. Create
 * checks the inputs, sizes the buffer and then parses the flag and password-level strings, so
 * every derived property such as ReadOnly, CanWrite or CanExport works once it returns. The buffer
 * is filled through SetValue, whose call at destination index zero resets it, and read through
 * GetValue or the indexer. Extra byte arrays can be stored per integer key in AdditionalBytes, and
 * Clone rebuilds an object through Create and copies both stores.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;

    public class LowLevelObject
    {
        private LowLevelObject()
        {
            this.ID = 0;
            this.Bytes = new byte[0];
        }

        /// <summary>
        /// Rejects an Unknown param type and empty flags or password level; a null or zero length
        /// leaves Bytes as an empty array.
        /// </summary>
        public static LowLevelObject Create(int id, bool hasFixedLenght, int? length, AdsBlockParamType paramType, string flags, string pwdLevel, string block, string tab)
        {
            if (paramType == AdsBlockParamType.Unknown)
            {
                // An Unknown type is rejected here, so every built object has a concrete ParamType
                // for IsCommand and the cyclical-support checks.
                throw new ArgumentNullException(string.Format("paramType (ID: {0})", id.ToString()));
            }

            if (string.IsNullOrEmpty(flags))
            {
                throw new ArgumentNullException(string.Format("flags (ID: {0})", id.ToString()));
            }

            if (string.IsNullOrEmpty(pwdLevel))
            {
                throw new ArgumentNullException(string.Format("pwdLevel (ID: {0})", id.ToString()));
            }

            // A negative length fails here; zero and null are both allowed and keep the empty
            // buffer set by the constructor.
            if (length.HasValue && length.Value < 0)
            {
                throw new ArgumentException(string.Format("length must be >= 0 (ID: {0})", id.ToString()));
            }

            LowLevelObject lowLevelObject = new LowLevelObject()
            {
                ID = id,
                HasFixedLength = hasFixedLenght,
                ParamType = paramType,
                StringFlags = flags,
                StringPwdLevel = pwdLevel,
                Tab = tab,
                Block = block
            };

            // A positive length makes a zero-filled buffer of that size. For a fixed-length object
            // this size is kept by every later SetValue, because SetValue reallocates using
            // Length.
            if (length.HasValue && length.Value > 0)
            {
                lowLevelObject.Bytes = new byte[length.Value];
            }

            // Always starts empty, so GetAdditionalBytes and SetAdditionalBytes can use the
            // dictionary straight away.
            lowLevelObject.AdditionalBytes = new Dictionary<int, byte[]>();

            // Flags must be parsed before the object is returned, because ReadOnly, WriteOnly,
            // CanRead, CanWrite and the other flag checks only read the parsed Flags value.
            lowLevelObject.ParseFlags();
            lowLevelObject.ParsePasswordLevel();

            return lowLevelObject;
        }

        /// <summary>
        /// Reads and writes single bytes of Bytes without resizing, so an index outside the buffer
        /// throws IndexOutOfRangeException.
        /// </summary>
        public byte this[int i]
        {
            get
            {
                return this.Bytes[i];
            }

            set
            {
                this.Bytes[i] = value;
            }
        }

        public byte[] Bytes { get; set; }

        public Dictionary<int, byte[]> AdditionalBytes { get; set; }

        public bool HasFixedLength { get; private set; }

        public int ID { get; private set; }

        public AdsBlockParamType ParamType { get; private set; }

        private string StringFlags { get; set; }

        public LowLevelObjectFlag Flags { get; private set; }

        private string StringPwdLevel { get; set; }

        public int PermissionLevelOnRead { get; private set; }

        public int PermissionLevelOnWrite { get; private set; }

        public string Block { get; private set; }

        public string Tab { get; private set; }

        /// <summary>
        /// Of the two waiting times, only this one has a public setter.
        /// </summary>
        public int ReadWaitingTime { get; set; }

        public int WriteWaitingTime { get; private set; }

        /// <summary>
        /// True only when R is present and neither W nor S is. For the flag string "R" this gives
        /// true; for "RW" it gives false.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (this.IsFlagPresent(LowLevelObjectFlag.R) && !this.IsFlagPresent(LowLevelObjectFlag.W) && !this.IsFlagPresent(LowLevelObjectFlag.S))
                {
                    return true;
                }

                return false;
            }
        }

        public bool WriteOnly
        {
            get
            {
                // Either W or S counts as a write flag, matching CanWrite; R must be absent.
                if (!this.IsFlagPresent(LowLevelObjectFlag.R) && (this.IsFlagPresent(LowLevelObjectFlag.W) || this.IsFlagPresent(LowLevelObjectFlag.S)))
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanRead
        {
            get
            {
                if (this.IsFlagPresent(LowLevelObjectFlag.R))
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanWrite
        {
            get
            {
                if (this.IsFlagPresent(LowLevelObjectFlag.W) || this.IsFlagPresent(LowLevelObjectFlag.S))
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanWriteInGroup
        {
            get
            {
                // Unlike CanWrite, an S flag blocks this even when W is present: "W" gives true,
                // "WS" gives false.
                if (this.IsFlagPresent(LowLevelObjectFlag.W) && !this.IsFlagPresent(LowLevelObjectFlag.S))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsSerial
        {
            get
            {
                if (this.ID == -6)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsState
        {
            get
            {
                if (this.ID == -4)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanExport
        {
            get
            {
                // The serial object is checked first, so it is exportable even when it would also
                // match the command, write-only or ADS-part exclusions below.
                if (this.IsSerial)
                {
                    return true;
                }

                if (this.IsCommand || this.WriteOnly || this.IsADSPart)
                {
                    return false;
                }

                return true;
            }
        }

        public bool CanImport
        {
            get
            {
                // For the serial object the result depends on the current actuator: not importable
                // while it is online, importable while it is offline. With no current actuator the
                // serial object falls through to the general rules below.
                if (this.IsSerial && Actuator.CurrentActuator != null && Actuator.CurrentActuator.OnLine)
                {
                    return false;
                }

                if (this.IsSerial && Actuator.CurrentActuator != null && !Actuator.CurrentActuator.OnLine)
                {
                    return true;
                }

                if (this.IsCommand || this.WriteOnly || this.IsADSPart)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsCommand
        {
            get
            {
                if (this.ParamType == AdsBlockParamType.CMD || this.ParamType == AdsBlockParamType.PUSHBUTTON || this.ParamType == AdsBlockParamType.SELECTOR)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsPCommand
        {
            get
            {
                return this.IsCommand && this.IsFlagPresent(LowLevelObjectFlag.P);
            }
        }

        public bool IsADSPart
        {
            get
            {
                // IDs -1, -2 and -3 are treated as ADS parts and are left out of import and
                // export.
                return this.ID == -1 || this.ID == -2 || this.ID == -3;
            }
        }

        public int Length
        {
            get
            {
                // Reflects the current buffer, so for a variable-length object it changes after
                // SetValue grows or replaces Bytes.
                return this.Bytes.GetLength(0);
            }
        }

        public bool IsStandardCyclicalWritingSupported
        {
            get
            {
                return this.IsFlagPresent(LowLevelObjectFlag.C) && this.ParamType == AdsBlockParamType.PUSHBUTTON;
            }
        }

        public bool IsStandardCyclicalReadingSupported
        {
            get
            {
                return this.IsFlagPresent(LowLevelObjectFlag.C) && this.ParamType == AdsBlockParamType.PARAM;
            }
        }

        public byte[] GetValue(int sourceIndex, int length)
        {
            // Array.Copy throws ArgumentException when sourceIndex plus length runs past the end
            // of Bytes.
            byte[] value = new byte[length];
            Array.Copy(this.Bytes, sourceIndex, value, 0, length);
            return value;
        }

        public void SetValue(byte[] source, int sourceIndex, int destIndex, int length)
        {
            // Writing at index zero starts a new value: a fixed-length object gets a fresh zeroed
            // buffer of its current Length, and a variable-length one gets a buffer exactly as
            // long as the incoming chunk.
            if (destIndex == 0)
            {
                if (this.HasFixedLength)
                {
                    this.Bytes = new byte[this.Length];
                }
                else
                {
                    this.Bytes = new byte[length];
                }
            }
            else if (!this.HasFixedLength && destIndex + length > this.Bytes.GetLength(0))
            {
                var tmp = this.Bytes;
                Array.Resize(ref tmp, destIndex + length);
                this.Bytes = tmp;
            }

            Array.Copy(source, sourceIndex, this.Bytes, destIndex, length);
        }

        public bool GetAdditionalBytes(int index, out byte[] additionalByte)
        {
            // On a miss the out value is an empty array rather than null.
            additionalByte = new byte[0];

            if (this.AdditionalBytes.ContainsKey(index))
            {
                additionalByte = this.AdditionalBytes[index];
                return true;
            }

            return false;
        }

        public void SetAdditionalBytes(int index, byte[] additionByteToSet)
        {
            if (additionByteToSet == null)
            {
                throw new ArgumentNullException();
            }

            // An existing entry for the same index is replaced, not merged.
            if (this.AdditionalBytes.ContainsKey(index))
            {
                this.AdditionalBytes[index] = additionByteToSet;
            }
            else
            {
                this.AdditionalBytes.Add(index, additionByteToSet);
            }
        }

        public LowLevelObject Clone()
        {
            // Creating the copy through Create re-parses the stored flag and password strings, so
            // the clone's derived permissions match the source's.
            var lowObj = LowLevelObject.Create(this.ID, this.HasFixedLength, this.Length, this.ParamType, this.StringFlags, this.StringPwdLevel, this.Block, this.Tab);
            // The copy has the same Length as the source, so writing at index zero fills the whole
            // fresh buffer; a zero-length source copies nothing.
            lowObj.SetValue(this.GetValue(0, this.Length), 0, 0, lowObj.Length); // BytesArray value

            foreach (var item in this.AdditionalBytes)
            {
                // Each array is cloned, so changes to the copy's additional bytes do not reach the
                // source.
                lowObj.SetAdditionalBytes(item.Key, (byte[])item.Value.Clone());
            }

            return lowObj;
        }

        private void ParseFlags()
        {
            this.Flags = LowLevelObjectFlag.None;

            // Matching is by substring, so each flag name found anywhere in the string is set:
            // "RW" sets both R and W.
            foreach (LowLevelObjectFlag value in Enum.GetValues(typeof(LowLevelObjectFlag)))
            {
                if (this.StringFlags.Contains(value.ToString()))
                {
                    this.Flags ^= LowLevelObjectFlag.None;
                    this.Flags |= value;
                }
            }
        }

        private bool IsFlagPresent(LowLevelObjectFlag enumValue)
        {
            // A flag counts as present only when all of its bits are set in Flags.
            return (this.Flags & enumValue) == enumValue;
        }

        private void ParsePasswordLevel()
        {
            // Read and write levels both come from the same string, so they are always equal.
            this.PermissionLevelOnWrite = ParsePasswordLevel(this.StringPwdLevel);
            this.PermissionLevelOnRead = ParsePasswordLevel(this.StringPwdLevel);
        }

        internal static int ParsePasswordLevel(string passwordLevel)
        {
            if (string.IsNullOrEmpty(passwordLevel))
            {
                throw new ArgumentNullException(passwordLevel);
            }

            // The string must split on '_' into exactly two parts with an integer second part:
            // "X_3" gives 3, while "X3" or "X_3_4" throw ArgumentException.
            string[] tokens = passwordLevel.Split(new char[] { '_' });
            int parsedInt = 0;

            if (tokens.Count() != 2 || !int.TryParse(tokens[1], out parsedInt))
            {
                throw new ArgumentException("passwordLevel");
            }

            return parsedInt;
        }
    }
}
