using System;

using SOLRELIO.Common;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Contains data and detail of a menu bucket 
    /// </summary>
    [Serializable]
    public class ActiveXViewDefinition
    {
		#region Private Members
        /// <summary>
        /// -1 means no function has been assigned yet.
        /// </summary>
        private int _FunctionID = -1;

        private OperationMode _Mode;

        /// <summary>
        /// Menu and ApplicationID start as empty strings, so a default instance never holds null
        /// for them.
        /// </summary>
        private string _Menu = String.Empty;

        private string _ApplicationID = String.Empty;

		#endregion

        #region Public Properties

        /// <summary>
        /// Function id of the feature box displayed in the menu bucket
        /// </summary>
        public int FunctionID
        {
            get { return _FunctionID; }
            set { _FunctionID = value; }
        }

        /// <summary>
        /// Operation mode (e.g, Online/Offline) of the feature box in the menu bucket
        /// </summary>
        public OperationMode Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        /// <summary>
        /// Containing bucket id of the feature box
        /// </summary>
        public string Menu
        {
            get { return _Menu; }
            set { _Menu = value; }
        }

        /// <summary>
        /// view object generated with the application id of the feature box 
        /// </summary>
        public string ApplicationID
        {
            get { return _ApplicationID; }
            set { _ApplicationID = value; }
        }
        #endregion

    }
}
