using SOLRELIO.XTERS232;

namespace PRINENOR.XTERS232
{
    /// <summary>
    /// The product's XTE RS232 data source (the data source type named in the device registry);
    /// the map export task works on it.
    /// </summary>
    public class VAXTERS232DataSource : XTERS232DataSource
    {
    }
}
