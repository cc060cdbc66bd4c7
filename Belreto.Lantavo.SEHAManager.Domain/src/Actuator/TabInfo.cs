namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class represents Tab Information
    /// </summary>
    public class TabInfo
    {
        /// <summary>
        /// Starts with an empty object list so FlagCanWrite works on a tab created by name only.
        /// </summary>
        private TabInfo()
        {
            Name = string.Empty;
            Objects = new List<ObjectInfo>();
        }

        /// <summary>
        /// Class factory
        /// </summary>
        /// <param name="name">Tab name</param>
        /// <returns>New TabInfo Object</returns>
        public static TabInfo Create(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return new TabInfo() { Name = name };
        }

        /// <summary>
        /// Class factory
        /// </summary>
        /// <param name="name">Tab name</param>
        /// <param name="objects">Object Information collection</param>
        /// <returns>New TabInfo Object</returns>
        public static TabInfo Create(string name, List<ObjectInfo> objects)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The caller's list is stored as is; BlockParent is never set by either factory.
            if (objects == null)
            {
                throw new ArgumentNullException("objects");
            }

            return new TabInfo() { Name = name, Objects = objects };
        }

        /// <summary>
        /// Parent block
        /// </summary>
        public BlockInfo BlockParent { get; set; }

        /// <summary>
        /// Tab Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tab Objects collection
        /// </summary>
        public List<ObjectInfo> Objects { get; set; }

        /// <summary>
        /// Is this tab hidden?
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Is this Tab writeable?
        /// </summary>
        public bool FlagCanWrite
        {
            // True when at least one visible object is writable; the lambda's return does not stop
            // the loop.
            get
            {
                bool result = false;
                this.Objects.ForEach(o => { if (o.FlagCanWrite && !o.Hidden) { result = true; return; } });
                return result;
            }
        }
    }
}
