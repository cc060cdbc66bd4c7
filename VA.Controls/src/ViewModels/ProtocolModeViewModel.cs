using System;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace PRINENOR.Controls.ViewModels
{
    /// <summary>
    /// Changes the device's protocol mode (VA_ProtocolMode) to the other state once the user has
    /// agreed.
    /// </summary>
    public class ProtocolModeViewModel
    {
        private const string VAR_PROTOCOLMODE = "VA_ProtocolMode";

        private readonly IDevice _Device;
        private readonly object _CurrentMode;
        private readonly Func<bool> _AskUser;

        /// <param name="askUser">Asks the user; true when the change is agreed.</param>
        public ProtocolModeViewModel(IDevice device, object currentMode, Func<bool> askUser)
        {
            _Device = device;
            _CurrentMode = currentMode;
            _AskUser = askUser;
        }

        /// <summary>
        /// True once the view has been closed.
        /// </summary>
        public bool IsClosed { get; set; }

        /// <summary>
        /// Asks the user and, when agreed, writes the other protocol mode to the device; true when
        /// the device took it.
        /// </summary>
        public bool IsProtocolModeChanged()
        {
            // A declined question returns false before anything is built or written, so the device
            // is never touched without agreement.
            if (!_AskUser())
            {
                return false;
            }

            var items = new ItemValueCollection();
            // The written value is the opposite of the current one. Convert.ToBoolean reads a
            // number 0 as false and any other number as true, so a current mode of 1 writes false.
            items.Add(new ItemValue(VAR_PROTOCOLMODE, !Convert.ToBoolean(_CurrentMode)));
            // Both arrays are sized to the single item and passed by ref to Write.
            ItemResult[] results = new ItemResult[items.Count];
            DiagnosticInfo[] diagnosticInfos = new DiagnosticInfo[items.Count];
            StatusCode statusCode = _Device.DataSource.Write(new OperationContext { Priority = 1 }, items, ref results, ref diagnosticInfos);
            if (!StatusCode.IsGood(statusCode))
            {
                // A failed write is logged with its status code and reported to the caller as no
                // change.
                Log.Error("ProtocolModeViewModel: the protocol mode could not be written: " + statusCode);
                return false;
            }
            return true;
        }
    }
}
