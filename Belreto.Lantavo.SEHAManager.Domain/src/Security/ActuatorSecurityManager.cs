using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Properties;
using Belreto.Framework.Cryptography;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    /// <summary>
    /// Holds the login state of one actuator and decides read, write, command and visibility rights
    /// per low level object. Only one user can be logged in at a time; Logout clears it.
    /// </summary>
    public class ActuatorSecurityManager
    {
        public ActuatorSecurityManager()
        {
            // The lists start empty so that GetUser and the list getters work before the setters
            // run; an unknown user simply fails to log in.
            this.Users = new List<UserInfo>();
            this.SpecialUsersRW = new List<SpecialUserRWInfo>();
            // This starts as the same value ParseHiddenBlocks returns for null or empty input, and
            // it stays that way until SetHiddenBlocks replaces it.
            this.HiddenElements = new SecurityElementsInfo();
        }

        /// <summary>
        /// Creates a new instance of the SecurityActuatorFactory.
        /// </summary>
        /// <param name="act"></param>
        /// <returns></returns>
        public static ActuatorSecurityManager Create(Actuator.Actuator act)
        {
            // SpecialUsers stays null until SetSpecialUsers is called; a special login before that
            // throws in GetUser.
            return new ActuatorSecurityManager() { Actuator = act };
        }

        /// <summary>
        /// Get the Actuator related to the current Security Manager.
        /// </summary>
        public virtual Actuator.Actuator Actuator { get; private set; }

        /// <summary>
        /// Gets the userInfo for the logged in user.
        /// </summary>
        internal virtual IUserInfo CurrentUserInfo { get; set; }

        /// <summary>
        /// Check if the current user is logged in.
        /// </summary>
        /// <returns></returns>
        public bool IsUserLoggedIn { get { return this.CurrentUserInfo != null; } }

        /// <summary>
        /// Check if the current user logged in is marked as special.
        /// </summary>
        /// <returns></returns>
        public bool IsSpecialUserLoggedIn { get { return this.IsUserLoggedIn && this.CurrentUserInfo.IsSpecial; } }

        #region Temporaneo: Client
        /// <summary>
        /// Gets the user list from the Actuator.
        /// </summary>
        private IList<UserInfo> Users { get; set; }

        /// <summary>
        /// Gets the special users from the Actuator.
        /// </summary>
        private IList<SpecialUserInfo> SpecialUsers { get; set; }

        /// <summary>
        /// Gets la special users with write permission from the Actuator.
        /// </summary>
        private IList<SpecialUserRWInfo> SpecialUsersRW { get; set; }

        /// <summary>
        /// Gets the un-visible blocks (low-level objects and/or entire blocks) for the current user from the Actuator.
        /// </summary>
        private SecurityElementsInfo HiddenElements { get; set; }

        /// <summary>
        /// Sets / Gets the temporary permission on read for any kind of low level objects.
        /// </summary>
        private bool TempGrantReadPermissionOnAll { get; set; }

        /// <summary>
        /// Sets / Gets the temporary permission on write for any kind of low level objects.
        /// </summary>
        private bool TempGrantWritePermissionOnAll { get; set; }

        /// <summary>
        /// Performs login in offline mode.
        /// </summary>
        /// <param name="pwd">The password.</param>
        /// <exception cref="ActuatorAuthenticationException"></exception>
        /// <returns></returns>
        public virtual bool LoginOffline(string pwd)
        {
            // A second login without Logout throws instead of replacing the current user.
            if (this.IsUserLoggedIn)
            {
                throw new ActuatorAuthenticationException(Resources.ErrAnUserIsAlreadyPresent);
            }

            // Null and empty passwords both throw ArgumentNullException rather than returning
            // false. This check runs after the already-logged-in check, so that error takes
            // precedence.
            if (string.IsNullOrEmpty(pwd))
            {
                throw new ArgumentNullException(nameof(pwd));
            }

            if (this.CanAccessOffline(pwd))
            {
                // The offline user is a UserInfo of level 9999, so level checks pass for any
                // object whose required level is at most 9999.
                this.CurrentUserInfo = UserInfo.Create("Offline", 9999, pwd);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if it is possible to access offline.
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public virtual bool CanAccessOffline(string pwd)
        {
            // An empty string also throws ArgumentNullException here, not ArgumentException.
            if (string.IsNullOrEmpty(pwd))
            {
                throw new ArgumentNullException(nameof(pwd));
            }

            // Exact, case-sensitive comparison against the decoded setting.
            return this.OfflinePassword == pwd;
        }

        /// <summary>
        /// Nothing is cached: each read compares the company name again and decodes the setting
        /// again.
        /// </summary>
        public string OfflinePassword
        {
            get
            {
                // Chooses which stored setting is decoded by comparing the configured company name
                // in upper case; any other value selects the default setting.
                return ActuatorConfigurationManager.Company.ToUpper().Equals("VELLEDEX")
                                        ? Rijndael.Decode(Settings.Default.OfflineVelledex)
                                        : Rijndael.Decode(Settings.Default.Offline);
            }
        }

        /// <summary>
        /// Performs login in online mode.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="pwd">Password.</param>
        /// <param name="isSpecial">True if the user that is going to access is a special one.</param>
        /// <exception cref="ActuatorAuthenticationException"></exception>
        /// <returns></returns>
        public bool LoginOnline(string userId, string pwd, bool isSpecial)
        {
            // As with offline login, this is checked before the password is looked at, so a wrong
            // password while someone is logged in still throws.
            if (this.IsUserLoggedIn)
            {
                throw new ActuatorAuthenticationException(Resources.ErrAnUserIsAlreadyPresent);
            }

            // pwd might be null for Blank password
            if (pwd == null)
            {
                // A null password is treated as empty, so accounts with a blank password can log
                // in; offline login instead rejects empty passwords.
                pwd = string.Empty;
            }

            if (this.CanAccessOnline(userId, pwd, isSpecial))
            {
                // GetUser runs twice, once in CanAccessOnline and once here; the first entry with
                // matching id and password wins.
                this.CurrentUserInfo = this.GetUser(userId, pwd, isSpecial); return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if it is possible to access online.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pwd"></param>
        /// <param name="isSpecial"></param>
        /// <returns></returns>
        public bool CanAccessOnline(string userId, string pwd, bool isSpecial)
        {
            // pwd might be null for Blank password
            if (pwd == null)
            {
                // CanAccessOnline is public and may be called without LoginOnline, so it
                // normalizes null on its own.
                pwd = string.Empty;
            }

            // A null userId throws nothing here; it matches only entries whose UserId is also
            // null.
            return this.GetUser(userId, pwd, isSpecial) != null;
        }

        /// <summary>
        /// Performs the logout.
        /// </summary>
        public void Logout()
        {
            // Only the user is cleared; the loaded user lists, the hidden elements and both
            // temporary grants are kept for the next login.
            this.CurrentUserInfo = null;
        }

        /// <summary>
        /// Sets the users.
        /// </summary>
        internal virtual void SetUsers(IList<UserInfo> users)
        {
            // The list is kept by reference, so later changes the caller makes to it are seen
            // here; passing null makes GetUser and GetUserList throw on their next call.
            this.Users = users;
        }

        /// <summary>
        /// Sets the special users.
        /// </summary>
        internal virtual void SetSpecialUsers(IList<SpecialUserInfo> users)
        {
            this.SpecialUsers = users;
        }

        /// <summary>
        /// Sets the special users with write permission.
        /// </summary>
        internal virtual void SetSpecialUsersRW(IList<SpecialUserRWInfo> users)
        {
            this.SpecialUsersRW = users;
        }

        /// <summary>
        /// Sets the non visible blocks (low-level object and/or entire blocks) for the current user.
        /// </summary>
        internal virtual void SetHiddenBlocks(SecurityElementsInfo hiddenBlocks)
        {
            // Passing null here makes IsFullPermissionOnObjectGranted throw for any logged-in
            // user.
            this.HiddenElements = hiddenBlocks;
        }

        /// <summary>
        /// Ids and passwords are compared with ==, which is ordinal and case-sensitive; the result
        /// is null when nothing matches.
        /// </summary>
        private IUserInfo GetUser(string userId, string pwd, bool isSpecial)
        {
            if (isSpecial)
            {
                // Special users without write rights are searched first; the RW list is consulted
                // only when no match is found, so an id present in both lists logs in as read-only
                // special.
                IUserInfo user = this.SpecialUsers.Where(us => us.UserId == userId && us.Password == pwd).FirstOrDefault();

                if (user == null)
                {
                    user = this.SpecialUsersRW.Where(us => us.UserId == userId && us.Password == pwd).FirstOrDefault();
                }

                return user;
            }
            else
            {
                // Only plain users are searched, so special credentials never log in through this
                // path.
                return this.Users.Where(u => u.UserId == userId && u.Password == pwd).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get a list of non special users.
        /// </summary>
        public IList<IUserInfo> GetUserList()
        {
            // The result is a new list, so changes to it do not reach Users.
            IList<IUserInfo> result = new List<IUserInfo>(); // Lista di ritorno
            // Returns copies built from id and level only; passwords are not carried into the
            // list.
            this.Users.ToList().ForEach((u) =>
            {
                result.Add(UserInfo.Create(u.UserId, u.Level));
            });

            return result;
        }

        /// <summary>
        /// Get a list of special users.
        /// </summary>
        public IList<IUserInfo> GetSpecialUserList()
        {
            IList<IUserInfo> result = new List<IUserInfo>();  // Lista di ritorno
            // Enumerable.ToList throws ArgumentNullException if SetSpecialUsers has not been
            // called yet.
            this.SpecialUsers.ToList().ForEach((u) =>
            {
                // Each copy is built only from the id and RawBlocksTabs.
                result.Add(SpecialUserInfo.Create(u.UserId, u.RawBlocksTabs));
            });

            return result;
        }

        /// <summary>
        /// Get a list of special users with write permission.
        /// </summary>
        public IList<IUserInfo> GetSpecialUserRWList()
        {
            IList<IUserInfo> result = new List<IUserInfo>();  // Lista di ritorno
            this.SpecialUsersRW.ToList().ForEach((u) =>
            {
                // Each copy is built only from the id and the level.
                result.Add(SpecialUserRWInfo.Create(u.UserId, u.Level));
            });

            return result;
        }

        #endregion

        /// <summary>
        /// Check if the current user logged in can read the low level object in input.
        /// </summary>
        /// <param name="id">The id of the low level object.</param>
        /// <returns></returns>
        public bool CanReadObject(int id)
        {
            // Nothing is checked here; if the lookup yields null, the overload below throws a
            // NullReferenceException at its first property access.
            LowLevelObject obj = this.Actuator.GetLowLevelObject(id);

            return this.CanReadObject(obj);
        }

        /// <summary>
        /// Check if the current user logged in can read the low level object in input.
        /// </summary>
        /// <param name="obj">The low level object.</param>
        /// <returns></returns>
        public bool CanReadObject(LowLevelObject obj)
        {
            // State objects are always readable, even with no user logged in.
            if (obj.IsState)
            {
                // State objects skip the login check and the temporary grants entirely.
                return true;
            }

            // Readable only if the object is not write-only, is marked readable, is not a command
            // and the user's read permission passes.
            if (!(obj.WriteOnly || !obj.CanRead || obj.IsCommand || !this.IsPermissionOnReadGranted(obj)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used to grant temporary read permission on everything
        /// </summary>
        public void TemporaryGrantReadPermissionOnEverything()
        {
            // This grant does not replace a login: with no user logged in,
            // IsPermissionOnReadGranted still returns false before it looks at the flag.
            this.TempGrantReadPermissionOnAll = true;
        }

        /// <summary>
        /// Used to revoke temporary read permission on everything
        /// </summary>
        public void RevokeTemporaryReadPermissionOnEverything()
        {
            this.TempGrantReadPermissionOnAll = false;
        }

        /// <summary>
        /// Checks if the permission on read is granted for the obj specified.
        /// </summary>
        /// <param name="obj"></param>
        /// <exception cref="ArgumentNullException"></exception>
        protected bool IsPermissionOnReadGranted(LowLevelObject obj)
        {
            // Throws on null here, while the other checks dereference obj directly.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // The login check comes before the temporary grant, so the grant never applies when no
            // one is logged in.
            if (!this.IsUserLoggedIn)
            {
                return false;
            }

            // The temporary grant overrides levels and special-user block lists until it is
            // revoked; it survives logout and login.
            if (this.TempGrantReadPermissionOnAll)
            {
                return true;
            }

            if (this.CurrentUserInfo is UserInfo)
            {
                // The comparison is inclusive: a user of level 5 can read an object whose read
                // level is 5, but not one whose read level is 6.
                return ((UserInfo)this.CurrentUserInfo).Level >= obj.PermissionLevelOnRead;
            }

            if (this.CurrentUserInfo is SpecialUserRWInfo)
            {
                // Special users with write rights are checked by level alone, like plain users;
                // block lists play no part for them.
                return ((SpecialUserRWInfo)this.CurrentUserInfo).Level >= obj.PermissionLevelOnRead;
            }

            if (this.CurrentUserInfo is SpecialUserInfo)
            {
                SpecialUserInfo sUserInfo = (SpecialUserInfo)this.CurrentUserInfo;

                // A special user without CanReadAll may read only objects in listed blocks: a
                // block with no tabs grants the whole block, otherwise only the listed tabs of it.
                if (sUserInfo.CanReadAll)
                {
                    return true;
                }

                bool foundAtLeastOne = false;

                //Devo cercare nel custom
                foreach (BlockInfo block in sUserInfo.CustomBlocksReadPermission)
                {
                    // Block and tab names are compared with ==, so the match is exact and
                    // case-sensitive.
                    if (block.Tabs.Count == 0)  // mi è stato fornito un intero blocco
                    {
                        if (block.Name == obj.Block)
                        {
                            foundAtLeastOne = true;
                            break;
                        }
                    }
                    else   // mi è stato fornito un tab specifico
                    {
                        // Once tabs are listed for a block, objects in other tabs of that same
                        // block are denied.
                        if (block.Name == obj.Block)
                        {
                            foreach (TabInfo t in block.Tabs)
                            {
                                if (t.Name == obj.Tab)
                                {
                                    foundAtLeastOne = true;
                                    break;
                                }
                            }
                            // The inner break only leaves the tab loop; this break stops the block
                            // scan once a tab has matched.
                            if (foundAtLeastOne)
                            {
                                break;
                            }
                        }
                    }
                }

                // An empty CustomBlocksReadPermission list denies every object that is not a state
                // object.
                return foundAtLeastOne;
            }

            // Any other IUserInfo implementation gets no read permission.
            return false;
        }

        /// <summary>
        /// Check if the current user logged in can write the low level object in input.
        /// </summary>
        /// <param name="id">The id of the low level object.</param>
        /// <returns></returns>
        public bool CanWriteObject(int id)
        {
            LowLevelObject obj = this.Actuator.GetLowLevelObject(id);

            return this.CanWriteObject(obj);
        }

        /// <summary>
        /// Check if the current user logged in can write the low level object in input.
        /// </summary>
        /// <param name="obj">The low level object.</param>
        /// <returns></returns>
        public bool CanWriteObject(LowLevelObject obj)
        {
            // Commands are never writable through this check; they go through CanSendCommand
            // instead.
            if (!(obj.ReadOnly || !obj.CanWrite || obj.IsCommand || !this.IsPermissionOnWriteGranted(obj)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the low level object in input is a supervision object and can be written by the current user logged in.
        /// </summary>
        /// <param name="id">The id of the low level object.</param>
        /// <returns></returns>
        public bool IsAWritableSObjectAllowed(int id)
        {
            // This check has no LowLevelObject overload, so it always goes through the id lookup.
            LowLevelObject obj = this.Actuator.GetLowLevelObject(id);

            // Identical to CanWriteObject except that objects writable in a group are excluded.
            if (!(obj.ReadOnly || !obj.CanWrite || obj.IsCommand || !this.IsPermissionOnWriteGranted(obj) || obj.CanWriteInGroup))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the low level object in input is a supervision object and the current user logged in can write at the same time all the supervision objects in the same group.
        /// </summary>
        /// <param name="id">The id of the low level object.</param>
        /// <returns></returns>
        public bool CanWriteObjectInGroup(int id)
        {
            LowLevelObject obj = this.Actuator.GetLowLevelObject(id);

            return this.CanWriteObjectInGroup(obj);
        }

        /// <summary>
        /// Check if the low level object in input is a supervision object and the current user logged in can write at the same time all the supervision objects in the same group.
        /// </summary>
        /// <param name="obj">The low level object.</param>
        /// <returns></returns>
        public bool CanWriteObjectInGroup(LowLevelObject obj)
        {
            // The reverse of IsAWritableSObjectAllowed: passes only for objects marked writable in
            // a group.
            if (!(obj.ReadOnly || !obj.CanWrite || obj.IsCommand || !this.IsPermissionOnWriteGranted(obj) || !obj.CanWriteInGroup))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used to grant temporary write permission on everything
        /// </summary>
        public void TemporaryGrantWritePermissionOnEverything()
        {
            // As with the read grant, this only takes effect while a user is logged in, and it
            // lasts until revoked, across Logout and later logins.
            this.TempGrantWritePermissionOnAll = true;
        }

        /// <summary>
        /// Used to revoke temporary write permission on everything
        /// </summary>
        public void RevokeTemporaryWritePermissionOnEverything()
        {
            this.TempGrantWritePermissionOnAll = false;
        }

        /// <summary>
        /// Checks if the permission on write is granted for the obj specified.
        /// </summary>
        /// <param name="obj"></param>
        protected bool IsPermissionOnWriteGranted(LowLevelObject obj)
        {
            if (!this.IsUserLoggedIn)
            {
                return false;
            }

            // With the temporary grant, even a read-only special user passes this level check.
            if (this.TempGrantWritePermissionOnAll)
            {
                return true;
            }

            if (this.CurrentUserInfo is UserInfo)
            {
                // The comparison is inclusive: a user of level 3 can write an object whose write
                // level is 3.
                return ((UserInfo)this.CurrentUserInfo).Level >= obj.PermissionLevelOnWrite;
            }

            // A plain SpecialUserInfo never gets write permission.
            return this.CurrentUserInfo is SpecialUserRWInfo && ((SpecialUserRWInfo)this.CurrentUserInfo).Level >= obj.PermissionLevelOnWrite;
        }

        /// <summary>
        /// Checks if the current user logged in can see and write the low level object in input.
        /// </summary>
        /// <param name="obj">The low level object.</param>
        /// <returns></returns>
        public bool IsFullPermissionOnObjectGranted(LowLevelObject obj)
        {
            // With no user logged in this returns false before the hidden lists are consulted.
            if (!this.IsUserLoggedIn)
            {
                return false;
            }

            // In questo caso un object, in quel blocco e quel tab è totalmente nascosto
            if (this.HiddenElements.Ids.Contains(obj.ID))
            {
                // Hidden elements are checked before any permission, so they win over the
                // temporary read and write grants and over any user level.
                return false;
            }

            foreach (SecurityBlockInfo bInfo in HiddenElements.Blocks)
            {
                // A hidden block with no tabs hides all of its objects. When tabs are listed, only
                // those tabs of that block are hidden.
                if (bInfo.Tabs.Count == 0)
                {
                    if (bInfo.BlockName == obj.Block)
                    {
                        return false;
                    }
                }
                else
                {
                    foreach (SecurityTabInfo tInfo in bInfo.Tabs)
                    {
                        // A tab name hides objects only within its own block; a tab with the same
                        // name in another block stays visible.
                        if (bInfo.BlockName == obj.Block && obj.Tab == tInfo.Name)
                        {
                            return false;
                        }
                    }
                }
            }

            if (this.CurrentUserInfo is UserInfo || this.CurrentUserInfo is SpecialUserRWInfo)
            {
                return this.IsPermissionOnReadGranted(obj) && this.IsPermissionOnWriteGranted(obj);
            }
            // This runs after the UserInfo and SpecialUserRWInfo test, so only users of neither
            // type reach it.
            if (this.CurrentUserInfo is SpecialUserInfo)
            {
                // Read-only special users need only read permission to count as fully permitted.
                return this.IsPermissionOnReadGranted(obj);
            }
            // Any other IUserInfo implementation is never fully permitted.
            return false;
        }

        /// <summary>
        /// Checks if the current user logged in can see and write the low level object in input.
        /// </summary>
        /// <param name="id">The id of the low level object.</param>
        /// <returns></returns>
        public bool IsFullPermissionOnObjectGranted(int id)
        {
            LowLevelObject obj = this.Actuator.GetLowLevelObject(id);

            return this.IsFullPermissionOnObjectGranted(obj);
        }

        /// <summary>
        /// Check if the current user logged in can send the command with the id passed.
        /// </summary>
        /// <param name="id">The id of the command.</param>
        /// <returns></returns>
        public bool CanSendCommand(int id)
        {
            LowLevelObject obj = this.Actuator.GetLowLevelObject(id);

            return this.CanSendCommand(obj);
        }

        /// <summary>
        /// Check if the current user logged in can send the command.
        /// </summary>
        /// <param name="obj">The command.</param>
        /// <returns></returns>
        public bool CanSendCommand(LowLevelObject obj)
        {
            if (!this.IsUserLoggedIn)
            {
                return false;
            }

            // Only objects flagged as commands can be sent, and sending needs write level, not
            // read level.
            if (obj.IsCommand && this.IsPermissionOnWriteGranted(obj))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parse the raw data representing a list of blocks (and tabs) defined as hidden in the sap (it might be null).
        /// </summary>
        /// <param name="rawNonVisibleBlocks">DataTable</param>
        /// <returns></returns>
        public static IList<BlockInfo> ParseHiddenBlocks_(DataTable rawNonVisibleBlocks)
        {
            IList<BlockInfo> result = new List<BlockInfo>();

            // Null or empty input yields an empty list, never null.
            if (rawNonVisibleBlocks == null || rawNonVisibleBlocks.Rows.Count == 0)
            {
                // A new empty list is returned, so callers never receive null.
                return new List<BlockInfo>();
            }

            // A cell that splits into no parts, for example one holding only slashes such as "//",
            // falls through both branches and adds nothing.
            rawNonVisibleBlocks.AsEnumerable().ToList().ForEach(rowElement =>
            {
                // Only the first column is read; entries are "Block" or "Block/Tab", and path
                // parts after the second are ignored.
                string[] slashElements = rowElement.ItemArray[0].ToString().Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                // Se non ho /, il blocco va nascosto nella sua interezza
                if (slashElements.Count() == 1)
                {
                    // Adding the same block twice creates no duplicate; a tab entry seen later is
                    // still added to a block already listed as whole, which turns it into a
                    // tab-only entry.
                    if (result.Where(b => b.Name == slashElements[0].Trim()).Count() == 0)
                    {
                        // Names are trimmed before they are compared, so " Motor " and "Motor"
                        // count as the same block.
                        result.Add(BlockInfo.Create(slashElements[0].Trim()));
                    }
                }
                else if (slashElements.Count() > 1)
                {
                    // Il blocco esiste?
                    BlockInfo block = result.Where(b => b.Name == slashElements[0].Trim()).FirstOrDefault();

                    if (block == null)
                    {
                        block = BlockInfo.Create(slashElements[0].Trim());

                        result.Add(block);
                    }

                    // Rows "Motor/Setup" and "Motor/Alarms" yield one block Motor with two tabs,
                    // and a repeated row adds no second tab.
                    if (block.Tabs.Where(t => t.Name == slashElements[1].Trim()).Count() == 0)
                    {
                        block.Tabs.Add(TabInfo.Create(slashElements[1].Trim()));
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Parse the raw data representing a list of ids, blocks and tabs defined as hidden in the sap (it might be null).
        /// </summary>
        /// <param name="rawNonVisibleBlocks">DataTable</param>
        /// <returns></returns>
        public static SecurityElementsInfo ParseHiddenBlocks(DataTable rawNonVisibleBlocks)
        {
            SecurityElementsInfo result = new SecurityElementsInfo();

            // Null or empty input returns the new, empty result rather than null.
            if (rawNonVisibleBlocks == null || rawNonVisibleBlocks.Rows.Count == 0)
            {
                return result;
            }

            // The "ID:" prefix test is case-sensitive and nothing is trimmed first, so "id:5" or "
            // ID:5" goes to the block branch and becomes a block name.
            rawNonVisibleBlocks.AsEnumerable().ToList().ForEach(rowElement =>
            {
                // Se hanno un ID, gli ID devono restare nascosti sempre
                if (rowElement.ItemArray[0].ToString().StartsWith("ID:"))
                {
                    // array {"0", "ID:94", "94", ""}
                    int? id = null;
                    int? to = null;
                    // Accepts "ID:n" or "ID:n-m", for example "ID:94" hides 94 and "ID:10-12"
                    // hides 10, 11 and 12; "ID:-5" is read as the single ID -5.
                    Regex regex = new Regex(@"^ID:(?<primo>-?\d+)(-?(?<secondo>-?\d+))?$", RegexOptions.Compiled);

                    // The text is matched as it stands, so a trailing space makes the match fail
                    // and the row adds nothing.
                    string element = rowElement.ItemArray[0].ToString();

                    GroupCollection matches = regex.Match(element).Groups;

                    // Both groups report Success false when the whole pattern fails, so a
                    // non-matching row leaves id and to null.
                    if (matches["primo"].Success)
                    {
                        // The regex matches digits only, so TryParse fails only when the value
                        // overflows int.
                        if (!int.TryParse(matches["primo"].Value, out int idTmp))
                        {
                            // The pattern allows only digits after an optional minus sign, so only
                            // a value outside the int range can fail here; the whole load then
                            // aborts with an exception.
                            throw new ArgumentException("Invalid hidden ids format");
                        }
                        id = idTmp;
                    }

                    // This group can succeed only when the whole pattern matched, which means
                    // primo matched as well.
                    if (matches["secondo"].Success)
                    {
                        if (!int.TryParse(matches["secondo"].Value, out int toTmp))
                        {
                            throw new ArgumentException("Invalid hidden ids format");
                        }
                        to = toTmp;
                    }

                    // Text that starts with "ID:" but does not match the pattern adds nothing and
                    // is not treated as a block.
                    if (id.HasValue && !to.HasValue)
                    {
                        // A single id such as "ID:94" is added on its own, with no range.
                        result.AddId(id.Value);
                    }
                    else if (id.HasValue && to.HasValue)
                    {
                        // A reversed range such as "ID:12-10" throws from AddIdsRange.
                        result.AddIdsRange(id.Value, to.Value);
                    }
                }
                else
                {
                    string[] slashElements = rowElement.ItemArray[0].ToString().Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    // Se non ho /, il blocco va nascosto nella sua interezza
                    if (slashElements.Count() == 1)
                    {
                        // Same block and tab grammar as ParseHiddenBlocks_, but it fills the
                        // SecurityBlockInfo types used by IsFullPermissionOnObjectGranted.
                        if (result.Blocks.Where(b => b.BlockName == slashElements[0].Trim()).Count() == 0)
                        {
                            // A whole-block row adds the block at most once; a later tab row for
                            // the same block adds tabs to that existing entry.
                            result.Blocks.Add(new SecurityBlockInfo() { BlockName = slashElements[0].Trim() });
                        }
                    }
                    else if (slashElements.Count() > 1)
                    {
                        // Il blocco esiste?
                        SecurityBlockInfo block = result.Blocks.Where(b => b.BlockName == slashElements[0].Trim()).FirstOrDefault();

                        if (block == null)
                        {
                            block = new SecurityBlockInfo() { BlockName = slashElements[0].Trim() };
                            // The block is added to the result before its first tab, so later rows
                            // for the same block find it.
                            result.Blocks.Add(block);
                        }

                        if (block.Tabs.Where(t => t.Name == slashElements[1].Trim()).Count() == 0)
                        {
                            block.Tabs.Add(new SecurityTabInfo() { Name = slashElements[1].Trim() });
                        }
                    }
                }
            });

            return result;
        }

    }
}
