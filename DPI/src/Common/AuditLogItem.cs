/*
 * Holds the fields of one audit log entry as strings. Each setter stores its value first and then
 * calls the inherited OnPropertyChanged with the property's name. Dispose only forwards to the
 * base class.
 */
using SOLRELIO.Core;

namespace SOLRELIO.Common
{
	public class AuditLogItem : SOLRELIOBase
	{
		private string _Date;
		private string _User;
		private string _Tag;
		private string _Event;
		private string _EventCategory;

		#region Audit Log Members
		
		public string Date
		{
			get { return _Date; }
			set 
			{ 
				_Date = value;
				// The string passed must match the property name, so it has to change if the
				// property is renamed.
				OnPropertyChanged("Date");
			}
		}

		public string User
		{
			get { return _User; }
			set
			{
				_User = value;
				OnPropertyChanged("User");
			}
		}

		public string Tag
		{
			get { return _Tag; }
			set
			{
				_Tag = value;
				OnPropertyChanged("Tag");
			}
		}

		public string Event
		{
			get { return _Event; }
			set
			{
				_Event = value;
				OnPropertyChanged("Event");
			}
		}

		public string EventCategory
		{
			get { return _EventCategory; }
			set
			{
				_EventCategory = value;
				OnPropertyChanged("EventCategory");
			}
		}
		#endregion

		#region Disposal

		protected override void Dispose(bool isDisposable)
		{
			base.Dispose (isDisposable);
		}

		#endregion
	}
}
