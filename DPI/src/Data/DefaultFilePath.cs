using SOLRELIO.Core;

namespace SOLRELIO.Data
{
    /// <summary>
    /// the default file path
    /// </summary>
    public class DefaultFilePath : SOLRELIOBase
    {
        /// <summary>
        /// Field names keep their misspellings; the public property names are what bindings and
        /// callers use.
        /// </summary>
        private string _DefaulCFGFilePath;
        private string _DefaulCustomCFGFilePath;
        private string _DefaulINIFilePath;
        /// <summary>
        /// The field is spelled "Deafult" but the property and change notice use "Default".
        /// </summary>
        private string _DeafultExportINIFolderPath;
        private int _ConfigurationRegionCode;

        /// <summary>
        /// Gets or sets the defaul CFG file path.
        /// </summary>
        /// <value>The defaul CFG file path.</value>
        public string DefaulCFGFilePath
        {
            get { return this._DefaulCFGFilePath; }
            set
            {
                this._DefaulCFGFilePath = value;
                // The string passed must match the property name exactly, or bound views will not
                // refresh.
                OnPropertyChanged("DefaulCFGFilePath");
            }
        }

        /// <summary>
        /// Gets or sets the defaul custom CFG file path.
        /// </summary>
        /// <value>The defaul custom CFG file path.</value>
        public string DefaulCustomCFGFilePath
        {
            get { return this._DefaulCustomCFGFilePath; }
            set
            {
                this._DefaulCustomCFGFilePath = value;
                OnPropertyChanged("DefaulCustomCFGFilePath");
            }
        }

        /// <summary>
        /// Gets or sets the defaul INI file path.
        /// </summary>
        /// <value>The defaul INI file path.</value>
        public string DefaulINIFilePath
        {
            get { return this._DefaulINIFilePath; }
            set
            {
                this._DefaulINIFilePath = value;
                OnPropertyChanged("DefaulINIFilePath");
            }
        }

        /// <summary>
        /// Gets or sets the deafult export INI folder path.
        /// </summary>
        /// <value>The deafult export INI folder path.</value>
        public string DefaultExportINIFolderPath
        {
            get { return this._DeafultExportINIFolderPath; }
            set
            {
                this._DeafultExportINIFolderPath = value;
                // The change notice names the property, not the misspelled field, so bindings to
                // DefaultExportINIFolderPath update.
                OnPropertyChanged("DefaultExportINIFolderPath");
            }
        }

        /// <summary>
        ///  Gets or sets the Configuration RegionCode.
        /// </summary>
        /// <value>The ConfigurationRegionCode.</value>
        public int ConfigurationRegionCode
        {
            get { return this._ConfigurationRegionCode; }
            set
            {
                this._ConfigurationRegionCode = value;
                // The notice is raised even when the value does not change.
                OnPropertyChanged("ConfigurationRegionCode");
            }
        }
    }
}
