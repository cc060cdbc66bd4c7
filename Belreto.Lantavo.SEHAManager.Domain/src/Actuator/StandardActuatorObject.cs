namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Abstract base class for Standard Actuator Objects, this class specify a standard actuator object used whitin SEHA simulator framework.
    /// </summary>
    public abstract class StandardActuatorObject : IComplexObject
    {
        /// <summary>
        /// Initializes a new instance of the StandardActuatorObject.
        /// </summary>
        /// <param name="lowLevelObject">Low Level object</param>
        /// <param name="name">Display name</param>
        /// <param name="parameterObjectType">object type</param>
        /// <param name="numberOfComponents">number of objects contained within the actuator object</param>
        /// <param name="displayFormat">Format used to display the value of the Actuator object</param>
        public StandardActuatorObject(LowLevelObject lowLevelObject, string name, ParameterObjectType parameterObjectType, int numberOfComponents, string displayFormat, object minValue, object maxValue, object defaultValue)
        {
            this.LowLevelObject = lowLevelObject;
            ShortName = name;
            LowLevelID = new int[1];
            LowLevelID[0] = lowLevelObject.ID;
            ID = LowLevelObject.ID.ToString();
            ParameterObjectType = parameterObjectType;
            ComponentsNumber = numberOfComponents;
            DisplayFormat = displayFormat;
            RawDefault = defaultValue;
            RawMin = minValue;
            RawMax = maxValue;
        }

        /// <summary>
        /// Gets or sets the related low level object
        /// </summary>
        protected LowLevelObject LowLevelObject { get; set; }

        /// <summary>
        /// Gets the low level id related to this object
        /// </summary>
        public int[] LowLevelID { get; private set; }

        /// <summary>
        /// Gets the object name
        /// </summary>
        public string ShortName { get; private set; }

        /// <summary>
        /// Gets the object ID
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Gets or sets the display format string
        /// </summary>
        public string DisplayFormat { get; set; }

        /// <summary>
        /// Gets or sets the default raw representation of this object value
        /// </summary>
        protected object RawDefault { get; set; }

        /// <summary>
        /// Gets or sets the max raw representation of this object value
        /// </summary>
        protected object RawMax { get; set; }

        /// <summary>
        /// Gets or sets the min raw representation of this object value
        /// </summary>
        protected object RawMin { get; set; }

        /// <summary>
        /// Use Standard Type instead!
        /// <para/>
        /// Gets the StandardActuatorObjectType of this Actuator Object
        /// </summary>
        [Obsolete("Si usa solo il valore Simple")]
        public ParameterObjectType ParameterObjectType { get; private set; }

        /// <summary>
        /// Use Standard Type instead!
        /// <para/>
        /// Gets the number of object values represented by this component
        /// </summary>
        [Obsolete("E' sempre valorizzato a 1")]
        public int ComponentsNumber { get; private set; }

        /// <summary>
        /// Gets the Standard Type of this Actuator Object
        /// </summary>
        public abstract StandardType ObjectType { get; }

        /// <summary>
        /// Gets or sets the Value of this object
        /// </summary>
        public abstract object Value { get; set; }

        /// <summary>
        /// Controlla i campi passati a inizializzazione per vedere se e' tutto OK.
        /// Stabilisce al contrario quali proprieta' non superano il test
        /// </summary>
        /// <param name="ErrorList">Collezione di errori</param>
        public abstract bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList);
    }
}
