using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Data;

namespace SOLRELIO.UI
{
	/// <summary>
	/// A Interface class that polymorphically represent Widget controller.
	/// Any class implementing this interface needs to provide implementation
	/// of all the methods defiend by the Interface.
	/// </summary>
	public interface IWidgetController : IDisposable
	{
		/// <summary>
		/// Get the Name of the Widget
		/// </summary>
		string Name { get; }

		/// <summary>
		/// True while the widget holds values that have not been written to the device yet. Callers
		/// can check it before closing or navigating away so edits are not lost.
		/// </summary>
		bool IsDirty { get; }
		
		/// <summary>
		/// Get or Set the IWidget
		/// </summary>
		IWidget Widget { get; set; }


		/// <summary>
		/// Get or Set the IDevice
		/// </summary>
		IDevice Device { get; set; }


		/// <summary>
		/// Get or Set the flag for Subscribable or non-subscribable
		/// </summary>
		bool IsSubscribable { get; set; }

		/// <summary>
		/// The definition the widget was loaded from. Its event, operation, menu and subscription
		/// sections are what ExecuteEvent, ExecuteOperation, ProcessMenu and CreateSubscription
		/// work on.
		/// </summary>
		WidgetDefinition Definition { get; set; }

		/// <summary>
		/// Get the Resource Provider
		/// </summary>
		IResourceProvider ResourceProvider { get; }

		/// <summary>
		/// Get or Set the Bindable Item Collection
		/// </summary>
		DataItemCollection BindableItemCollection { get; set; }

		/// <summary>
		/// Get the Widget's Subscription collection
		/// <remarks>Added for Widget Support to Subscription for Asynchronous read mechanism</remarks>
		/// </summary>
		DeviceDataSubscriptionCollection WidgetSubscriptions { get; }

		/// <summary>
		/// Checks whether the Widget can be subscribed or not
		/// </summary>
		/// <returns>Returns a boolean value indicating the subscribable or non-subscribable feature of the WIDGET</returns>
		bool CanSubscribe();

		// Subcribe items for the widget
		void Subscribe();

		// UnSubscribe items for the widget
		void UnSubscribe();

		//SubScribing for a particular Item	
		void SubscribeItem(string itemName);

		//SubscribeItem for a Item 
		void SubscribeItem(Item item);

		//UnSubscribe for a particular Item
		void UnsubscribeItem(string itemName);



		/// <summary>
		/// Used for Intializing Items Sequentialal way for a Widget
		/// </summary>
		void Initialize();

		/// <summary>
		/// This will execute any named event defined in the event section
		/// </summary>
		/// <param name="eventName">to be run</param>
		/// <returns>boolean indicating whether the operation execution or not</returns>
		bool ExecuteEvent(string eventName);
        
		/// <summary>
		/// This will execute any defined event defined in the event section
		/// </summary>
		/// <param name="definition">to be run</param>
		/// <returns>boolean indicating whether the operation execution or not</returns>
		bool ExecuteEvent(ControlDefinition definition);
		
		/// <summary>
		/// This will execute any named operation defined in the operation section
		/// </summary>
		/// <param name="operationName">to be run</param>
		/// <returns>boolean indicating whether the operation execution or not</returns>
		bool ExecuteOperation(string operationName);

		/// <summary>
		/// This will execute any defined operation defined in the operation section
		/// </summary>
		/// <param name="definition">to be run</param>
		/// <returns>boolean indicating whether the operation execution or not</returns>
		bool ExecuteOperation(ControlDefinition definition);

		/// <summary>
		/// This will set a menu item while loading the widget.
		/// It may be from property page or the method page
		/// </summary>
		/// <param name="menuDefinition">MenuItemDefinition</param>
		void ProcessMenu(MenuItemDefinition menuDefinition);





		/// <summary>
		/// To do a synchronous read and write of the items. Items can be added by the property
		/// pages or method pages. Can be used in the widget to create a data table.
		/// </summary>
		void GroupRefreshSync(ItemCollection collection);

		/// <summary>
		/// Adds a Control to the Widget
		/// </summary>
		/// <param name="control"></param>
		void AddControl(IControl control);

