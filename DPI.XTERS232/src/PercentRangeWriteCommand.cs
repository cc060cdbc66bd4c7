/*
 * Scales a percent-range value into the device's range before passing it to the composite integer
 * write. When the configured Minimum is not negative and Maximum is not zero, the value is
 * multiplied by Maximum and divided by ScalingFactor. Otherwise it is passed on unchanged.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// This class is responsible to define the percent range write commands.
    /// </summary>
    public class PercentRangeWriteCommand : CompositeIntegerWriteCommand
    {
        #region Constructor
        /// <summary>
        /// Constructor for PercentRangeWriteCommand
        /// </summary>
        /// <param name="dataSource">An instance of IIconRS232DataSource</param>
        public PercentRangeWriteCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
            this._DataSource = dataSource;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result item.</param>
        /// <param name="diagnosticInfo">The diagnostic information item</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode code = StatusCode.Bad;
            // Unlike the other write commands, result and diagnosticInfo start null. They stay
            // null when the value is null or a ConfigurationException is caught, and the code then
            // stays Bad.
            result = null;
            diagnosticInfo = null;

            try
            {
                XTERS232CommandDefinition definition = this._DataSource.XTERS232Configuration.GetDataItemDefinition(((ItemIdentifier)itemToWrite).Name);
                if (itemToWrite.Value != null)
                {
                    object value = itemToWrite.Value;
                    //Convert the Percent Range value as per the hardware.
                    if (definition.Minimum >= 0 && definition.Maximum != 0)
                    {
                        // For example, 50 with Maximum 200 and ScalingFactor 100 becomes 50 * 200
                        // / 100 = 100. The client value is parsed with the current culture and the
                        // configured numbers with the invariant culture. itemToWrite.Value is
                        // overwritten in place, so the caller's item holds the scaled value after
                        // the call.
                        itemToWrite.Value = Convert.ToDouble((Convert.ToDouble(value, CultureInfo.CurrentCulture) * Convert.ToDouble(definition.Maximum, CultureInfo.InvariantCulture)) / Convert.ToDouble(definition.ScalingFactor, CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
                    }
                    // The base write receives the scaled value and supplies the code, result and
                    // diagnostic.
                    code = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                              string.Format("PercentRangeWriteCommand::Write: Value for the item {0} is Null", itemToWrite.Name));
                }
            }
            catch (ConfigurationException confEx)
            {
                // The error is only logged; the out parameters stay null and Bad is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                             "Configuration Exception in Write:PercentRangeWriteCommand", confEx);
            }
            return code;

        }
        #endregion
    }
}
