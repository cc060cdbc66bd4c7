using System;
using SOLRELIO.Client;
using SOLRELIO.Feature;
using SOLRELIO.Data;

namespace SOLRELIO.DTMDevice
{
    /// <summary>
    /// Event handler for the FDADevice:ConfigurationChanged 
    /// </summary>
    public delegate bool DeviceConfigurationChangeEventDelegate(string counterParameter);

    /// <summary>
    /// Event handler for all feature read completion (initialization + runtime)
    /// </summary>
    public delegate void AllFeaturesReadCompleteDelegate();

    /// <summary>
    /// Event handler for the FDADevice:BeforeWriteItems 
    /// </summary>
    public delegate void BeforeWriteItemsEventDelegate(object source, WriteItemsEventArgs eventArgs);

    /// <summary>
    /// event handler for all formmatter initialized completed.
    /// </summary>
	public delegate void FormatterInitializedDelegate();

	/// <summary>
	/// Event handler for all formmatter initialized completed.
	/// </summary>
	public delegate void AllFormattersReadCompleteDelegate();

    /// <summary>
    /// Custom Delegate for Value Changed event
    /// </summary>
    public delegate void ValueChangedDelegate(object sender, ValueChangedEventArgs args);

    /// <summary>
    /// Custom Delegate for feature read
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void FeatureReadDelegate(object sender, FeatureChangedEventArgs args);

    /// <summary>
    /// Callback invoked when a device read completes.
    /// </summary>
    /// <param name="response">The read response.</param>
    public delegate void DeviceReadCallback(ReadResponse response);

    /// <summary>
    /// Callback invoked when a device write completes.
    /// </summary>
    /// <param name="response">The write response.</param>
    public delegate void DeviceWriteCallback(WriteResponse response);

    /// <summary>
    /// Delegate for validating the device.
    /// </summary>
    public delegate DeviceValidationResult DeviceValidationDelegate();

    /// <summary>
    /// Callback for a DTM response.
    /// </summary>
    /// <param name="asyncResult">The asynchronous result.</param>
    public delegate void OnDTMResponseCallback(IAsyncResult asyncResult);

    /// <summary>
    /// Event handler for the online state change.
    /// </summary>
    /// <param name="state">The online state.</param>
    public delegate void OnlineStateChangeEventDelegate(bool state);

    /// <summary>
    /// Delegate Event for Show Method Overlay.
    /// </summary>
    /// <param name="methodPopupName">Name of the method popup.</param>
    public delegate void ShowMethodOverlayDelegate(string methodPopupName);

    /// <summary>
    /// Delegate Event for Show Overlay.
    /// </summary>
    /// <param name="popupName">Name of the method popup.</param>
    public delegate void ShowOverlayDelegate(string popupName);
  
}
