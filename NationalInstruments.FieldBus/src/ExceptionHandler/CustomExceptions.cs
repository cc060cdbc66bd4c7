using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus.ExceptionHandler
{
    // Summary:
    //     FBV object access is denied.
    //
    // Remarks:
    //     The NI-FBUSCommunications
    //     Manager interface is not in programming mode. The Communications Manager
    //     functions allowed at runtime include nifLoadSymbolFile, nifDeleteSymbolFile,
    //     nifUnloadSymbolFile, nifAcknowledgeAlarm, and
    //     nifCloseVfd.
    // </remarks>
    public class FBObjectAccessDeniedException : FBException
    {
        /// <summary>
        /// A new <c>FBObjectAccessDeniedException</c> instance.
        /// </summary>
        /// <remarks>
        /// The NI-FBUSCommunications Manager interface is not in programming mode. 
        /// The Communications Manager functions allowed at runtime include nifLoadSymbolFile, 
        /// nifDeleteSymbolFile, nifUnloadSymbolFile, nifAcknowledgeAlarm, and nifCloseVfd.
        /// </remarks>
        public FBObjectAccessDeniedException()
        {
            // The code is set before the message so callers can branch on the driver result; the
            // message only explains it.
            this.code = ErrorCode.E_OBJECT_ACCESS_DENIED;
            this.myMessage = "The NI-FBUS Communications Manager interface does not have the required privileges!";
        }
    }

    // Summary:
    //     FBV access is unsupported.
    //
    // Remarks:
    //     The FBV you are attempting to edit
    //     is not supported by the CIM-FBUS. The value you are attempting to write
    //     may be part of one of the fields that the CIM-FBUS does not support writing,
    //     such as the reserved fields of a VCR or Block Describe instruction. The
    //     FBV problem field contains the specific object that is in violation.
    //
    public class FBObjectAccessUnsupportedException : FBException
    {
        /// <summary>
        /// A new <c>FBObjectAccessUnsupportedException</c> instance.
        /// </summary>
        /// <remarks>
        /// The FBV you are attempting to edit is not supported by the CIM-FBUS. 
        /// The value you are attempting to write may be part of one of the fields 
        /// that the CIM-FBUS does not support writing, such as the reserved fields 
        /// of a VCR or Block Describe instruction. 
        /// The FBV problem field contains the specific object that is in violation.
        /// </remarks> 
        public FBObjectAccessUnsupportedException()
        {
            // Raised for the driver code E_OBJECT_ACCESS_UNSUPPORTED; the message reports a write
            // that the device refuses.
            this.code = ErrorCode.E_OBJECT_ACCESS_UNSUPPORTED;
            this.myMessage = "The device does not support write access to this object!";
        }
    }

    /// <summary>
    /// Raised when the device rejects a value for a parameter-specific check, as distinct from a
    /// hard limit, which maps to FBExceedLimitException.
    /// </summary>
    public class FBParameterCheckException : FBException
    {
        /// <summary>
        /// A new <c>FBParameterCheckException</c> instance.
        /// </summary>
        public FBParameterCheckException()
        {
            // Each exception stores exactly one ErrorCode, so a caller can still switch on the
            // numeric result after catching the base FBException.
            this.code = ErrorCode.E_PARAMETER_CHECK;
            this.myMessage = "The device reported a violation of parameter-specific checks!";
        }
    }

    // Summary:
    //     FBV parameter exceeds limit.
    //
    // Remarks:
    //     The parameter you have attempted to write to
    //     is bounded by a hard limit (such as 50-100). This limit is defined by the
    //     device manufacturer and cannot be changed. The FBV problem field contains the
    //     value that you attempted to write, which violates the hard limit. If this error
    //     occurs, contact the device manufacturer for specifics on the valid parameter
    //     values.
    //
    public class FBExceedLimitException : FBException
    {
        /// <summary>
        /// A new <c>FBExceedLimitException</c> 
        /// </summary>
        /// <remarks>
        /// The parameter you have attempted to write to is bounded by a hard limit 
        /// (such as 50-100). This limit is defined by the device manufacturer and cannot 
        /// be changed. The FBV problem field contains the value that you attempted to write, 
        /// which violates the hard limit. If this error occurs, contact the device manufacturer 
        /// for specifics on the valid parameter values.
        /// </remarks>
        public FBExceedLimitException()
        {
            // Maps E_EXCEED_LIMIT; the value written was outside a fixed range that the caller
            // cannot widen.
            this.code = ErrorCode.E_EXCEED_LIMIT;
            this.myMessage = "The device reported that the value exceeds the limit!";
        }       
    }

    // Summary:
    //     FBV is in wrong mode for request.
    //
    // Remarks:
    //     The send mode of the CIM-FBUS application is incorrect to make a write request to the FBV
    //     connected to the CIM-FBUS. For example, if the target FBV is a parameter in
    //     a function block, the function block at the distant node must be in the appropriate
    //     mode to allow the parameter to be changed. In this example, ”appropriate
    //     modes” include manual (Man), automatic (Auto), and cascade (Cas).
    //
    public class FBWrongModeForRequestException : FBException
    {
        /// <summary>
        /// A new <c>FBWrongModeForRequestException</c>
        /// </summary>
        /// <remarks>
        /// The send mode of the CIM-FBUS application is incorrect to make a write request to the FBV connected to the CIM-FBUS.
        /// For example, if the target FBV is a parameter in a function block, the function block at the distant node must be in the
        /// appropriate mode to allow the parameter to be changed. In this example, ”appropriate modes” include manual (Man), automatic
        /// (Auto), and cascade (Cas).
        /// </remarks>
        public FBWrongModeForRequestException()
        {
            // The write fails because of the function block's current mode, so changing the mode
            // and retrying may succeed, unlike a read-only object.
            this.code = ErrorCode.E_WRONG_MODE_FOR_REQUEST;
            this.myMessage = "The device reported that the current function block mode does not allow you to write to the parameter!";
        }
    }

    /// <summary>
    /// Raised when a WRITE_LOCK parameter blocks writing, so the refusal can be lifted by clearing
    /// that parameter on the device.
    /// </summary>
    public class FBWriteIsProhibitedException : FBException
    {
        /// <summary>
        /// A new <c>FBWriteIsProhibitedException</c>.
        /// </summary>
        public FBWriteIsProhibitedException()
        {
            this.code = ErrorCode.E_WRITE_IS_PROHIBITED;
            this.myMessage = "The device reported that the WRITE_LOCK parameter value is set which prohibits writing to the name parameter!";
        }
    }

    /// <summary>
    /// Unlike a write lock or a mode problem, this object cannot be written in any state, so
    /// retrying is pointless.
    /// </summary>
    public class FBDataNeverWritableException : FBException
    {
        /// <summary>
        /// A new <c>FBDataNeverWritableException</c>.
        /// </summary>
        public FBDataNeverWritableException()
        {
            this.code = ErrorCode.E_DATA_NEVER_WRITABLE;
            this.myMessage = "The specified object is read-only!";
        }
    }

    // Summary:
    //     Alarm has already been acknowledged.
    //
    // Remarks:
    //     You are attempting to acknowledge an alarm
    //     that has not yet been acknowledged and your intent is to acknowledge the
    //     alarm. If the alarm has been acknowledged and you still specified it as E_ALARM_NOTACKED,
    //     <c>nifAcknowledgeAlarm</c> returns
    //     E_ALARM_NOTACKED.
    //
    public class FBAlarmAcknowledgedException: FBException
    {
        /// <summary>
        /// A new <c>FBAlarmAcknowledgedException</c> instance.
        /// </summary>
        /// <remarks>
        /// You are attempting to acknowledge an alarm that has not yet been acknowledged 
        /// and your intent is to acknowledge the alarm. If the alarm has been acknowledged 
        /// and you still specified it as E_ALARM_NOTACKED, nifAcknowledgeAlarm returns E_ALARM_NOTACKED.
        /// </remarks>
        public FBAlarmAcknowledgedException()
        {
            // Raised by AcknowledgeAlarm when the alarm named there was already acknowledged.
            this.code = ErrorCode.E_ALARM_ACKNOWLEDGED;
            this.myMessage = "The alarm has already been acknowledged!";
        }
    }

    // Summary:
    //     Server connection lost.
    //
    // Remarks:
    //     The connection between an NI-FBUS application and the NI-FBUS device is lost because
    //     either the network connection, the device connection, or the NI-FBUS Communications
    //     Manager has stopped. Also, this error could indicate that the plug-in interface module is no longer attached to the device.
    //
    public class FBServerConnectionLostException: FBException
    {
        /// <summary>
        /// A new <c>FBServerConnectionLostException</c> instance.
        /// </summary>
        /// <remarks>
        /// The connection between an NI-FBUS application and the NI-FBUS device is lost because 
        /// either the network connection, the device connection, or the NI-FBUS Communications Manager has stopped. 
        /// Also, this error could indicate that the plug-in interface module is no longer attached to the device.
        /// </remarks>
        public FBServerConnectionLostException()
        {
            // Raised by AcknowledgeAlarm, WaitAlert, WaitAlert2 and WaitTrend when the session
            // behind the descriptor is gone; the descriptor will not recover.
            this.code = ErrorCode.E_SERVER_CONNECTION_LOST;
            this.myMessage = "The session established with the NI-FBUS Communications Manager for this descriptor has been closed or lost!";
        }
    }

    /// <summary>
    /// Maps E_BAD_DEVICE_DATA, which the device returns when its answer is internally inconsistent.
    /// </summary>
    public class FBBadDeviceDataException: FBException
    {
        /// <summary>
        /// A new <c>FBBadDeviceDataException</c> instance.
        /// </summary>
        public FBBadDeviceDataException()
        {
            this.code = ErrorCode.E_BAD_DEVICE_DATA;
            this.myMessage = "The device returned some inconsistent information!";

        }
    }

    /// <summary>
    /// Raised for E_DEVICE_CHANGED, meaning the device the caller specified is no longer the one it
    /// was.
    /// </summary>
    public class FBDeviceChangedException: FBException
    {
        /// <summary>
        /// A new <c>FBDeviceChangedException</c> instance.
        /// </summary>
        public FBDeviceChangedException()
        {
            this.code = ErrorCode.E_DEVICE_CHANGED;
            this.myMessage = "The device you specified is changed!";

        }
    }

    /// <summary>
    /// Raised for E_OBSOLETE_BLOCK; the block reference is no longer valid.
    /// </summary>
    public class FBObsoleteBlockException: FBException
    {
        /// <summary>
        /// A new <c>FBObsoleteBlockException</c> instance.
        /// </summary>
        public FBObsoleteBlockException()
        {
            this.code = ErrorCode.E_OBSOLETE_BLOCK;
            this.myMessage = "The block you specified is no longer valid!";

        }
    }

    /// <summary>
    /// Raised for E_VFD_CHANGED; the VFD specified has changed.
    /// </summary>
    public class FBVfdChangedException: FBException
    {
        /// <summary>
        /// A new <c> FBVfdChangedException </c> instance.
        /// </summary>
        public FBVfdChangedException()
        {
            this.code = ErrorCode.E_VFD_CHANGED;
            this.myMessage = "The VFD you specified is changed!";

        }
    }

    /// <summary>
    /// Catch-all used in every default branch, so any result code without its own mapping ends up
    /// here.
    /// </summary>
    public class FBUnknownException: FBException
    {
        /// <summary>
        /// No code is assigned here, so code keeps whatever FBException's construction leaves in it
        /// rather than the driver value that caused the throw.
        /// </summary>
        public FBUnknownException()
        {
            myMessage = "Unknown exception, check the code!";
        }
    }

    /// <summary>
    /// Startup-only counterpart for E_FILE_NOT_FOUND, thrown by nifStartupCM.
    /// </summary>
    public class FILE_NOT_FOUNDException: FBException
    {
        /// <summary>
        /// No code is assigned here, unlike the FB-prefixed exceptions, so callers should branch on
        /// the exception type.
        /// </summary>
        public FILE_NOT_FOUNDException()
        {
            myMessage = "Communication Manger binary cannot be found or is corrupt. ";
        }
    }

    /// <summary>
    /// Thrown by nifStartupCM for E_REGKEY_NOT_FOUND.
    /// </summary>
    public class REGKEY_NOT_FOUNDException: FBException
    {
        public REGKEY_NOT_FOUNDException()
        {
            myMessage = "The NI-FBUS system registry information cannot be found or is corrupt. ";
        }
    }

    /// <summary>
    /// Thrown by nifStartupCM for E_TIMEOUT: the manager started but did not finish initializing
    /// within the interval passed in.
    /// </summary>
    public class TIMEOUTException: FBException
    {
        public TIMEOUTException()
        {
            myMessage = "The NI-FBUS Communication Manger has started but the initialization " +
                        "procedure has not completed within the timeout period. ";
        }
    }

    /// <summary>
    /// Thrown only by nifStartupCM for E_SERVER_CONNECTION_LOST; after a startup call it means
    /// initialization failed, whereas other calls throw FBServerConnectionLostException for the
    /// same code.
    /// </summary>
    public class SERVER_CONNECTION_LOSTException: FBException
    {
        public SERVER_CONNECTION_LOSTException()
        {
            myMessage = "NI-FBUS encountered an error during initialization. ";
        }
    }   
   
}
