/*
 * Combines several identifier finders into one. Its Collect clears its own store and then appends,
 * in list order, whatever each child returns from GetIdentifiers, which re-runs that child's
 * collection on every call.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;
using ZenvoRix.InstallKey.ClientSide;

using System.Collections.Generic;
using System.Management;
using System.Security.Principal;

namespace DwmNative
{
    class CompositeIdentifierFinder : IdentifierFinderBase
    {
        IList<IIdentifierFinder> finders;

        public CompositeIdentifierFinder(IList<IIdentifierFinder> identifierFinders)
        {
            // The list is copied, so adding or removing finders in the caller's list afterwards
            // does not change this composite. A null list makes AddRange throw.
            List<IIdentifierFinder> identifierFinderList = new List<IIdentifierFinder>();
            identifierFinderList.AddRange(identifierFinders);
            this.finders = identifierFinderList;
        }

        public override void Collect()
        {
                        this.GetIdentifierStore().Clear();
                        foreach (IIdentifierFinder identifierFinder in this.finders)
                        {
                            IList<InstallIdentifier> identifiers = identifierFinder.GetIdentifiers();
                            // A child that returns null is skipped rather than failing the whole
                            // collection.
                            if (identifiers != null)
                                this.GetIdentifierStore().AddRange(identifiers);
                        }
        }
    }
}
