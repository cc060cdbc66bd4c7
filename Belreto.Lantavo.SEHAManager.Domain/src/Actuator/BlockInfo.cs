namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class represents Block Information
    /// </summary>
    public class BlockInfo
    {
        /// <summary>
        /// Starts with an empty tab list, so FlagCanWrite works on a block created by name only.
        /// </summary>
        private BlockInfo()
        {
            Name = string.Empty;
            Tabs = new List<TabInfo>();
        }

        /// <summary>
        /// Class factory via name
        /// </summary>
        /// <param name="name">Block name</param>
        /// <returns>New BlockInfo object</returns>
        public static BlockInfo Create(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return new BlockInfo() { Name = name };
        }

        /// <summary>
        /// Class factory via name and tabs collection
        /// </summary>
        /// <param name="name">Block name</param>
        /// <param name="tabs">Block tab information collection</param>
        /// <returns>New BlockInfo Object</returns>
        public static BlockInfo Create(string name, List<TabInfo> tabs)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The caller's list is stored as is, not copied.
            if (tabs == null)
            {
                throw new ArgumentNullException("tabs");
            }

            return new BlockInfo() { Name = name, Tabs = tabs };
        }

        /// <summary>
        /// Block name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Block tabs collection
        /// </summary>
        public List<TabInfo> Tabs { get; set; }

        /// <summary>
        /// Is the Block hidden?
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Is the Block Writeable?
        /// </summary>
        public bool FlagCanWrite
        {
            // True when at least one visible tab is writable; the return inside the lambda only
            // leaves that tab's check, the loop goes on.
            get
            {
                bool result = false;
                this.Tabs.ForEach(t => { if (t.FlagCanWrite && !t.Hidden) { result = true; return; } });
                return result;
            }
        }
    }
}
