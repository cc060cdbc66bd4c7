/*
 * A process-wide DependencyObject that carries a splash-screen message and a progress value as
 * dependency properties, so bindings see every change. Instance creates the object lazily and can
 * be reset to null. UpdateMessage sets both values, pumps the dispatcher through
 * DispatcherHelper.DoEvents and sleeps 30 ms, so the change is drawn before startup work
 * continues.
 */
using System.Windows;

namespace PRINENOR
{
    public class MessageListener : DependencyObject
    {
        public static readonly DependencyProperty MessageProperty =
    DependencyProperty.Register("Message", typeof(string),
        typeof(MessageListener), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(int),
                typeof(MessageListener), new UIPropertyMetadata(0));

        private static MessageListener _Instance;

        public static MessageListener Instance
        {
            get
            {
                // There is no locking here; a DependencyObject belongs to the thread that created
                // it, so Instance should be used from the UI thread.
                if (_Instance == null)
                {
                    _Instance = new MessageListener();
                }

                return _Instance;
            }
            set
            {
                _Instance = value;
            }
        }

        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        public int Progress
        {
            get
            {
                return (int)GetValue(ProgressProperty);
            }
            set
            {
                SetValue(ProgressProperty, value);
            }
        }

        private MessageListener()
        {
        }

        public void UpdateMessage(string message, int progressBar)
        {
            this.Message = message;
            this.Progress = progressBar;
            DispatcherHelper.DoEvents();
            System.Threading.Thread.Sleep(30);
        }
    }
}
