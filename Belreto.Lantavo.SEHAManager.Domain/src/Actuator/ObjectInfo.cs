namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class represents Low Level Object Information
    /// </summary>
    public class ObjectInfo
    {
        /// <summary>
        /// Filled only through AddObjectPossibleValueInfo so the range filter always applies.
        /// </summary>
        List<ObjectPossibleValueInfo> _PossibleValues;

        private ObjectInfo()
        {
            Name = string.Empty;
            Help = string.Empty;
            _PossibleValues = new List<ObjectPossibleValueInfo>();
        }

        /// <summary>
        /// Class factory
        /// </summary>
        /// <param name="id">Object ID</param>
        /// <param name="name">Object Name</param>
        /// <param name="help">Object Help text</param>
        /// <param name="shortName">Object Short Name</param>
        /// <param name="flags">Object Flags</param>
        /// <param name="dataType">Object Data Type</param>
        /// <param name="displayFormat">Object Display Format</param>
        /// <param name="userPermissionLevel">Object Permission Level</param>
        /// <param name="unitMeasure">Object Unit of Measure</param>
        /// <param name="defaultValueString">Object Default value (ToString output)</param>
        /// <param name="minString">Object Min value (ToString output)</param>
        /// <param name="maxString">Object Max value (ToString output)</param>
        /// <param name="min">Objecy Min value</param>
        /// <param name="max">Objecy Max value</param>
        /// <param name="defaultValue">Objecy Default value</param>
        /// <param name="initialValue">Objecy Initial value</param>
        /// <param name="flagCanRead">CanRead flag value</param>
        /// <param name="flagCanWrite">CanWrite flag value</param>
        /// <param name="blockParent">Parent Block</param>
        /// <param name="tabParent">Parent Tab</param>
        /// <param name="length">Object byte length</param>
        /// <param name="readOnly">ReadOnly flag value</param>
        /// <param name="writeOnly">WriteOnly flag value</param>
        /// <param name="isCommand">IsCommand flag value</param>
        /// <param name="adsBlockParamType">Blockparam type</param>
        /// <param name="objectType">Object standard type</param>
        /// <param name="isStandardCyclicalWritingSupported">True if the object value can be cyclically written from the PC simulator (acyclic comunication allowed from UTA transparency)
        /// Currently all P commands are used like this.</param>
        /// <param name="isPCommand">True if the current object is a Pulsantiera Command</param>
        /// <returns>New ObjectInfo Object</returns>
        public static ObjectInfo Create(short id, string name, string help, string shortName, string flags, string dataType, string displayFormat,
            int userPermissionLevel, string unitMeasure, string defaultValueString, string minString, string maxString, object min, object max, object defaultValue, object initialValue,
            bool flagCanRead, bool flagCanWrite, BlockInfo blockParent, TabInfo tabParent, int length, bool readOnly, bool writeOnly, bool isCommand, AdsBlockParamType adsBlockParamType, StandardType objectType,
            bool isStandardCyclicalWritingSupported, bool isStandardCyclicalReadingSupported, bool isPCommand)
        {
            // Help, short name and the value fields may be null; only name and both parents are
            // checked.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (blockParent == null)
            {
                throw new ArgumentNullException("blockParent");
            }
            if (tabParent == null)
            {
                throw new ArgumentNullException("tabParent");
            }

            return new ObjectInfo()
            {
                ID = id,
                Name = name,
                Help = help,
                ShortName = shortName,
                Flags = flags,
                DataType = dataType,
                DisplayFormat = displayFormat,
                UserPermissionLevel = userPermissionLevel,
                UnitMeasure = unitMeasure,
                DefaultString = defaultValueString,
                MinString = minString,
                MaxString = maxString,
                FlagCanRead = flagCanRead,
                FlagCanWrite = flagCanWrite,
                BlockParent = blockParent,
                TabParent = tabParent,
                Min = min,
                Max = max,
                Default = defaultValue,
                InitialValue = initialValue,
                Length = length,
                ReadOnly = readOnly,
                WriteOnly = writeOnly,
                IsCommand = isCommand,
                IsPCommand = isPCommand,
                ParamType = adsBlockParamType,
                ObjectType = objectType,
                IsStandardCyclicalWritingSupported = isStandardCyclicalWritingSupported,
                IsStandardCyclicalReadingSupported = isStandardCyclicalReadingSupported
            };
        }

        /// <summary>
        /// Adds a new possible value to this object
        /// </summary>
        /// <param name="info">New value to be added</param>
        public void AddObjectPossibleValueInfo(ObjectPossibleValueInfo info)
        {
            // For these types a code outside Min..Max is dropped without error. Min and Max must
            // hold boxed doubles here, since unboxing any other type throws InvalidCastException.
            if (ObjectType == StandardType.NONE ||
                ObjectType == StandardType.INT16 ||
                ObjectType == StandardType.UINT32 ||
                ObjectType == StandardType.UINT16 ||
                ObjectType == StandardType.UINT8)
            {
                if (info.Code < (double)Min || info.Code > (double)Max)
                {
                    return;
                }
            }

            _PossibleValues.Add(info);
        }

        /// <summary>
        /// Gets the unique ID
        /// </summary>
        public short ID { get; private set; }

        /// <summary>
        /// Gets the Object name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the Object help information
        /// </summary>
        public string Help { get; private set; }

        /// <summary>
        /// Gets the Object short name
        /// </summary>
        public string ShortName { get; private set; }

        /// <summary>
        /// Gets or sets the Low level Object flag string representation
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is Readable
        /// </summary>
        public bool FlagCanRead { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is Writeable
        /// </summary>
        public bool FlagCanWrite { get; set; }

        /// <summary>
        /// Gets the Object standard Data type string representation
        /// </summary>
        public string DataType { get; private set; }

        /// <summary>
        /// Gets the Object Display Format
        /// </summary>
        public string DisplayFormat { get; private set; }

        /// <summary>
        /// Gets the Object permission level
        /// </summary>
        public int UserPermissionLevel { get; private set; }

        /// <summary>
        /// Gets the Object Unit of measure
        /// </summary>
        public string UnitMeasure { get; private set; }

        /// <summary>
        /// Gets the Object Default value string representation
        /// </summary>
        public string DefaultString { get; private set; }

        /// <summary>
        /// Gets the Object Min value string representation
        /// </summary>
        public string MinString { get; private set; }

        /// <summary>
        /// Gets the Object Max value string representation
        /// </summary>
        public string MaxString { get; private set; }

        /// <summary>
        /// Gets the Block Information object container
        /// </summary>
        public BlockInfo BlockParent { get; private set; }

        /// <summary>
        /// Gets the Tab Information object container
        /// </summary>
        public TabInfo TabParent { get; private set; }

        /// <summary>
        /// Gets the Object possible values collection
        /// useful for Enumeration
        /// </summary>
        public IEnumerable<ObjectPossibleValueInfo> PossibleValues
        {
            get { return this._PossibleValues; }
        }

        /// <summary>
        /// Gets or sets Min native object value
        /// </summary>
        public object Min { get; set; }

        /// <summary>
        /// Gets or sets Max native object value
        /// </summary>
        public object Max { get; set; }

        /// <summary>
        /// Gets or sets Default native object value
        /// </summary>
        public object Default { get; set; }

        /// <summary>
        /// Gets or sets Initial native object value
        /// </summary>
        public object InitialValue { get; set; }

        /// <summary>
        /// Gets or sets the Object byte length
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is hidden or not
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is Read Only or not
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is Write Only or not
        /// </summary>
        public bool WriteOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is a command or not
        /// </summary>
        public bool IsCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object is a p command or not
        /// </summary>
        public bool IsPCommand { get; set; }

        /// <summary>
        /// Gets or sets Object System parameter type
        /// </summary>
        public AdsBlockParamType ParamType { get; set; }

        /// <summary>
        /// Gets or sets Object standard Data type
        /// </summary>
        public StandardType ObjectType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object value can be cyclically written from the PC simulator (acyclic comunication allowed from UTA transparency)
        /// <para/>Currently all P commands are used like this.
        /// </summary>
        public bool IsStandardCyclicalWritingSupported { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Object value can be cyclically read from the PC simulator
        /// </summary>
        public bool IsStandardCyclicalReadingSupported { get; set; }
    }
}
