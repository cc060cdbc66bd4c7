/*
 * Represents an operation outcome as a numeric code plus an optional message, a specific error
 * code and a classification. Named static properties build a fresh instance from an FDAStatusCodes
 * constant on every access, and several names share one code. The == and != operators compare
 * against a uint. An implicit conversion from uint lets raw codes stand where a StatusCode is
 * expected. The static predicates compare codes by value and return false for null.
 */
using System;

namespace SOLRELIO.Common
{
    public class StatusCode
    {
        /// <summary>
        /// Zero until set; the parameterless constructor leaves it at zero.
        /// </summary>
        private uint _Code = 0;
        private string _Message;


        /// <summary>
        /// Set only from an ErrorDefinition. It keeps that definition's own code even when Code is
        /// mapped to Good.
        /// </summary>
        private uint _SpecErrorCode;
        private string _Classification;

        public uint Code
        {
            get
            {
                return _Code;
            }
            set
            {
                _Code = value;
            }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        public uint SpecErrorCode
        {
            get
            {
                return _SpecErrorCode;
            }
            set
            {
                _SpecErrorCode = value;
            }
        }

        public string Classification
        {
            get
            {
                return _Classification;
            }
            set
            {
                _Classification = value;
            }
        }

        public StatusCode()
        { }

        public StatusCode(uint code)
        {
            Code = code;
        }

        /// <summary>
        /// A new status with the code of the given one.
        /// </summary>
        public StatusCode(StatusCode statusCode)
        {
            // Copies the code only; message, specific code and classification stay unset. A null
            // argument throws NullReferenceException.
            Code = statusCode.Code;
        }

        public StatusCode(ErrorDefinition errDefn)
        {
            // The comparison is exact and case-sensitive. Example: classification "Info" with code
            // 7 gives Code equal to Good's code and SpecErrorCode 7; "Error" with code 7 gives 7
            // for both.
            if(errDefn.Classification=="Info")
                Code = StatusCode.Good.Code;
            else
                Code= errDefn.Code;
            SpecErrorCode = errDefn.Code;
            Classification = errDefn.Classification;
            // The message is taken from the definition's message ID.
            Message = errDefn.MessageID;
        }

        public StatusCode(Exception e, uint code)
        {
            // The exception is not stored; only the code is kept.
            Code = code;
        }

        /// <summary>
        /// Equality and hashing stay identity-based, so two instances with the same code are not
        /// Equal. Compare by Code or with the uint operators.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// For a null StatusCode, both == and != return false, so null counts as neither equal nor
        /// unequal to any code.
        /// </summary>
        public static bool operator !=(StatusCode a, uint b)
        {

            if ((object) a != null)
            {
                if (a._Code != b)
                    return true;

                return false;
            }

            if ((object) a == null)
                return false;

            return true;
        }

        /// <summary>
        /// With two StatusCode operands this operator does not apply, since uint converts to
        /// StatusCode but not back. In that case a == b compares references.
        /// </summary>
        public static bool operator ==(StatusCode a, uint b)
        {

            if ((object) a != null)
            {
                if (a._Code != b)
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when either side is null.
        /// </summary>
        public static bool operator <(StatusCode a, StatusCode b)
        {
            bool result = false;
            if ((object) a != null && (object) b != null)
            {
                result = a._Code < b._Code;
            }

            return result;
        }

        /// <summary>
        /// Unlike &lt;, this dereferences both operands, so a null operand throws
        /// NullReferenceException.
        /// </summary>
        public static bool operator >(StatusCode a, StatusCode b)
        {

            return a._Code > b._Code;
        }

        /// <summary>
        /// A null argument throws NullReferenceException here.
        /// </summary>
        public static explicit operator uint(StatusCode code)
        {
            return Convert.ToUInt32(code.Code);
        }

        /// <summary>
        /// Lets a raw uint be returned or assigned as a StatusCode. The result is a new instance
        /// with only Code set.
        /// </summary>
        public static implicit operator StatusCode(uint code)
        {
            return new StatusCode(code);
        }


        /// <summary>
        /// Each access constructs a new instance, so checks against these properties must compare
        /// codes, not references.
        /// </summary>
        public static StatusCode Good
        {
            get
            {
                return new StatusCode(FDAStatusCodes.Good);
            }
        }

        public static StatusCode Bad
        {
            get
            {
                return new StatusCode(FDAStatusCodes.Bad);
            }
        }

        /// <summary>
        /// The device or the item does not support writing.
        /// </summary>
        public static StatusCode Bad_WriteNotSupported
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadWriteNotSupported);
            }
        }

