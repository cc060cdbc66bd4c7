/*
 * Holds plain data for graph curves. GraphCurvesContainerData groups a text field, a DataTable and
 * a list of GraphCurve items, and its constructor makes all three non-null.
 * GraphCurvesContainerHeader carries an ID, which only Create can set, and a string dictionary of
 * details.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    public class GraphCurvesContainerData
    {
        public GraphCurvesContainerData()
        {
            StringData = "";
            Curves = new List<GraphCurve>();
            TableData = new DataTable();
        }

        public string StringData { get; set; }
        public DataTable TableData { get; set; }
        public List<GraphCurve> Curves { get; set; }
    }

    public class GraphCurvesContainerHeader
    {

        private GraphCurvesContainerHeader()
        {
            Items = new Dictionary<string, string>();
        }

        public static GraphCurvesContainerHeader Create(int id)
        {
            return new GraphCurvesContainerHeader() { ID = id };
        }

        public int ID { get; private set; }
        public Dictionary<string, string> Items { get; set; }

        /// <summary>
        /// Works as an upsert: an existing key gets its value replaced, so Add never throws for a
        /// duplicate key, while a null key still throws from the dictionary.
        /// </summary>
        public void AddDetail(string key, string value)
        {
            if (this.Items.ContainsKey(key))
            {
                this.Items[key] = value;
            }
            else
            {
                this.Items.Add(key, value);
            }
        }
    }
}
