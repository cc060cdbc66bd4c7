using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Class holds the RTS configuration requried by the interface and provides
    /// method to access them easily
    /// </summary>
    public class RTSACPDeviceConfiguration : SOLRELIO.Configuration.Configuration, IRTSACPDeviceConfiguration
    {

        #region Fields

        /// <summary>
        /// Name of the configuration section that holds the data item definitions looked up by
        /// name.
        /// </summary>
        private static readonly string _DataItemSection = "variableSection";

        /// <summary>
        /// Cache for GetListOfObjectsToRead. It stays null until that method is first called and is
        /// then kept for the object's lifetime. Load does not reset it, so a later Load leaves the
        /// list from the earlier build.
        /// </summary>
        private List<int> _ObjectList;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the configuration path.
        /// </summary>
        /// <value>
        /// The configuration path.
        /// </value>
        public string ConfigurationPath
        {
            get;
            set;
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPDeviceConfiguration"/> class.
        /// </summary>
        public RTSACPDeviceConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPDeviceConfiguration"/> class.
        /// </summary>
        /// <param name="configurationPath">The configuration path.</param>
        public RTSACPDeviceConfiguration(string configurationPath)
        {
            // Only records the path. Nothing is read until Load is called.
            ConfigurationPath = configurationPath;
        }

        #endregion Constructors

        #region IConfiguration Overrides

        /// <summary>
        /// Method to Initialize the Configuration object by driver
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Records the path before loading so ConfigurationPath always reflects the last file
        /// requested, even when the base load fails.
        /// </summary>
        public override bool Load(string configurationPath)
        {
            ConfigurationPath = configurationPath;

            // Passes the property that was just set, so the base receives the same value as the
            // argument.
            return base.Load(ConfigurationPath);
        }

        /// <summary>
        /// Get DataItem DEfinition 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public RTSACPCommandDefinition GetDataItemDefinition(string name)
        {
            // Returns null when the section is missing, when no element has that name, or when the
            // element is not an RTSACPCommandDefinition.
            Section variableSection = base.GetSection(_DataItemSection);

            RTSACPCommandDefinition itemDefinition = null;

            // GetSection above runs outside this try, so its exceptions reach the caller. Only the
            // element lookup is guarded.
            try
            {
                if (variableSection != null)
                {
                    // The "as" cast yields null rather than throwing when the element has a
                    // different definition type.
                    itemDefinition = variableSection.GetElement(name) as RTSACPCommandDefinition;
                }
            }
            catch (Exception e)
            {
                // Lookup failures are logged and swallowed, so callers see only a null result.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Failed to get DataItemSection Element", e);
            }

            return itemDefinition;
        }

        /// <summary>
        /// Returns Protocol specific configuration for the task
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public TaskDefinition GetTaskDefinition(string taskName)
        {
            // Returns null when the task section is missing or the element is not a
            // TaskDefinition; only the missing section is logged.
            Section section = GetSection("taskSection");

            if (section == null)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Could not find taskSection in configuration");
                return null;
            }

            // Unlike GetDataItemDefinition, a failing element lookup here is not caught and
            // reaches the caller.
            return section.GetElement(taskName) as TaskDefinition;
        }

        /// <summary>
        /// Called to initiate the Dispose operation of this object.
        /// </summary>
        /// <param name="isDisposable">The is disposable.</param>
        /// <summary>
        /// Addresses of the data items of the variable section, in the order they stand there;
        /// built once and kept.
        /// </summary>
        public List<int> GetListOfObjectsToRead()
        {
            // A missing section still leaves an empty, non-null list. Later calls then return it
            // empty without looking at the section again.
            if (_ObjectList == null)
            {
                _ObjectList = new List<int>();
                Section variableSection = base.GetSection(_DataItemSection);
                if (variableSection != null)
                {
                    foreach (IConfigurationElement element in variableSection.GetChildren())
                    {
                        // Children of other element types are skipped without logging.
                        RTSACPCommandDefinition itemDefinition = element as RTSACPCommandDefinition;
                        if (itemDefinition != null)
                        {
                            // Addresses are added in the order found. Duplicates are kept and the
                            // list is not sorted.
                            _ObjectList.Add(itemDefinition.Address);
                        }
                    }
                }
            }
            // The cached instance itself is returned, so changes made by one caller show up in
            // every later call.
            return _ObjectList;
        }

        /// <summary>
        /// This class holds no disposable resources of its own, so it only forwards to the base.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            //Dispose Essential Objects
            base.Dispose(isDisposable);
        }

        #endregion IConfiguration Overrides

    }
}
