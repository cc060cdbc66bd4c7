using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// An object of the actuator as the user sees it: definition, limits, rights and value.
    /// </summary>
    public class ObjectInfoDTO
    {
        public short ID { get; set; }

        public string Name { get; set; }

        public string Helper { get; set; }

        public string ShortName { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// Set to "*", like MinString and MaxString, when DataType is "BIT_STRING"; Min, Max and
        /// Default keep their values then.
        /// </summary>
        public string DefaultString { get; set; }

        public string MinString { get; set; }

        public string MaxString { get; set; }

        public string Flags { get; set; }

        public string UnitMeasure { get; set; }

        /// <summary>
        /// BlockParent and TabParent are back-references to the very block and tab that list this
        /// object, so the tree can be walked upward.
        /// </summary>
        public BlockInfoDTO BlockParent { get; set; }

        public TabInfoDTO TabParent { get; set; }

        public Enum.DisplayFormat DisplayFormat { get; set; }

        public int UserProfile { get; set; }

        public bool FlagCanRead { get; set; }

        public bool FlagCanWrite { get; set; }

        public bool ReadOnly { get; set; }

        public bool WriteOnly { get; set; }

        public bool IsCommand { get; set; }

        public bool IsPCommand { get; set; }

        public bool Hidden { get; set; }

        public bool IsStandardCyclicalWritingSupported { get; set; }

        public bool IsStandardCyclicalReadingSupported { get; set; }

        public bool IsModified { get; set; }

        public List<ObjectPossibleValueInfoDTO> PossibleValues { get; set; }

        public object Min { get; set; }

        public object Max { get; set; }

        public object Default { get; set; }

        /// <summary>
        /// Starts as the domain object's InitialValue when the structure is parsed.
        /// </summary>
        public object Value { get; set; }

        public int Length { get; set; }

        public Enum.ParamType ParamType { get; set; }
    }
}
