using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Localization;


namespace SOLRELIO.Data
{
    /// <summary>
    /// Collection of Data Items for HART devices        
    /// </summary>
    public class DataItemCollection : KeyedCollection<String, IDataItem>, IDisposable
    {
        /// <summary>
        /// Gets the key (in this case the Item's name)
        /// </summary>
        /// <param name="item">the item</param>
        /// <returns>The key in type string</returns>
        protected override string GetKeyForItem(IDataItem item)
        {
            // Keys come from Name, so adding an item whose Name is already present throws, and a
            // null Name cannot be used as a key. If a Name changes after the item is added, the
            // key is not updated.
            return item.Name;
        }
        /// <summary>
        /// Releases managed and unmanaged resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);
        }
        private void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                // Only items that are DataItem instances are disposed. Other IDataItem
                // implementations are just removed from the list when it is cleared.
                System.Collections.Generic.IEnumerator<IDataItem> oEnumerator = GetEnumerator();

                while (oEnumerator.MoveNext())
                {
                    DataItem oValue = oEnumerator.Current as DataItem;

                    if (oValue != null)
                    {
                        oValue.Dispose();
                        oValue = null;
                    }
                }

                // Items.Clear() is called on the inner list directly, so the collection's own
                // ClearItems override is not run.
                Items.Clear();
            }
        }
    }

    /// <summary>
    /// Data item whose value is shown as a date.
    /// A numeric value is taken as seconds since 1 January 1996 and formatted with the definition's format string;
    /// a value of 0 gives "None" and a missing format gives an empty string.
    /// </summary>
    public class BindableDateTimeDataItem : DataItem
    {
        string _Format = string.Empty;

        /// <summary>
        /// The format is read once, when the item is built. A later change to the definition's
        /// FormatString does not reach this item.
        /// </summary>
        public BindableDateTimeDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider) : base(dataItemDefinition, device, stringProvider)
        {
            _Format = dataItemDefinition.FormatString;
        }

        /// <summary>
        /// Returns the value formatted as date text
        /// </summary>
        override public string GetFormatedText()
        {
            try
            {
                // A DateTime value is returned as its date part only, with the time cut to
                // midnight, using the default ToString. In this branch _Format is not used.
                if (Value is DateTime)
                {
                    DateTime cDateTime = System.Convert.ToDateTime(Value);
                    DateTime cDate = cDateTime.Date;
                    return cDate.ToString();
                }
                TimeSpan cTimeSpan = TimeSpan.FromSeconds(System.Convert.ToDouble(Value));
                // Zero seconds means no date is set, so the fixed text "None" is returned.
                // Convert.ToInt32 rounds, so a fraction below half a second also counts as zero.
                if (System.Convert.ToInt32(Value) == 0)
                    return "None";

                // Seconds are counted from midnight on 1 January 1996. For example, a value of
                // 86400 gives 2 January 1996.
                DateTime cStart = new DateTime(1996, 1, 1);
                DateTime cEnd = new DateTime(cTimeSpan.Ticks);
                cEnd = cStart + cTimeSpan;
                // If there is no format string, the result is empty even when the value is valid.
                if (string.IsNullOrEmpty(_Format))
                    return string.Empty;
                return string.Format(_Format, cEnd);

            }
            catch (Exception ex)
            {
                // Failures are logged with the thread id and the full method path, and the method
                // then returns an empty string instead of throwing to the binding.
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name 
                                                                                           + "." + MethodBase.GetCurrentMethod().DeclaringType.Name 
                                                                                           + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                                                           "Unable to Set Formatted Date Time ", ex);
            }
            return string.Empty;
        }
    }

}