		/// <summary>
		/// Removes a Control from the widget
		/// </summary>
		/// <param name="control"></param>
		void RemoveControl(IControl control);




		/// <summary>
		/// Sets an Item's value in the controller's HotItemCollection with the source
		/// as the controllers's name. Same items can be added for different Widget controllers.
		/// </summary>
		/// <param name="item">Item</param>
		void SetHotItem(Item item);

		/// <summary>
		/// Sets an Item's value in the controller's HotItemCollection with the source
		/// as the controllers's name. Same items can be added for different Widget controllers.
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		void SetHotItem(string itemName);

		/// <summary>
		/// Sets a collection of Item's value in the controller's HotItemCollection with the source
		/// as the controllers's name.
		/// </summary>
		/// <param name="itemCollection">a collection of Item</param>
		void SetHotItems(ItemCollection itemCollection);





		/// <summary>
		/// Clear a particular Item's value in the controller's HotItemCollection.
		/// </summary>
		/// <param name="item">Item</param>
		void ClearHotItem(Item item);

		/// <summary>
		/// Clear a particular Item's value in the controller's HotItemCollection.
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		void ClearHotItem(string itemName);

		/// <summary>
		/// Clears a collection of Item's value in the controller's HotItemCollection.
		/// </summary>
		/// <param name="itemResultCollection">a collection of item result collection</param>
		void ClearHotItems(ItemCollection itemResultCollection);

		/// <summary>
		/// Clears all the hot items for the current Widget Controller
		/// </summary>
		void ClearAllHotItems();

		/// <summary>
		/// Clears all hot items with the given source
		/// </summary>
		/// <param name="source"></param>
		void ClearHotItemsBySource(string source);





		/// <summary>
		/// Clear a particular Item's value in the controller's HotItemCollection.
		/// </summary>
		/// <param name="itemResult">an ItemResult object</param>
		void ClearHotItem(ItemResult itemResult);

		/// <summary>
		/// Clears a collection of Item's value in the controller's HotItemCollection.
		/// </summary>
		/// <param name="itemResultCollection">a collection of item result collection</param>
		void ClearHotItems(ItemResultCollection itemResultCollection);




		/// <summary>
		/// Show a particular Item in the Widget
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		void ShowItem(string itemName);

		/// <summary>
		/// Show a particular Item in the Widget
		/// </summary>
		/// <param name="dataItem">a DataItem Object</param>
		void ShowItem(DataItem dataItem);

		/// <summary>
		/// Hide a particular Item in the Widget
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		void HideItem(string itemName);

		/// <summary>
		/// Hide a particular Item in the Widget
		/// </summary>
		/// <param name="dataItem">a DataItem Object</param>
		void HideItem(DataItem dataItem);

		/// <summary>
		/// Enables a particular item in the widget
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		void EnableItem(string itemName);

		/// <summary>
		/// Enables a particular item in the widget
		/// </summary>
		/// <param name="dataItem">a DataItem Object</param>
		void EnableItem(DataItem dataItem);

		/// <summary>
		/// Disable a particular item in the widget
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		void DisableItem(string itemName);

		/// <summary>
		/// Disable a particular item in the widget
		/// </summary>
		/// <param name="dataItem">a DataItem Object</param>
		void DisableItem(DataItem dataItem);


		/// <summary>
		/// Show the particular Layout in the widget
		/// </summary>
		/// <param name="groupName">a string value with the layout's name</param>
		void ShowLayout(string groupName);

		/// <summary>
		/// Hide the particular layout in the widget
		/// </summary>
		/// <param name="groupName">a string value with the layout's name</param>
		void HideLayout(string groupName);

		/// <summary>
		/// Enable the particular layout in the widget
		/// </summary>
		/// <param name="groupName">a string value with the layout's name</param>
		void EnableLayout(string groupName);

		/// <summary>
		/// Disables the particular layout in the widget
		/// </summary>
		/// <param name="groupName">a string value with the layout's name</param>
		void DisableLayout(string groupName);


		/// <summary>
		/// Show the particular Group in the widget
		/// </summary>
		/// <param name="groupName">a string value with the Group's name</param>
		void ShowGroup(string groupName);

