/*
 * Writes edited values of one column back to a table, compacts or repairs a SQL Server Compact
 * database file, and builds the list of saved datasets that a widget can choose from.
 * WriteSingleColumnValues fills a DataSet from the whole table, changes only the cells whose text
 * differs, and pushes those rows back through the adapter's Update. Compact and Repair close the
 * shared SqlCeConnection, run SqlCeEngine against its connection string, and reopen the connection
 * after the try block. GetDatasetCollection picks a source table by widget name, keeps the rows
 * for one tag key, and filters them by DatasetType or ProfileType and device model. Each kept row
 * is labelled with its formatted DatasetID and any matching comment from the Description table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

using SOLRELIO;
using SOLRELIO.Core;

using System.Data.Common;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        #region Public Methods
        /// <summary>
        /// Rows are matched to rowValues by position: row i of the filled table gets rowValues[i],
        /// so the list must follow the table's fill order and hold at least as many items as there
        /// are rows. For example, rows holding "a","b","c" with rowValues ["a","x","c"] change only
        /// row 1, so Update sends a single update.
        /// </summary>
        public void WriteSingleColumnValues(string tableName, string columnName, List<string> rowValues)
        {
            DataSet dataSet = new DataSet();
            DataTable dataTable = new DataTable();
            // The whole table is selected so the command builder can derive the update command
            // from its full schema; a command builder needs a primary key or unique column to do
            // that.
            string query = string.Format("SELECT * FROM {0}", tableName);
            // GetAdapter returns a dynamic object, so Fill, Update and disposal are bound at run
            // time and a mismatch only shows when the method runs.
            dynamic adapter = GetAdapter(query);
            using (adapter)
            {
                // Open Connection
                using (dynamic databasecmdbuilder = GetCommandBuilder(adapter))
                {
                    // The command builder is created before the connection is opened and stays
                    // alive until Update has run, because it supplies the commands Update uses.
                    OpenConnection();

                    // Fill loads every row of the table into memory, and the rows arrive as the
                    // first table of the DataSet.
                    adapter.Fill(dataSet);

                    dataTable = dataSet.Tables[0];

                    // The loop is bounded by the table's row count, not by rowValues: extra values
                    // are ignored, and a shorter list throws ArgumentOutOfRangeException before
                    // anything is written.
                    for (int index = 0; index < dataTable.Rows.Count; index++)
                    {
                        // To maintain the insertion time for the rows inserted earlier, need to check the text changed event for the certain column
                        // if no change, do not update, this helps to maintain the insertion time
                        // If one of the column for the row changed, the insertion time for whole row is updated
                        if (dataTable.Rows[index][columnName] != null && dataTable.Rows[index][columnName].ToString() != rowValues[index])
                        {
                            // Only an assignment marks a row as Modified; rows left untouched stay
                            // Unchanged and Update skips them. A DBNull cell reads as an empty
                            // string, so an empty value leaves it as it is.
                            dataTable.Rows[index][columnName] = rowValues[index];
                        }
                    }

                    // Update sends one command for each row marked Modified in the DataSet.
                    adapter.Update(dataSet);
                    // Nothing here catches exceptions, so when Fill or Update throws, the method
                    // exits before reaching this line.
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Release the unused space from the database
        /// </summary>        
        public bool Compact()
        {
            // Starts as true; only a general exception sets it to false, while a SqlCeException is
            // logged and the method still reports success.
            bool retValue = true;
            try
            {
                // Only SQL Server Compact connections are compacted; any other connection type
                // skips straight to the reopen below.
                if (DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                {
                    // SqlCeEngine needs the database file closed, so an open shared connection is
                    // closed first.
                    if (SqlCeConnection != null && SqlCeConnection.State == ConnectionState.Open)
                    {
                        SqlCeConnection.Close();
                    }

                    // The engine is built from the shared connection's own connection string, so
                    // it acts on the same file.
                    var t = new SqlCeEngine(SqlCeConnection.ConnectionString);
                    // With a null argument the compacted database keeps the source's connection
                    // settings and replaces the file in place.
                    t.Compact(null);
                }
            }
            catch (SqlCeException ex)
            {
                // This message is logged for every SqlCeException, whatever its real cause, and
                // retValue stays true.
                Log.Error("Possible file version mismatch detected between ADO.NET Provider and native binaries of SQL Server Compact which could result in an incorrect functionality. This could be due to the presence of multiple instances of SQL Server Compact of different versions or due to wrong binaries with same name as SQL Server Compact binaries. Please install SQL Server Compact binaries of matching version.\n Exception: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its stack and reported to the caller as false.
                Log.ErrorException("SQLDatabase::Compact(): ", ex);
                retValue = false;
            }
            // The connection is reopened after either outcome so later queries on the shared
            // connection still work; an exception thrown here is not caught.
            SqlCeConnection.Open();
            return retValue;
        }

        /// <summary>
        ///  Repairs the database, deleting corrupted rows, and reopens the connection afterwards.
        /// </summary>        
        public bool Repair()
        {
            // As in Compact, only a general exception makes the result false; a SqlCeException is
            // logged and the result stays true.
            bool retValue = true;
            try
            {
                // Only SQL Server Compact connections are repaired; other connection types go
                // straight to the reopen below.
                if (DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                {
                    // The database file must be closed while SqlCeEngine repairs it.
                    if (SqlCeConnection != null && SqlCeConnection.State == ConnectionState.Open)
                    {
                        SqlCeConnection.Close();
                    }

                    // The engine targets the same file through the shared connection's string.
                    var t = new SqlCeEngine(SqlCeConnection.ConnectionString);
                    // DeleteCorruptedRows drops the rows that cannot be recovered instead of
                    // keeping them, and a null argument keeps the existing connection settings.
                    t.Repair(null, RepairOption.DeleteCorruptedRows);
                }
            }
            catch (SqlCeException ex)
            {
                // Logged for every SqlCeException; the caller still receives true.
                Log.Error("Possible file version mismatch detected between ADO.NET Provider and native binaries of SQL Server Compact which could result in an incorrect functionality. This could be due to the presence of multiple instances of SQL Server Compact of different versions or due to wrong binaries with same name as SQL Server Compact binaries. Please install SQL Server Compact binaries of matching version.\n Exception: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and returned as false.
                Log.ErrorException("SQLDatabase::Repair(): ", ex);
                retValue = false;
            }
            // Reopened whatever the outcome so the shared connection is usable after the repair.
            SqlCeConnection.Open();
            return retValue;
        }
        #endregion Public Methods

        /// <summary>
        /// Returns the datasets stored for one tag that suit the given widget and device model.
        /// ActualValue holds the DatasetID to the millisecond, and DisplayValue holds it to the
        /// second plus a label and comment. An unknown widget name leaves the source table empty,
        /// so only the optional "&lt;new&gt;" entry comes back. Any exception is logged, and the
        /// entries collected up to that point are returned.
        /// </summary>
        public ObservableCollection<DataSetValue> GetDatasetCollection(string widgetName, string tag, bool isNewRequired, string DeviceModel = "")
        {
            ObservableCollection<DataSetValue> dataSetValue = new ObservableCollection<DataSetValue>();

            DataTable dataTable = new DataTable();

            string displayName = string.Empty;

            try
            {
                // The status-config table is read first, but whenever it comes back with a Rows
                // collection, it is replaced by the status-monitor table, which is then the one
                // filtered below.
                if (widgetName.Equals("StatusMonitorWidget"))
                {
                    dataTable = GetDataTable("TagStatusConfigParams");
                    displayName = "TagStatusConfigParams";
                    if (dataTable != null && dataTable.Rows != null)
                    {
                        dataTable = GetDataTable("TagStatusMonitorParams");
                        displayName = "TagStatusMonitorParams";
                    }
                }
                else if (widgetName.Equals("DetailedSetUpWidget"))
                {
                    dataTable = GetDataTable("TagConfigurationParams");
                    displayName = "TagConfigurationParams";
                }
                else if (widgetName.Equals("TorqueProfileWidget") ||
                    widgetName.Equals("PressureProfileWidget") ||
                    widgetName.Equals("SelfCalibrationPressureProfileWidget") ||
                    widgetName.Equals("MaxTorqueProfileWidget") ||
                    widgetName.Equals("TorqueCurveWidget") ||
                    widgetName.Equals("XTERS232TorqueCurveWidget") ||
                    widgetName.Equals("PSTFSTTorqueProfileWidget") ||
                    widgetName.Equals("PSTCurveWidget") ||
                    widgetName.Equals("EFSCurveWidget"))
                {
                    dataTable = GetDataTable("TagProfile");
                    displayName = "TagProfile";
                }
                else if (widgetName.Equals("FactorySettingWidget"))
                {
                    // HQDCM32 and HQDCM33 devices keep their factory datasets in the status-config
                    // table; every other model uses the configuration table.
                    if (DeviceModel.Equals(ActuatorModelType.HQDCM32.ToString()) || (DeviceModel.Equals(ActuatorModelType.HQDCM33.ToString())))
                    {
                        dataTable = GetDataTable("TagStatusConfigParams");
                        displayName = "TagStatusConfigParams";
                    }
                    else
                    {
                        dataTable = GetDataTable("TagConfigurationParams");
                        displayName = "TagConfigurationParams";
                    }
                }
                else if (widgetName.Equals("TimestampAdvancedDiagnosticsWidget") ||
                     widgetName.Equals("PositionAdvancedDiagnosticsWidget") ||
                     widgetName.Equals("ElapsedTimeAdvancedDiagnosticsWidget"))
                {
                    // The diagnostics trend table holds many rows per dataset, so grouping by
                    // TagKey, DatasetID and DatasetType reduces them to one row each. For example,
                    // 500 trend rows of one dataset produce a single entry.
                    displayName = "TagDiagnosticsTrendParams";
                    var sqlQuery = string.Format("select {0},{1},{2} from {3} Group By {0},{1},{2}", "TagKey",
                                                 "DatasetID", "DatasetType", displayName);
                    dataTable = GetDataTablebyQuery(sqlQuery);
                }

                // Description rows are read by position: column 0 is the tag key, column 1 the
                // dataset ID and column 2 the comment text.
                DataTable dtDescription = GetDataTable("Description");


                // When requested, the "<new>" entry comes first and has an empty ActualValue, so
                // callers can tell it apart from a stored dataset.
                if (isNewRequired)
                {
                    dataSetValue.Add(new DataSetValue { ActualValue = string.Empty, DisplayValue = "<new>" });
                }

                // Create row based on tag selection
                string tagKey = GetTagKey(tag);

                // Only rows whose TagKey equals the key that GetTagKey derives from the tag are
                // listed, in the table's row order.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    if (dataRow["TagKey"].ToString() == tagKey)
                    {
                        // The date pattern applies when DatasetID holds a DateTime. The
                        // millisecond form goes into ActualValue so that two datasets saved within
                        // the same second stay distinct, while the display form drops the
                        // fraction.
                        string actualValue = string.Format("{0:dd MMM yyyy HH:mm:ss.fff}", dataRow["DatasetID"]);
                        string datasetID = string.Format("{0:dd MMM yyyy HH:mm:ss}", dataRow["DatasetID"]);

                        // The description lookup compares against DatasetID's default ToString
                        // text, not the formatted strings above, and takes the first match only.
                        DataRow dtDesRow = dtDescription.Select()
                            .Where(dtRow => dtRow.ItemArray[0].ToString() == tagKey && dtRow.ItemArray[1].ToString() == dataRow["DatasetID"].ToString())
                            .FirstOrDefault();

                        // Without a description the comment is empty, so the display text ends in
                        // a trailing space.
                        string comment = dtDesRow == null ? string.Empty : dtDesRow[2].ToString();

                        // Column presence is checked for each matching row. DatasetType is tested
                        // before ProfileType, so a table with both columns is filtered by
                        // DatasetType only.
                        bool isDatasetTypeAvailable = GetColumn(displayName, "DatasetType");
                        bool isDatasetProfileTypeAvailable = GetColumn(displayName, "ProfileType");
                        // Checks DB backward compatibility
                        if (isDatasetTypeAvailable)
                        {
                            // Rows with a null DatasetType are left out of the list entirely.
                            if (dataRow["DatasetType"].Equals(DBNull.Value)) continue;

                            // Each named widget keeps only its own DatasetType. Any other widget
                            // whose table has a DatasetType column falls to the default case and
                            // lists every row for the tag.
                            switch (widgetName)
                            {
                                case "StatusMonitorWidget":
                                    // Status, setup and factory types are read as Int16 and the
                                    // diagnostics types as Int32; both are compared as integers
                                    // with the enum value.
                                    if (Convert.ToInt16(dataRow["DatasetType"]) == (int)DatasetType.StatusMonitor)
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                                case "DetailedSetUpWidget":
                                    if (Convert.ToInt16(dataRow["DatasetType"]) == (int)DatasetType.DetailedSetUp)
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                                case "FactorySettingWidget":
                                    if (Convert.ToInt16(dataRow["DatasetType"]) == (int)DatasetType.Factory)
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                                case "TimestampAdvancedDiagnosticsWidget":
                                    if (Convert.ToInt32(dataRow["DatasetType"]) == (int)DatasetType.DiagnosticsTimestampMultiAxes)
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                                case "PositionAdvancedDiagnosticsWidget":
                                    if (Convert.ToInt32(dataRow["DatasetType"]) == (int)DatasetType.DiagnosticsPositionMultiAxes)
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                                case "ElapsedTimeAdvancedDiagnosticsWidget":
                                    if (Convert.ToInt32(dataRow["DatasetType"]) == (int)DatasetType.DiagnosticsElapsedTimeMultipleAxes)
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                                default:
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                                    break;
                            }
                        }
                        else if (isDatasetProfileTypeAvailable)
                        {
                            // A DBNull ProfileType makes Convert throw InvalidCastException, which
                            // ends the whole scan through the outer catch.
                            Int16 profileType = Convert.ToInt16(dataRow["ProfileType"]);

                            // The checks below run in order, and each one that adds an entry also
                            // continues, so the first match decides the label. A non-M2CP device
                            // here gets "Torque Profile", and an M2CP device falls through to the
                            // "Torque" label further down.
                            if (profileType == Convert.ToInt16(ProfileType.TorqueProfileType) && widgetName.Equals("TorqueProfileWidget"))
                            {
                                if (!DeviceModel.Equals(ActuatorModelType.M2CP.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Torque Profile " + comment });
                                    continue;
                                }
                            }
                            // FST torque profiles of non-M2CP devices are added here; the M2CP
                            // case is handled by a later check with the same label, so FST torque
                            // rows appear for every device model.
                            if (profileType == Convert.ToInt16(ProfileType.FSTTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                if (!DeviceModel.Equals(ActuatorModelType.M2CP.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "FST Torque " + comment });
                                    continue;
                                }
                            }
                            // Under the PST/FST widget, PST torque profiles are listed only for
                            // M2CP devices.
                            if (profileType == Convert.ToInt16(ProfileType.PSTTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                if (DeviceModel.Equals(ActuatorModelType.M2CP.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Torque " + comment });
                                    continue;
                                }
                            }
                            // The torque profile widget lists PST torque profiles only for TEC2
                            // devices.
                            if (profileType == Convert.ToInt16(ProfileType.PSTTorqueProfileType) && widgetName.Equals("TorqueProfileWidget"))
                            {
                                if (DeviceModel.Equals(ActuatorModelType.TEC2.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Torque " + comment });
                                    continue;
                                }
                            }
                            // This branch and the EFS branch below read the CurveID column and
                            // append it right after "PST Curve" with no space between them. A
                            // table without that column throws, and the outer catch ends the scan.
                            if (profileType == Convert.ToInt16(ProfileType.PSTTorqueProfileType) && widgetName.Equals("PSTCurveWidget"))
                            {
                                if (DeviceModel.Equals(ActuatorModelType.ICON3000.ToString()) || DeviceModel.Equals(ActuatorModelType.XTE3000.ToString()) || DeviceModel.Equals(ActuatorModelType.ICON2000.ToString()) || DeviceModel.Equals(ActuatorModelType.EFS.ToString()) || DeviceModel.Equals(ActuatorModelType.F01.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Curve" + dataRow["CurveID"].ToString() + " " + comment });
                                    continue;
                                }
                            }
                            // EFS curves are listed only for the same five device models that the
                            // PST curve branch accepts.
                            if (profileType == Convert.ToInt16(ProfileType.EFSCurve) && widgetName.Equals("EFSCurveWidget"))
                            {
                                if (DeviceModel.Equals(ActuatorModelType.ICON3000.ToString()) || DeviceModel.Equals(ActuatorModelType.XTE3000.ToString()) || DeviceModel.Equals(ActuatorModelType.ICON2000.ToString()) || DeviceModel.Equals(ActuatorModelType.EFS.ToString()) || DeviceModel.Equals(ActuatorModelType.F01.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " EFS Curve" + dataRow["CurveID"].ToString() + " " + comment });
                                    continue;
                                }
                            }
                            if (profileType == Convert.ToInt16(ProfileType.FSTTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                if (DeviceModel.Equals(ActuatorModelType.M2CP.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "FST Torque " + comment });
                                    continue;
                                }
                            }
                            // Archive profiles of non-M2CP devices are added here and then skip
                            // the rest, so the unconditional archive branches below add them only
                            // for M2CP devices, and each row still appears once.
                            if (profileType == Convert.ToInt16(ProfileType.PSTArchiveTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                if (!DeviceModel.Equals(ActuatorModelType.M2CP.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Archive Torque " + comment });
                                    continue;
                                }
                            }
                            if (profileType == Convert.ToInt16(ProfileType.FSTArchiveTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                if (!DeviceModel.Equals(ActuatorModelType.M2CP.ToString()))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "FST Archive Torque " + comment });
                                    continue;
                                }
                            }
                            // These archive branches carry no continue, because nothing after them
                            // adds an entry for the same row.
                            if (profileType == Convert.ToInt16(ProfileType.PSTArchiveTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Archive Torque " + comment });
                            }
                            else if (profileType == Convert.ToInt16(ProfileType.FSTArchiveTorqueProfileType) && widgetName.Equals("PSTFSTTorqueProfileWidget"))
                            {
                                dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "FST Archive Torque " + comment });
                            }
                            else
                            {
                                // A torque profile of a model outside this list is labelled
                                // "Torque" here; the next check gives the listed models "Torque
                                // Profile".
                                if (profileType == Convert.ToInt16(ProfileType.TorqueProfileType) && widgetName.Equals("TorqueProfileWidget"))
                                {
                                    if (!DeviceModel.Equals(ActuatorModelType.XTE3000.ToString()) && !DeviceModel.Equals(ActuatorModelType.ICON3000.ToString()) && !DeviceModel.Equals(ActuatorModelType.ICON2000.ToString()) && !DeviceModel.Equals(ActuatorModelType.EFS.ToString())
                                        && !DeviceModel.Equals(ActuatorModelType.F01.ToString()))
                                    {
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Torque " + comment });
                                        continue;
                                    }
                                }
                                if (profileType == Convert.ToInt16(ProfileType.TorqueProfileType) && widgetName.Equals("TorqueProfileWidget"))
                                {
                                    if (DeviceModel.Equals(ActuatorModelType.XTE3000.ToString()) || DeviceModel.Equals(ActuatorModelType.ICON3000.ToString()) || DeviceModel.Equals(ActuatorModelType.ICON2000.ToString()) || DeviceModel.Equals(ActuatorModelType.EFS.ToString()) || DeviceModel.Equals(ActuatorModelType.F01.ToString()))
                                    {
                                        dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Torque Profile " + comment });
                                        continue;
                                    }
                                }
                                // From here on each pairing of profile type and widget adds at
                                // most one entry, and Torque Curve or Reference Torque Curve rows
                                // go to both torque curve widgets under the same labels.
                                if (profileType == Convert.ToInt16(ProfileType.TorqueCurveType) && widgetName.Equals("XTERS232TorqueCurveWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Torque Curve " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.TorqueCurveType) && widgetName.Equals("TorqueCurveWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Torque Curve " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.ReferenceTorqueCurveType) && widgetName.Equals("XTERS232TorqueCurveWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Reference Torque Curve " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.ReferenceTorqueCurveType) && widgetName.Equals("TorqueCurveWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Reference Torque Curve " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.MaxTorqueProfileType) && widgetName.Equals("MaxTorqueProfileWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Max Torque " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.ArchiveTorqueProfileType) && widgetName.Equals("TorqueProfileWidget"))
                                {
                                    // Archived torque profiles are listed by the torque profile
                                    // widget for any device model.
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Archive Torque " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.PSTPressureProfileType) && widgetName.Equals("PressureProfileWidget"))
                                {
                                    // The pressure profile widget lists both live and archived PST
                                    // pressure profiles, each with its own label.
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Pressure " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.PSTArchivePressureProfileType) && widgetName.Equals("PressureProfileWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Archived Pressure " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.PSTReferenceCurveProfileType) && widgetName.Equals("PSTCurveWidget"))
                                {
                                    // Reference curves are added for any device model, unlike the
                                    // PST and EFS curves above.
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "PST Reference Curve " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.EFSReferenceCurve) && widgetName.Equals("EFSCurveWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "EFS Reference Curve " + comment });
                                }
                                else if (profileType == Convert.ToInt16(ProfileType.SelfCalibrationPressureProfileType) && widgetName.Equals("SelfCalibrationPressureProfileWidget"))
                                {
                                    dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + "Self Calibration Pressure " + comment });
                                }
                            }
                        }
                        else
                        {
                            // Tables with neither a DatasetType nor a ProfileType column list
                            // every row for the tag, with no filtering.
                            dataSetValue.Add(new DataSetValue { ActualValue = actualValue, DisplayValue = datasetID + " " + comment });
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or filtering is logged under the name GetDataSetID and
                // ends the scan early.
                Log.ErrorException("SQLDatabase::GetDataSetID(): ", ex);
            }
            // The collection is never null; at worst it holds only the entries added before a
            // failure.
            return dataSetValue;
        }
    }
}
