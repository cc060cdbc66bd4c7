/*
 * Holds one hidden block by name and its tab list; ParseHiddenBlocks fills it from rows such as
 * "Block/Tab", and an empty tab list hides the whole block.
 */
using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Properties;
using Belreto.Framework.Cryptography;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    public class SecurityBlockInfo
    {
        public SecurityBlockInfo()
        {
            Tabs = new List<SecurityTabInfo>();
        }

        public string BlockName { get; set; }

        public IList<SecurityTabInfo> Tabs { get; set; }
    }
}