		/// <summary>
		/// Hide the particular Group in the widget
		/// </summary>
		/// <param name="groupName">a string value with the Group's name</param>
		void HideGroup(string groupName);

		/// <summary>
		/// Enable the particular Group in the widget
		/// </summary>
		/// <param name="groupName">a string value with the Group's name</param>
		void EnableGroup(string groupName);

		/// <summary>
		/// Disables the particular Group in the widget
		/// </summary>
		/// <param name="groupName">a string value with the Group's name</param>
		void DisableGroup(string groupName);


		/// <summary>
		/// Enable the particular Control in the widget
		/// </summary>
		/// <param name="control">IControl Object</param>
		void EnableControl(IControl control);

		/// <summary>
		/// Disables the particular Control in the widget
		/// </summary>
		/// <param name="group">IControl Object</param>
		void DisableControl(IControl group);


		/// <summary>
		/// Show the particular Control in the widget
		/// </summary>
		/// <param name="group">IControl Object</param>
		void ShowControl(IControl group);

		/// <summary>
		/// Hide the particular Control in the widget
		/// </summary>
		/// <param name="group">IControl Object</param>
		void HideControl(IControl group);





		// Update an Item's value in the widget and thereby update the control in the widget

		void UpdateItemValue(ItemValueResult valueResult, DiagnosticInfo diagnosticInfo);
		/// <summary>
		/// Collection form of UpdateItemValue. The diagnostic collection is passed alongside the
		/// value results, so each result is expected to have a matching diagnostic entry.
		/// </summary>
		void UpdateItemsValue(ItemValueResultCollection valueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection);
		/// <summary>
		/// Variant of UpdateItemValue for incoming device values. The name implies a value the user
		/// has already edited in the widget is left as it is, and only unchanged items take the new
		/// value.
		/// </summary>
		void UpdateItemValueIfNotChanged(ItemValueResult valueResult, DiagnosticInfo diagnosticInfo);
		/// <summary>
		/// Collection form of UpdateItemValueIfNotChanged, with the same rule of skipping items
		/// that have changed.
		/// </summary>
		void UpdateItemsValueIfNotChanged(ItemValueResultCollection valueResultCollection, DiagnosticInfoCollection diagnosticInfoCollection);

		/// <summary>
		/// Used for reading the variables of the device. The synchronous read.
		/// </summary>
		/// <param name="statusCode">out StatusCode</param>
		void RefreshSync(out StatusCode statusCode);

		/// <summary>
		/// Used for reading the variables of the device. The synchronous read.
		/// </summary>
		void RefreshSync();

		/// <summary>
		/// Used for reading the variables of the device. The asynchronous read.
		/// </summary>
		void RefreshAsync();

		/// <summary>
		/// Used for reading the variables of the device. The synchronous read.
		/// </summary>
		/// <param name="statusCode">out StatusCode</param>
		/// <param name="IsLoadConfigOperation">a flag indicating a load configuration operation</param>
		void RefreshSync(out StatusCode statusCode, bool IsLoadConfigOperation);





		// Get any control list based on their name. Control names needs to be unique in a Widget.
		IControl GetControl(string name);

		/// <summary>
		/// Get any control list based on their name as well as their type
		/// </summary>
		/// <param name="name"></param>
		/// <param name="controlType"></param>
		/// <returns></returns>
		IControl GetControlByControlTtype(string name, string controlType);

		/// <summary>
		/// Get any control list based on their type. For example I want to get the control list for Check box
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		List<IControl> GetControlList(string name);





		//Get value for an Item for the widget for the current controller
		ItemValue GetItemValue(string itemName);

		//Get value for an Item for the widget for the current controller
		ItemValue GetItemValue(Item item);

		//Get value collection for all the items for the widget for the current controller
		ItemValueCollection GetAllItemValueCollection();

		/// <summary>
		/// Gets a DataItem inside the widget based on the item name
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		/// <returns>a DataItem object</returns>
		DataItem GetItem(string itemName);

