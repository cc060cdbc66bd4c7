/*
 * Turns stored datasets into display items for selection lists, reading the tag, profiling,
 * diagnostics-trend and description tables through the class's data-access helpers. Both
 * collection builders first resolve the tag name to its key with GetTagKey. For each dataset row
 * of that key they build an item whose ActualValue is the DatasetID with milliseconds and whose
 * DisplayValue drops them, plus a list label and an overlay label that add the optional
 * description. The profile builder decides row by row, from profile type, widget set name and
 * device model, whether to include the row and which localized label to use; the trend builder
 * picks one dataset type from the widget set name and runs a grouped query. Failures inside either
 * builder are logged and whatever was collected so far is returned, while GetActuatorModel and
 * GetPrimaryKey are separate lookups.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlServerCe;

using SOLRELIO;
using SOLRELIO.Core;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        /**
         * Get a list of DataSets from Profiling that
         * belong to the given 'tag'.
         */
        public ObservableCollectionEx<DataSetValue> GetProfileDataSetCollection(string tag, IDevice device)
        {
            // The collection is created before the try, so callers get an empty or partly filled
            // list rather than null when reading fails.
            ObservableCollectionEx<DataSetValue> myDataSetValues = new ObservableCollectionEx<DataSetValue>();

            DataTable dataTable = new DataTable();
            // Most branches below share these two; each branch assigns both before adding, so a
            // label from an earlier row never reaches a later item.
            string overlayLabel = null, dataSetLabel = null;

            // This call sits outside the try, so an exception from it reaches the caller instead
            // of being logged. An unknown tag yields an empty key, and then only TagProfile rows
            // whose TagKey reads as an empty string match below.
            string TagKey = GetTagKey(tag);

            try
            {
                // Reads the whole TagProfile table and filters by key in memory; each row is one
                // stored dataset, identified by its DatasetID.
                foreach (DataRow dataRow in GetDataTable("TagProfile").Rows)
                {
                    string tagKey = dataRow["TagKey"].ToString();
                    // The conversion runs before the key check, so a row of another tag whose
                    // ProfileType cannot be converted to a short still throws and ends the whole
                    // loop through the catch.
                    short profileType = Convert.ToInt16(dataRow["ProfileType"]);

                    if (tagKey == TagKey)
                    {
                        // key keeps milliseconds and becomes ActualValue, while value drops them
                        // for display. Two datasets saved within the same second therefore show
                        // the same DisplayValue but keep different ActualValues.
                        string key = string.Format("{0:dd MMM yyyy HH:mm:ss.fff}", dataRow["DatasetID"]);
                        string value = string.Format("{0:dd MMM yyyy HH:mm:ss}", dataRow["DatasetID"]);
                        // Scans the entire Description table for each matching row: column 0 must
                        // equal the tag key and column 1 the DatasetID, both compared as strings,
                        // so the DatasetID text must match exactly. The first hit wins.
                        DataRow descriptionRow = (from dtRow in GetDataTable("Description").Select() where dtRow.ItemArray[0].ToString() == tagKey && dtRow.ItemArray[1].ToString() == dataRow["DatasetID"].ToString() select dtRow).FirstOrDefault();

                        // Column 2 holds the description; without one, the labels still end with
                        // the ") " separator and a trailing space.
                        string description = descriptionRow == null ? String.Empty : descriptionRow[2].ToString();

                        // The branches form one else-if chain, so only the first whose profile
                        // type and widget set name both match is taken, and a row matching none is
                        // skipped. Where a model check sits inside a block, a match can still add
                        // nothing, because later branches are not tried.
                        if (profileType == Convert.ToInt16(ProfileType.PSTTorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget"))
                        {
                            // M2CP devices on TorqueProfileWidget get no PST torque item; the row
                            // is dropped instead of falling through to the later
                            // PSTTorqueProfileType branch.
                            if (!(device.Identity.DeviceModel == ActuatorModelType.M2CP.ToString())) {
                                // Label example: with tag "V1" and description "after service",
                                // the list label is "<value> (<PST torque text>) after service"
                                // and the overlay label "V1  <value>  (<PST torque text>) after
                                // service", with two spaces around value.
                                dataSetLabel = value + " (" + ResourceProvider.GetString("res_PSTTorque") + ") " + description;
                                overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_PSTTorque") + ") " + description;
                                myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.FSTTorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget"))
                        {
                            // Same M2CP exclusion as the PST branch, here for FST torque rows on
                            // TorqueProfileWidget.
                            if (!(device.Identity.DeviceModel == ActuatorModelType.M2CP.ToString())) {
                                dataSetLabel = value + " (" + ResourceProvider.GetString("res_FSTTorque") + ") " + description;
                                overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_FSTTorque") + ") " + description;
                                myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.EFSCurve) && device.WidgetSetName.Equals("EFSCurveWidget"))
                        {
                            // CurveID is appended right after the localized text with no space, so
                            // CurveID 2 gives "(<EFS curve text>2)".
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_EFSCurve") + Convert.ToString(dataRow["CurveID"]) + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_EFSCurve") + Convert.ToString(dataRow["CurveID"]) + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.PSTTorqueProfileType))
                        {
                            // Reached by PST torque rows whose widget set is not
                            // TorqueProfileWidget. Because this branch has no widget condition of
                            // its own, no later branch ever sees PST torque rows, and widget sets
                            // other than these two add nothing for them.
                            if (device.WidgetSetName.Equals("PSTFSTTorqueProfileWidget") || device.WidgetSetName.Equals("PSTCurveWidget"))
                            {
                                var dataSetName = string.Empty;
                                var overlayDataSetName = string.Empty;
                                // PSTCurveWidget labels the row as a numbered PST curve using
                                // CurveID, in the same no-space form as the EFS curve label.
                                if (device.WidgetSetName.Equals("PSTCurveWidget"))
                                {
                                    dataSetName = value + " (" + ResourceProvider.GetString("res_PSTCurve") + Convert.ToString(dataRow["CurveID"]) + ") " + description;
                                    overlayDataSetName = tag + "  " + value + "  (" + ResourceProvider.GetString("res_PSTCurve") + Convert.ToString(dataRow["CurveID"]) + ") " + description;
                                }
                                else
                                {
                                    // The PSTFSTTorqueProfileWidget gets the same plain PST torque
                                    // label as the TorqueProfileWidget branch, without any model
                                    // check.
                                    dataSetName = value + " (" + ResourceProvider.GetString("res_PSTTorque") + ") " + description;
                                    overlayDataSetName = tag + "  " + value + "  (" + ResourceProvider.GetString("res_PSTTorque") + ") " + description;
                                }
                                myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetName, OverlayDataSetValue = overlayDataSetName });
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.FSTTorqueProfileType) && device.WidgetSetName.Equals("PSTFSTTorqueProfileWidget"))
                        {
                            // FST torque rows on widget sets other than TorqueProfileWidget and
                            // PSTFSTTorqueProfileWidget reach no branch and are skipped.
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_FSTTorque") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_FSTTorque") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.PSTArchiveTorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget"))
                        {
                            // Archived PST torque rows follow the same M2CP exclusion on
                            // TorqueProfileWidget, while their PSTFSTTorqueProfileWidget branch
                            // further down has no model check.
                            if (!(device.Identity.DeviceModel == ActuatorModelType.M2CP.ToString())) {
                                dataSetLabel = value + " (" + ResourceProvider.GetString("res_PSTArchiveTorque") + ") " + description;
                                overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_PSTArchiveTorque") + ") " + description;
                                myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.FSTArchiveTorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget"))
                        {
                            if (!(device.Identity.DeviceModel == ActuatorModelType.M2CP.ToString())) {
                                dataSetLabel = value + " (" + ResourceProvider.GetString("res_FSTArchiveTorque") + ") " + description;
                                overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_FSTArchiveTorque") + ") " + description;
                                myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.PSTArchiveTorqueProfileType) && device.WidgetSetName.Equals("PSTFSTTorqueProfileWidget"))
                        {
                            // On PSTFSTTorqueProfileWidget archived PST and FST rows are listed
                            // for every device model.
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_PSTArchiveTorque") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_PSTArchiveTorque") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.FSTArchiveTorqueProfileType) && device.WidgetSetName.Equals("PSTFSTTorqueProfileWidget"))
                        {
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_FSTArchiveTorque") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_FSTArchiveTorque") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.TorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget")
                            && !(device.Identity.DeviceModel == ActuatorModelType.XTE3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON2000.ToString() || device.Identity.DeviceModel == ActuatorModelType.EFS.ToString() || device.Identity.DeviceModel == ActuatorModelType.F01.ToString()))
                        {
                            // Plain torque rows on TorqueProfileWidget for devices outside the
                            // five models XTE3000, ICON3000, ICON2000, EFS and F01 take the
                            // "res_Torque" label. The next branch handles those five models with
                            // the torque profile label instead.
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_Torque") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_Torque") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.TorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget"))
                        {
                            // Rows reaching here already failed the previous branch's model test,
                            // so their model is one of the five listed.
                            if (device.Identity.DeviceModel == ActuatorModelType.XTE3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON2000.ToString() || device.Identity.DeviceModel == ActuatorModelType.EFS.ToString() || device.Identity.DeviceModel == ActuatorModelType.F01.ToString())
                            {
                                dataSetLabel = value + " (" + ResourceProvider.GetString("res_TorqueProfile") + ") " + description;
                                overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_TorqueProfile") + ") " + description;
                                myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.TorqueCurveType))
                        {
                            // Torque curves are listed only for the two torque-curve widget sets
                            // and only for the five models above; any other combination skips the
                            // row.
                            if (device.WidgetSetName.Equals("TorqueCurveWidget") || device.WidgetSetName.Equals("XTERS232TorqueCurveWidget"))
                            {
                                if (device.Identity.DeviceModel == ActuatorModelType.XTE3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON2000.ToString() || device.Identity.DeviceModel == ActuatorModelType.EFS.ToString() || device.Identity.DeviceModel == ActuatorModelType.F01.ToString())
                                {
                                    dataSetLabel = value + " (" + ResourceProvider.GetString("res_TorqueCurve") + ") " + description;
                                    overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_TorqueCurve") + ") " + description;
                                    myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                                }
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.ReferenceTorqueCurveType))
                        {
                            // Reference torque curves use the same widget and model filter as
                            // torque curves.
                            if (device.WidgetSetName.Equals("TorqueCurveWidget") || device.WidgetSetName.Equals("XTERS232TorqueCurveWidget"))
                            {
                                if (device.Identity.DeviceModel == ActuatorModelType.XTE3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON3000.ToString() || device.Identity.DeviceModel == ActuatorModelType.ICON2000.ToString() || device.Identity.DeviceModel == ActuatorModelType.EFS.ToString() || device.Identity.DeviceModel == ActuatorModelType.F01.ToString())
                                {
                                    dataSetLabel = value + " (" + ResourceProvider.GetString("res_ReferenceTorqueCurve") + ") " + description;
                                    overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_ReferenceTorqueCurve") + ") " + description;
                                    myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                                }
                            }
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.ArchiveTorqueProfileType) && device.WidgetSetName.Equals("TorqueProfileWidget"))
                        {
                            // Archived torque rows have no model check, unlike the archived PST
                            // and FST rows on the same widget set.
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_ArchiveTorque") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_ArchiveTorque") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.PSTPressureProfileType) && device.WidgetSetName.Equals("PressureProfileWidget"))
                        {
                            // From here on, each branch pairs one profile type with exactly one
                            // widget set and applies no model check.
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_Pressure") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_Pressure") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.PSTArchivePressureProfileType) && device.WidgetSetName.Equals("PressureProfileWidget"))
                        {
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_ArchivePressure") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_ArchivePressure") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.MaxTorqueProfileType) && device.WidgetSetName.Equals("MaxTorqueProfileWidget"))
                        {
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_MaxTorque") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_MaxTorque") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.PSTReferenceCurveProfileType) && device.WidgetSetName.Equals("PSTCurveWidget"))
                        {
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_PSTReferenceCurve") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_PSTReferenceCurve") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.EFSReferenceCurve) && device.WidgetSetName.Equals("EFSCurveWidget"))
                        {
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_EFSReferenceCurve") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_EFSReferenceCurve") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                        else if (profileType == Convert.ToInt16(ProfileType.SelfCalibrationPressureProfileType) && device.WidgetSetName.Equals("SelfCalibrationPressureProfileWidget"))
                        {
                            dataSetLabel = value + " (" + ResourceProvider.GetString("res_SelfCalibrationPressure") + ") " + description;
                            overlayLabel = tag + "  " + value + "  (" + ResourceProvider.GetString("res_SelfCalibrationPressure") + ") " + description;
                            myDataSetValues.Add(new DataSetValue { ActualValue = key, DisplayValue = value, DataSetValues = dataSetLabel, OverlayDataSetValue = overlayLabel });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the loop is logged and ends it; items added before the
                // failure are still returned as a partial list.
                Log.ErrorException("SQLDatabase::GetTorqueProfileDataSetID(): ", ex);
            }
            return myDataSetValues;
        }

        /**
         * Get a list of DataSets from Diagnostics that
         * belong to the given 'tag'.
         */
        public ObservableCollectionEx<DataSetValue> GetTrendAnalysisDataSetCollection(string tag, IDevice device)
        {
            // Receives one DatasetType enum value used in the query's HAVING filter; every branch
            // below overwrites the initial 0.
            int datasetType = 0;
            string analysisType = string.Empty;
            // Created before the try, so it is returned even if tag resolution or the query fails.
            ObservableCollectionEx<DataSetValue> myDataSetValues = new ObservableCollectionEx<DataSetValue>();

            DataTable dataTable = new DataTable();

            try
            {
                // Unlike the profile builder, tag resolution sits inside the try, so a failure
                // here is logged and yields an empty list.
                string TagKey = GetTagKey(tag);

                // The widget set name picks both the dataset type and the localized analysis text.
                // Any widget other than the timestamp and position ones falls back to elapsed-time
                // trends.
                if (device.WidgetSetName.Equals("TimestampAdvancedDiagnosticsWidget"))
                {
                    datasetType = (int)DatasetType.DiagnosticsTimestampMultiAxes;
                    // The text comes from the device's own ResourceProvider, whereas the profile
                    // builder uses ResourceProvider directly.
                    analysisType = device.ResourceProvider.GetString("res_TrendsAnalysisByTimestamp");
                }
                else if (device.WidgetSetName.Equals("PositionAdvancedDiagnosticsWidget"))
                {
                    datasetType = (int)DatasetType.DiagnosticsPositionMultiAxes;
                    analysisType = device.ResourceProvider.GetString("res_TrendsAnalysisByPosition");
                }
                else
                {
                    datasetType = (int)DatasetType.DiagnosticsElapsedTimeMultipleAxes;
                    analysisType = device.ResourceProvider.GetString("res_TrendsAnalysisByElapsedTime");
                }

                // Grouping by TagKey, DatasetID and DatasetType returns each dataset once, however
                // many trend-parameter rows it stores; HAVING keeps only the chosen type and this
                // tag. Example: type 5 and key 12 give "... Having DatasetType = 5 and TagKey =
                // 12". The key goes in unquoted, so with an unknown tag the comparison has no
                // right side, the query fails, and the catch returns an empty list.
                string query = string.Format("select {0},{1},{2} from {3} Group By {0},{1},{2} Having {2} = {4} and {0} = {5}", 
                    "TagKey", "DatasetID", "DatasetType", "TagDiagnosticsTrendParams",
                    datasetType, TagKey);

                foreach (DataRow dataRow in GetDataTablebyQuery(query).Rows)
                {
                    // Same split of DatasetID as in the profile builder: milliseconds for
                    // ActualValue, whole seconds for DisplayValue.
                    string key = string.Format("{0:dd MMM yyyy HH:mm:ss.fff}", dataRow["DatasetID"]);
                    string value = string.Format("{0:dd MMM yyyy HH:mm:ss}", dataRow["DatasetID"]);

                    // Descriptions are matched on the resolved key and the DatasetID text, as in
                    // the profile builder.
                    DataRow descriptionRow = (from dtRow in GetDataTable("Description").Select() where dtRow.ItemArray[0].ToString() == TagKey && dtRow.ItemArray[1].ToString() == dataRow["DatasetID"].ToString() select dtRow).FirstOrDefault();

                    string description = descriptionRow == null ? String.Empty : descriptionRow[2].ToString();

                    // Label example: with tag "V1" and no description, the list label is "<value>
                    // (<elapsed-time text>) " and the overlay label "V1  <value>  (<elapsed-time
                    // text>) ".
                    string dataSetName = value + " (" + analysisType + ") " + description;
                    string overlayDataSetName = tag + "  " + value + "  (" + analysisType + ") " + description;

                    // Unlike profile items, trend items also record the tag's TagKey.
                    myDataSetValues.Add(new DataSetValue { TagKey = TagKey, ActualValue = key, DisplayValue = value, DataSetValues = dataSetName, OverlayDataSetValue = overlayDataSetName });
                }
            }
            catch (Exception ex)
            {
                // Logs the failure; the items collected so far are returned below.
                Log.ErrorException("SQLDatabase::GetTrendAnalysisDataSetCollection(): ", ex);
            }
            return myDataSetValues;
        }

        /// <summary>
        /// Compares each row's Tag column to tag as a case-sensitive string. The loop does not stop
        /// at the first hit, so with duplicate tag names the last row's key wins.
        /// </summary>
        public string GetTagKey(string tag)
        {
            // An empty string is the not-found result, returned when no row matches or the table
            // is null.
            string TagKey = string.Empty;
            DataTable dataTable = GetDataTable("Tag");
            if (dataTable == null)
                return TagKey;

            foreach (DataRow dataRow in dataTable.Rows)
                if (dataRow["Tag"].ToString() == tag)
                    TagKey = dataRow["TagKey"].ToString();

            return TagKey;
        }

        /// <summary>
        /// Same scan of the Tag table as GetTagKey but returns the ActuatorModel column; the last
        /// matching row wins, and no match or a null table gives an empty string.
        /// </summary>
        public string GetActuatorModel(string tag)
        {
            string ActuatorModel = string.Empty;
            DataTable dataTable = GetDataTable("Tag");
            if (dataTable == null)
                return ActuatorModel;

            foreach (DataRow dataRow in dataTable.Rows)
                if (dataRow["Tag"].ToString() == tag)
                    ActuatorModel = dataRow["ActuatorModel"].ToString();

            return ActuatorModel;
        }

        /// <summary>
        /// Returns the integer in keyColumn from the first row where columName equals value, or 0
        /// when no row matches; callers cannot tell a stored key of 0 from no match.
        /// </summary>
        public int GetPrimaryKey(string tableName, string columName, string keyColumn, string value)
        {
            DataTable dataTable = new DataTable();

            // Only the table and column names are formatted into the SQL text, while value is
            // bound as the @value parameter. Example: ("Tag", "Tag", "TagKey", "V1") gives "SELECT
            // TagKey FROM Tag WHERE Tag=@value".
            string query = string.Format("SELECT {0} FROM {1} WHERE {2}=@value", keyColumn, tableName, columName, value);
            using (var command = this.GetCommand(query))
            {
                command.Parameters.AddWithValue("@value", value);

                using (var adapter = this.GetAdapter(command))
                {
                    using (var commandBuilder = this.GetCommandBuilder(adapter))
                    {    
                        DataSet dataSet = new DataSet();
                        // The connection is opened only around Fill and closed right after, so the
                        // loop below works on rows already copied into the DataSet.
                        this.OpenConnection();
                        adapter.Fill(dataSet);
                        this.CloseConnection();

                        // Returns from the first row whose key cell passes the null check,
                        // converted with Convert.ToInt32.
                        foreach (DataRow row in dataSet.Tables[0].Rows)
                        {
                            if (row[keyColumn] != null)
                            {
                                return Convert.ToInt32(row[keyColumn]);
                            }
                        }
                    }
                }
            }           
            // Reached when the query returns no rows.
            return 0;
        }
    }
}
