using System;
using System.Collections.Generic;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Supporting class for custom commands.
    /// </summary>
    public class ParameterCollection : Dictionary<IParameter, string>, IDisposable
    {
        /// <summary>
        /// Performs object disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs object disposal.
        /// </summary>
        /// <param name="disposing">Tue if disposing context.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Clear(); 
            }
        }
    }
}