		/// <summary>
		/// The items a synchronous refresh reads from the device for this widget.
		/// </summary>
		ItemCollection GetItemsToReadCollection();

		/// <summary>
		/// Same as the parameterless overload, but the flag lets a load configuration operation
		/// choose a different set of items, matching RefreshSync(out StatusCode, bool).
		/// </summary>
		ItemCollection GetItemsToReadCollection(bool IsLoadConfigOperation);

		/// <summary>
		/// The raw port and position items to read, kept apart from the ordinary read list.
		/// </summary>
		ItemCollection GetPortAndPositionRawItemsToRead();

        /// <summary>
        /// The port items to read, kept apart from the ordinary read list.
        /// </summary>
        ItemCollection GetPortItemsToRead();
        

		/// <summary>
		/// All values currently held in the hot item collection, from every source. These are the
		/// values WriteHotItems sends to the device.
		/// </summary>
		SOLRELIO.Data.ItemValueCollection GetHotItems();

		/// <summary>
		/// Only the hot values whose source matches the given name. Several controllers can hold
		/// the same item under different sources, so filtering by source keeps them apart.
		/// </summary>
		SOLRELIO.Data.ItemValueCollection GetHotItemsBySource(string source);

		/// <summary>
		/// Gets the operation object in the current widget
		/// </summary>
		/// <param name="name">a string value with the operation name</param>
		/// <returns>an IOperation object</returns>
		IOperation GetOperation(string name);

		/// <summary>
		/// Write Hot items collection to Device
		/// </summary>
		/// <returns></returns>
		StatusCode WriteHotItems();


		/// <summary>
		/// Write Hot Items Asynchronous and the result would be sent as an callback.
		/// </summary>
		/// <returns></returns>
		StatusCode WriteHotItemsAsync(int priority);


		/// <summary>
		/// Writes an item to Device
		/// </summary>
		/// <param name="dataItem">a DataItem object</param>
		/// <returns></returns>
		StatusCode WriteItem(DataItem dataItem);


		/// <summary>
		/// Get or Creates the BindableItem's DataItem based on the dataitem's name
		/// </summary>
		/// <param name="dataItemName">a string value with the DataItem's name</param>
		/// <returns></returns>
		DataItem GetOrCreateBindableDataItem(string dataItemName);





		/// <summary>
		/// Get the items collection subscribable for a particular Widget Controller
		/// </summary>
		/// <returns></returns>
		ItemCollection GetItemsToSubscribeCollection();

		/// <summary>
		/// Creates the subscription for a particular Controller
		/// </summary>
		/// <param name="subscriptionDefintion"></param>
		/// <returns></returns>
		IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefintion);





		//Get an Item's Device value by a Name

		/// <summary>
		/// return the most upto date value for the widget based on the item Name
		/// </summary>
		/// <param name="itemName">a string value with the item's name</param>
		/// <returns></returns>
		Object GetValue(String itemName);





		// Added for Controltype - Text Box

		void SetValue(String name, Object value);

		/// <summary>
		/// Sets the value as a user-entered value, kept apart from the device value. The Device
		/// rule methods below test the device value, while the other rule methods test the value
		/// the user sees.
		/// </summary>
		void SetUserValue(String name, Object value);

		// End Added for Controltype - Text Box





		/// <summary>
		/// Disable items - if the user does not write values than are defined below
		/// </summary>
		void DisableItems(params String[] toDisableItemList);

		/// <summary>
		/// Counterpart of DisableItems. Each name in the params list is enabled, and an empty list
		/// has nothing to act on.
		/// </summary>
		void EnableItems(params String[] toEnableItemList);





		// Field Rule Compare Operations

		bool IsValueEquals<T>(String itemName, T value) where T : IConvertible, IComparable;


		/// <summary>
		/// Negation of IsValueEquals for the same item and value.
		/// </summary>
		bool IsValueNotEquals<T>(String itemName, T value) where T : IConvertible, IComparable;


		/// <summary>
		/// True when the item's value equals one of the given values. An empty array gives no
		/// match.
		/// </summary>
		bool IsValuesEqualsTo<T>(String itemName, T[] values) where T : IConvertible, IComparable;


