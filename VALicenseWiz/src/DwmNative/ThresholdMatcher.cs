/*
 * Decides whether the current machine's identifiers match a stored set. It counts how many current
 * identifiers have a hashed value that also appears in the stored set, and succeeds once that
 * count reaches a configurable minimum.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;
using ZenvoRix.InstallKey.ClientSide;

using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;

namespace DwmNative
{
    class ThresholdMatcher : IIdentifierComparer
    {
        private int requiredMatches;

        public ThresholdMatcher(int minMatches)
        {
            SetRequiredMatches(minMatches);
        }

        public int GetRequiredMatches()
        {
            return requiredMatches;
        }

        public void SetRequiredMatches(int value)
        {
            requiredMatches = value;
        }

        public bool IdentifiersMatch(IList<InstallIdentifier> suretyIdentifierSet, IList<InstallIdentifier> currentIdentifierSet)
        {
            if (currentIdentifierSet == null)
                throw new ArgumentNullException("currentIdentifierSet");
            if (suretyIdentifierSet == null)
                throw new ArgumentNullException("suretyIdentifierSet");

            List<string> stringList = new List<string>();
            foreach (InstallIdentifier suretyIdentifier in suretyIdentifierSet)
                stringList.Add(suretyIdentifier.HashedValue);
            // For example, with a minimum of 2, stored hashes a, b, c and current hashes a, x, b:
            // a makes 1, x misses, b makes 2, and true is returned. A duplicate in the current set
            // counts again each time it appears.
            int num = 0;
            foreach (InstallIdentifier currentIdentifier in currentIdentifierSet)
            {
                if (stringList.Contains(currentIdentifier.HashedValue))
                {
                    ++num;
                    // The count is compared only after a hit. A minimum of zero or less therefore
                    // still returns false when nothing matches, including when the current set is
                    // empty.
                    if (num >= this.GetRequiredMatches())
                        return true;
                }
            }

            return false;
        }
    }
}
