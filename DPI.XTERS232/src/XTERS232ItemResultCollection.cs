using System.Collections.Generic;

namespace SOLRELIO.XTERS232
{
    public class XTERS232ItemResultCollection : List<XTERS232ItemResult>
    {
        /// <summary>
        /// Index of the first item whose definition has the given name (case-sensitive), -1 if none.
        /// </summary>
        public int IndexOf(string name)
        {
            // Items with a null Tag are skipped, and a null name matches a null Name.
            return FindIndex(item => item.Tag != null && item.Tag.Name == name);
        }
    }
}