		/// <summary>
		/// The comparison uses IComparable, so T must be comparable with the item's value once that
		/// value is converted through IConvertible.
		/// </summary>
		bool IsValueGreaterThan<T>(String itemName, T value) where T : IConvertible, IComparable;


		/// <summary>
		/// Strict less-than test. The "Lessor" spelling is part of the public name, so
		/// implementations must keep it exactly as written.
		/// </summary>
		bool IsValueLessorThan<T>(String itemName, T value) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of IsValueGreaterThan.
		/// </summary>
		bool IsValueGreaterThanOrEqualTo<T>(String itemName, T value) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of IsValueLessorThan.
		/// </summary>
		bool IsValueLessorThanOrEqualTo<T>(String itemName, T value) where T : IConvertible, IComparable;


		/// <summary>
		/// Tests whether the value lies between lowerRange and upperRange. Callers should pass
		/// lowerRange no greater than upperRange.
		/// </summary>
		bool IsValueWithInRange<T>(String itemName, T lowerRange, T upperRange) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: the listed items are disabled when the condition holds, and nothing is
		/// re-enabled when it does not. Use the EnableOrDisable forms when both outcomes are
		/// needed.
		/// </summary>
		void DisableIfValueEqualsTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: disables the listed items when the value differs from the given value.
		/// </summary>
		void DisableIfValueNotEqualsTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: disables the listed items when the value is strictly greater.
		/// </summary>
		void DisableIfValueGreaterThan<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of DisableIfValueGreaterThan.
		/// </summary>
		void DisableIfValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: disables the listed items when the value is strictly less.
		/// </summary>
		void DisableIfValueLessorThan<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of DisableIfValueLessorThan.
		/// </summary>
		void DisableIfValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: the listed items are enabled on a match and left as they are otherwise.
		/// </summary>
		void EnableIfValueEqualsTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: enables the listed items when the value differs from the given value.
		/// </summary>
		void EnableIfValueNotEqualsTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: enables the listed items when the value is strictly greater.
		/// </summary>
		void EnableIfValueGreaterThan<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of EnableIfValueGreaterThan.
		/// </summary>
		void EnableIfValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: enables the listed items when the value is strictly less.
		/// </summary>
		void EnableIfValueLessorThan<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of EnableIfValueLessorThan.
		/// </summary>
		void EnableIfValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: the listed items are shown on a match, and nothing is hidden otherwise.
		/// </summary>
		void ShowIfValueEqualsTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: shows the listed items when the value differs from the given value.
		/// </summary>
		void ShowIfValueNotEqualsTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: shows the listed items when the value is strictly greater.
		/// </summary>
		void ShowIfValueGreaterThan<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of ShowIfValueGreaterThan.
		/// </summary>
		void ShowIfValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: shows the listed items when the value is strictly less.
		/// </summary>
		void ShowIfValueLessorThan<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of ShowIfValueLessorThan.
		/// </summary>
		void ShowIfValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: the listed items are hidden on a match, and nothing is shown otherwise.
		/// </summary>
		void HideIfValueEqualsTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: hides the listed items when the value differs from the given value.
		/// </summary>
		void HideIfValueNotEqualsTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: hides the listed items when the value is strictly greater.
		/// </summary>
		void HideIfValueGreaterThan<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of HideIfValueGreaterThan.
		/// </summary>
		void HideIfValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: hides the listed items when the value is strictly less.
		/// </summary>
		void HideIfValueLessorThan<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Inclusive form of HideIfValueLessorThan.
		/// </summary>
		void HideIfValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;

		/// <summary>
		/// Typed form of GetValue. T only needs IConvertible here, because nothing is compared.
		/// </summary>
		T GetValue<T>(string itemName) where T : IConvertible;


