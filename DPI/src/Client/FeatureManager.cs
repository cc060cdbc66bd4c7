using System;
using System.Collections.Generic;
using System.Threading;
using InversionOfControl;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Feature;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Reflection;

namespace SOLRELIO.Client
{
    /// <summary>
    /// Creates and caches the features listed in the device's "featureSection" configuration and
    /// passes their change events to the device.
    /// </summary>
    public class FeatureManager :  IFeatureManager, IDisposable 
    {
        /// <summary>
        /// Device 
        /// </summary>
        private IDevice _Device;

        /// <summary>
        /// Features section from configuration file
        /// </summary>
        private Section _FeatureSection;

        /// <summary>
        /// Key Value store of Feature to store features
        /// </summary>
        private Dictionary<string, IFeature> _Featuredictionary;

        #region Initialization and LifeCycle

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public FeatureManager(IDevice device)
        {
            // The device must not be null, since its configurations are read here. When neither
            // configuration is set, the section stays null and every lookup returns no feature.
            _Device = device;
            _Featuredictionary = new Dictionary<string, IFeature>();

            // Get Featurelist section from configuration file
			if (_Device.DeviceConfiguration != null)
			{
            // DeviceConfiguration wins when both configurations are present.
            _FeatureSection = _Device.DeviceConfiguration.GetSection("featureSection");
			}
			else if(_Device.FDADeviceConfiguration != null)
			{
			_FeatureSection = _Device.FDADeviceConfiguration.GetSection("featureSection");
        }
        }

        /// <summary>
        /// Initialize features
        /// </summary>
        public void InitializeFeatures()
        {
            // With no feature section this does nothing.
            if (_FeatureSection != null)
            {
                // Creates every configured feature up front so that later lookups come from the
                // dictionary.
                foreach (FeatureDefinition elementDefinition in _FeatureSection.Children)
                {
                    GetOrCreateFeature(elementDefinition.Name);
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "GetOrCreate Features to the dictionary : " + elementDefinition.Name);
                }
            }
        }

        /// <summary>
        /// Checks whether passed container is feature or not
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsFeatureEnabled(string name)
        {
            // Null or empty names are never looked up and count as disabled.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            bool result = false;

            // Gets the feature supports UI at runtime
            IFeature feature = GetOrCreateFeature(name);
            // Null comes back for names missing from the section and for features that failed to
            // create, so those names count as disabled.
            if (feature != null)
            {
                // The name is passed back to the feature because one instance can be shared under
                // several names.
                result = feature.IsFeatureEnabled(name);
            }

            return result;
        }

        /// <summary>
        /// Checks whether known feature set matches the expression or not.
        /// </summary>
        /// <param name="expressionString"></param>
        /// <returns></returns>
        public bool IsFeatureSetMatch(string expressionString)
        {
            // Only null is rejected here; an empty string is still handed to the evaluator.
            if (expressionString == null)
            {
                return false;
            }

            // The expression is evaluated against this manager, so its names go through
            // IsFeatureEnabled.
            FeatureExpression featureExpression = new FeatureExpression(this);

            return featureExpression.Evaluate(expressionString);

        }

        /// <summary>
        /// Get feature using custom IOC, creates if does not exists
        /// First uses dictionary to get feature if not found then gets the features 
        /// from IOC container and creates new feature
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private IFeature GetOrCreateFeature(string name)
        {
            // Get feature from dictionary
            if ((_Featuredictionary != null) && _Featuredictionary.ContainsKey(name))
            {
                // A cached name is answered from the dictionary without checking the section
                // again.
                IFeature feature = _Featuredictionary[name];
                return feature;
            }

            // Feature section does not have the feature
            if ((_FeatureSection == null) || !_FeatureSection.ContainsElement(name))
            {
                // Names missing from configuration are not cached, so each call checks the section
                // again.
                return null;
            }

            // Gets the feaure from configuration
            FeatureDefinition featureDefinition = _FeatureSection.GetElement(name) as FeatureDefinition;
            // An element of this name that is not a FeatureDefinition gives null and is not
            // cached.
            if (featureDefinition == null)
            {
                return null;
            }

            // Regsiter features 
            string value = featureDefinition.Value;
            // A missing value is registered as an empty string, so the value handed to the
            // container is never null.
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }

