namespace SOLRELIO.HART
{
    public enum LocationType
    {
        /// <summary>
        /// The alias members share these values, so they compare equal and Enum.ToString can return
        /// either name.
        /// </summary>
        Coil,
        InputBit,
        InputRegister,
        HoldingRegister,
        /// <summary>
        /// Other names of input bits and coils, as the product layer calls them.
        /// </summary>
        DiscreteInput = InputBit,
        CoilStatus = Coil,
    }
}
