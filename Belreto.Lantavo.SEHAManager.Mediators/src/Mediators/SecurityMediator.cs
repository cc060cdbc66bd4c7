using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum;
using System.Collections.Generic;
using System.Linq;

namespace Belreto.Lantavo.SEHAManager.Mediators.Mediators {
    /// <summary>
    /// Singleton that turns the actuator's object tree into dictionaries keyed by the object ID as
    /// a decimal string, for example ID 12 as "12" and ID -5 as "-5". Each Prepare method builds a
    /// new dictionary for the caller. When no object passes the filter, the result is empty, never
    /// null.
    /// </summary>
    public class SecurityMediator {

        #region FIELDS
        private static volatile SecurityMediator instance;
        #endregion

        #region METHODS
        /// <summary>
        /// This uses double-checked locking on syncRoot; the volatile field makes sure other
        /// threads see the finished instance.
        /// </summary>
        public static SecurityMediator Create() {
            if (instance == null) {
                lock (syncRoot) {
                    if (instance == null) {
                        instance = new SecurityMediator();
                    }
                }
            }
            return instance;
        }
        /// <summary>
        /// Private, so Create is the only way to get an instance.
        /// </summary>
        private SecurityMediator() {
        }
        public Dictionary<string, object> PrepareMVCDictionaryForReadObjectData(ObjectInfoDTO objectInfo) {
            var data = new Dictionary<string, object>();
            // Hidden is tested first, so the security manager is never asked about hidden objects.
            if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID)) {
                // A read request maps each ID to null; the null values are filled later by the
                // FillWith methods.
                data.Add(objectInfo.ID.ToString(), null);
            }
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForReadTabData(TabInfoDTO tabInfo) {
            var data = new Dictionary<string, object>();
            tabInfo.Objects.ForEach(objectInfo => {
                if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID)) {
                    // Add throws ArgumentException when the same ID appears twice in the tab; the
                    // block and full walks below have the same rule across all their tabs.
                    data.Add(objectInfo.ID.ToString(), null);
                }
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForReadBlockData(BlockInfoDTO blockInfo) {
            var data = new Dictionary<string, object>();
            blockInfo.Tabs.ForEach(tabInfo => {
                tabInfo.Objects.ForEach(objectInfo => {
                    if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID)) {
                        data.Add(objectInfo.ID.ToString(), null);
                    }
                }
                );
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForReadAllAllowedData() {
            var data = new Dictionary<string, object>();
            // Walks CurrentActuatorStructure, the same tree the fill and undo methods use, not the
            // resolver's structure used by the read-every-object and write-all methods.
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID)) {
                            data.Add(objectInfo.ID.ToString(), null);
                        }
                    });
                }
                );
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForReadEveryObject() {
            var data = new Dictionary<string, object>();
            StarterMediator.Instance().CurrentActuator.ObjectInfoResolver.CurrentStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        // IDs from -20 through 0 are left out of the full snapshot. Hidden state
                        // and read rights are not checked here, so every other object in the
                        // resolver's structure is listed.
                        if (objectInfo.ID > 0 || objectInfo.ID < -20) {
                            data.Add(objectInfo.ID.ToString(), null);
                        }
                    });
                }
                );
            }
            );
            return data;
        }
        /// <summary>
        /// Keys missing from data leave the object's current value unchanged.
        /// </summary>
        public void FillWithMVCDictionaryForObjectData(Dictionary<string, object> data, ObjectInfoDTO objectInfo) {
            // A key that is present with a null value still overwrites the object's value with
            // null, so passing back a read dictionary whose nulls were never filled clears every
            // listed value.
            if (data.ContainsKey(objectInfo.ID.ToString())) {
                objectInfo.Value = data[objectInfo.ID.ToString()];
            }
        }
        public void FillWithMVCDictionaryForTabData(Dictionary<string, object> data, TabInfoDTO tabInfo) {
            tabInfo.Objects.ForEach(objectInfo => {
                if (data.ContainsKey(objectInfo.ID.ToString())) {
                    objectInfo.Value = data[objectInfo.ID.ToString()];
                }
            }
            );
        }
        public void FillWithMVCDictionaryForBlockData(Dictionary<string, object> data, BlockInfoDTO blockInfo) {
            blockInfo.Tabs.ForEach(tabInfo => {
                tabInfo.Objects.ForEach(objectInfo => {
                    if (data.ContainsKey(objectInfo.ID.ToString())) {
                        objectInfo.Value = data[objectInfo.ID.ToString()];
                    }
                }
                );
            }
            );
        }
        public void FillWithMVCDictionaryForAllData(Dictionary<string, object> data) {
            // Keys that match no object in CurrentActuatorStructure are ignored.
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        if (data.ContainsKey(objectInfo.ID.ToString())) {
                            objectInfo.Value = data[objectInfo.ID.ToString()];
                        }
                    });
                });
            });
        }
        public Dictionary<string, object> PrepareMVCDictionaryForWriteObjectData(ObjectInfoDTO objectInfo) {
            var data = new Dictionary<string, object>();
            // The dictionary maps the object ID as a string to the value that will be sent.
            if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanWriteObject((int)objectInfo.ID)) {
                // A null Value is still added, so the key is sent with a null value.
                data.Add(objectInfo.ID.ToString(), objectInfo.Value);
            }
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForWriteTabData(TabInfoDTO tabInfo) {
            var data = new Dictionary<string, object>();
            tabInfo.Objects.ForEach(objectInfo => {
                // Tab, block and full writes use the group write check, while a single-object
                // write uses CanWriteObject, so the two rules may differ for the same ID.
                if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanWriteObjectInGroup((int)objectInfo.ID)) {
                    data.Add(objectInfo.ID.ToString(), objectInfo.Value);
                }
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForWriteBlockData(BlockInfoDTO blockInfo) {
            var data = new Dictionary<string, object>();
            blockInfo.Tabs.ForEach(tabInfo => {
                tabInfo.Objects.ForEach(objectInfo => {
                    if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanWriteObjectInGroup((int)objectInfo.ID)) {
                        data.Add(objectInfo.ID.ToString(), objectInfo.Value);
                    }
                }
                );
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForWriteAllAllowedData() {
            var data = new Dictionary<string, object>();
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanWriteObjectInGroup((int)objectInfo.ID)) {
                            data.Add(objectInfo.ID.ToString(), objectInfo.Value);
                        }
                    });
                }
                );
            }
            );
            return data;
        }
        /// <summary>
        /// Unlike the write-all-allowed method, this walks the resolver's structure and checks the
        /// ID range instead of Hidden.
        /// </summary>
        public Dictionary<string, object> PrepareMVCDictionaryForWriteAllData() {
            var data = new Dictionary<string, object>();
            StarterMediator.Instance().CurrentActuator.ObjectInfoResolver.CurrentStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        // The value is taken from the live actuator object, not from the DTO, so
                        // edits not yet applied to the actuator are not written. Hidden objects
                        // and IDs from -20 through 0 are skipped only by the ID test.
                        if (Actuator.CurrentActuator.SecurityManager.CanWriteObjectInGroup((int)objectInfo.ID) && (objectInfo.ID > 0 || objectInfo.ID < -20)) {
                            data.Add(objectInfo.ID.ToString(), Actuator.CurrentActuator.GetObject((int)objectInfo.ID).Value);
                        }
                    });
                }
                );
            }
            );
            return data;
        }
        /// <summary>
        /// Builds a one-level tree: a root named after the tab with one leaf per exportable object.
        /// The root is returned even when no object qualifies.
        /// </summary>
        public SObjectDTO PrepareMVCDictionaryForWriteTabDataIncludeS(TabInfoDTO tabInfo) {
            // Grouping nodes have an empty ID; only leaf nodes carry an object ID.
            var root = new SObjectDTO(null) { ID = "", Name = tabInfo.Name };
            tabInfo.Objects.ForEach(objectInfo => {
                if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.IsAWritableSObjectAllowed((int)objectInfo.ID) && objectInfo.DisplayFormat != DataAccess.Enum.DisplayFormat.PASSWORD) {
                    // An object whose value is null is exported with a null value.
                    root.SubOjects.Add(new SObjectDTO(root) { ID = objectInfo.ID.ToString(), Value = objectInfo.Value?.ToString(), Name = objectInfo.Name });
                }
            }
            );
            return root;
        }
        public SObjectDTO PrepareMVCDictionaryForWriteBlockDataIncludeS(BlockInfoDTO blockInfo) {
            var root = new SObjectDTO(null) { ID = "", Name = blockInfo.Name };
            blockInfo.Tabs.ForEach(tabInfo => {
                var tabRoot = new SObjectDTO(root) { ID = "", Name = tabInfo.Name };
                tabInfo.Objects.ForEach(objectInfo => {
                    if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.IsAWritableSObjectAllowed((int)objectInfo.ID) && objectInfo.DisplayFormat != DataAccess.Enum.DisplayFormat.PASSWORD) {
                        tabRoot.SubOjects.Add(new SObjectDTO(tabRoot) { ID = objectInfo.ID.ToString(), Value = objectInfo.Value?.ToString(), Name = objectInfo.Name });
                    }
                }
                );
                // Empty tabs are dropped, but the block root itself is returned even when every
                // tab was dropped.
                if (tabRoot.SubOjects.Count > 0) {
                    root.SubOjects.Add(tabRoot);
                }
            }
            );
            return root;
        }
        public SObjectDTO PrepareMVCDictionaryForWriteAllDataIncludeS() {
            // The root label is fixed text; each block becomes a child and each tab a grandchild.
            var root = new SObjectDTO(null) { ID = "", Name = "Actuator" };
            StarterMediator.Instance().CurrentActuator.ObjectInfoResolver.CurrentStructure.Blocks.ForEach(blockInfo => {
                var blockRoot = new SObjectDTO(root) { ID = "", Name = blockInfo.Name };
                blockInfo.Tabs.ForEach(tabInfo => {
                    var tabRoot = new SObjectDTO(blockRoot) { ID = "", Name = tabInfo.Name };
                    tabInfo.Objects.ForEach(objectInfo => {
                        // The display format is parsed here rather than compared directly, because
                        // this loop walks the resolver's structure, whose objects hold their
                        // format in another form. Password fields are never exported.
                        if (Actuator.CurrentActuator.SecurityManager.IsAWritableSObjectAllowed((int)objectInfo.ID) && (objectInfo.ID > 0 || objectInfo.ID < -20) && MediatorDomainParser.ParseDisplayFormat(objectInfo.DisplayFormat) != DataAccess.Enum.DisplayFormat.PASSWORD) {
                            tabRoot.SubOjects.Add(new SObjectDTO(tabRoot) { ID = objectInfo.ID.ToString(), Value = Actuator.CurrentActuator.GetObject((int)objectInfo.ID).Value, Name = objectInfo.Name });
                        }
                    }
                    );
                    // Empty tabs and blocks are dropped, so the tree only contains branches that
                    // hold at least one writable value.
                    if (tabRoot.SubOjects.Count > 0) {
                        blockRoot.SubOjects.Add(tabRoot);
                    }
                }
                );
                if (blockRoot.SubOjects.Count > 0) {
                    root.SubOjects.Add(blockRoot);
                }
            }
            );
            return root;
        }
        /// <summary>
        /// Same tree shape as the full export, but it walks CurrentActuatorStructure, checks Hidden
        /// instead of the ID range, and takes each value as text from the DTO.
        /// </summary>
        public SObjectDTO PrepareMVCDictionaryForWriteAllAllowedDataIncludeS() {
            var root = new SObjectDTO(null) { ID = "", Name = "Actuator" };
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                var blockRoot = new SObjectDTO(root) { ID = "", Name = blockInfo.Name };
                blockInfo.Tabs.ForEach(tabInfo => {
                    var tabRoot = new SObjectDTO(blockRoot) { ID = "", Name = tabInfo.Name };
                    tabInfo.Objects.ForEach(objectInfo => {
                        if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.IsAWritableSObjectAllowed((int)objectInfo.ID) && objectInfo.DisplayFormat != DataAccess.Enum.DisplayFormat.PASSWORD) {
                            tabRoot.SubOjects.Add(new SObjectDTO(tabRoot) { ID = objectInfo.ID.ToString(), Value = objectInfo.Value?.ToString(), Name = objectInfo.Name });
                        }
                    }
                    );
                    if (tabRoot.SubOjects.Count > 0) {
                        blockRoot.SubOjects.Add(tabRoot);
                    }
                }
                );
                if (blockRoot.SubOjects.Count > 0) {
                    root.SubOjects.Add(blockRoot);
                }
            }
            );
            return root;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForUndoObjectData(ObjectInfoDTO objectInfo) {
            var data = new Dictionary<string, object>();
            // Only modified visible objects are listed for restore; the null value means no value
            // is sent.
            if (!objectInfo.Hidden && objectInfo.IsModified) {
                data.Add(objectInfo.ID.ToString(), null);
            }
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForUndoTabData(TabInfoDTO tabInfo) {
            var data = new Dictionary<string, object>();
            tabInfo.Objects.ForEach(objectInfo => {
                if (!objectInfo.Hidden && objectInfo.IsModified) {
                    data.Add(objectInfo.ID.ToString(), null);
                }
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForUndoBlockData(BlockInfoDTO blockInfo) {
            var data = new Dictionary<string, object>();
            blockInfo.Tabs.ForEach(tabInfo => {
                tabInfo.Objects.ForEach(objectInfo => {
                    if (!objectInfo.Hidden && objectInfo.IsModified) {
                        data.Add(objectInfo.ID.ToString(), null);
                    }
                }
                );
            }
            );
            return data;
        }
        public Dictionary<string, object> PrepareMVCDictionaryForUndoAllData() {
            var data = new Dictionary<string, object>();
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        if (!objectInfo.Hidden && objectInfo.IsModified) {
                            data.Add(objectInfo.ID.ToString(), null);
                        }
                    });
                }
                );
            }
            );
            return data;
        }
        /// <summary>
        /// Selections are handled in list order; a type not tested below adds nothing.
        /// </summary>
        public Dictionary<string, object> PrepareMVCDictionaryForReadSelectedObjectsData(IList<ExportationObjectDTO> objs) {
            var data = new Dictionary<string, object>();
            foreach (var obj in objs) {
                if (obj.ExportationObjectType == ExportationObjectType.ALL) {
                    // A whole-device selection replaces anything gathered so far and stops the
                    // loop, so selections listed after it are never seen.
                    data = this.PrepareMVCDictionaryForReadAllAllowedData();
                    break;
                } else if (obj.ExportationObjectType == ExportationObjectType.ALL_PARAM) {
                    // The helpers below skip or merge an object that an earlier selection has
                    // already added, for example parameters plus one log that is also a
                    // parameter.
                    SecurityMediator.PreapreDataDictionaryWithFilterForPositiveObjectIDs(data);
                } else if (obj.ExportationObjectType == ExportationObjectType.ALL_LOG) {
                    // Log objects are passed to the list overload, which returns at once when the
                    // list is empty.
                    SecurityMediator.PreapreDataDictionaryWithFilterForObjectID(data, StarterMediator.Instance().CurrentActuator.LoggerObjectIDs, null);
                } else if (obj.ExportationObjectType == ExportationObjectType.LOG_X) {
                    SecurityMediator.PreapreDataDictionaryWithFilterForObjectID(data, obj.ObjectInfo.ID, null);
                } else if (obj.ExportationObjectType == ExportationObjectType.ALL_GRAPH) {
                    // Graphs are requested with a null index. If an earlier GRAPH_X or LOG_X entry
                    // already added the same ID with a null index, the merge stores ",", because a
                    // null concatenates as an empty string.
                    SecurityMediator.PreapreDataDictionaryWithFilterForObjectID(data, StarterMediator.Instance().CurrentActuator.GraphObjectIDs, null);
                } else if (obj.ExportationObjectType == ExportationObjectType.GRAPH_X) {
                    SecurityMediator.PreapreDataDictionaryWithFilterForObjectID(data, obj.ObjectInfo.ID, null);
                } else if (obj.ExportationObjectType == ExportationObjectType.CURVE_X) {
                    // For a single curve, the whole parent graph is requested with a null index,
                    // unlike the graphs variant, which passes the curve's own ID.
                    SecurityMediator.PreapreDataDictionaryWithFilterForObjectID(data, obj.Parent.ObjectInfo.ID, null);
                }
            }
            return data;
        }
        /// <summary>
        /// Same filter as the positive-ID helper, but it selects objects by parameter type.
        /// </summary>
        private static void PreapreDataDictionaryWithFilterForParamType(Dictionary<string, object> data, ParamType paramType) {
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID) && objectInfo.ParamType == paramType) {
                            // This helper does not check for keys already present, so Add throws
                            // ArgumentException if data already holds a matching ID or the
                            // structure lists the same ID twice.
                            data.Add(objectInfo.ID.ToString(), null);
                        }
                    });
                }
                );
            }
            );
        }
        /// <summary>
        /// Keys already present are left as they are, so a log added earlier with an index keeps
        /// that index, and this helper can run after other selections without Add throwing.
        /// </summary>
        private static void PreapreDataDictionaryWithFilterForPositiveObjectIDs(Dictionary<string, object> data) {
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        // Only IDs above zero are included as parameters, so zero and negative IDs
                        // never appear.
                        if (!objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID) && objectInfo.ID > 0 && !data.ContainsKey(objectInfo.ID.ToString())) {
                            data.Add(objectInfo.ID.ToString(), null);
                        }
                    });
                }
                );
            }
            );
        }
        /// <summary>
        /// Wrapping the single ID in a one-element list means the exactly-once test in the list
        /// overload always holds for that ID.
        /// </summary>
        private static void PreapreDataDictionaryWithFilterForObjectID(Dictionary<string, object> data, short idObject, object index) {
            PreapreDataDictionaryWithFilterForObjectID(data, new List<short> { idObject }, index);
        }
        private static void PreapreDataDictionaryWithFilterForObjectID(Dictionary<string, object> data, IList<short> objectIds, object index) {
            if (objectIds.Count == 0) {
                return;
            }
            StarterMediator.Instance().CurrentActuatorStructure.Blocks.ForEach(blockInfo => {
                blockInfo.Tabs.ForEach(tabInfo => {
                    tabInfo.Objects.ForEach(objectInfo => {
                        // An ID is included only when it appears exactly once in objectIds; an ID
                        // listed twice matches no object and is dropped. Only visible objects the
                        // user can read are taken.
                        if (objectIds.Where(id => id == objectInfo.ID).Count() == 1 && !objectInfo.Hidden && Actuator.CurrentActuator.SecurityManager.CanReadObject((int)objectInfo.ID)) {
                            // When the same object is requested again, the new index is appended
                            // to the existing value as a comma-separated string, e.g. a graph 12
                            // asked for curves 0 and 3 ends as "0,3". A null first index leaves a
                            // leading empty entry, giving ",3".
                            if (data.ContainsKey(objectInfo.ID.ToString())) {
                                data[objectInfo.ID.ToString()] = data[objectInfo.ID.ToString()] + "," + index;
                            } else {
                                // The first request stores the index object itself, not a string;
                                // the value only becomes a string once a second index is merged
                                // into it.
                                data.Add(objectInfo.ID.ToString(), index);
                            }
                        }
                    });
                }
                );
            }
            );
        }
        public Dictionary<string, object> PrepareMVCDictionaryForReadSelectedGraphsData(IList<ExportationObjectDTO> objs) {
            var data = new Dictionary<string, object>();
            // An empty selection returns an empty dictionary without touching the current
            // actuator.
            if (objs.Count == 0) {
                return data;
            }
            foreach (ExportationObjectDTO selection in objs) {
                // A curve without a parent is ignored.
                if (selection.ExportationObjectType == ExportationObjectType.CURVE_X && selection.Parent != null) {
                    // The key is the parent graph's ID and the curve's own ID is the index, so
                    // several curves of one graph share one entry.
                    PreapreDataDictionaryWithFilterForObjectID(data, selection.Parent.ObjectInfo.ID, selection.ObjectInfo.ID);
                } else if (selection.ExportationObjectType == ExportationObjectType.ALL_GRAPH || selection.ExportationObjectType == ExportationObjectType.ALL) {
                    StarterMediator.Instance().CurrentActuator.GraphObjectIDs.
                        ToList()
                        .ForEach(id => {
                            // A graph with no curve indices gets no entry at all, because the
                            // helper is only called once per index.
                            StarterMediator.Instance().CurrentActuator.CalculateCurveIndexList(id).ToList()
                                .ForEach(ci => {
                                    // Each curve index of every graph is merged into that graph's
                                    // entry, so one key collects all curve indices.
                                    PreapreDataDictionaryWithFilterForObjectID(data, id, ci.ID);
                                });
                        });
                } else if (selection.ExportationObjectType == ExportationObjectType.GRAPH_X) {
                    // A graph with no curve indices leaves data unchanged.
                    StarterMediator.Instance().CurrentActuator.CalculateCurveIndexList(selection.ObjectInfo.ID).ToList()
                        .ForEach(ci => {
                            PreapreDataDictionaryWithFilterForObjectID(data, selection.ObjectInfo.ID, ci.ID);
                        });
                }
            }
            return data;
        }
        #endregion
        #region ATTRIBUTES      
        /// <summary>
        /// Static initializer, so it is set before Create can first run and the lock target is
        /// never null.
        /// </summary>
        static object syncRoot = new object();
        #endregion
    }
}
