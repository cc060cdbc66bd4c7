using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Xml.Serialization;

using System.IO;
using SOLRELIO.Configuration;
using SOLRELIO.Util;
using SOLRELIO.Definitions;
using System.Reflection;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This class can be used to read the properties of the Serial device and driver configuration settings from the cofiguration xml file.
    /// </summary>
    public class ModbusDeviceConfiguration : Configuration.Configuration, IModbusDeviceConfiguration
    {
        #region Public
        /// <summary>
        /// Modbus Device Configuration Path
        /// </summary>
        public string ConfigurationPath{get;set;}       
        
        #region Constructors.
        /// <summary>
        /// Common device configuration constructor..
        /// </summary>
        public ModbusDeviceConfiguration() { }

        /// <summary>
        ///  common configuration constructor
        /// </summary>
        /// <param name="configurationPath">path of configuration file</param>
        public ModbusDeviceConfiguration( string configurationPath )
        {
            // Only stores the path; nothing is read until Load is called, so the lookup methods
            // find no sections before then.
            this.ConfigurationPath = configurationPath;
        }

        #endregion Constructors

        /// <summary>
        /// Overrides  <see cref="Configuration.Configuration"/>
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// loads the configuration path and validate the configuration
        /// </summary>
        /// <param name="configurationPath">configuration file path</param>
        /// <returns>load status</returns> 
        public override bool Load(string configurationPath)
        {          
            // The path is kept on the instance before loading so later lookups and callers see the
            // file that was actually loaded, even if the base load fails.
            this.ConfigurationPath = configurationPath;
            return base.Load(this.ConfigurationPath);
        }

        /// <summary>
        /// Returns the ModbusCommandDefinition 
        /// </summary>
        /// <param name="name">name of the command definition</param>
        /// <returns>Command Definition if configuration is found else throws a ConfigurationException</returns>
        public ModbusCommandDefinition GetDataItemDefinition(string name)
        {
            //Get the child element of the main configuration.         
            Section section = this.GetSection(_DataItemSection);
            // Stays null when the section is missing, when the element is absent, or when it
            // exists but is not a ModbusCommandDefinition; all three end in the same exception
            // below.
            ModbusCommandDefinition result = null;
            try
            {
                // With no section, the name lookup is skipped and the method reaches the throw
                // below.
                if (section != null)
                {
                    //Get the configuration for the route element.
                    result = section.GetElement(name) as ModbusCommandDefinition;
                }
            }
            catch (Exception exception)
            {
                // Lookup failures are only logged here; the null check that follows turns them
                // into a ConfigurationException, so callers never get a null from this overload.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get DataItemSection Element", exception);
            }

            if (result == null)
            {
                // Unlike the address overload, a name lookup that finds nothing throws rather than
                // returning null.
                throw new ConfigurationException(2150825984u, "Item definition not found for " + name);
            }


            return result;
        }
        /// <summary>
        /// Gets the ModbusCommandDefinition based on the type of item and the address
        /// </summary>
        /// <param name="address">address of device</param>
        /// <param name="locationType">location type</param>
        /// <returns>Command Definition if configuration is found else returns null</returns>
        public ModbusCommandDefinition GetDataItemDefinition(int address, string locationType)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a LocationType member; that exception is not caught by this method.
            return GetDataItemDefinition(address, (LocationType)Enum.Parse(typeof(LocationType), locationType));
        }

        /// <summary>
        /// Coil and input bit are treated as one bit-addressed family, holding and input registers
        /// as one word-addressed family; a lookup matches on address within a family, not on the
        /// exact location type.
        /// </summary>
        List<LocationType> _CoilTypes = new List<LocationType> { LocationType.Coil, LocationType.InputBit };
        List<LocationType> _RegisterTypes = new List<LocationType> { LocationType.HoldingRegister, LocationType.InputRegister };

        /// <summary>
        /// Gets the ModbusCommandDefinition based on the type of item and the address
        /// </summary>
        /// <param name="address">address of device</param>
        /// <param name="locationType">location type</param>
        /// <returns>Command Definition if configuration is found else returns null</returns>
        public ModbusCommandDefinition GetDataItemDefinition(int address, LocationType locationType)
        {
            //Get the child element of the main configuration.  
            Section section = this.GetSection(_DataItemSection);

            // If the section is missing, section.Children throws inside the try and the method
            // logs and returns null instead of propagating.
            try
            {
                //Get the command defination
                foreach (IConfigurationElement element in section.Children)
                {
                    // A direct cast, so any child that is not a ModbusCommandDefinition throws and
                    // ends the whole search with null, even if a later child would have matched.
                    ModbusCommandDefinition commandDefinition = (ModbusCommandDefinition)element;
                    if (commandDefinition.Address == address)
                    {
                        // Example: a request for address 10 as InputBit returns a definition at
                        // address 10 declared as Coil, but not one declared as HoldingRegister.
                        // The first matching child in section order wins.
                        if ((_CoilTypes.Contains(commandDefinition.LocationType) && _CoilTypes.Contains(locationType))
                            || (_RegisterTypes.Contains(commandDefinition.LocationType) && _RegisterTypes.Contains(locationType)))
                        {
                            return commandDefinition;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get dataItem", exception);
            }

            // Null here covers no match, a missing section and a child of another type; callers
            // must test for it.
            return null;
        }
        /// <summary>
        /// Gets the task definition
        /// </summary>
        /// <param name="taskName">name of the task defination</param>
        /// <returns>task defination</returns>
        public TaskDefinition GetTaskDefinition(string taskName)
        {
            //Get the child element of the main configuration.  
            Section section = this.GetSection("taskSection");
            if (section == null)
            {
                // A missing section is logged and returns null; a missing task within an existing
                // section returns null without logging.
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Could not find taskSection in configuration");
                return null;
            }

            //Get the configuration for the route element.
            return section.GetElement(taskName) as TaskDefinition;
        }
        #endregion Public

        #region Protected
        #region Abstract Methods
        /// <summary>
        /// Clears the lookup lists before the base class releases its resources; after disposal the
        /// address lookup throws inside its try and returns null.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            // When called with false, only the base runs; the lists are managed objects and are
            // left alone on that path.
            if (isDisposable)
            {
                if (_CoilTypes!= null)
                {
                    _CoilTypes.Clear();
                    _CoilTypes = null;
                }

                if (_RegisterTypes != null)
                {
                    _RegisterTypes.Clear();
                    _RegisterTypes = null;
                }
            }

            // Runs on both paths and after the lists are cleared, so the base class releases its
            // resources last.
            base.Dispose(isDisposable);
        }
        #endregion Abstract methods
        #endregion  Protected

        #region Private
        #region Fields
        /// <summary>
        /// Both GetDataItemDefinition lookups read this section; task definitions come from the
        /// separate taskSection.
        /// </summary>
        static private readonly string _DataItemSection = "variableSection";

        #endregion Fields
        #endregion Private
    }   
}
