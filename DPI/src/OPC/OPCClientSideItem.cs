namespace SOLRELIO
{
    /// <summary>
    /// One item of an OPC client group: the item name, the device description item it reads or
    /// writes, the value and the server's result for it.
    /// </summary>
    public class OPCClientSideItem
    {
        /// <summary>
        /// Value and ResultID stay unset until the item is first added to a server group, read or
        /// written.
        /// </summary>
        public OPCClientSideItem(string name, string itemName)
        {
            Name = name;
            ItemName = itemName;
        }

        /// <summary>
        /// Name of the item in the group (the parameter name).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Name of the item on the OPC server.
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Value read, or value to write.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Result of the last read or write of the item.
        /// </summary>
        public Opc.ResultID ResultID { get; set; }
    }
}
