/*
 * Modal WPF dialog that shows a localized title, an icon and a message with one or two buttons,
 * and turns the user's choice into a MessageBoxResult. The constructor fixes the window behaviour
 * and picks an owner. Each Show method fills the content, blocks in ShowDialog, then reads the
 * private _Result left by the button, Escape and close handlers. Closing by any route runs
 * WindowClosed, which also detaches handlers and clears resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace SOLRELIO.MessageBox
{
	public partial class SOLRELIOCustomMessageBox : Window, IDisposable
	{
		protected Localization.IResourceProvider ResourceProvider { get; set; }

		/// <summary>
		/// Tri-state outcome: true after the first button, false after the second, and null when
		/// the window closed any other way, such as Escape or the title-bar button.
		/// </summary>
		private bool? _Result = false;

		public SOLRELIOCustomMessageBox(Localization.IResourceProvider resourceProvider)
		{
			InitializeComponent();
			ResourceProvider = resourceProvider;

			try
			{
				// FindResource throws when the key is missing, so the catch only logs and the
				// window keeps its default icon.
				Icon = System.Windows.Application.Current.FindResource("ApplicationIcon") as ImageSource;
			}
			catch (Exception ex)
			{
				Log.ErrorException("Exception captured while setting window properties", ex);
			}
			ShowInTaskbar = false;
			ResizeMode = ResizeMode.NoResize;
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			this.Activate();
			this.Focus();
			this.KeyDown += new KeyEventHandler(WindowKeyDown);
			this.Closed += new EventHandler(WindowClosed);
			Owner = GetOwner();
		}

		public MessageBoxResult Show_YesNo(string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			Title = ResourceProvider.GetString(title);
			imgMessageIcon.Source = GetIcon(messageBoxIcon.ToString());
			// Messages starting with res_ or dnt_ are treated as resource keys and translated. Any
			// other non-empty text is shown as given, and null or empty leaves the text block as
			// declared in markup.
			if (!String.IsNullOrEmpty(messageText) && (messageText.StartsWith("res_") || messageText.StartsWith("dnt_")))
            {
				txtMessage.Text = ResourceProvider.GetString(messageText);
            }
			else if (!String.IsNullOrEmpty(messageText))
            {
				txtMessage.Text = messageText;
            }

			btnYes_OK.Content = ResourceProvider.GetString("res_Yes");
			btnNo_Cancel.Content = ResourceProvider.GetString("res_No");
			btnNo_Cancel.Visibility = Visibility.Visible;

			ShowDialog();
			return ReturnYesNoCancelResult();
		}

		public MessageBoxResult Show_OkCancel(string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			Title = ResourceProvider.GetString(title);
			imgMessageIcon.Source = GetIcon(messageBoxIcon.ToString());
			if (!String.IsNullOrEmpty(messageText) && (messageText.StartsWith("res_") || messageText.StartsWith("dnt_")))
			{
				txtMessage.Text = ResourceProvider.GetString(messageText);
			}
			else if (!String.IsNullOrEmpty(messageText))
			{
				txtMessage.Text = messageText;
			}
			
			btnYes_OK.Content = ResourceProvider.GetString("res_OK");
			btnNo_Cancel.Content = ResourceProvider.GetString("res_Cancel");
			btnNo_Cancel.Visibility = Visibility.Visible;

			ShowDialog();
			// Only an explicit OK click counts as OK; both the second button and a plain close
			// (null) become Cancel.
			if (_Result == true) return MessageBoxResult.OK;
			else return MessageBoxResult.Cancel;
		}

		public MessageBoxResult Show_YesNoHelp(string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			Title = ResourceProvider.GetString(title);
			imgMessageIcon.Source = GetIcon(messageBoxIcon.ToString());
			if (!String.IsNullOrEmpty(messageText) && (messageText.StartsWith("res_") || messageText.StartsWith("dnt_")))
			{
				txtMessage.Text = ResourceProvider.GetString(messageText);
			}
			else if (!String.IsNullOrEmpty(messageText))
            {
				txtMessage.Text = messageText;
            }
			
			btnYes_OK.Content = ResourceProvider.GetString("res_Yes");
			btnNo_Cancel.Content = ResourceProvider.GetString("res_No");
			btnNo_Cancel.Visibility = Visibility.Visible;

			ShowDialog();
			return ReturnYesNoCancelResult();
		}

		public MessageBoxResult Show_OkHelp(string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			Title = ResourceProvider.GetString(title);
			imgMessageIcon.Source = GetIcon(messageBoxIcon.ToString());
			if (!String.IsNullOrEmpty(messageText) && (messageText.StartsWith("res_") || messageText.StartsWith("dnt_")))
			{
				txtMessage.Text = ResourceProvider.GetString(messageText);
			}
			else if (!String.IsNullOrEmpty(messageText))
			{
				txtMessage.Text = messageText;
			}
			
			btnYes_OK.Content = ResourceProvider.GetString("res_OK");
			// Collapsing the second button leaves a single OK button, so the answer is Yes after
			// clicking it and None after Escape or closing.
			btnNo_Cancel.Visibility = Visibility.Collapsed;

			ShowDialog();
			return ReturnYesNoCancelResult();
		}

		public MessageBoxResult Show(string messageText, string title, SOLRELIOMessageBoxIcon messageBoxIcon)
		{
			Title = ResourceProvider.GetString(title);
			imgMessageIcon.Source = GetIcon(messageBoxIcon.ToString());
			if (!String.IsNullOrEmpty(messageText) && (messageText.StartsWith("res_") || messageText.StartsWith("dnt_")))
			{
				txtMessage.Text = ResourceProvider.GetString(messageText);
			}
			else if (!String.IsNullOrEmpty(messageText))
            {
				txtMessage.Text = messageText;
            }
			btnYes_OK.Content = ResourceProvider.GetString("res_OK");

			ShowDialog();
			return MessageBoxResult.OK;
		}

		private ImageSource GetIcon(string iconName)
		{
			try
			{
				// The icon enum name is the key, e.g. WarningIcon looks up the resource named
				// WarningIcon. A missing key throws and yields null, so no image is shown.
				return System.Windows.Application.Current.FindResource(iconName) as ImageSource;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private Window GetOwner()
		{
			Window owner = null;
			try
			{
				// The dialog itself is already in Application.Windows but not yet loaded, so the
				// backwards scan skips it and returns the latest loaded window; with one entry
				// there is nothing else to own it.
				if (System.Windows.Application.Current.Windows.Count > 1)
				{
					for (int i = System.Windows.Application.Current.Windows.Count - 1; i >= 0; i--)
					{
						Window window = System.Windows.Application.Current.Windows[i];
						if (window != null && window.IsLoaded)
						{
							return window;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.ErrorException("Exception captured while setting window properties", ex);
			}
			return owner;
		}

		private MessageBoxResult ReturnYesNoCancelResult()
		{
			if (_Result == true) return MessageBoxResult.Yes;
			else if (_Result == false) return MessageBoxResult.No;
			else return MessageBoxResult.None;
		}

		private void OnYesOK(object sender, RoutedEventArgs e)
		{
			// Close raises Closed synchronously and WindowClosed sets _Result to null; assigning
			// true after Close is what lets the click win over that reset.
			Close();
			_Result = true;
		}
		private void OnNoCancel(object sender, RoutedEventArgs e)
		{
			Close();
			_Result = false;
		}
		
		public void WindowClosed(object sender, EventArgs e)
		{
			Close();
			_Result = null;
			Dispose();
		}

		private void OnHelp(object sender, RoutedEventArgs e)
		{

		}

		public void WindowKeyDown(object sender, KeyEventArgs e)
		{
			// Escape only closes, so _Result stays null and the caller sees None, or Cancel for
			// OK/Cancel.
			if (e.Key == Key.Escape) { Close(); }
		}

		public void Dispose()
		{
			// After this runs the button and text fields are null, so the Show methods cannot be
			// used again on this instance.
			btnYes_OK.Click -= new RoutedEventHandler(OnYesOK);
			btnYes_OK = null;
			btnNo_Cancel.Click -= new RoutedEventHandler(OnNoCancel);
			btnNo_Cancel = null;
			txtMessage = null;
			this.KeyDown -= new KeyEventHandler(WindowKeyDown);
			this.Closed -= new EventHandler(WindowClosed);
			this.Resources.Clear();
		}
	}
}
