/*
 * Loads a device configuration from a path through the base configuration class and looks up
 * entries in its sections. Data item definitions come from the section named by _DataItemSection,
 * and task definitions come from a section named taskSection. The list of object numbers is built
 * from the data item section on first request and cached in _ObjectList. It therefore reflects
 * whatever was loaded before that first call, because Load does not clear the cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace SOLRELIO.XTERS232
{
    public class XTERS232DeviceConfiguration : SOLRELIO.Configuration.Configuration, IXTERS232DeviceConfiguration
    {
        #region Constructor

        public XTERS232DeviceConfiguration()
        {
        }

        /// <summary>
        /// Only records the path; this constructor itself reads nothing, so Load must still be
        /// called.
        /// </summary>
        public XTERS232DeviceConfiguration(string configurationPath)
        {
            ConfigurationPath = configurationPath;
        }

        #endregion

        #region Destructor
        #endregion

        #region Public & Protected Members

        /// <summary>
        /// Name of the section holding the data item definitions, shared by GetListOfObjectsToRead
        /// and GetDataItemDefinition.
        /// </summary>
        private static readonly String _DataItemSection = "variableSection";

        public string ConfigurationPath { get; set; }

        /// <summary>
        /// Null until GetListOfObjectsToRead first runs, then the cached list it returns on every
        /// call.
        /// </summary>
        List<int> _ObjectList;

        #endregion

        #region Implementation of IConfiguration

        public override void Initialize()
        {
        }

        /// <summary>Load a configuration from the specified path.</summary>
        /// <param name="configurationPath">The configuration path.</param>
        /// <returns>Returns true is to the specified path is loaded successfully.</returns>
        public override bool Load(string configurationPath)
        {
            // The path is stored before loading, so ConfigurationPath shows the last requested
            // path even when base.Load returns false.
            ConfigurationPath = configurationPath;
            return base.Load(ConfigurationPath);
        }

        #endregion

        #region Private Members

        /// <summary>Creates IXTERS232CommandDefinition for the specified name</summary>
        /// <param name="name">The XTE.RS232 data item name.</param>
        /// <returns>Returns the XTE.RS232 data item definition</returns>
        /// <summary>
        /// Object numbers of the data items of the variable section, in the order they stand
        /// there; built once and kept.
        /// </summary>
        public List<int> GetListOfObjectsToRead()
        {
            // Once the list exists, even if empty, later calls return the same instance without
            // reading the section again.
            if (_ObjectList == null)
            {
                _ObjectList = new List<int>();
                SOLRELIO.Configuration.Section variableSection = base.GetSection(_DataItemSection);
                // A missing section leaves an empty list, and that empty list is still cached.
                if (variableSection != null)
                {
                    foreach (SOLRELIO.Configuration.IConfigurationElement element in variableSection.GetChildren())
                    {
                        // Children of other types are skipped, so the list holds numbers only for
                        // command definitions; repeated numbers are kept in the order they appear.
                        XTERS232CommandDefinition itemDefinition = element as XTERS232CommandDefinition;
                        if (itemDefinition != null)
                        {
                            _ObjectList.Add(itemDefinition.Number);
                        }
                    }
                }
            }
            return _ObjectList;
        }

        /// <summary>
        /// Returns null when the section is missing, when the element is not a command definition,
        /// or when the element lookup throws. Exceptions from GetElement are logged, not rethrown,
        /// but GetSection runs outside the try.
        /// </summary>
        public XTERS232CommandDefinition GetDataItemDefinition(string name)
        {
            var Section = base.GetSection(_DataItemSection);
            var element = default(XTERS232CommandDefinition);

            try
            {
                if (Section != null)
                {
                    element = Section.GetElement(name) as XTERS232CommandDefinition;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                          "Failed to get DataItemSection Element", ex);
            }

            return element;
        }

        /// <summary>
        /// When taskSection is absent this logs an error and returns null. Otherwise it returns the
        /// element named taskName cast with as, which is null if that element is of another type.
        /// </summary>
        public SOLRELIO.Common.TaskDefinition GetTaskDefinition(string taskName)
        {
            var Section = base.GetSection( "taskSection");
            if (Section == null)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Could not find taskSection in configuration");
                return null;
            }
            else
            {
                return Section.GetElement(taskName) as SOLRELIO.Common.TaskDefinition;
            }
        }

        #endregion

        #region DisposableObject

        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
