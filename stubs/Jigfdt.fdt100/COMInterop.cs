// Stand-in for the COM persistence interop types of Jigfdt.fdt100.dll (namespace Jigfdt.COMInterop):
// IPersist, IPersistStreamInit, IPersistPropertyBag, IPropertyBag and IErrorLog as the DTM parts use them.
using System;
using System.Runtime.InteropServices;

namespace Jigfdt.COMInterop
{
    public interface UCOMIPersist
    {
        void GetClassID(out Guid pClassID);
    }

    public interface UCOMIPersistStreamInit
    {
        void GetClassID(out Guid pClassID);
        int IsDirty();
        void Load(UCOMIStream pStm);
        void Save(UCOMIStream pStm, bool fClearDirty);
        void GetSizeMax(out long pcbSize);
        void InitNew();
    }

    public interface UCOMIPersistPropertyBag
    {
        void GetClassID(out Guid pClassID);
        void InitNew();
        void Load(UCOMIPropertyBag pPropBag, UCOMIErrorLog pErrorLog);
        void Save(UCOMIPropertyBag pPropBag, bool fClearDirty, bool fSaveAllProperties);
    }

    public interface UCOMIPropertyBag
    {
        void Read(string pszPropName, out object pVar, UCOMIErrorLog pErrorLog);
        void Write(string pszPropName, ref object pVar);
    }

    /// <summary>Error log handed to a property-bag load.</summary>
    public interface UCOMIErrorLog
    {
    }
}
