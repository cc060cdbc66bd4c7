/*
 * Reads the variable, export and group sections of a device configuration and turns them into the
 * lists the DTM works with: upload and download item collections built from variable names, export
 * item definitions and print group definitions. Each lookup fetches its section from the
 * configuration object passed to the constructor. The private list builders feed the two
 * ItemCollection methods. GetExportVariableDefinition chains GetExportItems with
 * GetVariableDefinition to map an export ID to a variable definition. A missing section is logged
 * and gives an empty result or null rather than an exception, and Dispose drops the configuration,
 * so every lookup must happen before it.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.DTM
{
    public class DTMConfigurationHelper : IDisposable
    {
        #region Attributes

        /// <summary>
        /// Set once by the constructor and cleared by Dispose; every method dereferences it, so
        /// calling any of them after Dispose throws a NullReferenceException.
        /// </summary>
        private FDADeviceConfiguration _DTMConfiguration;
        /// <summary>
        /// The three section names below are the keys passed to GetSection; changing one changes
        /// which configuration section is read.
        /// </summary>
        private readonly string _VariableSection = "variableSection";
        private readonly string _ExportSection = "exportSection";
        private readonly string _GroupSection = "groupSection";

        #endregion

        #region C'tors

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="fdaConfiguration"></param>
        public DTMConfigurationHelper(FDADeviceConfiguration fdaConfiguration)
        {
            _DTMConfiguration = fdaConfiguration;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method returns an Collection of Upload Items
        /// </summary>
        /// <returns></returns>
        private List<VariableDefinition> GetUploadItems()
        {
            List<VariableDefinition> uploadVariables = new List<VariableDefinition>();
            // The configuration is queried again on every call, so the result reflects the current
            // state of the section rather than a snapshot.
            var variables = _DTMConfiguration.GetSection(_VariableSection);
            
            if (variables != null)
            {
                foreach (IConfigurationElement item in variables.Children)
                {
                    // An explicit cast, so every child of the variable section must be a
                    // VariableDefinition or this throws InvalidCastException; the null check below
                    // only skips null children.
                    var uploadVariable = (VariableDefinition)item;
                    if (uploadVariable != null)
                    {
                        if (uploadVariable.IsUploadable)
                        {
                            uploadVariables.Add(uploadVariable);
                        }
                    }
                }
            }
            else
            {
                // The method still returns the empty list here, so callers get an empty collection
                // rather than null when the section is missing.
                SOLRELIO.Log.Error("DTMConfigurationHelper::GetUploadItems: Unable to get uploadItems,variableSection pointer is Null");
            }
            return uploadVariables;
        }

        /// <summary>
        /// Method returns an Collection of Upload Items
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetUploadItemCollection()
        {
            ItemCollection itemsToUpload = new ItemCollection();
            var variables = GetUploadItems();

            if (variables == null)
            {
                SOLRELIO.Log.Error("DTMConfigurationHelper::GetUploadItemCollection: Failed to get the items for Upload, uploadVariables pointer is Null");
            }
            else
            {
                foreach (var variable in variables)
                {
                    if (variable != null)
                    {
                        // Only the variable name is carried into the Item, and items keep the
                        // section's child order, unlike the download collection.
                        itemsToUpload.Add(new Item(variable.Name));
                    }
                }
            }
            return itemsToUpload;
        }

        /// <summary>
        /// Method returns an ordered Collection of Download Items
        /// </summary>
        /// <returns></returns>
        private List<VariableDefinition> GetDownloadItems()
        {
            List<VariableDefinition> downloadVariables = new List<VariableDefinition>();
            var variables = _DTMConfiguration.GetSection(_VariableSection);
            List<VariableDefinition> orderedDownloadableVariables = null;
            if (variables != null)
            {
                foreach (IConfigurationElement item in variables.Children)
                {
                    // The same cast rule as for uploads applies, and a variable may be both
                    // uploadable and downloadable, so it can appear in both collections.
                    var downloadVariable = (VariableDefinition)item;
                    if (downloadVariable != null)
                    {
                        if (downloadVariable.IsDownloadable)
                        {
                            downloadVariables.Add(downloadVariable);
                        }
                    }
                }
            }
            else
            {
                SOLRELIO.Log.Error("DTMConfigurationHelper::GetDownloadItems: Failed to get the items for Download, variableSection pointer is Null");
            }
            // OrderBy is a stable sort, so variables with equal UploadDownloadOrder keep their
            // configuration order; for example, A=2, B=1, C=1 yields B, C, A.
            orderedDownloadableVariables = downloadVariables.OrderBy(DI => DI.UploadDownloadOrder).ToList();
            return orderedDownloadableVariables;
        }

        /// <summary>
        /// Method returns an ordered Collection of Download Item Collection
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetDownloadItemCollection()
        {
            ItemCollection itemsToDownload = new ItemCollection();
            var orderedDownloadableVariables = GetDownloadItems();
            if (orderedDownloadableVariables == null)
            {
                SOLRELIO.Log.Error("DTMConfigurationHelper::GetDownloadItemCollection: Failed to get Variables for Download, downloadVariables Pointer is Null");
            }
            else
            {
                foreach (var variable in orderedDownloadableVariables)
                {
                    if (variable != null)
                    {
                        // Items are added in the sorted order produced by GetDownloadItems, so the
                        // collection carries the download sequence.
                        itemsToDownload.Add(new Item(variable.Name));
                    }
                }
            }
            return itemsToDownload;
        }

        /// <summary>
        /// Method returns an list of ExportVariables
        /// </summary>
        /// <returns></returns>
        public List<ExportItemDefinition> GetExportItems()
        {
            List<ExportItemDefinition> exportVariables = new List<ExportItemDefinition>();
            var variables = _DTMConfiguration.GetSection(_ExportSection);

            if (variables != null)
            {
                foreach (IConfigurationElement item in variables.Children)
                {
                    // Every child of the export section must be an ExportItemDefinition, otherwise
                    // this cast throws.
                    var exportVariable = (ExportItemDefinition)item;
                    if (exportVariable != null)
                    {
                        exportVariables.Add(exportVariable);
                    }
                }
            }
            else
            {
                SOLRELIO.Log.Error("DTMConfigurationHelper::GetExportItems: Unable to get exportItems,variableSection pointer is Null");
            }
            return exportVariables;
        }

        /// <summary>
        /// Method returns the item tag for the variable name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public FDAVariableDefinition GetVariableDefinition(string name)
        {
            // Looks up the variable definition by name on the configuration; the result for an
            // unknown name is whatever GetDataItemTag returns.
            return _DTMConfiguration.GetDataItemTag(name);
        }

        /// <summary>
        /// Method returns the variable definition for the export variable Id
        /// </summary>
        /// <param name="id">
        /// id must be exportItem
        /// </param>
        /// <returns></returns>
        public FDAVariableDefinition GetExportVariableDefinition(string id)
        {
            FDAVariableDefinition exportVariableDefinition = null;

            var exportItems = GetExportItems();
            if (exportItems != null)
            {
                // The ID comparison is an ordinal, case-sensitive string match, and only the first
                // match is used when IDs repeat; no match returns null without logging.
                var exportItem = exportItems.Where(E => E.ID == id).FirstOrDefault();
                if (exportItem == null)
                {
                    return exportVariableDefinition;
                }
                // The export item's Name, not its ID, is the key into the variable definitions,
                // which links the export section to the variable section.
                exportVariableDefinition = GetVariableDefinition(exportItem.Name);
            }
            else
            {
                Log.Error(string.Format("DTMConfigurationHelper::GetExportVariableDefinition: Failed to get ExportVariableDefinition for the Id {0}", id));
            }
            return exportVariableDefinition;
        }

        /// <summary>
        /// Method returns the Printgroup for the group name
        /// </summary>
        /// <param name="groupName">
        /// name of the print group
        /// </param>
        /// <returns></returns>
        public GroupDefinition GetPrintGroupDefination(string groupName)
        {
            GroupDefinition printGroup = null;

            var groupSection = _DTMConfiguration.GetSection(_GroupSection);
            if (groupSection != null)
            {
                // Takes the first child whose Name matches exactly; `as` yields null if that child
                // is not a GroupDefinition, so a same-named non-group child placed earlier hides a
                // later group.
                printGroup = groupSection.Children.Where(G => G.Name == groupName).FirstOrDefault() as GroupDefinition;
            }
            else
            {
                Log.Error(string.Format("DTMConfigurationHelper::GetPrintGroupDefination: Failed to get GetPrintGroupDefination for the Name {0}", groupName));
            }
            return printGroup;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Dispose implementation, releases the configuration reference
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer, and disposing only drops the configuration reference; a
            // second call does nothing because of the null check.
            Dispose(true);
        }

        /// <summary>
        /// Helper dispose implementation
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // release my resources at this point
            if (disposing && _DTMConfiguration != null)
            {
                _DTMConfiguration = null;
            }
        }

        #endregion

    }
}
