namespace SOLRELIO.HART
{
    /// <summary>
    /// A HART item value kept by a polling data source: its name and the last value read.
    /// </summary>
    public class HartParameter
    {
        public string Name { get; set; }

        /// <summary>
        /// Held as object; callers cast it to the item's own type.
        /// </summary>
        public object Data { get; set; }
    }
}
