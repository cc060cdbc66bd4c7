/*
 * Reads sections of a device configuration file and turns them into the definitions callers need.
 * These cover upload and download item order, variable, unit, enumeration, group, print and export
 * definitions, and simple item collections. Every method fetches its section from the base
 * Configuration on each call, so nothing is cached and results follow whatever was loaded. Unit
 * text is resolved from an item's variable definition to the variable named by its Unit and, for
 * enumerated units, on to the label of a matching enumeration entry. Missing sections give empty
 * collections or null, usually with a logged error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using System.Threading;

namespace SOLRELIO.Common
{
    public class FDADeviceConfiguration : Configuration.Configuration
    {
        #region Const
        /// <summary>
        /// Shares its section name with _VariableSection, so GetDataItemTag and
        /// GetVariableDefinition read the same section.
        /// </summary>
        private static readonly string _DataItemSection = "variableSection";
        private static readonly string _EnumerationSection = "enumerationSection";
        private static readonly string _UploadSection = "uploadSection";
        private static readonly string _PrintSection = "printSection";
        private static readonly string _DownloadSection = "downloadSection";
        private static readonly string _VariableSection = "variableSection";
        private static readonly string _ExportSection = "exportSection";
        #endregion

        public FDADeviceConfiguration()
        {

        }

        /// <summary>
        /// Returns every entry of the order section sorted by UploadOrder; OrderBy is stable, so
        /// entries with equal order keep their file order. An absent section gives an empty list,
        /// and a child of another type throws InvalidCastException.
        /// </summary>
        public List<UpDownItemOrderDefinition> GetUploadItemsOrder()
        {
            Configuration.Section uploadDownloadOrderSectioin = this.GetSection("uploadDownloadOrderSection");
            List<UpDownItemOrderDefinition> upDownItemList = new List<UpDownItemOrderDefinition>();
            // Both the order section and its Children collection are checked for null.
            if (uploadDownloadOrderSectioin != null && uploadDownloadOrderSectioin.Children != null)
            {
                foreach (UpDownItemOrderDefinition definition in uploadDownloadOrderSectioin.Children)
                {
                    upDownItemList.Add(definition);
                }
            }
            IOrderedEnumerable<UpDownItemOrderDefinition> uploadItemsOrderList = upDownItemList.OrderBy(upDownItem => upDownItem.UploadOrder);

            return uploadItemsOrderList.ToList();
        }
        /// <summary>
        /// Returns the same entries as GetUploadItemsOrder, sorted by DownloadOrder instead.
        /// </summary>
        public List<UpDownItemOrderDefinition> GetDownloadItemsOrder()
        {
            Configuration.Section uploadDownloadOrderSectioin = this.GetSection("uploadDownloadOrderSection");
            List<UpDownItemOrderDefinition> upDownItemList = new List<UpDownItemOrderDefinition>();
            if (uploadDownloadOrderSectioin != null && uploadDownloadOrderSectioin.Children != null)
            {
                foreach (UpDownItemOrderDefinition definition in uploadDownloadOrderSectioin.Children)
                {
                    upDownItemList.Add(definition);
                }
            }

            IOrderedEnumerable<UpDownItemOrderDefinition> downloadItemsOrderList = upDownItemList.OrderBy(upDownItem => upDownItem.DownloadOrder);

            return downloadItemsOrderList.ToList();

        }
        
        /// <summary>
        /// Finds the item's unit variable and returns its fixed Value or, for an enumerated unit,
        /// the Label of the first enumeration entry whose numeric Value equals unitCode. With
        /// entries valued "1" and "2", unitCode 2 gives the label of the "2" entry. Returns an
        /// empty string when nothing matches.
        /// </summary>
        public string GetUnitText(string itemName, int unitCode)
        {
            Guard.StringNotNullOrEmpty(itemName, "itemName");
            Guard.ArgumentNotNull(unitCode, "unitCode");
            string unitText = string.Empty;
            Configuration.Section dataItemTagSection = this.GetSection(_DataItemSection);
            Configuration.Section enumSection = this.GetSection(_EnumerationSection);
            FDAVariableDefinition unitDefinition = this.GetUnitDefinitionForItem(itemName);
            try
            {
                if (unitDefinition == null)
                {
                    return unitText;
                }
                // The TypeOf string is checked before the type test, so a fixed unit that is also
                // an EnumVariableDefinition returns its Value.
                if (unitDefinition.TypeOf.Equals("FixedUnitVariable"))
                {
                    unitText = unitDefinition.Value;
                }
                else if (unitDefinition is EnumVariableDefinition)
                {
                    EnumVariableDefinition utDefinition = (EnumVariableDefinition)unitDefinition;

                    if (!string.IsNullOrEmpty(utDefinition.Enum))
                    {
                        EnumerationDefinition unitEnumeration = this.GetEnumeration(utDefinition.Enum);
                        if (unitEnumeration != null)
                        {
                            foreach (EnumItemDefinition enumItem in unitEnumeration.Children)
                            {
                                // A non-numeric entry value throws FormatException, which the
                                // catch below logs, leaving the result empty.
                                if (Convert.ToInt32(enumItem.Value) == unitCode)
                                {
                                    unitText = enumItem.Label;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged and the text found so far, normally empty, is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
            return unitText;
        }
        /// <summary>
        /// Returns null when the section is missing or the element is not an EnumerationDefinition.
        /// </summary>
        public EnumerationDefinition GetEnumeration(string name)
        {
            Configuration.Section enumSection = this.GetSection(_EnumerationSection);
            if (enumSection != null)
            {
                IConfigurationElement element = enumSection.GetElement(name);
                return element as EnumerationDefinition;
            }
            return null;
        }
        /// <summary>
        /// Any exception from the lookup is logged and reported as false.
        /// </summary>
        public bool IsDataItemExists(string name)
        {
            try
            {
                return GetDataItemTag(name) != null;
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in IsDataItemExists", e);
            }
            return false;
        }
        /// <summary>
        /// Returns null when the section is missing or the element is not an FDAVariableDefinition.
        /// </summary>
        public FDAVariableDefinition GetDataItemTag(string name)
        {
            Configuration.Section dataItemSection = this.GetSection(_DataItemSection);
            if (dataItemSection != null)
            {
                IConfigurationElement element = dataItemSection.GetElement(name);
                return element as FDAVariableDefinition;
            }
            return null;
        }
        /// <summary>
        /// The Unit attribute names another entry in the same variable section, so an item whose
        /// Unit is "X" returns the definition stored as "X". Returns null when the item is missing
        /// or has no Unit.
        /// </summary>
        public FDAVariableDefinition GetUnitDefinitionForItem(string name)
        {
            FDAVariableDefinition itemDefinition = this.GetDataItemTag(name);
            if (itemDefinition != null && !string.IsNullOrEmpty(itemDefinition.Unit))
            {
                return this.GetDataItemTag(itemDefinition.Unit);
            }
            return null;
        }

        /// <summary>
        /// Gives null for a missing group section, for a non-group element, or when the element
        /// lookup throws, which is logged.
        /// </summary>
        public GroupDefinition GetGroup(string name)
        {
            Configuration.Section groupSection = this.GetSection("groupSection");
            if (groupSection == null)
            {
                return null;
            }
            GroupDefinition groupDefinition = null;
            try
            {
                groupDefinition = groupSection.GetElement(name) as GroupDefinition;
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while loading the groupSection " + name, e);
            }
            return groupDefinition;
        }

        /// <summary>
        /// Copies only each child's Name into a new Item, keeping section order and skipping null
        /// children. An absent section is logged and gives an empty collection.
        /// </summary>
        public Data.ItemCollection GetUploadItemCollection()
        {
            Data.ItemCollection returnCollection = new Data.ItemCollection();

            Configuration.Section uploadSection = this.GetSection(_UploadSection);
            if (uploadSection == null)
            {
                Log.Error("FDADeviceConfiguration::GetUploadItems: Unable to get uploadItems,upload section is not defined in FDA Configuration xml");
                return returnCollection;
            }

            foreach (Configuration.ConfigurationElement innernode in uploadSection.Children)
            {
                if (innernode != null)
                {
                    returnCollection.Add(new Data.Item() { Name = innernode.Name });
                }
            }

            return returnCollection;
        }
        public PrintDefinition GetPrintMenuDefinition(string groupName)
        {
            PrintDefinition printDefinition = null;
            Configuration.Section printMenuSection = this.GetSection(_PrintSection);
            if (printMenuSection == null || printMenuSection.Children == null)
            {
                Log.Error(string.Format(@"FDADeviceConfiguration::GetPrintMenuDefinition: Failed to get Get PrintMenuDefinition for the Name {0}, unable to get print section", groupName));
                return printDefinition;
            }
            // Picks the first PrintDefinition child whose ID equals groupName; children of other
            // types are ignored.
            printDefinition = printMenuSection.Children.FirstOrDefault(g => (g is PrintDefinition && (g as PrintDefinition).ID == groupName)) as PrintDefinition;
            if (printDefinition == null)
            {
                Log.Error(string.Format(@"FDADeviceConfiguration::GetPrintMenuDefinition: Unable to get Print Group Definition for the Name {0}, returning null", groupName));
            }
            return printDefinition;
        }

        /// <summary>
        /// Works like GetUploadItemCollection, but against the download section.
        /// </summary>
        public Data.ItemCollection GetDownloadItemCollection()
        {
            Data.ItemCollection returnCollection = new Data.ItemCollection();

            Configuration.Section downloadSection = this.GetSection(_DownloadSection);
            if (downloadSection == null)
            {
                Log.Error("FDADeviceConfiguration::GetDownloadItems: Failed to get the items for Download, downloadSection is not defined is not defined in FDA Configuration xml");
                return returnCollection;
            }

            foreach (Configuration.ConfigurationElement innernode in downloadSection.Children)
            {
                if (innernode != null)
                {
                    returnCollection.Add(new Data.Item() { Name = innernode.Name});
                }
            }

            return returnCollection;
        }

        /// <summary>
        /// A null or empty name is logged and gives null without touching the section.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            VariableDefinition definition = null;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("FDADeviceConfiguration :: GetVariableDefinition : Failed to get DataItem Tag: Argument is null");
                return definition;
            }

            Configuration.Section dataItemSection = this.GetSection(_VariableSection);
            if (dataItemSection != null)
            {
               definition = dataItemSection.GetElement(name) as VariableDefinition;
            }
            else
            {
                Log.Error(string.Format("FDADeviceConfiguration :: GetVariableDefinition : Failed to get DataItem Tag for {0}, DataItemSection is null",name));
            }
            return definition;
        }

        /// <summary>
        /// Keeps only ExportItemDefinition children, in section order, skipping any others without
        /// a log entry; the result is never null.
        /// </summary>
        public List<ExportItemDefinition> GetExportItems()
        {
            List<ExportItemDefinition> returnCollection = new List<ExportItemDefinition>();
            Configuration.Section exportSection = this.GetSection(_ExportSection);
            if (exportSection == null)
            {
                Log.Error("FDADeviceConfiguration::GetExportItems: Unable to get exportItems,exportSection is not defined");
                return returnCollection;
            }

            foreach (IConfigurationElement node in exportSection.Children)
            {
                if (node != null && node is ExportItemDefinition)
                {
                    ExportItemDefinition entry = node as ExportItemDefinition;
                    returnCollection.Add(entry);
                }
            }

            return returnCollection;
        }
        /// <summary>
        /// Finds the first export item whose ID, turned into a string, equals id (an ID that prints
        /// as 3 matches "3"). It then looks up the variable named by that item's Name, and returns
        /// null when no export item matches.
        /// </summary>
        public VariableDefinition GetExportVariableDefinition(string id)
        {
            VariableDefinition variableDefinition = null;
            List<ExportItemDefinition> exportItemList = GetExportItems();
            if(exportItemList == null)
            {
                Log.Error(string.Format("FDADeviceConfiguration::GetExportVariableDefinition: Failed to get ExportVariableDefinition for the Id {0}", id));
                return variableDefinition;
            }
            ExportItemDefinition exportItemDefinition = exportItemList.Where(E=> (E.ID.ToString())==id).FirstOrDefault<ExportItemDefinition>();
            if (exportItemDefinition == null)
                return variableDefinition;
                      
            variableDefinition = GetVariableDefinition(exportItemDefinition.Name);

            return variableDefinition;
            
        }

        /// <summary>
        /// Adds nothing to the base disposal, since this class holds no instance state of its own.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }
    }
}
