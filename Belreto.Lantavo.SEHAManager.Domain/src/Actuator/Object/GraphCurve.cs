/*
 * Holds one curve: axis labels, units, ranges and a list of points. New instances come only from
 * the `Create` factories. `AddPoint` keeps three parallel lists in step, so index i in `XSeries`,
 * `YSeries` and `Points` always refers to the same point. `Manage0PointsCurve` empties all three
 * together when every point lacks a Y value. `GRAPH.ParseGraphCurves` makes the same all-null-Y
 * test but removes such curves instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    public class GraphCurve
    {

        #region Ctor
        /// <summary>
        /// Strings start as "" and ranges as 0, so a curve built by the two-argument `Create` has
        /// no null labels or units.
        /// </summary>
        private GraphCurve()
        {
            _XSeries = new List<double?>();
            _YSeries = new List<double?>();
            _Points = new List<GraphCurvePoint>();

            X_Label = "";
            Y_Label = "";

            X_UM = "";
            Y_UM = "";
            X_Max = 0;
            X_Min = 0;
            Y_Max = 0;
            Y_Min = 0;
        }

        public static GraphCurve Create(string x_Label, string y_Label)
        {
            var obj = new GraphCurve();
            obj.X_Label = x_Label;
            obj.Y_Label = y_Label;
            return obj;
        }

        /// <summary>
        /// Note the parameter order: each maximum comes before its minimum. Positional callers must
        /// pass `x_Max` before `x_Min` and `y_Max` before `y_Min`.
        /// </summary>
        public static GraphCurve Create(string x_Label, string y_Label, string x_UM, string y_UM, double x_Max, double x_Min, double y_Max, double y_Min)
        {
            var obj = new GraphCurve();
            obj.X_Label = x_Label;
            obj.Y_Label = y_Label;
            obj.X_UM = x_UM;
            obj.Y_UM = y_UM;
            obj.X_Max = x_Max;
            obj.X_Min = x_Min;
            obj.Y_Max = y_Max;
            obj.Y_Min = y_Min;
            return obj;
        }
        #endregion

        #region Property

        public string X_Label { get; set; }
        public string Y_Label { get; set; }

        public string X_UM { get; set; }
        public string Y_UM { get; set; }

        public double X_Max { get; set; }
        public double X_Min { get; set; }

        public double Y_Max { get; set; }
        public double Y_Min { get; set; }
        #endregion

        protected List<double?> _XSeries { get; set; }
        /// <summary>
        /// Read-only views over the backing lists; points are added only through `AddPoint`.
        /// </summary>
        public IEnumerable<double?> XSeries
        {
            get { return this._XSeries.AsEnumerable(); }
        }
        protected List<double?> _YSeries { get; set; }
        public IEnumerable<double?> YSeries
        {
            get { return this._YSeries.AsEnumerable(); }
        }       

        protected List<GraphCurvePoint> _Points { get; set; }
        public IEnumerable<GraphCurvePoint> Points
        {
            get {return this._Points.AsEnumerable(); }
        }

        /// <summary>
        /// Rejects null, then appends X, Y and the point itself, keeping the three lists the same
        /// length.
        /// </summary>
        public void AddPoint(GraphCurvePoint point)
        {
            if (point == null)
            {
                throw new ArgumentNullException("point");
            }
            this._XSeries.Add(point.X);
            this._YSeries.Add(point.Y);
            this._Points.Add(point);
        }

        /// <summary>
        /// A curve with no points is left alone. A curve whose Y values are all null is cleared
        /// completely; one non-null Y keeps every point.
        /// </summary>
        public void Manage0PointsCurve()
        {
            if (this.Points.Count() > 0)
            {
                if (this.Points.Where(p => p.Y == null).Count() == this.Points.Count())
                {
                    this._YSeries.Clear();
                    this._XSeries.Clear();
                    this._Points.Clear();
                }
            }
        }
    }
}