            try
            {
                // A type that cannot be loaded or resolved is logged and gives null, and nothing
                // is cached for that name.
                Type type = TypeLoader.LoadType(featureDefinition.Type);
                IFeature feature = null;

                // Create singleton feature
                if (featureDefinition.InstanceType == "Singleton")
                {
                    // Enumerate through all active features
                    foreach (IFeature tempFeature in _Featuredictionary.Values)
                    {
                        // Found feature already is in dictionary with same type, use instance
                        if (type == tempFeature.GetType())
                        {
                            // Singleton features share one instance per type, registered under
                            // each name that uses it.
                            feature = tempFeature;
                            // The match is on the exact runtime type, and the first cached
                            // instance of that type is taken whatever InstanceType it was created
                            // with.
                            break;
                        }
                    }
                }

                // Use existing feature instance instead of creating new one
                if (feature != null)
                {
                    // A shared instance gets no second FeatureChanged handler, so one change is
                    // reported once.
                    _Featuredictionary[name] = feature;
                    // The shared instance was initialized when it was first created, so
                    // InitializeFeature is not called again.
                    return feature;
                }

                // Create feature instance
                else if (feature == null)
                {
                    // Get feature from IOC container
                    CompactContainer container = new CompactContainer();

                    // Add known components feature should know about value, device, configuration
                    container.AddComponentInstance("value", typeof(string), value);
                    // Gives the feature its value, the device and the configuration through the
                    // container.
                    container.AddComponentInstance(_Device.GetType().ToString(), typeof(IDevice), _Device);
                    // Only the FDA configuration is registered, and only when it is set;
                    // DeviceConfiguration is not offered to the feature.
                    if (_Device.FDADeviceConfiguration != null)
                    {
                        container.AddComponentInstance(_Device.FDADeviceConfiguration.GetType().ToString(), typeof(FDADeviceConfiguration), _Device.FDADeviceConfiguration);
                    }

                    // Register and get feature
                    container.AddComponent(typeof(IFeature).ToString(), typeof(IFeature), type);
                    // A new container per feature keeps one feature's registrations out of the
                    // next.
                    feature = container.Resolve<IFeature>();

                    // The instance is cached before InitializeFeature runs, so if that call
                    // throws, the error is logged below but the feature stays cached and later
                    // lookups return it.
                    if (feature != null)
                    {
                        // Feature changes are passed on to the device as a one-name list.
                        feature.FeatureChanged += new FeatureChangedDelegate(OnFeatureChanged);
                    }

                    // Add feature to dictionary
                    _Featuredictionary[name] = feature;

                    // Initialize feature
                    feature.InitializeFeature();

                    return feature;
                }
            }
            catch (System.Exception ex)
            {
                // featureDefinition is never null here, because a null definition returns before
                // the try.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Error in creating feature " + name + " type : " + featureDefinition.Type, ex);
            }

            return null;
        }

        /// <summary>
        /// Feature changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnFeatureChanged(object sender, FeatureChangedEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(args.Name))
            {
                return;
            }

           // Events without a name are dropped before this point.
           _Device.FeatureChanged(new List<string>() { args.Name });
        }
        #endregion

        #region Clear methods

        /// <summary>
        /// Clear features
        /// </summary>
        public void Clear()
        {
            // Features are only dropped from the cache here, not disposed or unsubscribed; the
            // next lookup of each name creates a new instance.
            if (_Featuredictionary != null)
            {
                _Featuredictionary.Clear();
            }
        }

        #endregion

        /// <summary>
        /// To check all the feature are initialized or not
        /// </summary>
        /// <returns></returns>
        public bool IsFeatureInitialized()
        {
            // Looping over the configured features also creates any that are not created yet.
            bool IsInitialize = true;
            // Returns true when there is no section or when every feature that could be created
            // reports itself initialized.
            if (_FeatureSection != null)
            {
                foreach (FeatureDefinition elementDefinition in _FeatureSection.Children)
                {
                    IFeature feature = GetOrCreateFeature(elementDefinition.Name);
                    // A feature that could not be created gives null and does not count as
                    // uninitialized.
                    if (feature != null && feature.IsInitialized() == false)
                    {
                        IsInitialize = false;
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "GetOrCreate Features to the dictionary : " + elementDefinition.Name + ":" + IsInitialize.ToString());
                        // The loop stops at the first uninitialized feature, so features listed
                        // after it are not created by this call.
                        break;
                    }
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "GetOrCreate Features to the dictionary : " + elementDefinition.Name + ":" + IsInitialize.ToString());
                    
                }
            }
            return IsInitialize;
        }

        #region Disposable methods

        /// <summary>
        /// Standard dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="isDisposable"></param>
        private void Dispose(bool isDisposable)
        {
            // A second Dispose does nothing, because every field it touches is null after the
            // first.
            if (isDisposable)
            {
                if (_FeatureSection != null)
                {
                    // The configuration section is disposed here, so later lookups return no
                    // features.
                    _FeatureSection.Dispose();
                    _FeatureSection = null;
                }

                if (_Featuredictionary != null)
                {
                    // Dispose all features
                    foreach (IFeature feature in _Featuredictionary.Values)
                    {
                        if (feature != null)
                        {
                            if (feature != null)
                            {
                                // Handlers are removed before disposal so that disposed features
                                // stop reporting changes.
                                feature.FeatureChanged -= new FeatureChangedDelegate(OnFeatureChanged);
                            }

                            // A singleton shared under several names is reached once per name, so
                            // its Dispose runs more than once.
                            feature.Dispose();
                        }
                    }

                    // Clear dictionary
                    _Featuredictionary.Clear();
                    // After disposal the dictionary is null; GetOrCreateFeature guards the lookup,
                    // but creating a feature would then fail and be logged.
                    _Featuredictionary = null;
                }

                _Device = null;
            }
        }

        #endregion
    }
}
