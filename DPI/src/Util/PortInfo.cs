/*
 * Holds one serial port found by ComPortHelper: its name, device description and a type flag. New
 * instances start with empty strings and Type 0.
 */
using System;

namespace SOLRELIO.Util
{
    public class PortInfo
    {
        #region Private

        private string _Name;
        private string _Description;
        private int _Type;

        #endregion

        public PortInfo()
        {
            _Name = string.Empty;
            _Description = string.Empty;
            _Type = 0;
        }

        #region Properties

        public string Name { get { return _Name; } set { _Name = value; } }
        public string Description { get { return _Description; } set { _Description = value; } }
        /// <summary>
        /// ComPortHelper sets 1 for descriptions containing usb, viator or microlink.
        /// </summary>
        public int Type { get { return _Type; } set { _Type = value; } }

        #endregion
    }
}
