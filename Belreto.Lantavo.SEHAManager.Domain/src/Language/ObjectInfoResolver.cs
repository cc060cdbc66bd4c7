/*
 * Builds and queries a tree of blocks, tabs and object descriptions for the current actuator,
 * using the parameters parsed from one Ads instance. A resolver comes from Create, and
 * LoadStructure has to run before FindObjectInfo, GetObjectInfo, GetObjectName, HasObjectInfo or
 * GetAllObjectInfo, because those throw ArgumentException while no structure is loaded.
 * LoadStructure files each parameter under a block and tab by name and builds its ObjectInfo from
 * low-level object data, typed min/max/default values and enumeration entries. It then runs hiding
 * passes in a fixed order: a block named "GENERAL COMMANDS", then IDs -1 to -6, then objects
 * without full permission, then tabs and blocks with nothing visible. For a logged-in special
 * user, every visible object is then made read-only.
 */
using System;
using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure;

namespace Belreto.Lantavo.SEHAManager.Domain.Language
{
    public class ObjectInfoResolver
    {
        /// <summary>
        /// The private constructor forces callers through Create, so CurrentAds is never null.
        /// </summary>
        private ObjectInfoResolver () { }

        public static ObjectInfoResolver Create (Ads ads)
        {
            if (ads == null)
            {
                throw new ArgumentNullException ("ads");
            }

            return new ObjectInfoResolver () { CurrentAds = ads };
        }

        /// <summary>
        /// Set once by Create; it is the parameter source for every LoadStructure call.
        /// </summary>
        private Ads CurrentAds { get; set; }

        /// <summary>
        /// Null until LoadStructure runs; each LoadStructure call replaces it with a fresh
        /// structure, discarding earlier blocks, tabs and objects.
        /// </summary>
        public StructureInfo CurrentStructure { get; private set; }

        public ObjectInfo FindObjectInfo (short id)
        {
            if (CurrentStructure == null)
            {
                throw new ArgumentException ("Structure not loaded");
            }

            // Walks blocks, then tabs, then objects in list order and returns the first object
            // whose ID matches, or null. Hidden objects are included, and when an ID appears in
            // more than one tab the earliest one wins.
            return CurrentStructure.Blocks.SelectMany (block => block.Tabs, (block, tab) => new { block, tab })
            .SelectMany (a => a.tab.Objects, (a, obj) => new { a, obj })
            .Where (a => a.obj.ID == id)
            .Select (a => a.obj).FirstOrDefault ();
        }

        /// <summary>
        /// Turns FindObjectInfo's null into an ArgumentException naming the ID, so a result from
        /// here is never null.
        /// </summary>
        public ObjectInfo GetObjectInfo (short id)
        {
            ObjectInfo oi = FindObjectInfo (id);

            if (oi == null)
            {
                throw new ArgumentException (string.Format ("Can't find info for object {0}", id));
            }

            return oi;
        }

        public string GetObjectName (string id)
        {
            // Convert.ToInt16 throws FormatException for non-numeric text and OverflowException
            // outside -32768..32767, and maps a null string to 0; an unknown ID throws from
            // GetObjectInfo. An empty string comes back only for a known object whose Name is null
            // or empty.
            ObjectInfo oi = GetObjectInfo (Convert.ToInt16 (id));

            if (oi != null && !string.IsNullOrEmpty (oi.Name))
            {
                return oi.Name;
            }

            return "";
        }

        public bool HasObjectInfo (string id)
        {
            // Shares GetObjectName's string-to-short conversion rules, and it also throws when no
            // structure is loaded.
            return FindObjectInfo (Convert.ToInt16 (id)) != null;
        }

        public List<ObjectInfo> GetAllObjectInfo ()
        {
            if (CurrentStructure == null)
            {
                throw new ArgumentException ("Structure not loaded");
            }

            // Returns a new list on each call holding every object in block, tab and object order,
            // hidden ones included.
            return CurrentStructure.Blocks.SelectMany (block => block.Tabs, (block, tab) => new { block, tab })
            .SelectMany (a => a.tab.Objects, (a, obj) => obj).ToList ();
        }

