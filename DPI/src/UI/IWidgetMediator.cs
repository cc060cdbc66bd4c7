using System;


using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
	//
	// For every Widget type, there will be a separate mediator object instance.
	//
	// Mediator pattern has a few fundamental requirements.
	//    1. The loose coupling requirement -> where the Widget Controllers can work independent of each other
	//    2. Centralized Control Requirement -> Mediator Object should intimate the Widget Controllers about the changes.
	//  
	//
	public interface IWidgetMediator : IDisposable
	{
		/// <summary>
		/// Returns the Widget Name
		/// </summary>
		String Name { get; }

		/// <summary>
		/// The device the mediator works against, shared by the widget controllers it coordinates.
		/// </summary>
		IDevice Device { get; set; }

		//
		// New Added for ItemReadAsync support
		//
		void Initialize();

		/// <summary>
		/// Intialize the Subscription part after the widget is visible 
		/// </summary>
		void InitializeSubscription();

		/// <summary>
		/// Called before the widget closes so the mediator can release subscriptions and pending
		/// work while the widget still exists.
		/// </summary>
		void BeforeCloseWidget();

		#region Events called from the Controller

		/// <summary>
		/// Called by the controller when its widget becomes the active one.
		/// </summary>
		void OnWidgetActivate();

		/// <summary>
		/// Called by the controller when its widget stops being the active one.
		/// </summary>
		void OnWidgetDeactivate();


		#region DATA CALLBACK EVENT HANDLERS

		/// <summary>
		/// A call back function for Item device read events
		/// </summary>
		void AfterReadItems(object source, ResultValueItemsEventArgs eventArgs);



		/// <summary>
		/// This is the first event handler that a widget need to override. This has the first
		/// time subscirption when the widget is initialized. The source of the event is
		/// is SubscriptionDefinition name.
		/// </summary>
		void AfterSubscribe(object sender, SubscriptionEvent eventArgs);



		/// <summary>
		/// This event handler is fired before the item write call is fired.
		/// If an asynchronous read method is called then this method is not fired.
		/// 
		/// </summary>
		void BeforeWriteItems(object source, WriteItemsEventArgs eventArgs);

		/// <summary>
		/// Called before a read with the items about to be read, so the mediator can inspect the
		/// collection first.
		/// </summary>
		void BeforeReadItems(ItemCollection itemsToReadCollection);

		/// <summary>
		/// This event handler is fired after the item write call is fired.
		/// If an asynchronous read method is called then this method is not fired.
		/// </summary>
		void AfterWriteItems(object source, ResultItemsEventArgs eventArgs);

		#endregion





		#region WIDGET DEFINITION EVENT HANDLER 

		#region Data Item Events

		/// <summary>
		/// Fired after data item is visible
		/// </summary>
		void DataItemVisible(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after user value of a data item is changed
		/// </summary>
		void UserValueChanged(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after device value of a data item is changed
		/// </summary>
		void DeviceValueChanged(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after data item is removed
		/// </summary>
		void DataItemRemoved(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after data item is hidden
		/// </summary>
		void DataItemHidden(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after data item is enabled
		/// </summary>
		void DataItemEnabled(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after data items is disabled
		/// </summary>
		void DataItemDisabled(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Fired after data item is added
		/// </summary>
		void DataItemAdded(object sender, DataItemEventArgs eventArgs);

		#endregion





		//Added for Wizard Widgets
		void OnNext();

		/// <summary>
		/// Wizard back step, forwarded from the controller.
		/// </summary>
		void OnBack();

		/// <summary>
		/// Wizard finish step, forwarded from the controller.
		/// </summary>
		void OnFinish();

		/// <summary>
		/// Wizard cancel step, forwarded from the controller.
		/// </summary>
		void OnCancel();


		#endregion

		#endregion

	}

	/// <summary>
	/// LoadNextCallback delegate
	/// </summary>
	public delegate void LoadNextCallback();

	/// <summary>
	/// A page that takes part in a wizard. Pages exchange values through WizardContainer rather
	/// than by referring to each other.
	/// </summary>
	public interface IWizardWidget
	{
		/// <summary>
		/// Moves the wizard to the next page.
		/// </summary>
		void OnNext();

		/// <summary>
		/// Runs the operation that belongs to the Next step. The result tells whether the wizard
		/// can move forward.
		/// </summary>
		Boolean OnNextOperation();

		/// <summary>
		/// Moves the wizard to the previous page.
		/// </summary>
		void OnBack();

		/// <summary>
		/// Returns whether finishing succeeded.
		/// </summary>
		Boolean OnFinish();

		/// <summary>
		/// Cancels the wizard.
		/// </summary>
		void OnCancel();

		/// <summary>
		/// Store for values shared by the pages of one wizard.
		/// </summary>
		IWizardContainer WizardContainer { set; get; }

	}

	/// <summary>
	/// Key-value store shared across wizard pages. A value set by one page can be read by a later
	/// page under the same key.
	/// </summary>
	public interface IWizardContainer
	{
		/// <summary>
		/// Stores a value under the given key.
		/// </summary>
		void SetValue(String key, Object value);

		/// <summary>
		/// Returns the value stored under the given key.
		/// </summary>
		Object GetValue(String key);
	}

	/// <summary>
	/// Controls the sequence of pages and method paths in a wizard.
	/// </summary>
	public interface IWizard
	{

		/// <summary>
		/// Flag to indicate whether the wizard method aborted by any method
		/// </summary>
		bool IsMethodAborted { get; set; }

		/// <summary>
		/// Adds the named method path to the wizard's page sequence.
		/// </summary>
		void AddMethodPath(String name);

		/// <summary>
		/// Removes the method path currently in use from the page sequence.
		/// </summary>
		void RemoveCurrentMethodPath();

		/// <summary>
		/// Removes the named method path from the page sequence.
		/// </summary>
		void RemoveMethodPath(String name);

		/// <summary>
		/// Appends the named page to the end of the sequence.
		/// </summary>
		void AddLast(String name);

		/// <summary>
		/// Inserts the page name right after the page named in the after parameter.
		/// </summary>
		void AddPageAfter(String after, String name);

		/// <summary>
		/// Removes the named page from the sequence.
		/// </summary>
		void RemovePage(String name);

		/// <summary>
		/// Clears the whole page sequence.
		/// </summary>
		void RemoveAllPages();


		/// <summary>
		/// Goes back one page in the sequence.
		/// </summary>
		void NavigateBack();

		/// <summary>
		/// Applies one of the MethodPageButtonState values to the Back, Next, Finish and Cancel
		/// buttons.
		/// </summary>
		void SetButtonState(MethodPageButtonState state);
	}

	/// <summary>
	/// A enumerated type that stores the states of Wizard Button type
	/// controls
	/// </summary>
	public enum MethodPageButtonState
	{
		/// <summary>
		/// For initialization
		/// </summary>
		None,

		/// <summary>
		/// The initial state of Back and Next Buttons when a page gets Visible
		/// The buttons are enabled = Next Button, Back(If not the First page) Button
		/// (= No Enums Set)
		/// </summary>
		Initial,

		/// <summary>
		/// The in progress state of Back and Next Buttons when the Request
		/// is issued
		/// For Next = Memory Page (or) Operation (or) goto Method 
		/// For Back = Nothing. Back Button is disabled for the complete time during read and write operations
		/// Back and Next Buttons are disabled =(Running | FinishInProgress) 
		/// 
		/// </summary>
		InProgress,

		/// <summary>
		/// Happens when the Memory Page state Next and Back enabled
		/// (=(Initial | MemoryPage | WritingMemory) | (Initial | KeypadPage | WritingMemory))
		/// </summary>
		Intermediate,



		/// <summary>
		/// This state happens when a Memory Page is coming in from Forward Method.
		/// The enums show the memory page Back button enabled even for the first
		/// memory page and also have a finish button enabled 
		/// (=(Initial | MemoryPage | WritingMemory) | (Initial | KeypadPage | WritingMemory)
		/// </summary>
		ForwardIntermediate,

		/// <summary>
		/// The state when the method has run to completion.
		/// </summary>
		MethodComplete,

		/// <summary>
		/// If the required parameters could not be set properly. Only Back and Cancel button can be enabled
		/// Back and Next and Finish Buttons are disabled , Cancel is Enabled =(Initial)
		/// </summary>
		CancelDisable,

		/// <summary>
		/// The state is reached when a Finish button is clicked. Cancel is Disabled for this state
		/// Back and Next Buttons are disabled =(Running | FinishInProgress) 
		/// </summary>
		FinishInProgress
	}
}
