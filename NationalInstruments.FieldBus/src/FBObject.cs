/*
 * Base class for fieldbus objects that hold a native descriptor in ud and pass it through the nifb
 * wrapper to close, acknowledge alarms and wait for alerts and trends. Each call casts the native
 * status to ErrorCode. On E_OK it returns or copies the native struct into a managed Alert or
 * Trend; otherwise it throws a matching FB exception, with FBUnknownException for unlisted codes.
 * Derived classes supply Open and Update and may override CloseChildren, which Close runs before
 * releasing ud, and Dispose ends in Close.
 */
using System;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus
{
    public abstract class FBObject : IDisposable
    {
        /// <summary>
        /// Native descriptor passed to every nifb call in this class; Close resets it to 0 after
        /// nifClose.
        /// </summary>
        internal int ud;
        internal FBObject parent;
        internal Boolean isAlive = true;

        public abstract void Open();

        public abstract void Update();

        /// <summary>
        /// Children are closed first so they are released while this object's descriptor is still
        /// open, then ud is closed and cleared to 0.
        /// </summary>
        public virtual void Close()
        {
            CloseChildren();
            nifb.nifClose(this.ud);
            this.ud = 0;
        }

        /// <summary>
        /// Rejects a null name before any native call, then maps the returned status: E_OK returns,
        /// eight listed codes each throw their own exception, and E_CONCURRENCY_FULL or any other
        /// code throws FBUnknownException.
        /// </summary>
        public void AcknowledgeAlarm(String alarmName)
        {
            if(alarmName==null){throw new ArgumentNullException();}

            ErrorCode err = (ErrorCode)nifb.nifAcknowledgeAlarm(ud, alarmName);

            switch (err)
            {
                case ErrorCode.E_OK:
                    return;

                case ErrorCode.E_INVALID_DESCRIPTOR:
                    throw new FBInvalidDescriptorException();
                    

                case ErrorCode.E_OBJECT_ACCESS_DENIED:
                    throw new FBObjectAccessDeniedException();
                    

                case ErrorCode.E_COMM_ERROR:
                    throw new FBCommunicationErrorException();
                   

                case ErrorCode.E_MULTIPLE:
                    throw new FBMultipleException();
                    

                case ErrorCode.E_NOT_FOUND:
                    throw new FBNotFoundException();
                    

                case ErrorCode.E_ALARM_ACKNOWLEDGED:
                    throw new FBAlarmAcknowledgedException();
                   

                case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
                    throw new FBSymbolFileNotFoundException();
                    

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                    throw new FBServerConnectionLostException();

                case ErrorCode.E_CONCURRENCY_FULL:
                default:
                    throw new FBUnknownException();
                
            }
        }

        /// <summary>
        /// Waits for an alert of the given priority through nifWaitAlert; the out struct is read
        /// only after E_OK, because every other status throws first.
        /// </summary>
        public Alert WaitAlert(Byte priority)
        {
            ErrorCode err;
            nifAlertData_t alert;
            err = (ErrorCode)nifb.nifWaitAlert(ud, out alert, priority);

            switch (err)
            {
                case ErrorCode.E_OK:
                    break;

                case ErrorCode.E_INVALID_DESCRIPTOR:
                    throw new FBInvalidDescriptorException();

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                    throw new FBServerConnectionLostException();

                case ErrorCode.E_OBSOLETE_DESC:
                    throw new FBObsoleteDescriptorException();

                default:
                    throw new FBUnknownException();
                    
            }

            // Copies the native fields one by one into a new Alert; the timestamp is kept as its
            // separate lower and upper parts.
            Alert temp = new Alert();
            temp.name = alert.alarmOrEventName;
            temp.blockTag = alert.blockTag;
            temp.deviceTag = alert.deviceTag;
            temp.key = alert.alertKey;
            temp.messageType = alert.messageType;
            temp.manufactoryType = alert.mfrType;
            temp.priority = alert.priority;
            temp.standardType = alert.standardType;
            temp.subCode = alert.subCode;

            temp.timestamp.Lower = alert.timeStamp.lower;
            temp.timestamp.Upper = alert.timeStamp.upper;

            temp.type = (AlertType)alert.alertType;
            temp.unitType = alert.unitIndex;


            // data takes only the union member that matches the alert type: the float value for
            // analog, the byte value for discrete, the relative index for update; any other type
            // leaves data unassigned here.
            switch (temp.Type)
            {
                case AlertType.ALERT_ANALOG:
                    temp.data = 0f;
                    temp.data = alert.alertData.floatAlarmData;
                    break;
                case AlertType.ALERT_DISCRETE:
                    temp.data = (Byte)0;
                    temp.data = alert.alertData.discreteAlarmData;
                    break;
                case AlertType.ALERT_UPDATE:
                    temp.data = (Int16)0;
                    temp.data = alert.alertData.relativeIndex;
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Same flow as WaitAlert but through nifWaitAlert2, whose struct carries no subCode or
        /// unit index, so those Alert fields are not set here.
        /// </summary>
        public Alert WaitAlert2(Byte priority)
        {
            ErrorCode err;
            nifAlertData2_t alert;
            err = (ErrorCode)nifb.nifWaitAlert2(ud, out alert, priority);

            switch (err)
            {
                case ErrorCode.E_OK:
                    break;

                case ErrorCode.E_INVALID_DESCRIPTOR:
                    throw new FBInvalidDescriptorException();
                   

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                    throw new FBServerConnectionLostException();
                    

                case ErrorCode.E_OBSOLETE_DESC:
                    throw new FBObsoleteDescriptorException();
                    

                default:
                    throw new FBUnknownException();
                   
            }

            Alert temp = new Alert();
            temp.name = alert.alarmOrEventName;
            temp.blockTag = alert.blockTag;
            temp.deviceTag = alert.deviceTag;
            temp.key = alert.alertKey;
            temp.messageType = alert.messageType;
            temp.manufactoryType = alert.mfrType;
            temp.priority = alert.priority;
            temp.standardType = alert.standardType;

            temp.timestamp.Lower = alert.timeStamp.lower;
            temp.timestamp.Upper = alert.timeStamp.upper;

            temp.type = (AlertType)alert.alertType;


            // Here data receives the whole per-kind struct rather than a single value, and
            // standard diagnostics alerts are handled as a fourth kind; other types leave data
            // unassigned.
            switch (temp.Type)
            {
                case AlertType.ALERT_ANALOG:
                    temp.data = new nifAlertAnalogData_t();
                    temp.data = alert.alertData2.analog;
                    break;
                case AlertType.ALERT_DISCRETE:
                    temp.data = new nifAlertDiscreteData_t();
                    temp.data = alert.alertData2.discrete;
                    break;
                case AlertType.ALERT_UPDATE:
                    temp.data = new nifAlertUpdateData_t();
                    temp.data = alert.alertData2.update;
                    break;
                case AlertType.ALERT_STANDARD_DIAGNOSTICS:
                    temp.data = new nifAlertStandardDiagnosticsData_t();
                    temp.data = alert.alertData2.stdDiag;
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Waits for trend data; unlike the alert waits, E_OBSOLETE_DESC is not listed, so it ends
        /// in FBUnknownException like any other non-OK status.
        /// </summary>
        public Trend WaitTrend()
        {
            ErrorCode err;
            nifTrendData_t trend;

            err = (ErrorCode)nifb.nifWaitTrend(ud, out trend);

             switch (err)
            {
                case ErrorCode.E_OK:
                    break;

                case ErrorCode.E_INVALID_DESCRIPTOR:
                    throw new FBInvalidDescriptorException();
                    

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                    throw new FBServerConnectionLostException();
                    

                default:
                    throw new FBUnknownException();
                   
            }

            Trend temp = new Trend();
            temp.blockTag = trend.blockTag;
            temp.deviceTag = trend.deviceTag;

            temp.lastUpdate.Lower = trend.lastUpdate.lower;
            temp.lastUpdate.Upper = trend.lastUpdate.upper;
            temp.parameterName = trend.paramName;
            temp.sampleType = trend.sampleInterval;
            // The native trend type is cast to TrendType, which selects which member of trendData
            // is read below.
            temp.type = (TrendType)trend.trendType;

            temp.status = new Byte[trend.status.Length];
            temp.status = trend.status;

            // data takes the sample array matching the trend type: Single values for float trends,
            // bytes for discrete and bit-string trends; any other type leaves data unassigned.
            switch (temp.type)
            {
                case TrendType.TREND_FLOAT:
                    temp.data = new Single[trend.trendData.f.Length];
                    temp.data = trend.trendData.f;
                   break;
                case TrendType.TREND_DISCRETE:
                    temp.data = new Byte[trend.trendData.d.Length];
                    temp.data = trend.trendData.d;
                    break;
                case TrendType.TREND_BITSTRING:
                    temp.data = new Byte[trend.trendData.bs.Length];
                    temp.data = trend.trendData.bs;
                    break;
            }
            return temp;
        }

        public void Dispose()
        {           
            Dispose(true);
        }

        /// <summary>
        /// The disposing flag is not consulted; both paths end in Close, so disposing releases
        /// children and the descriptor exactly as an explicit Close does.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {           
            Close();
        }

        /// <summary>
        /// Hook that Close runs before nifClose; derived classes can override it to close their
        /// child objects ahead of the parent's descriptor.
        /// </summary>
        internal virtual void CloseChildren()
        {
            // by default, nothing to do
        }
    }
}
