/*
 * Builds typed actuator objects from every ADS block parameter and keeps them in a dictionary
 * keyed by the block ID as a string. `Create` loads eagerly, so the list is complete when
 * returned. For each block parameter, `LoadComplexObject` fetches the matching low-level object
 * from `objectList` by ID. It checks for a GRAPH block type first, then chooses a class by the
 * `DataType` text. Each object gets a starting `Value` before it is stored. Data types not handled
 * are skipped. Any failure is rethrown as an `ApplicationException` naming the block ID, which
 * ends the whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Language;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Object
{
    /// <summary>
    /// Represent a dictionary of complex objects
    /// Complex object's key = low-level object id
    /// </summary>
    public class ComplexObjectList : IEnumerable<IComplexObject>
    {
        /// <summary>
        /// Key is the block ID converted to string. Both indexers and both `ContainsID` overloads
        /// read this same map.
        /// </summary>
        private Dictionary<string, IComplexObject> complexObjects;
        private ObjectList objectList;
        private Ads ads;

        private ComplexObjectList()
        {
            complexObjects = new Dictionary<string, IComplexObject>();
        }

        /// <summary>
        /// Only `objectList` is null-checked. `ads` is stored as given and used straight away by
        /// `LoadComplexObjects`.
        /// </summary>
        public static ComplexObjectList Create(Ads ads, ObjectList objectList)
        {
            if (objectList == null) throw new ArgumentNullException("objectList");
            var o = new ComplexObjectList();
            o.objectList = objectList;
            o.ads = ads;
            o.LoadComplexObjects();
            return o;
        }

        /// <summary>
        /// The integer is converted to its string form, so `this[5]` and `this["5"]` return the
        /// same entry. A missing key throws `KeyNotFoundException` from the dictionary.
        /// </summary>
        public IComplexObject this[int index]
        {
            get
            {
                return this.complexObjects[index.ToString()];
            }
        }

        public IComplexObject this[string index]
        {
            get
            {
                return this.complexObjects[index];
            }
        }

        public int Count
        {
            get
            {
                return this.complexObjects.Count;
            }
        }

        public bool ContainsID(int id)
        {
            return ContainsID(id.ToString());
        }

        public bool ContainsID(string id)
        {
            if (complexObjects.ContainsKey(id))
            {
                return true;
            }
            return false;
        }

        private void LoadComplexObjects()
        {
            // Blocks are processed in the order returned by the parser. The first block that
            // throws stops the loop, so later blocks are never added.
            AdsParser.GetAllAdsBlockParam(ads).ForEach(blockParam => LoadComplexObject(blockParam));
        }

        private void LoadComplexObject(AdsBlockParam blockParam)
        {             
            try
            {
                //GRAPH sub-group
                if (blockParam.AdsBlockParamType == AdsBlockParamType.GRAPH)
                {
                    // GRAPH blocks are matched by block type before the `DataType` switch, so a
                    // GRAPH block never reaches the scalar cases. Its text starts empty.
                    var graph = new GRAPH(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, blockParam.Min, blockParam.Max, blockParam.Default) { Value = "" };
                    //Add complex object to list
                    this.complexObjects.Add(blockParam.ID.ToString(), graph);

                    return;
                }


                //Scalar sub-group
                switch (blockParam.DataType)
                {
                    // Integer types alone pass Min, Max and Default through the `Evaluate`
                    // helpers, which replace "*". Each integer object then starts at its own
                    // minimum.
                    case "INT8":
                        var i8 = new INT8(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, EvaluateMin(blockParam.Min), EvaluateMax(blockParam.Max), EvaluateDef(blockParam.Default));
                        i8.Value = i8.Min;
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), i8);
                        break;
                    case "INT16":
                        var i16 = new INT16(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, EvaluateMin(blockParam.Min), EvaluateMax(blockParam.Max), EvaluateDef(blockParam.Default));
                        i16.Value = i16.Min;
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), i16);
                        break;
                    case "UINT8":
                        var ui8 = new UINT8(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, EvaluateMin(blockParam.Min), EvaluateMax(blockParam.Max), EvaluateDef(blockParam.Default));
                        ui8.Value = ui8.Min;
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), ui8);
                        break;
                    case "UINT16":
                        var ui16 = new UINT16(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, EvaluateMin(blockParam.Min), EvaluateMax(blockParam.Max), EvaluateDef(blockParam.Default));
                        ui16.Value = ui16.Min;
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), ui16);
                        break;
                    case "UINT32":
                        var ui32 = new UINT32(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, EvaluateMin(blockParam.Min), EvaluateMax(blockParam.Max), EvaluateDef(blockParam.Default));
                        ui32.Value = ui32.Min;
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), ui32);
                        break;
                    case "VISIBLE_STRING":
                        // `VISIBLE_STRING`, `DATE`, `TIME`, `BIT_STRING` and `STRING_TABLE`
                        // receive the raw Min, Max and Default text, so "*" is not replaced for
                        // them.
                        var vs = new VISIBLE_STRING(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, blockParam.Min, blockParam.Max, blockParam.Default) { Value = "" };
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), vs);
                        break;
                    case "DATE":
                        var d = new DATE(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, blockParam.Min, blockParam.Max, blockParam.Default);
                        d.Value = d.Min;
                        this.complexObjects.Add(blockParam.ID.ToString(), d);
                        break;
                    case "TIME":
                        // `TIME` parses Min, Max and Default as "hh:mm" or "hh:mm:ss" in its
                        // constructor. It throws unless the low-level object is 6 bytes long,
                        // which ends up in the catch below.
                        var t = new TIME(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, blockParam.Min, blockParam.Max, blockParam.Default);
                        t.Value = t.Min;
                        this.complexObjects.Add(blockParam.ID.ToString(), t);
                        break;
                    case "BIT_STRING":
                        // The enumeration values for a bit string are looked up on the current
                        // actuator by block ID. The object starts at its `Default`, not at `Min`.
                        var bsdictionaryvalues = Actuator.CurrentActuator.EnumerationResolver.GetDictionaryValues(blockParam.ID);

                        //Create bit string object
                        var bs = new BIT_STRING(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, blockParam.Min, blockParam.Max, blockParam.Default, bsdictionaryvalues);

                        //Initialize bit string object
                        bs.Value = bs.Default;
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), bs);
                        break;
                    case "STRING_TABLE":
                        // Set to "" so that a later `CalculateStringTableObject` call does not
                        // call `ToString()` on a null value.
                        var st = new STRING_TABLE(objectList[blockParam.ID], blockParam.Name, blockParam.DisplayFormat, blockParam.Min, blockParam.Max, blockParam.Default);
                        st.Value = "";
                        //Add complex object to list
                        this.complexObjects.Add(blockParam.ID.ToString(), st);
                        break;
                    // Any other data type adds nothing, so `ContainsID` returns false for that
                    // block.
                    default: break;
                }
            }
            catch (Exception ex)
            {
                // A duplicate ID also ends up here, because `Dictionary.Add` throws
                // `ArgumentException` for an existing key.
                throw new ApplicationException(LanguageManager.GetString(LanguageManager.Message.ErrorDuringComplexObjectInitialization, new string[] { blockParam.ID.ToString() }), ex);
            }
        }

        /// <summary>
        /// "*" as minimum becomes "0". With Max also "*", an integer block gets the range 0 to 1.
        /// </summary>
        private string EvaluateMin(string min)
        {
            if (min == "*")
            {
                return "0";
            }
            else
            {
                return min;
            }
        }
        /// <summary>
        /// "*" as maximum becomes "1", so an unbounded block is limited to the range 0 to 1.
        /// </summary>
        private string EvaluateMax(string max)
        {
            if (max == "*")
            {
                return "1";
            }
            else
            {
                return max;
            }
        }
        /// <summary>
        /// "*" as default becomes "0". Any other text, including null, is passed through unchanged.
        /// </summary>
        private string EvaluateDef(string def)
        {
            if (def == "*")
            {
                return "0";
            }
            else
            {
                return def;
            }
        }
        #region IEnumerable MEMBER
        /// <summary>
        /// The dictionary's value enumerator already implements
        /// `IEnumerator&lt;IComplexObject&gt;`, so the cast succeeds. Enumeration yields the
        /// objects only, not their ID keys.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IComplexObject> GetEnumerator()
        {
            return (IEnumerator<IComplexObject>)this.complexObjects.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)this.complexObjects.Values.GetEnumerator();
        }
        #endregion
    }
}