        internal void LoadStructure ()
        {
            // An empty ID list means no filtering, so every parameter from the Ads is loaded.
            LoadStructure (new List<short> ());
        }

        internal void LoadStructure (IEnumerable<short> idList)
        {
            if (idList == null)
            {
                throw new ArgumentNullException ("idList");
            }

            // A non-empty list restricts loading to the listed IDs; for example, {5, 7} keeps only
            // parameters 5 and 7, and duplicates in the list change nothing.
            bool showOnlySpecifiedObj = idList.Count () > 0;

            // The new structure is tagged with the current actuator's ID, and the whole tree below
            // is rebuilt from scratch.
            CurrentStructure = StructureInfo.Create (Actuator.Actuator.CurrentActuator.ActuatorID);

            // Parameter order decides the order of blocks, of tabs within a block and of objects
            // within a tab, which in turn decides which duplicate FindObjectInfo returns.
            AdsParser.GetAllAdsBlockParam (CurrentAds).ForEach (param =>
            {
                // Passes when there is no filter, or when the parameter's ID is in idList.
                if (!showOnlySpecifiedObj || (showOnlySpecifiedObj && idList.Where (x => x == param.ID).Count () > 0))
                {
                    // llo is dereferenced with no null check when the ObjectInfo is built, so the
                    // actuator must supply a low-level object for every parameter that is loaded.
                    LowLevelObject llo = Actuator.Actuator.CurrentActuator.GetLowLevelObject (param.ID);

                    // Blocks are matched by exact Name, and the first match is used.
                    var _block = CurrentStructure.Blocks.Where (block => block.Name == param.AdsBlock.Block).FirstOrDefault ();

                    // Three branches follow: a new block with a new tab, an existing block with a
                    // new tab, and an existing block and tab. They build the ObjectInfo the same
                    // way and differ only in how _block and _tab are found or created.
                    if (_block == null)
                    {
                        _block = BlockInfo.Create (param.AdsBlock.Block);
                        CurrentStructure.Blocks.Add (_block);

                        var _tab = TabInfo.Create (param.AdsBlock.Tab);
                        // The back-link lets an object's tab lead to its block.
                        _tab.BlockParent = _block;
                        _block.Tabs.Add (_tab);

                        string minStr = "";
                        string maxStr = "";
                        string defaultStr = "";
                        object min = null;
                        object max = null;
                        object def = null;
                        StandardActuatorObject obj = null;

                        // Fills the string and value forms of min, max and default, and obj is the
                        // actuator's standard object, which may be null.
                        ParseMinMaxComplexObject (param, out minStr, out maxStr, out defaultStr, out min, out max, out def, out obj);

                        // obj's Value and ObjectType are both guarded here, since the parameter's
                        // ID may not resolve to a StandardActuatorObject.
                        ObjectInfo _obj = ObjectInfo.Create (param.ID, param.Name, param.Help, param.ShortName, param.Flags,
                        param.DataType, param.DisplayFormat, LowLevelObject.ParsePasswordLevel (param.PasswordLevel), param.Unit,
                        defaultStr, minStr, maxStr, min, max, def, obj != null ? obj.Value : null, llo.CanRead,
                        llo.CanWrite, _block, _tab, llo.Length, llo.ReadOnly, llo.WriteOnly, llo.IsCommand, llo.ParamType, obj != null ? obj.ObjectType : default (StandardType), llo.IsStandardCyclicalWritingSupported, llo.IsStandardCyclicalReadingSupported, llo.IsPCommand);

                        // Each key/value pair of the enumeration becomes one possible value on the
                        // object, in the dictionary's enumeration order.
                        if (Actuator.Actuator.CurrentActuator.EnumerationResolver.HasEnumeration (param))
                        {
                            foreach (var entries in Actuator.Actuator.CurrentActuator.EnumerationResolver.GetDictionaryValues (param.ID))
                            {
                                _obj.AddObjectPossibleValueInfo (ObjectPossibleValueInfo.Create (entries.Key, entries.Value));
                            }
                        }

                        // No duplicate-ID check is made, so a repeated parameter ID adds a second
                        // ObjectInfo to the tree.
                        _tab.Objects.Add (_obj);
                    }
                    else
                    {
                        // Tabs are matched by name within this block only, so equal tab names in
                        // different blocks stay separate tabs.
                        var _tab = _block.Tabs.Where (tab => tab.Name == param.AdsBlock.Tab).FirstOrDefault ();

                        if (_tab == null)
                        {
                            _tab = TabInfo.Create (param.AdsBlock.Tab);
                            _tab.BlockParent = _block;
                            _block.Tabs.Add (_tab);

                            string minStr = "";
                            string maxStr = "";
                            string defaultStr = "";
                            object min = null;
                            object max = null;
                            object def = null;
                            StandardActuatorObject obj = null;

                            ParseMinMaxComplexObject (param, out minStr, out maxStr, out defaultStr, out min, out max, out def, out obj);

                            // Built exactly as in the new-block branch, with the same null guards
                            // on obj.
                            ObjectInfo _obj = ObjectInfo.Create (param.ID, param.Name, param.Help, param.ShortName, param.Flags,
                            param.DataType, param.DisplayFormat, LowLevelObject.ParsePasswordLevel (param.PasswordLevel), param.Unit,
                            defaultStr, minStr, maxStr, min, max, def, obj != null ? obj.Value : null, llo.CanRead,
                            llo.CanWrite, _block, _tab, llo.Length, llo.ReadOnly, llo.WriteOnly, llo.IsCommand, llo.ParamType, obj != null ? obj.ObjectType : default (StandardType), llo.IsStandardCyclicalWritingSupported, llo.IsStandardCyclicalReadingSupported, llo.IsPCommand);

                            if (Actuator.Actuator.CurrentActuator.EnumerationResolver.HasEnumeration (param))
                            {
                                foreach (var entries in Actuator.Actuator.CurrentActuator.EnumerationResolver.GetDictionaryValues (param.ID))
                                {
                                    _obj.AddObjectPossibleValueInfo (ObjectPossibleValueInfo.Create (entries.Key, entries.Value));
                                }
                            }

                            _tab.Objects.Add (_obj);
                        }
                        else
                        {
                            // Both block and tab already exist, so only the object is built and
                            // appended.
                            string minStr = "";
                            string maxStr = "";
                            string defaultStr = "";
                            object min = null;
                            object max = null;
                            object def = null;
                            StandardActuatorObject obj = null;

                            ParseMinMaxComplexObject (param, out minStr, out maxStr, out defaultStr, out min, out max, out def, out obj);

                            ObjectInfo _obj = ObjectInfo.Create (param.ID, param.Name, param.Help, param.ShortName, param.Flags,
                            param.DataType, param.DisplayFormat, LowLevelObject.ParsePasswordLevel (param.PasswordLevel), param.Unit,
                            defaultStr, minStr, maxStr, min, max, def, obj != null ? obj.Value : null, llo.CanRead,
                            llo.CanWrite, _block, _tab, llo.Length, llo.ReadOnly, llo.WriteOnly, llo.IsCommand, llo.ParamType, obj != null ? obj.ObjectType : default (StandardType), llo.IsStandardCyclicalWritingSupported, llo.IsStandardCyclicalReadingSupported, llo.IsPCommand);

                            if (Actuator.Actuator.CurrentActuator.EnumerationResolver.HasEnumeration (param))
                            {
                                foreach (var entries in Actuator.Actuator.CurrentActuator.EnumerationResolver.GetDictionaryValues (param.ID))
                                {
                                    _obj.AddObjectPossibleValueInfo (ObjectPossibleValueInfo.Create (entries.Key, entries.Value));
                                }
                            }

                            _tab.Objects.Add (_obj);
                        }

                    }
                }
            });

            // The name comparison is exact and case-sensitive, and only the first block with this
            // name is hidden.
            BlockInfo generalCommandsBlock = CurrentStructure.Blocks.Where (b => b.Name == "GENERAL COMMANDS").FirstOrDefault ();

            if (generalCommandsBlock != null)
            {
                // Hiding cascades to all of the block's tabs and objects.
                HideBlock (generalCommandsBlock);
            }

            //Hide virtual objects
            CurrentStructure.Blocks.ForEach (block => block.Tabs.ForEach (tab => tab.Objects.ForEach (obj =>
            {
                // These six fixed IDs are hidden wherever they appear, whether or not permission
                // checks would allow them.
                if (obj.ID == -1 || obj.ID == -2 || obj.ID == -3 || obj.ID == -4 || obj.ID == -5 || obj.ID == -6
                )
                {
                    obj.Hidden = true;
                }
            })));

            //Hide object based on permission
            CurrentStructure.Blocks.ForEach (block => block.Tabs.ForEach (tab => tab.Objects.ForEach (obj =>
            {
                // The hiding passes only ever set Hidden to true, so an object hidden by an
                // earlier pass stays hidden.
                if (!Actuator.Actuator.CurrentActuator.SecurityManager.IsFullPermissionOnObjectGranted ((int) obj.ID))
                {
                    obj.Hidden = true;
                }
            })));

            //Hide empty tab
            CurrentStructure.Blocks.ForEach (block => block.Tabs.ForEach (tab =>
            {
                // This runs after both object passes so it sees their results. A tab whose objects
                // are all hidden, for example one holding only ID -1 and an object without
                // permission, is hidden, as is a tab with no objects at all.
                if (tab.Objects.Where (o => !o.Hidden).FirstOrDefault () == null)
                {
                    tab.Hidden = true;
                }
            }));

            //Hide empty block
            CurrentStructure.Blocks.ForEach (block =>
            {
                // This depends on the tab pass having run first; a block is hidden when every one
                // of its tabs is hidden.
                if (block.Tabs.Where (t => !t.Hidden).FirstOrDefault () == null)
                {
                    block.Hidden = true;
                }
            });

            // This applies only when a user is logged in and that user's info is a
            // SpecialUserInfo.
            if (Actuator.Actuator.CurrentActuator.SecurityManager.IsUserLoggedIn &&
            Actuator.Actuator.CurrentActuator.SecurityManager.CurrentUserInfo is Security.SpecialUserInfo)
            {
                CurrentStructure.Blocks.ForEach (block =>
                {
                    block.Tabs.ForEach (tab =>
                    {
                        // Only visible objects are changed. The ToList snapshot means the loop
                        // works on a fixed list, while each object is modified in place.
                        tab.Objects.Where (o => !o.Hidden).ToList ().ForEach (o =>
                        {
                            // The flags string is replaced outright with "R", and the read/write
                            // booleans are set to match.
                            o.Flags = "R";
                            o.FlagCanRead = true;
                            o.FlagCanWrite = false;
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Starts from the parameter's own min/max/default strings, with a boxed int 0 for each
        /// value. When the actuator has a StandardActuatorObject for this ID, integer types
        /// overwrite both the strings and the values from the typed object. String, date, time and
        /// string-table types use the parameter strings for both forms, so min, max and default
        /// then hold strings.
        /// </summary>
        private void ParseMinMaxComplexObject (AdsBlockParam param, out string minString, out string maxString, out string defaultValueString, out object min, out object max, out object defaultValue, out StandardActuatorObject stdActObj)
        {
            minString = param.Min;
            maxString = param.Max;
            defaultValueString = param.Default;

            // These are boxed ints, not values of the parameter's data type. They survive for
            // non-standard objects and for types the switch does not handle.
            min = 0;
            max = 0;
            defaultValue = 0;

            stdActObj = null;

            // The lookup takes the ID as text; for example, ID 42 is looked up as "42".
            var complexObject = Actuator.Actuator.CurrentActuator.FindObject (param.ID.ToString ());
            if (complexObject != null)
            {
                if (complexObject is StandardActuatorObject)
                {
                    StandardActuatorObject stdObj = (StandardActuatorObject) complexObject;

                    // Returned for any StandardActuatorObject, even one whose type falls to the
                    // default case and keeps the zero values.
                    stdActObj = stdObj;

                    switch (stdObj.ObjectType)
                    {
                        case StandardType.INT8:
                            // Each cast relies on ObjectType matching the concrete class. If the
                            // two disagree, the cast throws InvalidCastException and aborts the
                            // whole LoadStructure.
                            minString = ((Actuator.DataType.INT8) stdObj).MinString;
                            maxString = ((Actuator.DataType.INT8) stdObj).MaxString;
                            defaultValueString = ((Actuator.DataType.INT8) stdObj).DefaultString;

                            min = ((Actuator.DataType.INT8) stdObj).Min;
                            max = ((Actuator.DataType.INT8) stdObj).Max;
                            defaultValue = ((Actuator.DataType.INT8) stdObj).Default;
                            break;

                        case StandardType.INT16:
                            minString = ((Actuator.DataType.INT16) stdObj).MinString;
                            maxString = ((Actuator.DataType.INT16) stdObj).MaxString;
                            defaultValueString = ((Actuator.DataType.INT16) stdObj).DefaultString;

                            min = ((Actuator.DataType.INT16) stdObj).Min;
                            max = ((Actuator.DataType.INT16) stdObj).Max;
                            defaultValue = ((Actuator.DataType.INT16) stdObj).Default;
                            break;

                        case StandardType.UINT8:
                            minString = ((Actuator.DataType.UINT8) stdObj).MinString;
                            maxString = ((Actuator.DataType.UINT8) stdObj).MaxString;
                            defaultValueString = ((Actuator.DataType.UINT8) stdObj).DefaultString;

                            min = ((Actuator.DataType.UINT8) stdObj).Min;
                            max = ((Actuator.DataType.UINT8) stdObj).Max;
                            defaultValue = ((Actuator.DataType.UINT8) stdObj).Default;
                            break;

                        case StandardType.UINT16:
                            minString = ((Actuator.DataType.UINT16) stdObj).MinString;
                            maxString = ((Actuator.DataType.UINT16) stdObj).MaxString;
                            defaultValueString = ((Actuator.DataType.UINT16) stdObj).DefaultString;

                            min = ((Actuator.DataType.UINT16) stdObj).Min;
                            max = ((Actuator.DataType.UINT16) stdObj).Max;
                            defaultValue = ((Actuator.DataType.UINT16) stdObj).Default;
                            break;

                        case StandardType.UINT32:
                            minString = ((Actuator.DataType.UINT32) stdObj).MinString;
                            maxString = ((Actuator.DataType.UINT32) stdObj).MaxString;
                            defaultValueString = ((Actuator.DataType.UINT32) stdObj).DefaultString;

                            min = ((Actuator.DataType.UINT32) stdObj).Min;
                            max = ((Actuator.DataType.UINT32) stdObj).Max;
                            defaultValue = ((Actuator.DataType.UINT32) stdObj).Default;
                            break;

                        case StandardType.VISIBLE_STRING:
                        case StandardType.DATE:
                        case StandardType.TIME:
                        case StandardType.STRING_TABLE:
                            // The strings are reassigned to the same parameter values they already
                            // held. The object outputs also become those strings, so callers
                            // cannot assume min, max and default are numeric.
                            minString = param.Min;
                            maxString = param.Max;
                            defaultValueString = param.Default;

                            min = param.Min;
                            max = param.Max;
                            defaultValue = param.Default;
                            break;

                        // Any other type keeps the parameter strings and the boxed zero values.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the block, each of its tabs and each of their objects hidden. The later empty-tab
        /// and empty-block passes cannot undo this, because they only ever set Hidden to true.
        /// </summary>
        private void HideBlock (BlockInfo blockToHide)
        {
            blockToHide.Hidden = true;

            blockToHide.Tabs.ForEach (t =>
            {
                t.Hidden = true;

                t.Objects.ForEach (o => o.Hidden = true);
            });
        }
    }
}
