/*
 * Defines small option types for device and communication settings. Each type holds an integer key
 * and display text, and every property setter raises a change notification through the inherited
 * OnPropertyChanged. Each type has static factory methods that build and return a new
 * ObservableCollectionEx on every call, filled with a fixed set of entries. Labels or names are
 * looked up through an IResourceProvider where one is used. The mode factories fall back to the
 * raw resource key when the provider is null. RTSACPUsers, Parities, Accelerations and MasterTypes
 * call GetString without that check, so they need a non-null provider.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Modbus Mode
    /// </summary>
    public class ModbusMode : Core.SOLRELIOBase
    {
        /// <summary>
        /// Backing field for ID; it stays 0 until it is set, which is also a real ID in several of
        /// the lists below.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            // The setter raises the notification on every assignment, even when the new value
            // equals the old one, so listeners may see repeated events for the same value.
            set
            {
                _ID = value;
                // The string must match the property name exactly, since listeners match
                // notifications by name; renaming the property without changing this text would
                // leave them without updates.
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Name holds a fixed, non-localized identifier for the mode, while Label holds the text to
        /// show.
        /// </summary>
        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private String _Label;
        /// <summary>
        /// Gets/Sets the Label
        /// </summary>
        public String Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// List of ModbusModes
        /// </summary>
        public static ObservableCollectionEx<ModbusMode> ModbusModes(IResourceProvider resourceProvider)
        {
            // A new collection is built on every call, so a caller that adds or removes entries
            // does not change what later callers receive.
            ObservableCollectionEx<ModbusMode> oReturn = new ObservableCollectionEx<ModbusMode>();
            // With a null provider the Label is the resource key itself, for example
            // "res_ModbusMaster"; otherwise it is whatever GetString returns for that key.
            oReturn.Add(new ModbusMode() { ID = 1, Label = resourceProvider == null ? "res_ModbusMaster" : resourceProvider.GetString("res_ModbusMaster"), Name = "ModbusMaster" });
            oReturn.Add(new ModbusMode() { ID = 2, Label = resourceProvider == null ? "res_RDMSlave" : resourceProvider.GetString("res_RDMSlave"), Name = "RDMSlave" });
            oReturn.Add(new ModbusMode() { ID = 3, Label = resourceProvider == null ? "res_ModbusTCP" : resourceProvider.GetString("res_ModbusTCP"), Name = "ModbusTCP" });
            // The IDs skip from 3 to 10. IDs 4 and 5 belong to HartMode, 11 to XTERS232Mode and 14
            // to RTSACPMode, so no two mode lists in this file share an ID.
            oReturn.Add(new ModbusMode() { ID = 10, Label = resourceProvider == null ? "res_Bluetooth" : resourceProvider.GetString("res_Bluetooth"), Name = "Bluetooth" });
            return oReturn;
        }
    }

    /// <summary>
    /// XTERS232 Mode
    /// </summary>
    public class XTERS232Mode : Core.SOLRELIOBase
    {
        /// <summary>
        /// Same ID, Name and Label shape as ModbusMode, with each setter raising its own
        /// notification.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private String _Label;
        /// <summary>
        /// Gets/Sets the Label
        /// </summary>
        public String Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// List of XTERS232Modes
        /// </summary>
        public static ObservableCollectionEx<XTERS232Mode> XTERS232Modes(IResourceProvider resourceProvider)
        {
            // The returned collection always holds exactly one entry.
            ObservableCollectionEx<XTERS232Mode> oReturn = new ObservableCollectionEx<XTERS232Mode>();
            // ID 11 is used by no other mode list here; with a null provider the Label falls back
            // to "res_XTERS232".
            oReturn.Add(new XTERS232Mode() { ID = 11, Label = resourceProvider == null ? "res_XTERS232" : resourceProvider.GetString("res_XTERS232"), Name = "XTERS232" });
            return oReturn;
        }
    }

    /// <summary>
    /// RTS/ACP Mode
    /// </summary>
    public class RTSACPMode : Core.SOLRELIOBase
    {
        /// <summary>
        /// Same ID, Name and Label shape as the other mode types.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private String _Label;
        /// <summary>
        /// Gets/Sets the Label
        /// </summary>
        public String Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// List of RTSACPModes
        /// </summary>
        public static ObservableCollectionEx<RTSACPMode> RTSACPModes(IResourceProvider resourceProvider)
        {
            ObservableCollectionEx<RTSACPMode> oReturn = new ObservableCollectionEx<RTSACPMode>();
            // Single entry with ID 14; with a null provider the Label falls back to the key
            // "res_RTSACP".
            oReturn.Add(new RTSACPMode() { ID = 14, Label = resourceProvider == null ? "res_RTSACP" : resourceProvider.GetString("res_RTSACP"), Name = "res_RTSACP" });
            return oReturn;
        }
    }

    /// <summary>
    /// XTERS232 User Level
    /// </summary>
    public class XTERS232User : Core.SOLRELIOBase
    {
        /// <summary>
        /// This type has no Label; Name is the only display text.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// List of XTERS232Users
        /// </summary>
        public static ObservableCollectionEx<XTERS232User> XTERS232Users(IResourceProvider resourceProvider)
        {
            ObservableCollectionEx<XTERS232User> oReturn = new ObservableCollectionEx<XTERS232User>();
            // Names are literal text rather than resource lookups, and the IDs run from 0 to 3 in
            // list order.
            oReturn.Add(new XTERS232User() { ID = 0, Name = "Observer" });
            oReturn.Add(new XTERS232User() { ID = 1, Name = "User" });
            oReturn.Add(new XTERS232User() { ID = 2, Name = "Service" });
            oReturn.Add(new XTERS232User() { ID = 3, Name = "Manufacturer" });
            return oReturn;
        }
    }

    /// <summary>
    /// RTSACP User Level
    /// </summary>
    public class RTSACPUserLevel : Core.SOLRELIOBase
    {
        /// <summary>
        /// The key here is exposed as LEVEL, not ID, so any binding or lookup by property name must
        /// use "LEVEL".
        /// </summary>
        private Int32 _LEVEL;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 LEVEL
        {
            get { return _LEVEL; }
            set
            {
                _LEVEL = value;
                OnPropertyChanged("LEVEL");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// List of RTSACPUsers
        /// </summary>
        public static ObservableCollectionEx<RTSACPUserLevel> RTSACPUsers(IResourceProvider resourceProvider)
        {
            // GetString is called on resourceProvider with no null check, so a null provider
            // throws NullReferenceException before any entry is added.
            ObservableCollectionEx<RTSACPUserLevel> oReturn = new ObservableCollectionEx<RTSACPUserLevel>();            
            // Levels run from 1 to 6, and each resource key ends in the same number as its level;
            // for example, level 3 reads "res_UserLevel3".
            oReturn.Add(new RTSACPUserLevel() { LEVEL = 1, Name = resourceProvider.GetString("res_UserLevel1") });
            oReturn.Add(new RTSACPUserLevel() { LEVEL = 2, Name = resourceProvider.GetString("res_UserLevel2") });
            oReturn.Add(new RTSACPUserLevel() { LEVEL = 3, Name = resourceProvider.GetString("res_UserLevel3") });
            oReturn.Add(new RTSACPUserLevel() { LEVEL = 4, Name = resourceProvider.GetString("res_UserLevel4") });
            oReturn.Add(new RTSACPUserLevel() { LEVEL = 5, Name = resourceProvider.GetString("res_UserLevel5") });
            oReturn.Add(new RTSACPUserLevel() { LEVEL = 6, Name = resourceProvider.GetString("res_UserLevel6") });            
            return oReturn;
        }
    }

    /// <summary>
    /// Hart Mode
    /// </summary>
    public class HartMode : Core.SOLRELIOBase
    {
        /// <summary>
        /// Same ID, Name and Label shape as the other mode types.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private String _Label;
        /// <summary>
        /// Gets/Sets the Label
        /// </summary>
        public String Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// List of HartModes
        /// </summary>
        public static ObservableCollectionEx<HartMode> HartModes(IResourceProvider resourceProvider)
        {
            ObservableCollectionEx<HartMode> oReturn = new ObservableCollectionEx<HartMode>();
            // The Name "HART" is paired with the label key "res_Modem". IDs 4 and 5 fill part of
            // the gap left in the ModbusMode numbering.
            oReturn.Add(new HartMode() { ID = 4, Label = resourceProvider == null ? "res_Modem" : resourceProvider.GetString("res_Modem"), Name = "HART" });
            oReturn.Add(new HartMode() { ID = 5, Label = resourceProvider == null ? "res_Multiplexer" : resourceProvider.GetString("res_Multiplexer"), Name = "Multiplexer" });
            return oReturn;
        }
    }

    /// <summary>
    /// Baud Rate
    /// </summary>
    public class BaudRate : Core.SOLRELIOBase
    {
        /// <summary>
        /// ID is only meaningful within the list it came from, because the three rate lists below
        /// number their entries differently.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// The rate is kept as decimal text, so code that needs the number must parse Name.
        /// </summary>
        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// List of BaudRates
        /// </summary>
        public static ObservableCollectionEx<BaudRate> BaudRates()
        {
            // IDs 1 to 9 map to rates in ascending order. Each rate doubles the one before, except
            // 57600, which is 1.5 times 38400. For example, ID 4 gives "9600".
            ObservableCollectionEx<BaudRate> oReturn = new ObservableCollectionEx<BaudRate>();
            oReturn.Add(new BaudRate() { ID = 1, Name = "1200" });
            oReturn.Add(new BaudRate() { ID = 2, Name = "2400" });
            oReturn.Add(new BaudRate() { ID = 3, Name = "4800" });
            oReturn.Add(new BaudRate() { ID = 4, Name = "9600" });
            oReturn.Add(new BaudRate() { ID = 5, Name = "19200" });
            oReturn.Add(new BaudRate() { ID = 6, Name = "38400" });
            oReturn.Add(new BaudRate() { ID = 7, Name = "57600" });
            oReturn.Add(new BaudRate() { ID = 8, Name = "115200" });
            oReturn.Add(new BaudRate() { ID = 9, Name = "230400" });
            return oReturn;
        }

        /// <summary>
        /// List of Hart Mux BaudRates
        /// </summary>
        public static ObservableCollectionEx<BaudRate> HartMuxBaudRates()
        {
            // Numbering starts at 0 here, so ID 1 means "19200" in this list but "1200" in
            // BaudRates; an ID must not be carried from one list to another.
            ObservableCollectionEx<BaudRate> oReturn = new ObservableCollectionEx<BaudRate>();
            oReturn.Add(new BaudRate() { ID = 0, Name = "9600" });
            oReturn.Add(new BaudRate() { ID = 1, Name = "19200" });
            oReturn.Add(new BaudRate() { ID = 2, Name = "38400" });
            return oReturn;
        }

        /// <summary>
        /// List of XTERS232 BaudRates
        /// </summary>
        public static ObservableCollectionEx<BaudRate> XTERS232BaudRates()
        {
            // Two entries only: ID 0 is "9600" and ID 1 is "115200".
            ObservableCollectionEx<BaudRate> oReturn = new ObservableCollectionEx<BaudRate>();
            oReturn.Add(new BaudRate() { ID = 0, Name = "9600" });
            oReturn.Add(new BaudRate() { ID = 1, Name = "115200" });
            return oReturn;
        }
    }

    /// <summary>
    /// Serial Port Parity
    /// </summary>
    public class Parity : Core.SOLRELIOBase
    {
        /// <summary>
        /// The parity code as an integer, with 0, 1 and 2 in use.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// List of Parities
        /// </summary>
        public static ObservableCollectionEx<Parity> Parities(IResourceProvider resourceProvider)
        {
            // The provider must be non-null. The codes 0, 1 and 2 for none, odd and even have the
            // same values as the members None, Odd and Even of System.IO.Ports.Parity.
            ObservableCollectionEx<Parity> oReturn = new ObservableCollectionEx<Parity>();
            oReturn.Add(new Parity() { ID = 0, Name = resourceProvider.GetString("res_None") });
            oReturn.Add(new Parity() { ID = 1, Name = resourceProvider.GetString("res_Odd") });
            oReturn.Add(new Parity() { ID = 2, Name = resourceProvider.GetString("res_Even") });
            return oReturn;
        }
    }

    /// <summary>
    /// Variable Acceleration
    /// </summary>
    public class Acceleration : Core.SOLRELIOBase
    {
        /// <summary>
        /// The acceleration code; 0 stands for the entry labelled with "res_None".
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// List of Accelerations
        /// </summary>
        public static ObservableCollectionEx<Acceleration> Accelerations(IResourceProvider resourceProvider)
        {
            // List order differs from ID order: High (1), Low (2), then None (0). Position 2 holds
            // ID 0, so selecting by index instead of by ID would pick the wrong setting.
            ObservableCollectionEx<Acceleration> oReturn = new ObservableCollectionEx<Acceleration>();
            oReturn.Add(new Acceleration() { ID = 1, Name = resourceProvider.GetString("res_High") });
            oReturn.Add(new Acceleration() { ID = 2, Name = resourceProvider.GetString("res_Low") });
            // The same "res_None" key used by Parities supplies this label, so both lists show the
            // same text for their zero entry.
            oReturn.Add(new Acceleration() { ID = 0, Name = resourceProvider.GetString("res_None") });
            return oReturn;
        }
    }

    /// <summary>
    /// XTERS232 Master Type
    /// </summary>
    public class MasterType : Core.SOLRELIOBase
    {
        /// <summary>
        /// The master role code, 0 or 1.
        /// </summary>
        private Int32 _ID;
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private String _Name;
        /// <summary>
        /// Gets/Sets the Name
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// List of XTERS232 MasterTypes
        /// </summary>
        public static ObservableCollectionEx<MasterType> MasterTypes(IResourceProvider resourceProvider)
        {
            // The provider must be non-null. ID 0 is labelled with "res_Primary" and ID 1 with
            // "res_Secondary", in that order.
            ObservableCollectionEx<MasterType> oReturn = new ObservableCollectionEx<MasterType>();
            oReturn.Add(new MasterType() { ID = 0, Name = resourceProvider.GetString("res_Primary") });
            oReturn.Add(new MasterType() { ID = 1, Name = resourceProvider.GetString("res_Secondary") });
            return oReturn;
        }
    }
}
