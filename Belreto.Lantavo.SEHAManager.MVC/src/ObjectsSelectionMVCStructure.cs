using System;
using System.Collections.Generic;
using System.Linq;

namespace Belreto.Lantavo.SEHAManager.MVC
{
    public class ObjectsSelectionMVCStructure
    {
        public ObjectsSelectionMVCStructure()
        {
            this.StandardData = new Dictionary<string, object>();
            this.CurvesData = new Dictionary<string, object>();
            this.ElementsCount = 0;
            this.ReferencedObjectIDs = new Dictionary<string, object>();
        }

        public ObjectsSelectionMVCStructure(Dictionary<string, object> standardData, Dictionary<string, object> curvesData)
        {
            if (standardData == null) throw new ArgumentNullException("standardData");
            if (curvesData == null) throw new ArgumentNullException("curvesData");

            this.StandardData = standardData;
            this.CurvesData = curvesData;

            // Count and referenced IDs are computed once here; replacing the dictionary contents
            // later does not update them.
            this.ElementsCount = CalculateElementsCount();

            ReferencedObjectIDs = CalculateReferencedObjectIDList();
        }

        public Dictionary<string, object> StandardData
        {
            get;
            private set;
        }

        public Dictionary<string, object> CurvesData
        {
            get;
            private set;
        }

        public int ElementsCount
        {
            get;
            private set;
        }

        public Dictionary<string, object> ReferencedObjectIDs
        {
            get;
            set;
        }
        
        public bool Offline
        {
            get;
            set;
        }

        private int CalculateElementsCount()
        {
            var totalCount = 0;

            if (this.StandardData != null)
                totalCount += this.StandardData.Count;

            if (this.CurvesData != null)
            {
                this.CurvesData.ToList().ForEach(pair =>
                {
                    if (pair.Value != null)
                        pair.Value.ToString().Split(',').ToList().ForEach(s => totalCount++);
                });
            }
            return totalCount;
        }

        /// <summary>
        /// Merges both dictionaries by key; a null dictionary is skipped, and the result is a new
        /// dictionary.
        /// </summary>
        public Dictionary<string, Object> CalculateReferencedObjectIDList()
        {
            var result = new Dictionary<string, Object>();

            if (this.StandardData != null)
            {
                this.StandardData.ToList().ForEach((pair) => 
                    {
                        if (!result.ContainsKey(pair.Key))
                            result.Add(pair.Key, pair.Value);
                    }
                );
            }            

            if (this.CurvesData != null)
            {
                // Curve entries win over standard entries with the same key, because they are
                // applied second and overwrite.
                this.CurvesData.ToList().ForEach((pair) => {
                    if (!result.ContainsKey(pair.Key))
                        result.Add(pair.Key, pair.Value);
                    else
                        result[pair.Key] = pair.Value;
                });
            }

            return result;
        }

    }
}
