/*
 * Interfaces for the licence client's pluggable parts: storage that is given a keyset name and
 * then saves and restores the surety as a string, and finders that report a named list of install
 * identifiers. It also declares a comparer of stored against current identifier lists, a guid
 * converter and a tick source.
 */
using System;
using ZenvoRix.InstallKey.Common;

namespace ZenvoRix.InstallKey.ClientSide
{
    public interface ISuretyStorage
    {
        void Initialize(string keysetName);

        void PersistSurety( string surety );
        string RestoreSurety();
    }

    public interface IIdentifierFinder
    {   
        string Name { get; }

        System.Collections.Generic.IList<InstallIdentifier> GetIdentifiers();
    }
}

namespace DwmNative
{
    internal interface IGuidConverter
    {
        string A(System.Guid guid);
        System.Guid A(string value);
    }

    internal interface IIdentifierComparer
    {
        bool IdentifiersMatch(System.Collections.Generic.IList<ZenvoRix.InstallKey.Common.InstallIdentifier> @idListStored, System.Collections.Generic.IList<ZenvoRix.InstallKey.Common.InstallIdentifier> @idListNow);
    }

    internal interface ITickSource
    {
        long GetTicks();
    }    

}
