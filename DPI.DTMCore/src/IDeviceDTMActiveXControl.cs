/*
 * Extends the FDT ActiveX control contract with disposal and DTM event notification.
 */
using System;
using System.Windows.Forms;
using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    public interface IDeviceDTMActiveXControl : IDtmActiveXControl, IDisposable
    {
        void NotifyDTMBOEvent(string eventName, string eventParameter);
    }
}
