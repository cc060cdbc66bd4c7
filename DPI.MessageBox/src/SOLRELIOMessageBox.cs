/*
 * Static entry points that show the localized custom message box from any thread. Each method
 * moves onto the application's UI dispatcher with a synchronous Invoke. Inside that call it builds
 * a fresh SOLRELIOCustomMessageBox with the given resource provider, shows it modally and copies
 * the button result out through a captured local. Because Invoke blocks until the delegate
 * finishes, the caller gets the user's answer rather than the seed value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Localization;

namespace SOLRELIO.MessageBox
{
	/// <summary>
	/// Each member's name is used as an application resource key when the dialog looks up its
	/// image, so renaming a member changes which resource is found.
	/// </summary>
	public enum SOLRELIOMessageBoxIcon
	{
		StopIcon,
		ErrorIcon,
		InformationIcon,
		QuestionIcon,
		WarningIcon
	}

	public static class SOLRELIOMessageBox
	{
		public static MessageBoxResult Show_YesNo(IResourceProvider resourceProvider, string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			MessageBoxResult result = MessageBoxResult.Yes;
			// Dispatcher.Invoke runs the delegate on the UI thread and waits, so the assignment
			// inside it has already happened when the return below runs. The window is created
			// inside the delegate because WPF windows belong to the thread that makes them.
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(()=>
			{
				SOLRELIOCustomMessageBox mb = new SOLRELIOCustomMessageBox(resourceProvider);
				result = mb.Show_YesNo(messageText, title, messageBoxIcon);
			}));

			return result;
		}

		/// <summary>
		/// Builds the same Yes/No dialog as Show_YesNo, so the answer is Yes, No, or None when the
		/// window is closed without a button.
		/// </summary>
		public static MessageBoxResult Show_YesNoWithProgress(IResourceProvider resourceProvider, string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			MessageBoxResult result = MessageBoxResult.Yes;
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				SOLRELIOCustomMessageBox mb = new SOLRELIOCustomMessageBox(resourceProvider);
				result = mb.Show_YesNo(messageText, title, messageBoxIcon);
			}));

			return result;
		}

		public static MessageBoxResult Show_OkCancel(IResourceProvider resourceProvider, string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			MessageBoxResult result = MessageBoxResult.OK;
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				SOLRELIOCustomMessageBox mb = new SOLRELIOCustomMessageBox(resourceProvider);
				result = mb.Show_OkCancel(messageText, title, messageBoxIcon);
			}));

			return result;
		}

		public static MessageBoxResult Show_YesNoHelp(IResourceProvider resourceProvider, string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			MessageBoxResult result = MessageBoxResult.Yes;
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				SOLRELIOCustomMessageBox mb = new SOLRELIOCustomMessageBox(resourceProvider);
				result = mb.Show_YesNoHelp(messageText, title, messageBoxIcon);
			}));

			return result;
		}

		public static MessageBoxResult Show(IResourceProvider resourceProvider, string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			MessageBoxResult result = MessageBoxResult.OK;
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				SOLRELIOCustomMessageBox mb = new SOLRELIOCustomMessageBox(resourceProvider);
				result = mb.Show(messageText, title, messageBoxIcon);
			}));

			return result;
		}

		public static MessageBoxResult Show_OkHelp(IResourceProvider resourceProvider, string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			MessageBoxResult result = MessageBoxResult.OK;
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				SOLRELIOCustomMessageBox mb = new SOLRELIOCustomMessageBox(resourceProvider);
				result = mb.Show_OkHelp(messageText, title, messageBoxIcon);
			}));

			return result;
		}
	}
}
