using System.ComponentModel;
using System.Windows.Media;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// The window's status line and progress bar (its DataContext).
    /// </summary>
    public class ProgressStatus : INotifyPropertyChanged
    {
        private string _status;
        private Brush _textForeground;
        private Brush _progressBarColor;
        private double _progressBarValue;
        private string _progressBarText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Status
        {
            get { return _status; }
            // Every setter raises PropertyChanged even when the value is unchanged, so a binding
            // refreshes on each assignment.
            set { _status = value; OnPropertyChanged("Status"); }
        }

        public Brush TextForeground
        {
            get { return _textForeground; }
            set { _textForeground = value; OnPropertyChanged("TextForeground"); }
        }

        public Brush ProgressBarColor
        {
            get { return _progressBarColor; }
            set { _progressBarColor = value; OnPropertyChanged("ProgressBarColor"); }
        }

        public double ProgressBarValue
        {
            get { return _progressBarValue; }
            set { _progressBarValue = value; OnPropertyChanged("ProgressBarValue"); }
        }

        public string ProgressBarText
        {
            get { return _progressBarText; }
            set { _progressBarText = value; OnPropertyChanged("ProgressBarText"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so a subscriber removed on
            // another thread in between cannot cause a call through null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
