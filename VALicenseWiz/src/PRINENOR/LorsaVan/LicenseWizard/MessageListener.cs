/*
 * Shared WPF status source: a single MessageListener instance carries a status text and a progress
 * value as dependency properties, so bound UI elements update when either value changes. Instance
 * creates the object on first read, and its setter can replace it. UpdateMessage sets both values,
 * calls DispatcherHelper.DoEvents and then sleeps 30 ms.
 */
using System;
using System.Windows;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    public class MessageListener : DependencyObject
    {
        /// <summary>
        /// Holds null until a message is set.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(
        "Message",
        typeof(String),
        typeof(MessageListener),
        new UIPropertyMetadata(null));

        /// <summary>
        /// Holds 0 until progress is set.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register(
        "Progress",
        typeof(int),
        typeof(MessageListener),
        new UIPropertyMetadata(0));

        static MessageListener _MessageListener = null;

        /// <summary>
        /// Because MessageListener is a DependencyObject, its values can only be read or written on
        /// the thread that created it, which is the thread that first reads Instance.
        /// </summary>
        public static MessageListener Instance
        {
            get
            {
                if (_MessageListener == null)
                {
                    _MessageListener = new MessageListener();
                }
                return _MessageListener;
            }
            set { _MessageListener = value; }
        }

        private MessageListener() { }

        public String Message
        {
            get { return (string)GetValue(MessageProperty); }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set
            {

                SetValue(ProgressProperty, value);
            }
        }

        public void UpdateMessage(string message, int progressBar)
        {
            Message = message;
            Progress = progressBar;
            DispatcherHelper.DoEvents();
            // Each call delays the caller by at least 30 ms, so a loop of 100 updates adds at
            // least three seconds.
            System.Threading.Thread.Sleep(30);
        }

    }
}
