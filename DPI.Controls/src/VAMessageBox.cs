using System.Windows;
using SOLRELIO.Localization;
using SOLRELIO.MessageBox;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Icon of a message box.
    /// </summary>
    public enum MessageIcon
    {
        /// <summary>
        /// Information and Info both reach the default branch of ToIcon and show the same icon.
        /// </summary>
        Information,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The application's localized message box, shown through SOLRELIOMessageBox: the message is
    /// shown as given, or looked up when it is a res_/dnt_ key; the title is a resource key.
    /// </summary>
    public static class VAMessageBox
    {
        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        /// <param name="isModal">Every box is modal (it blocks until closed); callers pass true.</param>
        public static MessageBoxResult Show(IResourceProvider resourceProvider, string message, string title, MessageIcon icon, bool isModal = true)
        {
            return SOLRELIOMessageBox.Show(resourceProvider, message, title, ToIcon(icon));
        }

        /// <summary>
        /// Asks a question: Yes, No, or None when the box is closed without an answer.
        /// </summary>
        /// <param name="isModal">Every box is modal (it blocks until closed); callers pass true.</param>
        public static MessageBoxResult Show_YesNo(IResourceProvider resourceProvider, string message, string title, MessageIcon icon, bool isModal = true)
        {
            return SOLRELIOMessageBox.Show_YesNo(resourceProvider, message, title, ToIcon(icon));
        }

        private static SOLRELIOMessageBoxIcon ToIcon(MessageIcon icon)
        {
            // Any other value, including an undefined cast number, shows the information icon.
            switch (icon)
            {
                case MessageIcon.Warning:
                    return SOLRELIOMessageBoxIcon.WarningIcon;
                case MessageIcon.Error:
                    return SOLRELIOMessageBoxIcon.ErrorIcon;
                default:
                    return SOLRELIOMessageBoxIcon.InformationIcon;
            }
        }
    }
}
