using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using SOLRELIO.Common;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Container or a control that can render other controls
    /// </summary>
    public interface IContainerControl
    {
        /// <summary>
        /// List of snippets in the container
        /// </summary>
        ControlCollection ControlList{get;set;}
        /// <summary>
        /// Adds a control built from the definition. RemoveControl takes it out by name, so names
        /// should be unique.
        /// </summary>
        void AddControl(ControlDefinition controlDefinition);
        void RemoveControl(string name);
    }
}