		/// <summary>
		/// Same as DisableIfValueEqualsTo, but it tests the value last read from the device rather
		/// than the value the user has entered.
		/// </summary>
		void DisableIfDeviceValueEqualsTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of DisableIfValueNotEqualsTo.
		/// </summary>
		void DisableIfDeviceValueNotEqualsTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of DisableIfValueGreaterThan.
		/// </summary>
		void DisableIfDeviceValueGreaterThan<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of DisableIfValueGreaterThanOrEqualTo.
		/// </summary>
		void DisableIfDeviceValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of DisableIfValueLessorThan.
		/// </summary>
		void DisableIfDeviceValueLessorThan<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of DisableIfValueLessorThanOrEqualTo.
		/// </summary>
		void DisableIfDeviceValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of EnableIfValueEqualsTo.
		/// </summary>
		void EnableIfDeviceValueEqualsTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of EnableIfValueNotEqualsTo. This member's name includes "Items",
		/// unlike its siblings, and implementations must use it exactly as written.
		/// </summary>
		void EnableItemsIfDeviceValueNotEqualsTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of EnableIfValueGreaterThan.
		/// </summary>
		void EnableIfDeviceValueGreaterThan<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of EnableIfValueGreaterThanOrEqualTo.
		/// </summary>
		void EnableIfDeviceValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of EnableIfValueLessorThan.
		/// </summary>
		void EnableIfDeviceValueLessorThan<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of EnableIfValueLessorThanOrEqualTo.
		/// </summary>
		void EnableIfDeviceValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of HideIfValueEqualsTo.
		/// </summary>
		void HideIfDeviceValueEqualsTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of HideIfValueNotEqualsTo.
		/// </summary>
		void HideIfDeviceValueNotEqualsTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of HideIfValueGreaterThan.
		/// </summary>
		void HideIfDeviceValueGreaterThan<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of HideIfValueGreaterThanOrEqualTo.
		/// </summary>
		void HideIfDeviceValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of HideIfValueLessorThan.
		/// </summary>
		void HideIfDeviceValueLessorThan<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of HideIfValueLessorThanOrEqualTo.
		/// </summary>
		void HideIfDeviceValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of ShowIfValueEqualsTo.
		/// </summary>
		void ShowIfDeviceValueEqualsTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of ShowIfValueNotEqualsTo.
		/// </summary>
		void ShowIfDeviceValueNotEqualsTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of ShowIfValueGreaterThan.
		/// </summary>
		void ShowIfDeviceValueGreaterThan<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of ShowIfValueGreaterThanOrEqualTo.
		/// </summary>
		void ShowIfDeviceValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of ShowIfValueLessorThan.
		/// </summary>
		void ShowIfDeviceValueLessorThan<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Device-value form of ShowIfValueLessorThanOrEqualTo.
		/// </summary>
		void ShowIfDeviceValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule: the listed items are enabled when the condition holds and disabled when it
		/// does not, so the final state never depends on the earlier one.
		/// </summary>
		void EnableOrDisableIfValueEqualsTo<T>(String itemName, T value, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule: enables the listed items when the value differs from the given value and
		/// disables them when it matches.
		/// </summary>
		void EnableOrDisableIfValueNotEqualsTo<T>(String itemName, T value, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule based on a strict greater-than test.
		/// </summary>
		void EnableOrDisableIfValueGreaterThan<T>(String itemName, T value, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule based on an inclusive greater-than test.
		/// </summary>
		void EnableOrDisableIfValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule based on a strict less-than test.
		/// </summary>
		void EnableOrDisableIfValueLessorThan<T>(String itemName, T value, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule based on an inclusive less-than test. Its name does not follow the sibling
		/// pattern, and implementations must use it exactly as written.
		/// </summary>
		void EnableOrDisableItemsIfItemValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule: the listed items are shown when the condition holds and hidden when it
		/// does not.
		/// </summary>
		void ShowOrHideIfValueEqualsTo<T>(String itemName, T value, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way rule: shows the listed items when the value differs from the given value and
		/// hides them when it matches.
		/// </summary>
		void ShowOrHideIfValueNotEqualsTo<T>(String itemName, T value, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way show or hide based on a strict greater-than test.
		/// </summary>
		void ShowOrHideIfValueGreaterThan<T>(String itemName, T value, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way show or hide based on an inclusive greater-than test.
		/// </summary>
		void ShowOrHideIfValueGreaterThanOrEqualTo<T>(String itemName, T value, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way show or hide based on a strict less-than test.
		/// </summary>
		void ShowOrHideIfValueLessorThan<T>(String itemName, T value, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way show or hide based on an inclusive less-than test.
		/// </summary>
		void ShowOrHideIfValueLessorThanOrEqualTo<T>(String itemName, T value, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Enables the listed items when value is true and disables them when it is false. The
		/// conditional two-way rules can be built from this call.
		/// </summary>
		void EnableOrDisableItems(bool value, params String[] toEnableOrDisableItemList);


		/// <summary>
		/// Shows the listed items when value is true and hides them when it is false.
		/// </summary>
		void ShowOrHideItems(bool value, params String[] toShowOrHideItemList);


		/// <summary>
		/// Two-way rule that holds when the value matches any entry in values. An empty array never
		/// matches, so the items end up disabled.
		/// </summary>
		void EnableOrDisableIfValueMatchOne<T>(String itemName, T[] values, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Opposite of EnableOrDisableIfValueMatchOne, so an empty array leaves the items enabled.
		/// </summary>
		void EnableOrDisableIfValueNotMatchOne<T>(String itemName, T[] values, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: enables the listed items when any entry in values matches.
		/// </summary>
		void EnableIfValueMatchOne<T>(String itemName, T[] values, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: disables the listed items when any entry in values matches.
		/// </summary>
		void DisableIfValueMatchOne<T>(String itemName, T[] values, params String[] toDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way enable or disable based on the device value. The list parameter keeps the name
		/// toEnableItemList, but both outcomes apply to it.
		/// </summary>
		void EnableOrDisableIfDeviceValueEqualsTo<T>(String itemName, T value, params String[] toEnableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way show or hide that holds when the value matches any entry in values.
		/// </summary>
		void ShowOrHideIfValueMatchAny<T>(String itemName, T[] values, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Opposite of ShowOrHideIfValueMatchAny.
		/// </summary>
		void ShowOrHideIfNotValueMatchAny<T>(String itemName, T[] values, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way enable or disable driven by the same range test as IsValueWithInRange.
		/// </summary>
		void EnableOrDisableIfValueBetween<T>(String itemName, T lowerRange, T upperRange, params String[] toEnableOrDisableItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Two-way show or hide driven by the same range test as IsValueWithInRange.
		/// </summary>
		void ShowOrHideIfValueBetween<T>(String itemName, T lowerRange, T upperRange, params String[] toShowOrHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: shows the listed items when any entry in values matches.
		/// </summary>
		void ShowIfValueMatchAny<T>(String itemName, T[] values, params String[] toShowItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// One-way rule: hides the listed items when any entry in values matches.
		/// </summary>
		void HideIfValueMatchAny<T>(String itemName, T[] values, params String[] toHideItemList) where T : IConvertible, IComparable;


		/// <summary>
		/// Group form of EnableOrDisableIfValueEqualsTo. The strings are group names, not item
		/// names.
		/// </summary>
		void EnableOrDisableGroupsIfValueEqualsTo<T>(String itemName, T value, params String[] toEnableOrDisableGroupList) where T : IConvertible, IComparable;


		/// <summary>
		/// Group form of EnableOrDisableIfValueEqualsTo that tests the device value.
		/// </summary>
		void EnableOrDisableGroupsIfDeviceValueEqualsTo<T>(String itemName, T value, params String[] toEnableOrDisableGroupList) where T : IConvertible, IComparable;


		/// <summary>
		/// Group form of ShowOrHideIfValueEqualsTo. The strings are group names.
		/// </summary>
		void ShowOrHideGroupsIfValueEqualsTo<T>(String itemName, T value, params String[] toShowOrHideGroupList) where T : IConvertible, IComparable;


		/// <summary>
		/// Group form of ShowOrHideIfValueNotEqualsTo. The strings are group names.
		/// </summary>
		void ShowOrHideGroupsIfValueNotEqualsTo<T>(String itemName, T value, params String[] toShowOrHideGroupList) where T : IConvertible, IComparable;


		/// <summary>
		/// Shows the named groups when value is true and hides them when it is false.
		/// </summary>
		void ShowOrHideGroups(bool value, params String[] toShowOrHideGroupList);


		/// <summary>
		/// Enables the named groups when value is true and disables them when it is false.
		/// </summary>
		void EnableOrDisableGroups(bool value, params String[] toEnableOrDisableGroupList);

		#region Added For ControlType - Image Map

		/// <summary>
		/// Checks whether setting an itemName is existing in a Device or not
		/// </summary>
		/// <param name="itemName"></param>
		/// <returns>A Boolean value indicating the settingName exist or not.</returns>
		Boolean IsItemExists(String itemName);

		/// <summary>
		/// A temporary storage that will be used if any state like Image Map State needs to be switched to different state
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		void SetObject(String key, Object value);

		/// <summary>
		/// A temporary storage that will be used if any state like Image Map state needs to be fall back to previous state
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		Object GetObject(String key);

		/// <summary>
		/// The method will be used if any Image Map mode should be published directly from Widget. It just sends an
		/// container with the matching state.
		/// </summary>
		/// <param name="stateName"></param>
		void PublishState(String stateName);

		/// <summary>
		/// Sets a boolean state on the control bound to the named item.
		/// </summary>
		void SetControlState(String itemName, bool value);

		#endregion

		/// <summary>
		/// This method is used to show help information of a control. This is helpful for displaying a text in the standard help
		/// section.
		/// </summary>
		/// <param name="text">The text that will be used and displayed.</param>
		void ShowControlHelp(String text);

		/// <summary>
		/// An event that will be fired when a INF Help contents needs to be displayed. This is the text
		/// of INF help.
		/// </summary>
		event HelpTextChangedDelegate HelpTextChanged;

		/// <summary>
		/// This method is used to show help label or short help information of a control. This is helpful for displaying a text in the standard help
		/// section.
		/// </summary>
		/// <param name="text">The text that will be used and displayed.</param>
		void ShowControlLabel(String text);

		/// <summary>
		/// An event that will be fired when a INF Help contents needs to be displayed. This is the text
		/// of INF help.
		/// </summary>
		event HelpLabelChangedDelegate HelpLabelChanged;

		/// <summary>
		/// This method needs to be fired when saving to PDF is requested
		/// </summary>
		void SaveToPDF();

		/// <summary>
		/// An event that is fired if the saving of the current report to PDF
		/// is required.
		/// </summary>
		event SaveToPDFDelegate SaveAsPDF;

		/// <summary>
		/// Raises OnPrint. The template that handles the event does the actual printing.
		/// </summary>
		void Print();

		/// <summary>
		/// An event that is fired when the print operation is done in the widget.
		/// Template needs to handle this and print the documents.
		/// </summary>
		event PrintDelegate OnPrint;


		/// <summary>
		/// To be called from Templates. The connection to the child window
		/// have been removed by this time. It is used during closing Tab pages
		/// as well as for PDF EXPORT widget helps.
		/// </summary>
		void Close();

		//Added for Wizard Widgets
		void OnNext();

		/// <summary>
		/// Wizard navigation back to the previous page.
		/// </summary>
		void OnBack();

		/// <summary>
		/// Wizard finish step.
		/// </summary>
		void OnFinish();

		/// <summary>
		/// Wizard cancel step.
		/// </summary>
		void OnCancel();


		/// <summary>
		/// Cancels device requests that this widget still has pending.
		/// </summary>
		void CancelRequests();

		/// <summary>
		/// Throws away values the user has edited and not written to the device.
		/// </summary>
		void CancelChanges();
	}


	/// <summary>
	/// An Print delegate.
	/// </summary>
	public delegate void PrintDelegate();


	/// <summary>
	/// An SaveToPDF delegate.
	/// </summary>
	public delegate void SaveToPDFDelegate();


	/// <summary>
	/// An RequestCloseWidget delegate.
	/// </summary>
	public delegate void RequestCloseWidgetDelegate(Object source, EventArgs ev);


	/// <summary>
	/// An WidgetIsClosed delegate
	/// </summary>
	public delegate void WidgetClosedDelegate(Object source, EventArgs ev);
}
