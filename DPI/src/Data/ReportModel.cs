using SOLRELIO.Core;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// the model refered to paper size type
    /// </summary>
    public class PaperSize : SOLRELIOBase
    {
        private int _ID;
        private string _Name;

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int ID
        {
            get { return this._ID; }
            set
            {
                this._ID = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Builds a fresh list on each call, with names taken from resources in the current
        /// language. ID 1 is Letter and ID 2 is A4, which is what a stored ReportSetting.PaperSize
        /// is matched against.
        /// </summary>
        public static ObservableCollectionEx<PaperSize> PaperSizes(IResourceProvider resourceProvider)
        {
            var paperSizes = new ObservableCollectionEx<PaperSize>();
            paperSizes.Add(new PaperSize { ID = 1, Name = resourceProvider.GetString("res_Letter") });
            paperSizes.Add(new PaperSize { ID = 2, Name = resourceProvider.GetString("res_A4") });
            return paperSizes;
        }
    }

    /// <summary>
    /// the model refered to report type
    /// </summary>
    public class ReportType : SOLRELIOBase
    {
        private int _ID;
        private string _Name;

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int ID
        {
            get { return this._ID; }
            set
            {
                this._ID = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// ID 1 is PDF and ID 2 is a Word document, which is what a stored ReportSetting.Type is
        /// matched against.
        /// </summary>
        public static ObservableCollectionEx<ReportType> ReportTypes(IResourceProvider resourceProvider)
        {
            var reportTypes = new ObservableCollectionEx<ReportType>();
            reportTypes.Add(new ReportType { ID = 1, Name = resourceProvider.GetString("res_PDF") });
            reportTypes.Add(new ReportType { ID = 2, Name = resourceProvider.GetString("res_WordDocument") });
            return reportTypes;
        }
    }
    /// <summary>
    /// List entry for the e-mail server choice, matched by ID against EMailSetting.Server.
    /// </summary>
    public class Server : SOLRELIOBase
    {
        private int _ID;
        private string _Name;

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int ID
        {
            get { return this._ID; }
            set
            {
                this._ID = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Returns a single fixed entry with ID 1.
        /// </summary>
        public static ObservableCollectionEx<Server> Servers()
        {
            var servers = new ObservableCollectionEx<Server>();
            servers.Add(new Server { ID = 1, Name = "www.vendor.example" });
            return servers;
        }

    }
}
