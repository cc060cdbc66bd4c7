using System;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Basic interface to a control
    /// </summary>
    public interface IControl : IDisposable
    {
        /// <summary>
        /// Definition the control is built from.
        /// </summary>
        ControlDefinition Definition { get; set; }
        /// <summary>
        /// Owning widget controller.
        /// </summary>
        IWidgetController Controller { get; set; }

        /// <summary>
        /// Device on which the control is visible. This controls the datamodel for the contorl.
        /// </summary>
        IDevice Device { get; set; }
        /// <summary>
        /// Enabled and Visible are separate states: a visible control can be disabled.
        /// </summary>
        bool Enabled { get; set; }
        bool Visible { get; set; }

        /// <summary>
        /// Initializes control with widget controller, container control and control definition
        /// </summary>
        void Initialize();

        /// <summary>
        /// Closes a control and releases all the resources
        /// </summary>
        void Close();
        /// <summary>
        /// Rebinds the control to a new data item.
        /// </summary>
        void Reset(DataItem dataItem);
        /// <summary>
        /// Pushes a value from a data set into the control.
        /// </summary>
        void UpdateDataSetValue(object dataSetValue);
    }
}
