using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SOLRELIO;
using SOLRELIO.Util;

namespace PRINENOR.Controls.ViewModels
{
    /// <summary>
    /// A tag subgroup a user has access to.
    /// </summary>
    public class Subgroup
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A user of the program: the tag group shown first and the subgroups it may open.
    /// </summary>
    public class User
    {
        public string Name { get; set; }

        public string DefaultGroup { get; set; }

        public ObservableCollectionEx<Subgroup> HasAccessToSubgroups { get; set; }
    }

    /// <summary>
    /// The signed-in user and its rights, for the whole program.
    /// </summary>
    public class UserInformation
    {
        public string UserName { get; set; }

        public string DefaultGroup { get; set; }

        public List<string> AccessRestrictedList { get; } = new List<string>();

        public bool PrivilegeConfigurationSelection { get; set; }

        public bool PrivilegeChangeProtocolMode { get; set; }

        public bool PrivilegeRunValveSignatureTest { get; set; }

        public bool PrivilegeCalibrateDevice { get; set; }

        public bool PrivilegeConfigureDevice { get; set; }

        public bool PrivilegeChangeDeviceProtection { get; set; }

        public bool PrivilegeAddDeleteModifyDatabaseTags { get; set; }

        public bool PrivilegeUserAndSystemAdministration { get; set; }

        public bool PrivilegeApplicationSetup { get; set; }
    }

    public interface IUserGroupModel
    {
        /// <summary>
        /// The stored data of the signed-in user (UserInfo.UserName), or null when there is none.
        /// </summary>
        User GetUserData();

        /// <summary>
        /// Stores a user; a stored user of the same name is replaced.
        /// </summary>
        void AddUser(User user);
    }

    /// <summary>
    /// The users of the program, kept in UserGroup.xml in the program folder.
    /// </summary>
    public class UserGroupModel : IUserGroupModel
    {
        /// <summary>
        /// Static, so every UserGroupModel instance reads and fills the same signed-in user.
        /// </summary>
        private static readonly UserInformation _UserInfo = new UserInformation();

        private readonly string _FilePath;

        /// <summary>
        /// The default file is resolved through App.GetAbsoultePath. The other constructor lets a
        /// different path be used.
        /// </summary>
        public UserGroupModel()
            : this(SOLRELIO.Application.App.GetAbsoultePath("UserGroup.xml"))
        {
        }

        public UserGroupModel(string filePath)
        {
            _FilePath = filePath;
        }

        /// <summary>
        /// The signed-in user.
        /// </summary>
        public static UserInformation UserInfo
        {
            get { return _UserInfo; }
        }

        public User GetUserData()
        {
            // Names match ignoring case, and the first match wins. A missing or unreadable file,
            // or no matching name, gives null.
            return Load().FirstOrDefault(u => string.Equals(u.Name, UserInfo.UserName, StringComparison.OrdinalIgnoreCase));
        }

        public void AddUser(User user)
        {
            List<User> users = Load();
            // Removing by name first keeps one entry per name, ignoring case. A replaced user
            // moves to the end of the list.
            users.RemoveAll(u => string.Equals(u.Name, user.Name, StringComparison.OrdinalIgnoreCase));
            users.Add(user);
            // File.Create truncates an existing file, so each call rewrites the whole list.
            using (var stream = File.Create(_FilePath))
            {
                new XmlSerializer(typeof(List<User>)).Serialize(stream, users);
            }
        }

        private List<User> Load()
        {
            // A missing file is read as no users, so the first AddUser creates it.
            if (!File.Exists(_FilePath))
            {
                return new List<User>();
            }
            try
            {
                using (var stream = File.OpenRead(_FilePath))
                {
                    return (List<User>)new XmlSerializer(typeof(List<User>)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException exception)
            {
                // XmlSerializer reports malformed content as InvalidOperationException. It is
                // logged and read as no users, so a following AddUser writes a file holding only
                // the new user.
                Log.ErrorException("UserGroupModel: the user file cannot be read: " + _FilePath, exception);
                return new List<User>();
            }
        }
    }
}
