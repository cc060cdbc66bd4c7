/*
 * Reads the feature section from a configuration file when constructed, then creates feature
 * objects lazily by name and caches them in a dictionary keyed by that name. Each feature is built
 * by a small container that supplies the definition's value string as a component named "value".
 * Definitions marked "Singleton" reuse an existing cached instance of the same type under the new
 * name. Enabled checks, initialization checks and eager initialization all go through the same
 * lookup, so any of them can trigger construction; Dispose releases the section and the cached
 * features and nulls both.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Util;
using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.Feature;
using SOLRELIO.Configuration;

namespace SOLRELIO.Client
{
    public class ApplicationFeatureManager : IFeatureManager, IDisposable
    {
        /// <summary>
        /// Section whose children are feature definitions; null when the configuration has no
        /// "featureSection", and then no feature can be created.
        /// </summary>
        private Section _FeatureSection;

        DeviceConfiguration _DeviceConfiguration;
        /// <summary>
        /// Several names may map to one instance when a definition is a singleton.
        /// </summary>
        private Dictionary<string, IFeature> _Featuredictionary;

        public ApplicationFeatureManager()
        {
            _Featuredictionary = new Dictionary<string, IFeature>();
            _DeviceConfiguration = new DeviceConfiguration();
            _DeviceConfiguration.Load(@"Repositories\FrameworkConfiguration.xml");
            _FeatureSection = _DeviceConfiguration.GetSection("featureSection");
        }
       
        /// <summary>
        /// Builds every defined feature up front so later lookups hit the cache.
        /// </summary>
        public void InitializeFeatures()
        {
            if (_FeatureSection != null)
            {
                foreach (FeatureDefinition featurDef in _FeatureSection.Children)
                {
                    GetOrCreateFeature(featurDef.Name);
                }
            }
        }

        /// <summary>
        /// False for a null or empty name, an undefined name or a feature that failed to build;
        /// otherwise the feature decides, given the name because one instance can serve several
        /// names.
        /// </summary>
        public bool IsFeatureEnabled(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            bool isEnabled = false;
            IFeature feature = GetOrCreateFeature(name);
            if (feature != null)
            {
                isEnabled = feature.IsFeatureEnabled(name);
            }
            return isEnabled;
        }

        public bool IsFeatureSetMatch(string expressionString)
        {
            if(expressionString == null)
            {
                return false;
            }
            // The expression gets this manager, presumably to look up the features it names.
            FeatureExpression expression = new FeatureExpression(this);
            return expression.Evaluate(expressionString);
        }

        /// <summary>
        /// Lookup order is cache first, then the section definition. Failures in type loading or
        /// resolution are logged and return null without caching, so a later call tries again.
        /// </summary>
        private IFeature GetOrCreateFeature(string name)
        {
            if (_Featuredictionary != null && _Featuredictionary.ContainsKey(name))
            {
                return _Featuredictionary[name];
            }

            if(_FeatureSection == null || !_FeatureSection.ContainsElement(name))
            {
                return null;
            }
            FeatureDefinition featureDef = _FeatureSection.GetElement(name) as FeatureDefinition;
            if(featureDef == null)
            {
                return null;
            }
            // A missing value becomes an empty string so the container always has a string to
            // inject.
            string param = featureDef.Value;
            if(string.IsNullOrEmpty(param))
            {
                param = string.Empty;
            }
            try
            {
                IFeature feature = null;
                Type t = TypeLoader.LoadType(featureDef.Type);
               
                // Example: if "A" and "B" name the same singleton type and "A" was created first,
                // asking for "B" stores A's instance under "B" too, with no second
                // InitializeFeature.
                if (featureDef.InstanceType == "Singleton")
                {
                    foreach (IFeature existingFeature in _Featuredictionary.Values)
                    {
                        // check the type matches, then assign this feature earlier feature
                        if (t == existingFeature.GetType())
                        {
                            feature = existingFeature;
                            break;
                        }
                    }
                }

                //If the feature is used by the earlier one, add the earlier with new key and return.
                if (feature != null)
                {
                    _Featuredictionary[name] = feature;
                    return feature;
                }
                if (feature == null)
                {
                    // A fresh container per feature registers the value string and maps IFeature
                    // to the loaded type, so Resolve builds an instance of that type.
                    var container = new InversionOfControl.CompactContainer();
                    container.AddComponentInstance("value", typeof(string), param);

                 
                    container.AddComponent(typeof(IFeature).ToString(), typeof(IFeature), t);

                    feature = container.Resolve<IFeature>();
                    if (feature != null)
                    {
                        // Subscribed here so Dispose can unsubscribe each cached feature.
                        feature.FeatureChanged += OnFeatureChanged;
                    }
                    
                    _Featuredictionary[name] = feature;
                    // Runs only for newly built instances, after they are cached.
                    feature.InitializeFeature();
                    
                    return feature;
                }
            }
            catch(Exception ex)
            {
                Log.ErrorException("Error in creating feature " + name + " type : " + featureDef.Type, ex);
            }
            return null;
        }

        private void OnFeatureChanged(object sender, FeatureChangedEventArgs args)
        {
            if (args != null)
            {
                string.IsNullOrEmpty(args.Name);
            }
        }
        /// <summary>
        /// Drops cached references without disposing or unsubscribing them; the next lookup builds
        /// new instances.
        /// </summary>
        public void Clear()
        {
            if (_Featuredictionary != null)
            {
                _Featuredictionary.Clear();
            }
        }

        /// <summary>
        /// True when the section is missing; features that cannot be built are skipped rather than
        /// counted as uninitialized, and the first uninitialized one ends the scan.
        /// </summary>
        public bool IsFeatureInitialized()
        {
            bool isInitialized = true;
            if (_FeatureSection != null)
            {
                foreach (FeatureDefinition featurDef in _FeatureSection.Children)
                {
                    IFeature feature = GetOrCreateFeature(featurDef.Name);
                    if (feature != null)
                    {
                        if (!feature.IsInitialized())
                        {
                            isInitialized = false;
                            break;
                        }
                    }
                }
            }
            return isInitialized;
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Walks the cache by name, so an instance shared by several names is unsubscribed and
        /// disposed once per name.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_FeatureSection != null)
                {
                    _FeatureSection.Dispose();
                    _FeatureSection = null;
                }
                if (_Featuredictionary != null)
                {
                    foreach (IFeature feature in _Featuredictionary.Values)
                    {
                        if (feature != null)
                        {
                            if (feature != null)
                            {
                                feature.FeatureChanged -= OnFeatureChanged;
                            }
                            feature.Dispose();
                        }
                    }
                    _Featuredictionary.Clear();
                    _Featuredictionary = null;
                }
            }
        }

        #endregion
    }
}
