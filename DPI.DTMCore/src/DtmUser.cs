namespace SOLRELIO.DTM
{
    /// <summary>
    /// Snapshot of the logged-in user taken from UserInformation at construction; later XML changes
    /// are not reflected.
    /// </summary>
    public class DtmUser
    {
        private string _ProjectName;

        public string ProjectName
        {
            get { return _ProjectName; }
            set { _ProjectName = value; }
        }

        private string _UserName;

        /// <summary>
        /// The user name with which the DTM user logged in.
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        private FDTUserLevel _UserLevel;

        /// <summary>
        /// Indicates the user level of the DTM user.
        /// </summary>
        public FDTUserLevel UserLevel
        {
            get { return _UserLevel; }
            set { _UserLevel = value; }
        }

        private bool _OemService;

        /// <summary>
        /// Indicates whether the user has OEM-access rights.
        /// </summary>
        public bool OemService
        {
            get { return _OemService; }
            set { _OemService = value; }
        }

        private bool _Administrator;

        /// <summary>
        /// Indicates if user belongs to administrator group
        /// </summary>
        public bool Administrator
        {
            get { return _Administrator; }
            set { _Administrator = value; }
        }

        private string _LoginLocation;

        /// <summary>
        /// From where the DTM user logged in.
        /// </summary>
        public string LoginLocation
        {
            get { return _LoginLocation; }
            set { _LoginLocation = value; }
        }

        private string _SessionDescription;

        /// <summary>
        /// Description of the session. Frame application can use whatever text it wants.
        /// </summary>
        public string SessionDescription
        {
            get { return _SessionDescription; }
            set { _SessionDescription = value; }
        }

        /// <summary>
        /// A null argument leaves every field at its default, so UserLevel is the enum's zero value
        /// and both flags are false.
        /// </summary>
        public DtmUser(UserInformation userInfo)
        {
            if (userInfo != null)
            {
                _ProjectName = userInfo.GetProjectName();
                _UserName = userInfo.GetUserName();
                string userLevel = userInfo.GetUserLevel();
                // Case-insensitive parse; a missing or unknown level throws from Enum.Parse
                // instead of falling back.
                _UserLevel = (FDTUserLevel)System.Enum.Parse(typeof(FDTUserLevel), userLevel, true);
                // Only the exact value 1 grants the right; 0, -1 for missing and any other number
                // all mean false.
                _OemService = userInfo.GetOemService() == 1 ? true : false;
                _Administrator = userInfo.GetAdministrator() == 1 ? true : false;
                _LoginLocation = userInfo.GetLoginLocation();
                _SessionDescription = userInfo.GetSessionDescription();
            }
            else
            {
                Log.Error("DtmUser::DtmUser: UserInformation object is null. Unable to set User Information");
            }
        }
    }
}
