using System.ComponentModel;
using System;

namespace SOLRELIO.Core
{
    /// <summary>
    /// A named device command pairing the request parameters sent with the response parameters
    /// parsed; changes are raised through INotifyPropertyChanged.
    /// </summary>
    public interface ICommand : INotifyPropertyChanged, IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }
        

        /// <summary>
        /// Gets or sets the requests.
        /// </summary>
        /// <value>The requests.</value>
        RequestParameterCollection Requests { get; set; }

        /// <summary>
        /// Gets or sets the responses.
        /// </summary>
        /// <value>The responses.</value>
        ResponseParameterCollection Responses { get; set; }
        #endregion
    }
}
