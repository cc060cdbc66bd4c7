/*
 * Wraps a list of DiagnosticInfo objects and lets an array be assigned to it directly, converting
 * through ToDiagnosticInfoCollection.
 */
using System.Collections.Generic;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
        #region Constructor

        public DiagnosticInfoCollection() : base() { }
        public DiagnosticInfoCollection(IEnumerable<DiagnosticInfo> collection) : base(collection) { }
        public DiagnosticInfoCollection(int capacity) : base(capacity) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// The conversion builds a new list holding the array's elements in order, so later changes
        /// to the array do not show in it.
        /// </summary>
        public static implicit operator DiagnosticInfoCollection(DiagnosticInfo[] values)
        {
            Guard.ArgumentNotNull(values, "values");
            return DiagnosticInfoCollection.ToDiagnosticInfoCollection(values);
        }

        /// <summary>
        /// Returns an empty collection when values is null and the guard lets it through.
        /// </summary>
        public static DiagnosticInfoCollection ToDiagnosticInfoCollection(DiagnosticInfo[] values)
        {
            Guard.ArgumentNotNull(values, "values");
            if (values != null)
            {
                return new DiagnosticInfoCollection(values);
            }
            return new DiagnosticInfoCollection();
        }

        #endregion
    }
}
