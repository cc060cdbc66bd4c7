/*
 * Immutable pairing of a DeviceValidity value with a message, both fixed by the constructor and
 * exposed through read-only properties.
 */
namespace SOLRELIO.DTMDevice
{
    public class DeviceValidationResult
    {
        private DeviceValidity _DeviceValidity;
        public DeviceValidity DeviceValidity
        {
            get
            {
                return _DeviceValidity;
            }
        }


        // Message to be shown if device validity status is false
        public string ValidationMessage
        {
            get
            {
                return _ValidationMessage;
            }
        }
        private string _ValidationMessage = string.Empty;

        /// <summary>
        /// The message is stored as given, so a null argument replaces the empty-string default.
        /// </summary>
        public DeviceValidationResult(DeviceValidity validity, string validationMessage)
        {
            _DeviceValidity = validity;
            _ValidationMessage = validationMessage;
        }
    }
}
