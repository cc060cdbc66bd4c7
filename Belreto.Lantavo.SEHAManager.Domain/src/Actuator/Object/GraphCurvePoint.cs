/*
 * A single curve point: an integer `Id` plus X and Y values that can be null.
 * `GRAPH.ParseGraphCurves` fills these from the row's first cell, the row's second cell and one
 * column per curve.
 */
using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    public class GraphCurvePoint
    {

        #region Ctor
        private GraphCurvePoint() { }

        public static GraphCurvePoint Create(int id, double? x, double? y)
        {
            var obj = new GraphCurvePoint();
            obj.Id = id;
            obj.X = x;
            obj.Y = y;
            return obj;
        }
        #endregion

        #region Property
        public int Id { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        #endregion
    }
}
