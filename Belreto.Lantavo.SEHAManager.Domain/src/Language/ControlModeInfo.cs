/*
 * Read-only pairing of a short code with its display text, built through Create, while the
 * protected constructor still lets subclasses instantiate it.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Language
{
    public class ControlModeInfo
    {
        #region Fields

        private short value;
        private string description;

        #endregion

        #region Public properties

        public short Value
        {
            get { return value; }
        }

        public string Description
        {
            get { return description; }
        }

        #endregion 

        #region CTOR

        protected ControlModeInfo()
        {
        }

        #endregion

        #region Static Factory methods

        /// <summary>
        /// Sets the private fields through an object initializer, which works because the factory
        /// is inside the class, and keeps a null description as null.
        /// </summary>
        public static ControlModeInfo Create(short value, string description)
        {
            return new ControlModeInfo()
            {
                value = value,
                description = description
            };
        }

        #endregion

    }
}
