using System;


namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// Exception thrown if any error happen in the InstallKey class or logic
    /// </summary>
    [Serializable]
    public class InstallKeyException : Exception
    {
        public InstallKeyException()
        {
        }

        public InstallKeyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException so its cause stays visible.
        /// </summary>
        public InstallKeyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization; without it, marking the class
        /// Serializable alone cannot carry it across app domains.
        /// </summary>
        protected InstallKeyException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
