/*
 * Collects the hidden object ids and hidden blocks that ParseHiddenBlocks reads from a DataTable,
 * and that IsFullPermissionOnObjectGranted checks against each object's ID, block and tab.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Properties;
using Belreto.Framework.Cryptography;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    public class SecurityElementsInfo
    {
        protected IList<int> ids;

        public SecurityElementsInfo()
        {
            this.Blocks = new List<SecurityBlockInfo>();
            this.ids = new List<int>();
        }

        public IList<SecurityBlockInfo> Blocks { get; set; }

        public IEnumerable<int> Ids
        {
            get
            {
                return this.ids.AsEnumerable();
            }
        }

        /// <summary>
        /// Adds every id from "from" to "to" inclusive, so (3, 5) adds 3, 4 and 5, and (4, 4) adds
        /// only 4; a reversed range throws before adding anything.
        /// </summary>
        public void AddIdsRange(int from, int to)
        {
            if (from > to)
            {
                throw new ArgumentException("To must be greater then from");
            }
            else
            {
                for (int i = from; i <= to; i++)
                {
                    this.AddId(i);
                }
            }
        }

        public void AddId(int id)
        {
            // Skips ids already present, so repeated or overlapping ranges leave one entry for
            // each id.
            if (!ids.Contains(id))
            {
                ids.Add(id);
            }
        }


    }
}
