/*
 * Holds an ordinary user's identity: an ID, a numeric level and an optional password, all set once
 * by Create and read-only afterwards. IsSpecial is false and Index returns Level, so level 2 gives
 * Index 2, whereas SpecialUserInfo reports Index 0.
 */
using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    public class UserInfo : IUserInfo
    {
        private UserInfo()
        {
        }

        #region Static Factory methods

        /// <summary>
        /// Password stays null with this overload.
        /// </summary>
        public static UserInfo Create(string userID, int level)
        {
            return new UserInfo()
            {
                UserId = userID,
                Level = level
            };
        }

        public static UserInfo Create(string userID, int level, string password)
        {
            return new UserInfo()
            {
                UserId = userID,
                Level = level,
                Password = password
            };
        }

        #endregion

        #region Public Properties

        public string UserId
        {
            get;
            private set;
        }

        /// <summary>
        ///  Determines if the user has special privileges
        /// </summary>
        public bool IsSpecial
        {
            get { return false; }
        }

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

        public int Index
        {
            get { return Level; }
        }

        #endregion 
    }
}
