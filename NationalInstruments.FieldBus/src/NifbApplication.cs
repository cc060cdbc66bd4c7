/*
 * Starts and shuts down the NI-FBUS Communications Manager through nifb, returning the native
 * status when it means success and throwing an exception for every other status.
 */
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus
{
    public class NifbApplication
    {
        /// <summary>
        /// Both E_OK and E_SHUTDOWN_FORCE count as success and are returned, so the caller can tell
        /// a forced shutdown apart; every other status throws FBUnknownException.
        /// </summary>
        public ErrorCode nifShutdownCM(uint interval)
        {
            ErrorCode err = (ErrorCode)nifb.nifShutdownCM(interval);
            ErrorCode tempERR = (ErrorCode)err;

            if (tempERR == ErrorCode.E_SHUTDOWN_FORCE ||
                tempERR == ErrorCode.E_OK)
                return err;
            else
                throw new FBUnknownException();
        }

        /// <summary>
        /// Four startup failures map to their own exceptions; E_OK shares the default branch, where
        /// only E_OK is returned and any other code throws FBUnknownException.
        /// </summary>
        public ErrorCode nifStartupCM(uint windowStyle, uint interval)
        {
            ErrorCode err = (ErrorCode)nifb.nifStartupCM(windowStyle, interval);

            switch(err)
            {
                case ErrorCode.E_FILE_NOT_FOUND:
                     throw new FILE_NOT_FOUNDException();
                   

                case ErrorCode.E_REGKEY_NOT_FOUND:
                        throw new REGKEY_NOT_FOUNDException();
                    
                case ErrorCode.E_TIMEOUT:
                        throw new TIMEOUTException();
                  

                case ErrorCode.E_SERVER_CONNECTION_LOST:
                       throw new SERVER_CONNECTION_LOSTException();

                 
                case ErrorCode.E_OK:
                default:
                    if (err != ErrorCode.E_OK) throw new FBUnknownException();
                    return err;
                    
            }
        }

    }

}
