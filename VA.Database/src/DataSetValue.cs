/*
 * Holds one data-bound record: a display string, an actual string, related data-set strings, an
 * actuator model, a tag key, a parent reference and a changed flag. Every property except Guid
 * keeps a private backing field, and its setter stores the new value and then calls the inherited
 * OnPropertyChanged with the property's own name. Setters do not compare old and new values, so
 * assigning the same value still triggers a notification.
 */
using SOLRELIO.Core;
using System;

namespace PRINENOR.Database
{
    public class DataSetValue : DPIBase
    {
        /// <summary>
        /// Unique Identifier.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// String fields start as empty strings, so getters return "" rather than null until a
        /// caller assigns null.
        /// </summary>
        private string _DisplayValue = string.Empty;
        /// <summary>
        /// Display value.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                return _DisplayValue;
            }
            set
            {
                _DisplayValue = value;
                // The name passed must match the property name exactly; renaming the property
                // without updating this string would notify under a stale name.
                OnPropertyChanged("DisplayValue");
            }
        }

        private string _ActualValue = string.Empty;
        /// <summary>
        /// Actual value.
        /// </summary>
        public string ActualValue
        {
            get
            {
                return _ActualValue;
            }
            set
            {
                _ActualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Starts false, and nothing in this class sets it, so callers decide when it is raised and
        /// cleared.
        /// </summary>
        private bool _IsDataSetValueChanged = false;
        /// <summary>
        /// If the DataSetValue is changed or not.
        /// </summary>
        public bool IsDataSetValueChanged
        {
            get
            {
                return _IsDataSetValueChanged;
            }
            set
            {
                _IsDataSetValueChanged = value;
                OnPropertyChanged("IsDataSetValueChanged");
            }
        }

        private string _DataSetValues = string.Empty;
        /// <summary>
        /// Data Set Values.
        /// </summary>
        public string DataSetValues
        {
            get
            {
                return _DataSetValues;
            }
            set
            {
                _DataSetValues = value;
                OnPropertyChanged("DataSetValues");
            }
        }

        private string _OverlayDataSetValue = string.Empty;
        /// <summary>
        /// Overlay Data Set Values.
        /// </summary>
        public string OverlayDataSetValue
        {
            get
            {
                return _OverlayDataSetValue;
            }
            set
            {
                _OverlayDataSetValue = value;
                OnPropertyChanged("OverlayDataSetValue");
            }
        }

        /// <summary>
        /// Typed as object, so any reference is accepted without checks and callers must cast it
        /// back themselves.
        /// </summary>
        private object _Parent = null;
        /// <summary>
        /// Parent object.
        /// </summary>
        public object Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                _Parent = value;
                OnPropertyChanged("Parent");
            }
        }

        private string _ActuatorModel = string.Empty;
        /// <summary>
        /// Selected Actuator Model.
        /// </summary>
        public string ActuatorModel
        {
            get
            {
                return _ActuatorModel;
            }
            set
            {
                _ActuatorModel = value;
                OnPropertyChanged("ActuatorModel");
            }
        }

        private string _TagKey = string.Empty;
        /// <summary>
        /// Selected Tag Key.
        /// </summary>
        public string TagKey
        {
            get
            {
                return _TagKey;
            }
            set
            {
                _TagKey = value;
                OnPropertyChanged("TagKey");
            }
        }
    }
}
