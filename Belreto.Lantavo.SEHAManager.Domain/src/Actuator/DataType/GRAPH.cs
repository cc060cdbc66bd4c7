using System;
using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
using Belreto.Lantavo.SEHAManager.Domain.Extensions;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType
{
    /// <summary>
    /// A graph value is a tab- and newline-separated text. Its first row names the columns and each
    /// following row describes one curves container.
    /// </summary>
    public class GRAPH : VISIBLE_STRING
    {
        #region Ctor
        public GRAPH(LowLevelObject lowLevelObject, string name, string displayFormat,
           string unformattedMinValue, string unformattedMaxValue, object defaultValue)
            : base(lowLevelObject, name, displayFormat, unformattedMinValue, unformattedMaxValue, defaultValue)
        {
        }
        #endregion

        #region Method
        public override StandardType ObjectType
        {
            get { return StandardType.GRAPH; }
        }

        public override bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList)
        {
            // Always true. The graph text is not checked here, and malformed rows only surface
            // when parsed, where they are skipped without any error entry.
            return true;
        }


        /// <summary>
        /// Calculate the graph object header
        /// </summary>
        /// <remarks>
        /// The string value of the graph is parsed and the headers of the serialized containers are built
        /// </remarks>
        public GraphObject CalculateGraphHeader()
        {           
            return ParseGraph(this.Value.ToString());
        }


        private GraphObject ParseGraph(string objectString)
        {
            var graph = new GraphObject();
            //Get an array where are contained the rows of the graph object
            var rows = objectString.Split('\n');
            //Parse the rows of the graph to get the header object
            var rowNumber = 0;
            string[] headerRowElements = null;
            // Only the first row sets headerRowElements. A data row with more cells than there are
            // header names throws inside the try, and that row is dropped.
            rows.ToList().ForEach(row =>
            {
                // rowNumber counts every line, blank ones included, so only the very first line is
                // taken as the header.
                rowNumber++;
                try
                {
                    // If the first line is blank, headerRowElements stays empty, and every data
                    // row with two or more cells throws and is dropped.
                    if (rowNumber == 1)
                    {
                        // Rows are split on '\n' only, so with "\r\n" endings the last header name
                        // keeps a trailing '\r'.
                        headerRowElements = row.Split('\t').Where(c => c != String.Empty).ToArray();
                        headerRowElements.ToList().ForEach(e => graph.ColumnHeader.Add(e));
                    }
                    else
                    {
                        // Empty cells are removed, so two tabs in a row do not shift the columns.
                        // The first remaining cell must be an integer container ID, otherwise the
                        // row is skipped.
                        var rowCells= row.Split('\t').Where(c => c != String.Empty).ToArray();
                        // A blank line has no cells left and is skipped without an exception.
                        if (rowCells.Count() >= 1)
                        {
                            // Convert.ToInt32 rejects text such as "1.5" or "ID", so comment and
                            // heading rows are skipped here.
                            var curveContainerHeader = GraphCurvesContainerHeader.Create(Convert.ToInt32(rowCells[0]));
                            for (int i = 1; i < rowCells.GetLength(0); i++)
                            {
                                // Cell i is paired with header name i. Header cell 0 names the ID
                                // column and is never used as a key.
                                curveContainerHeader.AddDetail(headerRowElements[i], rowCells[i]);
                            }
                            // The container is added only after every detail succeeds, so a row
                            // that throws part way adds nothing.
                            graph.GraphCurvesContainerHeaders.Add(curveContainerHeader);
                        }                      
                    }                 
                }
                catch
                {
                    //If the row can not be parsed I don't care! can be a comment
                }                
            });

            // TableData is built from the whole string, so rows skipped above still appear in it.
            graph.TableData = objectString.ConvertObjectStringToDataTable();

            graph.ObjectID = LowLevelObject.ID;

            return graph;
        }


        /// <summary>
        /// Calculate the graph curves object
        /// </summary>
        /// <remarks>
        /// A call is made to the low-level object of the graph to which it is requested information about any serialized containers
        /// Before we parse the transmitted object, we get the curves corresponding to the container whose index 
        /// was passed in the input parameter
        /// The returned string is parsed and the curves are built
        /// </remarks>
        public GraphCurvesContainerData ReadCurvesContainerData(int index)
        {
            // When online, the container bytes are fetched from the device first. When offline,
            // whatever additional bytes are already cached are parsed.
            if (Actuator.CurrentActuator.OnLine == true)
            {
                //Acquiring curvesContainerInformation               
                Actuator.CurrentActuator.ActuatorProtocol.ReadObjectAdditionalBytes(LowLevelObject, ReadWriteObjectOptions.i, ReadWriteObjectOptions.I, index);
            }
            
            // Whether online or not, the result is built from whatever GetAdditionalBytes returns
            // for this index.
            return CreateCurvesContainerData(index);
        }

        public GraphCurvesContainerData CreateCurvesContainerData(int index)
        {
            var graph = new GraphCurvesContainerData();
            // If there are no bytes at this index, an empty container is returned with no curves.
            if (LowLevelObject.GetAdditionalBytes(index, out byte[] additionalBytes))
            {
                var additionalBytesAsString = VISIBLE_STRING.BytesToString(additionalBytes);

                graph.StringData = additionalBytesAsString;
                graph.TableData = additionalBytesAsString.ConvertObjectStringToDataTable();

                // ParseGraphCurves is not guarded here, so an exception from a malformed header
                // reaches the caller.
                graph.Curves = ParseGraphCurves(additionalBytesAsString);
            }           
            return graph;
        }
        /// <summary>
        /// The first four rows are a header, one column per curve from the third column on, with
        /// column 1 holding the X axis value. Row 0 gives labels, row 1 units, row 2 minimums and
        /// row 3 maximums. Example: "\tTime\tP1\tP2" gives two curves, both with X label "Time".
        /// </summary>
        public List<GraphCurve> ParseGraphCurves(string curvesDetailString)
        {
            var result = new List<GraphCurve>();
            // A trailing newline yields a final empty row. It splits to one cell and adds no
            // points.
            var rows = curvesDetailString.Split('\n');
            // At least five rows are needed, so there is at least one data row. Otherwise the
            // result is empty.
            if (rows.GetLength(0) > 4)
            {
                //Parsing x_labels
                var x_labels = rows[0].Split('\t');
                var y_labels = rows[1].Split('\t');
                var x_minMax = rows[2].Split('\t');
                var y_minMax = rows[3].Split('\t');
                // Row 0 decides how many curves exist. With fewer than three cells there are none,
                // and the data rows add nothing.
                if (x_labels.GetLength(0) > 2)
                {
                    for (int i = 2; i < x_labels.GetLength(0); i++)
                    {
                        result.Add(GraphCurve.Create(x_labels[1].CleanCurveString(),
                                                        x_labels[i].CleanCurveString()));
                    }
                    if (y_labels.GetLength(0) > 2)
                    {
                        //Parsing y_labels
                        for (int i = 2; i < y_labels.GetLength(0); i++)
                        {
                            // Curves come only from row 0. A later header row with more columns
                            // than row 0 indexes past the end of result and throws.
                            result[i - 2].X_UM = y_labels[1].CleanCurveString();
                            result[i - 2].Y_UM = y_labels[i].CleanCurveString(); ;
                        }
                    }
                    if (x_minMax.GetLength(0) > 2)
                    {   //Parsing x_minMax
                        for (int i = 2; i < x_minMax.GetLength(0); i++)
                        {
                            // Cell 1 is the shared X minimum and cell i the Y minimum of curve i -
                            // 2. A null parse result becomes 0.
                            result[i - 2].X_Min = x_minMax[1].CleanCurveString().CurveStringToDouble().GetValueOrDefault();
                            result[i - 2].Y_Min = x_minMax[i].CleanCurveString().CurveStringToDouble().GetValueOrDefault(); ;
                        }
                    }
                    if (y_minMax.GetLength(0) > 2)
                    {
                        //Parsing y_minMax
                        for (int i = 2; i < y_minMax.GetLength(0); i++)
                        {
                            // The maximums row uses the same layout as the minimums row, and a
                            // null result again becomes 0.
                            result[i - 2].X_Max = y_minMax[1].CleanCurveString().CurveStringToDouble().GetValueOrDefault();
                            result[i - 2].Y_Max = y_minMax[i].CleanCurveString().CurveStringToDouble().GetValueOrDefault(); ;
                        }
                    }
                    //Data
                    for (int i = 4; i < rows.GetLength(0); i++)
                    {
                        // Data cells are not filtered for empties. Cell 0 is the point Id, cell 1
                        // is X, and cell j+2 is the Y of curve j. A row too short for a curve
                        // gives that curve Y = 0 rather than null.
                        var values = rows[i].Split('\t');
                        //If the count is grather than 2, it means that it has been written as first element a value; 
                        //in this case it's the curve number, it's not a curve value 
                        if (values.GetLength(0) > 2)
                        {
                            // Each data row adds one point to every curve, so all curves end up
                            // with the same number of points.
                            for (int j = 0; j < result.Count; j++)
                            {
                                var point=GraphCurvePoint.Create(values[0].CurveStringToInt32(),
                                                                values[1].CurveStringToDouble(),
                                                                 values.GetLength(0) >= 1 + j + 2 ? values[j + 2].CurveStringToDouble() : (double?)0
                                                                );
                                result[j].AddPoint(point);
                            }
                        }
                    }
                }              
            }
            // Curves whose every Y is null are dropped, just as Manage0PointsCurve does for a
            // single curve. Curves with no points are kept.
            var CurvesWith0points = new List<GraphCurve>();            
            foreach (var curve in result)
            {
                if (curve.Points.Count() > 0)
                {
                    if (curve.Points.Where(p => p.Y == null).Count() == curve.Points.Count())
                    {
                        CurvesWith0points.Add(curve);
                    }
                }
            }
            // Removal happens after the loop because removing from result inside the foreach would
            // throw InvalidOperationException.
            CurvesWith0points.ForEach(x => result.Remove(x));
            return result;
        }
        #endregion
    }
}
