/*
 * List of WcfDiagnosticInfo for the service boundary, with conversions to and from
 * DiagnosticInfoCollection and from plain arrays. Conversions keep every position: a null entry on
 * one side becomes a null entry at the same index on the other, so counts match. Per-item work is
 * delegated to CloneDiagnosticInfo and CloneToWcfDiagnosticInfo on WcfDiagnosticInfo.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.WCFCore
{
    [CollectionDataContract]
    public class WcfDiagnosticInfoCollection : List<WcfDiagnosticInfo>
    {
        /// <summary>
        /// Lets a WcfDiagnosticInfo[] be assigned directly to this collection type. The elements
        /// are copied into a new list, so later changes to the array itself do not show in the
        /// collection.
        /// </summary>
        public static implicit operator WcfDiagnosticInfoCollection(WcfDiagnosticInfo[] values)
        {
            Guard.ArgumentNotNull(values, "values");

            return ToDiagnosticInfoCollection(values);
        }

        public static WcfDiagnosticInfoCollection ToDiagnosticInfoCollection(WcfDiagnosticInfo[] values)
        {
            Guard.ArgumentNotNull(values, "values");

            if (values != null)
            {
                return new WcfDiagnosticInfoCollection(values);
            }

            return new WcfDiagnosticInfoCollection();
        }

        public DiagnosticInfoCollection CloneToDiagnosticInfoCollection()
        {
            var diagInfoCollection = new DiagnosticInfoCollection();
            foreach (var wcfDiag in this)
            {
                DiagnosticInfo diagInfo = null;
                if (wcfDiag != null)
                {
                    diagInfo = wcfDiag.CloneDiagnosticInfo();
                }

                diagInfoCollection.Add(diagInfo);
            }

            return diagInfoCollection;
        }

        public static WcfDiagnosticInfoCollection CloneToWcfDiagnosticInfoCollection(DiagnosticInfoCollection diagInfoCollection)
        {
            if (diagInfoCollection == null)
            {
                return null;
            }

            // Capacity is preset to the source count. For three entries with the middle one null,
            // the result holds a converted item, then null, then a converted item.
            var wcfCollection = new WcfDiagnosticInfoCollection(diagInfoCollection.Count);
            foreach(var diagInfo in diagInfoCollection)
            {
                if (diagInfo != null)
                {
                    WcfDiagnosticInfo diagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagInfo);
                    wcfCollection.Add(diagnosticInfo);
                }
                else
                {
                    wcfCollection.Add(null);
                }
            }

            return wcfCollection;
        }

        /// <summary>
        /// Builds the collection first and then copies it to an array, so the array has the same
        /// length and null positions as the source.
        /// </summary>
        public static WcfDiagnosticInfo[] CloneToWcfDiagnosticInfoArray(DiagnosticInfoCollection diagInfoCollection)
        {
            if (diagInfoCollection == null)
            {
                return null;
            }

            return CloneToWcfDiagnosticInfoCollection(diagInfoCollection).ToArray();
        }

        public WcfDiagnosticInfoCollection(IEnumerable<WcfDiagnosticInfo> collection) : base(collection)
        {
        }

        public WcfDiagnosticInfoCollection(int capacity) : base(capacity)
        {
        }

        public WcfDiagnosticInfoCollection()
        {
        }
    }
}
