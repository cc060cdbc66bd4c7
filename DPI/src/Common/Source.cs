namespace SOLRELIO.Common
{
    /// <summary> Source of the row's value. </summary>
    public enum Source
    {
        /// <summary> The value is obtained from the device and is not cached.</summary>
        Device = 0,

        /// <summary> The value is obtained from the cache.</summary>
        Cache = 1,
    }
}
