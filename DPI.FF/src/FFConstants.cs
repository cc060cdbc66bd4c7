using System;
using System.Collections.Concurrent;


namespace SOLRELIO.FF
{
    public class FFConstants
    {
       
        /// <summary>
        /// In milliseconds, so 15000 is 15 s.
        /// </summary>
        public const int TransactionTimeOut = 15000;    // Time out = 15 seconds
        public const string ServerPath = @"c:\Program Files\Velledex Process Management\USB Fieldbus Interface\Service";
        public const string FieldbusServiceEXE = "770FieldbusService.exe";
        public const string BLOCK = "Block";  // Keyword to identify all blocks minus resource and transducer blocks
        // Version number of 550 Fieldbus application
        public const string AppVersion = "1.0.9";

        /// <summary>
        /// The Wow6432Node path is the 32-bit registry view on 64-bit Windows. Both paths end in a
        /// backslash, so a value name can be appended directly.
        /// </summary>
        public const string REGPATH64BIT = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Velledex Process Management\770 Fieldbus Interface\";
        public const string REGPATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Velledex Process Management\770 Fieldbus Interface\";


        // Block Name Constant
        public const string RESOUCE = "Resouce";
        public const string RESOURCE = "Resource";
        public const string TRANSDUCER = "Transducer";
        public const string RESERVED_A = "RESERVED_A";
    }
}
