/*
 * Represents a user whose read access is limited to named blocks and, within them, named tabs.
 * These are parsed from a semicolon-separated string when the user is created. Create stores the
 * raw string and builds the BlockInfo list from it, and CanReadAll is true when that list ends up
 * empty. Index is fixed at 0 and IsSpecial at true.
 */
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belreto.Lantavo.SEHAManager.Domain.Security
{
    /// <summary>
    /// User with "Special" privilges: User can have custom read permission only on a part of Blocks on the actuator
    /// </summary>
    public class SpecialUserInfo : IUserInfo
    {
        #region Fields

        private IList<BlockInfo> customBlocksReadPermission;

        #endregion

        #region CTOR

        private SpecialUserInfo()
        {
            customBlocksReadPermission = new List<BlockInfo>();
        }

        #endregion

        #region Static Factory methods

        /// <summary>
        /// Password stays null with this overload. Both overloads parse rawBlockTab at creation, so
        /// CustomBlocksReadPermission never re-parses it.
        /// </summary>
        public static SpecialUserInfo Create(string userID, string rawBlockTab)
        {
            return new SpecialUserInfo
            {
                UserId = userID,
                RawBlocksTabs = rawBlockTab,
                customBlocksReadPermission = ParseRawBlocksTabsString(rawBlockTab)
            };
        }

        public static SpecialUserInfo Create(string userID, string password, string rawBlockTab)
        {
            return new SpecialUserInfo
            {
                UserId = userID,
                Password = password,
                RawBlocksTabs = rawBlockTab,
                customBlocksReadPermission = ParseRawBlocksTabsString(rawBlockTab)
            };
        }

        #endregion

        #region Interfaces items

        public int Index
        {
            get { return 0; }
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

        public string Password
        {
            get;
            private set;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Raw value of the "BlocksTabs" field on topaz DB doesn't consider user level.
        /// 
        /// For block names and tab names is used a case INSENSITIVE comparison!
        /// </summary>
        public string RawBlocksTabs
        {
            get;
            private set;
        }

        public IEnumerable<BlockInfo> CustomBlocksReadPermission
        {
            get { return customBlocksReadPermission; }
        }

        public bool CanReadAll
        {
            // An empty list makes this true; that happens with a null or empty raw string, or one
            // with only separators such as ";;".
            get { return customBlocksReadPermission.Count == 0; }
        }

        #endregion

        #region Private Methods

        private static IList<BlockInfo> ParseRawBlocksTabsString(string rawsBlocksTab)
        {
            IList<BlockInfo> result = new List<BlockInfo>();

            if (String.IsNullOrEmpty(rawsBlocksTab))
            {
                return result;
            }

            // Example: " A;B/T1;B/T2;B " gives block A with no tabs and block B with tabs T1 and
            // T2. Entries are split on ';' and then on '/', and names are trimmed before they are
            // compared or stored.
            rawsBlocksTab.Trim().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(commaElement =>
            {
                string[] slashElements = commaElement.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                // Only the first two slash parts count, so "B/T1/X" adds tab T1 to B and ignores
                // X.
                if (slashElements.Count() == 1) // Exists only "BLOCK NAME"
                {
                    // A block-only entry whose name is already present is skipped, so it does not
                    // clear tabs added by an earlier "B/T" entry.
                    if (result.Where(b => b.Name == slashElements[0].Trim()).Count() == 0)
                    {
                        result.Add(BlockInfo.Create(slashElements[0].Trim()));
                    }
                }
                else if (slashElements.Count() > 1) // Exists "BLOCK_NAME/TAB_NAME"
                {
                    var blockInfo = result.Where(b => b.Name == slashElements[0].Trim()).FirstOrDefault();
                    if (blockInfo == null)
                    {
                        blockInfo = BlockInfo.Create(slashElements[0].Trim());
                        result.Add(blockInfo);
                    }

                    // A tab name repeated under one block is added once. Tabs are kept per block,
                    // so the same tab under two blocks is stored twice.
                    if (blockInfo.Tabs.Where(t => t.Name == slashElements[1].Trim()).Count() == 0)
                    {
                        blockInfo.Tabs.Add(TabInfo.Create(slashElements[1].Trim()));
                    }
                }

            });

            return result;
        }

        #endregion

    }
}
