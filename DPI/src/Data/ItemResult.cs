/*
 * Holds the outcome for one item: a result value, a status code and diagnostic text on top of the
 * item's own data. Only setting Result raises PropertyChanged, so bindings are notified of new
 * results but not of status or diagnostic changes.
 */
using System.ComponentModel;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    public class ItemResult : Item, INotifyPropertyChanged
    {
        object _result;
        public object Result
        {
            get
            {
                return _result;
            }
            set
            {
                // The value is stored before the event is raised, so handlers that read Result see
                // the new value.
                _result = value;
                OnPropertyChanged("Result");
            }
        }
        
        public ItemResult() : base()
        {
        }
        
        public ItemResult(ItemIdentifier item) : base(item)
        {
        }

        /// <summary>
        /// The raw number is cast to StatusCode as is, so a number with no named value is kept
        /// unchanged.
        /// </summary>
        public ItemResult(ItemIdentifier item, uint statusCode) : base(item)
        {
            StatusCode = (StatusCode)statusCode;
        }

        public ItemResult(Item item)
            : base(item)
        {
        }

        public ItemResult(Item item, uint statusCode)
            : base(item)
        {
            StatusCode = (StatusCode)statusCode;
        }

        /// <summary>
        /// Copies the status and diagnostic text but not Result; a null source leaves both at their
        /// defaults.
        /// </summary>
        public ItemResult(ItemResult item) : base(item)
        {
            if (item != null)
            {
                _StatusCode = item.StatusCode;
                DiagnosticInfo = item.DiagnosticInfo;
            }
        }

        string _DiagnosticInfo;
        public string DiagnosticInfo
        {
            get { return _DiagnosticInfo; }
            set { _DiagnosticInfo = value; }
        }

        StatusCode _StatusCode;
        public StatusCode StatusCode
        {
            get
            {
                return _StatusCode;
            }
            set
            {
                _StatusCode = value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null when no handler is attached, so raising the event is skipped
            // in that case.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
