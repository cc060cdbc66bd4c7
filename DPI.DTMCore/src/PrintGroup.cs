namespace SOLRELIO.DTM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.DTMDevice;

    /// <summary>
    /// Print group class contains methods to create a print (Print Group, Print Item,
    /// Print Variable) hierarchy.
    /// </summary>
    public class PrintGroup : IDisposable
    {
        #region Fields (6)

        /// <summary>
        /// The definition this group is built from. GetPrintGroup reads from it, and the group it
        /// returns shares it.
        /// </summary>
        private PrintDefinition _PrintDefinition;
        private DeviceDTMBase _Dtm;
        private IServerDevice _Device;
        private List<IPrintItem> _PrintableItems;
        private List<PrintGroup> _SubGroups;
        /// <summary>
        /// Set only by GetPrintGroup on the group it returns. A group made directly with the
        /// constructor always reports false.
        /// </summary>
        private bool _HasSubGroup;
        #endregion Fields

        #region Properties (5)

        /// <summary>
        /// Gets Name.
        /// </summary>
        public string Name
        {
            get { return this._Name; }
        }

        /// <summary>
        /// Gets Label.
        /// </summary>
        public string Label
        {
            get { return this._Label; }
        }

        /// <summary>
        /// Gets PrintableItems.
        /// </summary>
        public List<IPrintItem> PrintableItems
        {
            get { return this._PrintableItems; }
        }

        /// <summary>
        /// Gets SubGroups.
        /// </summary>
        public List<PrintGroup> SubGroups
        {
            get { return this._SubGroups; }
        }

        /// <summary>
        /// Gets a value indicating whether HasSubGroup.
        /// </summary>
        public bool HasSubGroup
        {
            get { return this._HasSubGroup; }
        }

        private string _Name = string.Empty;
        private string _Label = string.Empty;
        #endregion Properties
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the PrintGroup class.
        /// </summary>
        /// <param name="printDefinition"> Current print definition.</param>
        /// <param name="dtm"> Current device DTM instance for which print group is
        /// being instantiated.</param>
        public PrintGroup(PrintDefinition printDefinition, DeviceDTMBase dtm)
        {
            this._PrintDefinition = printDefinition;
            this._Dtm = dtm;
            this._PrintableItems = new List<IPrintItem>();
            this._SubGroups = new List<PrintGroup>();
            // The device is picked once, at construction time. A later change between online and
            // offline is not seen by this group.
            this._Device = this._Dtm.DtmState == DTMState.Online ? this._Dtm.OnlineDevice : this._Dtm.OfflineDevice;
        }
        #endregion Constructors

        #region Methods (5)

        /// <summary>
        /// The GetPrintGroup method is used to create a print group hierarchy.
        /// </summary>
        /// <returns>Print group.</returns>
        public PrintGroup GetPrintGroup()
        {
            // A new group is built and returned each time. The instance the method is called on
            // acts only as a factory.
            PrintGroup printGroup = new PrintGroup(this._PrintDefinition, this._Dtm);
            // The returned group takes its name and label from the definition itself, while each
            // sub-group below takes them from its child element.
            printGroup._Name = this._PrintDefinition.Name;
            printGroup._Label = this._PrintDefinition.Label;

            // Check if it has sub-groups.
            if (this._PrintDefinition.Children.Count > 0)
            {
                // This follows Children.Count, but the loop walks GetChildren() and may skip
                // entries. When every child is skipped, HasSubGroup is true and SubGroups is
                // empty.
                printGroup._HasSubGroup = true;
                // The constructor has already made an empty list, so SubGroups is never null on a
                // new group, whether or not it has children.
                printGroup._SubGroups = new List<PrintGroup>();
            }

            //Iterate through the childrens of current group definition.
            foreach (ConfigurationElement child in this._PrintDefinition.GetChildren())
            {
                // Every child becomes its own one-level sub-group, including plain print items,
                // which get a single-item sub-group. Sub-groups receive the parent's definition,
                // not the child's.
                PrintGroup subPrintGroup = new PrintGroup(this._PrintDefinition, this._Dtm);
                subPrintGroup._Name = child.Name;
                subPrintGroup._Label = child.Label;
                if (child is PrintItemDefinition)
                {
                    PrintItem printItem = this.GetPrintItem(child as PrintItemDefinition);
                    subPrintGroup.PrintableItems.Add(printItem);
                }
                else if (child is PrintGroupDefinition)
                {
                    // A group whose IncludeIf feature set does not match the device is skipped
                    // entirely, along with its items.
                    if (!String.IsNullOrEmpty((child as PrintGroupDefinition).IncludeIf) && !this._Device.IsFeatureSetMatch((child as PrintGroupDefinition).IncludeIf))
                    {
                        continue;
                    }

                    // Only direct members are read. A group nested inside this group is not walked
                    // into, so each sub-group holds one flat level of items.
                    foreach (ConfigurationElement groupMemberElem in child.Children)
                    {
                        if (groupMemberElem is PrintItemDefinition)
                        {
                            // Members that are not item definitions are skipped.
                            PrintItem printItem = this.GetPrintItem(groupMemberElem as PrintItemDefinition);
                            subPrintGroup.PrintableItems.Add(printItem);
                        }
                    }
                }
                else
                {
                    // Children of any other type are dropped silently.
                    continue;
                }
                // Skipped children never reach this point, so SubGroups keeps the definition order
                // minus the skipped entries.
                printGroup.SubGroups.Add(subPrintGroup);
            }
            return printGroup;
        }

        private PrintItem GetPrintItem(PrintItemDefinition printItemDef)
        {
            PrintItem printItem = null;
            // Every item is created as a SimplePrintItem, whatever the definition subtype is.
            printItem = new SimplePrintItem(printItemDef.Name, this._Dtm);
            return printItem;
        }

        /// <summary>
        /// The Dispose method releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Afterwards PrintableItems and SubGroups return null, so the group must not be used
            // once it is disposed.
            this.Dispose(true);
        }

        /// <summary>
        /// This method will be called from interface dispose(), dispose(Boolean isDisposable) method.
        /// </summary>
        /// <param name="isDisposable">Indicating whether the Resource should Dispose or not.</param>
        protected void Dispose(bool isDisposable)
        {
            // Child items and sub-groups are only cleared, not disposed.
            if (isDisposable)
            {
                // Only the definition, the DTM and the two lists are released. The device and the
                // name and label fields keep their values.
                this._PrintDefinition = null;
                this._Dtm = null;
                if (this._PrintableItems != null)
                {
                    this._PrintableItems.Clear();
                    this._PrintableItems = null;
                }

                if (this._SubGroups != null)
                {
                    this._SubGroups.Clear();
                    this._SubGroups = null;
                }
            }
        }
        #endregion Methods
    }
}
