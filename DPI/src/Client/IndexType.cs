namespace SOLRELIO.Client
{
    /// <summary>
    /// Indicates index type
    /// </summary>
    public enum IndexType
    {
        /// <summary>
        /// Indicates no value
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicates the linear type of index.
        /// </summary>
        Linear,
        /// <summary>
        /// Indicates the matrix type of index.
        /// </summary>
        Matrix
    }
}       
