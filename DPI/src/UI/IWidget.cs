using System;

namespace SOLRELIO.UI
{
	/// <summary>
	/// A device widget view, shown for a widget controller.
	/// </summary>
	public interface IWidget : IDisposable
	{
		/// <summary>
		/// Deactivates the widget before it is closed.
		/// </summary>
		void DeactivateWidget();

		/// <summary>
		/// Closes the widget.
		/// </summary>
		void Close();

		/// <summary>
		/// Asks the widget's host to close the device widget.
		/// </summary>
		void OnRequestCloseDeviceWidget();
	}
}
