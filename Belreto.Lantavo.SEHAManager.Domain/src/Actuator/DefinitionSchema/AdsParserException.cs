using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    /// <summary>
    /// Class AdsParserException
    /// Represents exceptions in the definition schema parser.
    /// </summary>
    public class AdsParserException : Exception
    {
        /// <summary>
        /// Message then falls back to the framework's default text.
        /// </summary>
        public AdsParserException()
        {

        }

        public AdsParserException(string message) : base(message)
        {

        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, preserving its own stack trace.
        /// </summary>
        public AdsParserException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
