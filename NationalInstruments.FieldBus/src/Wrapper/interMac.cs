using System;

namespace NationalInstruments.FieldBus.Wrapper
{
    /// <summary>
    /// Builds the object-name strings the NI-FBUS calls accept in place of a symbolic name:
    /// "#n" names an object by ordinal (in a VFD: its OD index; in a block: its relative
    /// parameter number), "@n" by absolute OD index, "name.n" the n-th element (subindex) of a
    /// parameter and "TAG.@n" an OD index inside the block with that tag.
    /// </summary>
    internal sealed class interMac
    {
        /// <summary>
        /// Private constructor: only the static builders are used.
        /// </summary>
        private interMac()
        {
        }

        public static string NIFB_ORDINAL(int ordinal)
        {
            return "#" + ordinal.ToString();
        }

        public static string NIFB_INDEX(int index)
        {
            return "@" + index.ToString();
        }

        public static string NIFB_NAME_SUBINDEX(string name, int subIndex)
        {
            // Example: NIFB_NAME_SUBINDEX("OUT", 2) gives "OUT.2".
            return name + "." + subIndex.ToString();
        }

        public static string NIFB_BLOCK_INDEX(string blockTag, int index)
        {
            // Example: NIFB_BLOCK_INDEX("AI1", 5) gives "AI1.@5".
            return blockTag + "." + NIFB_INDEX(index);
        }
    }
}
