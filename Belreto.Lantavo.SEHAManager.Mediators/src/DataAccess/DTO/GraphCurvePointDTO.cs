namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A point of a curve.
    /// </summary>
    public class GraphCurvePointDTO
    {
        public int Id { get; set; }

        /// <summary>
        /// X and Y can each be null on their own.
        /// </summary>
        public double? X { get; set; }

        public double? Y { get; set; }
    }
}
