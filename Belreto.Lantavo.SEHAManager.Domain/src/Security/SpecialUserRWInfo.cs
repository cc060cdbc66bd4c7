using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    /// <summary>
    /// User with "Special" privilges: User has same privileges of another level but it has a special password
    /// </summary>
    public class SpecialUserRWInfo : IUserInfo
    {

        private SpecialUserRWInfo()
        {

        }

        /// <summary>
        /// Same shape as UserInfo, but IsSpecial is true; Index follows the given level.
        /// </summary>
        public static SpecialUserRWInfo Create(string userID, int level)
        {
            return new SpecialUserRWInfo
            {
                UserId = userID,
                Level = level
            };
        }

        public static SpecialUserRWInfo Create(string userID, int level, string password)
        {
            return new SpecialUserRWInfo
            {
                UserId = userID,
                Level = level,
                Password = password
            };
        }

        public string UserId
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines if the user has special privileges
        /// </summary>
        public bool IsSpecial
        {
            get { return true; }
        }

        /// <summary>
        /// Taken as given; no range check is made on the level.
        /// </summary>
        public int Level
        {
            get;
            private set;
        }

        public string Password
        {
            get;
            private set;
        }

        /// <summary>
        /// Used as the ordering key, equal to Level, so a special RW user ranks like a normal user
        /// of that level.
        /// </summary>
        public int Index
        {
            get { return Level; }
        }
    }
}