        /// <summary>
        /// Communication with the device failed.
        /// </summary>
        public static StatusCode BadCommFailure
        {
            // Shares its code with BadCommunicationError, Bad_OutOfService_CannotConnectToServer
            // and BadNoConnection, so these four cannot be told apart by Code.
            get
            {
                return new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
        }

        /// <summary>
        /// Shares its code with Bad_OutOfService_RetryQueueOverFlow.
        /// </summary>
        public static StatusCode BadTimeout
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadTimeout);
            }
        }

        /// <summary>
        /// The connection to the device could not be made (the communication error code).
        /// </summary>
        public static StatusCode Bad_OutOfService_CannotConnectToServer
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
        }

        /// <summary>
        /// A request used up its retries without a valid answer (the timeout code).
        /// </summary>
        public static StatusCode Bad_OutOfService_RetryQueueOverFlow
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadTimeout);
            }
        }

        public static StatusCode BadNothingToDo
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadNothingToDo);
            }
        }

        public static StatusCode BadNotSupported
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadNotSupported);
            }
        }

        public static StatusCode BadNotWritable
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadNotWritable);
            }
        }

        public static StatusCode BadConfigurationError
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadConfigurationError);
            }
        }

        public static StatusCode BadCommunicationError
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
        }

        /// <summary>
        /// No connection to the device (the communication-error code).
        /// </summary>
        public static StatusCode BadNoConnection
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadCommunicationError);
            }
        }

        public static StatusCode BadUnknownResponse
        {
            get
            {
                return new StatusCode(FDAStatusCodes.BadUnknownResponse);
            }
        }

        public static StatusCode DeviceParameterSetVersionNotCompatible
        {
            get
            {
                //0x00000008: Device Parameter Set not compatible with the device (revision mismatch)

                return new StatusCode(FDAStatusCodes.DeviceParameterSetVersionNotCompatible);
            }
        }

        public static StatusCode DeviceCommunicationEncryptionNotWorking
        {
            get
            {
                //0x0000000A: Device communication encryption not working
                return new StatusCode(FDAStatusCodes.DeviceCommunicationEncryptionNotWorking);
            }
        }

        public static StatusCode DeviceRegisterMapReadingNotWorking
        {
            get
            {
                return new StatusCode(FDAStatusCodes.DeviceRegisterMapReadingNotWorking);
            }
        }

        public static StatusCode Cancelled
        {
            get
            {
                //0x00000002: Faulty, value cancelled
                return new StatusCode(FDAStatusCodes.Cancelled);
 
            }
        }

        /// <summary>
        /// Built from the SlaveDeviceBusy code, which IsDeviceBusy compares against.
        /// </summary>
        public static StatusCode DeviceBusy
        {
            get
            {
                return new StatusCode(FDAStatusCodes.SlaveDeviceBusy);
 
            }
        }


        public static StatusCode DeviceInWriteProtect
        {
            get
            {
                return new StatusCode(FDAStatusCodes.DeviceInWriteProtect);

            }
        }

        public  static bool IsDeviceBusy(StatusCode code)
        {
            // Compares through the uint == operator against the code of a freshly built DeviceBusy
            // instance.
            if ((object) code != null && code == DeviceBusy.Code)
            {
                return true;
            }
 
            return false;
        }

        public static bool IsDeviceInWriteProtect(StatusCode code)
        {
            if ((object) code != null && code == DeviceInWriteProtect.Code)
            {
                return true;
            }

            return false;
        }
        
        public static bool IsGood(StatusCode code)
        {
            bool status = false;

            if ((object) code != null)
            {
                status = (code.Code == Good.Code);
            }

            return status;
        }

        public static bool IsGood(uint code)
        {
            // The same test as the StatusCode overload, applied to a raw code.
            bool status = (code == Good.Code);
            

            return status;
        }

        public static bool IsUncertain(StatusCode code)
        {
            bool status = false;

            if ((object) code != null)
            {

                // Passes when every bit of the Uncertain mask is set in the code, whatever other
                // bits are set. It fails if any mask bit is missing.
                status = (((uint)code & FDAStatusCodes.Uncertain) == FDAStatusCodes.Uncertain);
            }

            return status;
        }

        public static bool IsError(StatusCode code)
        {
            bool status = false;

            if ((object) code != null)
            {

                // Any code other than Good's counts as an error, so a code that IsUncertain
                // accepts is also an error unless it equals Good's code.
                status = (code.Code != Good.Code);

            }

            return status;
        }

        public override string ToString()
        {
            // Only the numeric code is shown; a code of 5 prints "Status Code = 5".
            return string.Format("Status Code = {0}", _Code);
        }

        public static StatusCode IllegalDataAddress
        {
            get
            {
                return new StatusCode(FDAStatusCodes.IllegalDataAddressValue);
            }
        }
    }
}
