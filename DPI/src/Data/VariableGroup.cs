/*
 * A named set of variables kept unique by name, with add and remove that quietly ignore duplicates
 * and missing names.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace SOLRELIO.Data
{
    public class VariableGroup
    {
        #region Public event area
        public event DeviceDataChangedDelegate DeviceDataChanged;
        #endregion
        #region Public properties area

        /// <summary>
        /// Name is the key in VariableGroupCollection; changing it after the group is added leaves
        /// the collection indexed under the old name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        #endregion

        #region Public methods area

        protected void OnDeviceDataChanged()
        {
            if (DeviceDataChanged != null)
            {

            }
        }

        #endregion
        #region Private and protected fields area

        protected VariableCollection _VariableCollection = new VariableCollection();

        #endregion
        #region Constructors
        public VariableGroup(string name)
        {
            Name = name;
            _VariableCollection = new VariableCollection();
        }


        #endregion

        #region Public methods area

        public void Add(IVariable variable)
        {
            // The first variable with a given name wins; later ones with that name are dropped,
            // and a null variable throws.
            if (_VariableCollection.Contains(variable.Name) == false)
            {
                _VariableCollection.Add(variable);
            }
        }

        public void Remove(string itemName)
        {
            if (_VariableCollection.Contains(itemName))
            {
                _VariableCollection.Remove(itemName);
            }
        }

        #endregion    
    }
}
