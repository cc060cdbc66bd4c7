/*
 * Names one tab within a hidden block; an object whose block and tab both match such an entry is
 * refused full permission.
 */
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Properties;
using Belreto.Framework.Cryptography;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    public class SecurityTabInfo
    {
        public string Name { get; set; }
    }

}
