namespace NationalInstruments.FieldBus
{
	using System;
	using NationalInstruments.FieldBus.ExceptionHandler;

	/// <summary>
	/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: This 
	/// class models the DATE type format as per Fieldbus Foundation specification.</para>
	/// </summary>
	//-----------------------------------------------------------------------
	//	Class:			FBDate
	//
	//	Description:	This class models the DATE type format as per Fieldbus 
	//					Foundation specification
	//
	//-----------------------------------------------------------------------
	public class FBDate
	{
		/// <summary>
		/// Raw DATE components, stored as set. Only Millisecond checks its input; the other setters
		/// take any value of their type.
		/// </summary>
		private int			millisecond;
		private byte		minute;
		private byte		month;
		private byte		hour;
		private byte		year;
		private byte		dayOfMonth;
		private Day			dayOfWeek;
		private bool		summertime;

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Millisecond content of DATE attribute.<br> Thus the duration covers a specific 
		/// amount of time within the formatted minute <br> Valid Range: 0 - 59999</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Millisecond
		//
		//	Description:	Provides mSec content of DATE attribute.
		//					Thus the duration covers a specific amount of time 
		//					within the formated minute
		//
		//	Input:			Valid values - integer starting from 0
		//
		//-----------------------------------------------------------------------
		public int Millisecond
		{
			get{return(millisecond);}
			set
			{
				// The check's own FBBadArgumentException is caught below and replaced by a new one
				// of the same type, so callers always see FBBadArgumentException for a negative
				// value.
				try
				{
					int milliSec = value;
					// Zero is accepted, and values above 59999 are stored as given.
					if(milliSec<0)
					{
						throw new FBBadArgumentException();
					}
					millisecond = milliSec;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Minute content of DATE attribute.<br> This is a position identifier within the formatted hour <br> Valid 
		/// Range: 0 - 59</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Minute
		//
		//	Description:	Provides Minute content of DATE attribute.
		//					This is a position identifier within the 
		//					formated hour
		//
		//  Input:			Valid values - integer starting from 0
		//
		//-----------------------------------------------------------------------
		public byte Minute
		{
			get{return(minute);}
			set
			{
				try
				{
					// Any byte from 0 through 255 is stored as given.
					minute = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Summertime content of DATE attribute.<br> Daylight Savings Time is only a 
		/// meaningful indication for the local time, other views of time do not have an understanding 
		/// of Daylight Savings Time. <br> True: summertime is active<br> False: Normal time 
		/// is active</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Summertime
		//
		//	Description:	Provides Summertime content of Date attribute
		//					Daylight Savings Time is only a meaningful
		//					indication for the local time, other views of
		//					time do not have an understanding of Daylight Savings Time
		//	Input:			Valid values - true or false
		//
		//-----------------------------------------------------------------------
		public bool Summertime
		{
			get{return(summertime);}
			set
			{
				try
				{
					summertime = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Hour content of DATE attribute.<br> This is an identifier within a 24-hour 
		/// span. This element assigns values from 0 to 23 for a twenty-four hour period <br> 
		/// Valid Range: 0 - 23</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Hour
		//
		//	Description:	Provides Hour content of Data attribute.
		//					This is an identifier within a 24 hour span. 
		//					This element assigns values from 0 to 23 for a 
		//					twenty-four hour period. 
		//  Input:			Valid values - integer starting from 0 
		//
		//-----------------------------------------------------------------------
		public byte Hour
		{
			get{return(hour);}
			set
			{
				try
				{
					// Any byte from 0 through 255 is stored as given.
					hour = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Day of Week content of DATE attribute.<br> This is an identifier of the weekday 
		/// if required.<br> Valid value: 1 (sunday),2 (monday), 3 (tuesday), 4 (wednesday), 5 (thursday), 
		/// 6 (friday), 7 (Saturday)</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		DayOfWeek
		//
		//	Description:	Provides DayOfWeek content of DATE attribute
		//					This is an identifier of the week day if required.
		//
		//	Input:			Valid value: 1 (sunday),
		//									2 (monday),
		//									3 (tuesday),
		//									4 (wednesday),
		//									5 (thursday), 
		//									6 (friday),
		//									7 (Saturday)
		//
		//-----------------------------------------------------------------------
		public Day DayOfWeek
		{
			get{return(dayOfWeek);}
			set
			{
				try
				{
					// Day is an enum, so an integer cast to Day outside its named members is
					// stored as well.
					dayOfWeek = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides DayOfMonth content of DATE attribute.<br> This is an identifier of the day of the 
		/// month.<br> Valid range: 0-31</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		DayOfMonth
		//
		//	Description:	Provides DayOfMonth content of DATE attribute
		//					This is an identifier of the day of the month.
		//
		//  Input:			Valid range: 0-31
		//
		//-----------------------------------------------------------------------
		public byte DayOfMonth
		{
			get{return(dayOfMonth);}
			set
			{
				try
				{
					byte day = value;
					// Any byte from 0 through 255 is stored, including 0.
					dayOfMonth = day;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Month content of DATE attribute.<br> This is an identifier of a month in the 
		/// Date.<br> Valid value: 0 - None<br> 1 - January <br> 2 - February <br> 3 - March 
		/// <br> 4 - April <br> 5 - May <br> 6 - June <br> 7 - July <br> 8 - August <br> 9 
		/// - September <br> 10 - October <br> 11 - November <br> 12 - December</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Month
		//
		//	Description:	Provides Month content of DATE attribute.
		//					This is an identifier of a month in the Date.
		//
		//	Input:			Valid value:	0 - None
		//									1 - January
		//									2 - February	
		//									3 - March
		//									4 - April
		//									5 - May
		//									6 - June
		//									7 - July
		//									8 - August
		//									9 - September
		//									10- October
		//									11- November
		//									12- December
		//
		//-----------------------------------------------------------------------
		public byte Month
		{
			get{return(month);}
			set
			{
				try
				{
					// 0 is a storable value meaning no month; calendar months run 1 to 12.
					month = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Year content of DATE attribute.<br> This is the year in the date.<br> Valid range: 
		/// 0-255 (where 0 = 1900 and 255 = 2155)</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Year
		//
		//	Description:	Provides Year content of Date attribute.
		//					This is the year in the date.
		//
		//	Input:			Valid range: 0-255 
		//						(where 0 = 1900 and 255 = 2155)
		//
		//-----------------------------------------------------------------------
		public byte Year
		{
			get{return(year);}
			set
			{
				try
				{
					// Holds the offset from 1900, not the calendar year: 100 stands for 2000 and
					// 255 for 2155. No conversion happens here.
					year = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}
		
		/// <summary>
		/// Only this assembly creates instances. Every field starts at zero, false or the default
		/// Day.
		/// </summary>
		internal FBDate()
		{
		}
	}

	/// <summary>
	/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
	/// This class models the TimeOfDay type format as per Fieldbus Foundation specification.<br> 
	/// Note: It is not used for Fieldbus H1 Stack Configurator and Services: For Configurator 
	/// and services, Please use the class FBTime. </para>
	/// </summary>
	//-----------------------------------------------------------------------
	//	Class:			TimeOfDay
	//
	//	Description:	This class models the TimeOfDay type format 
	//					as per Fieldbus Foundation specification.
	//
	//-----------------------------------------------------------------------
	public class TimeOfDay	
	{
		/// <summary>
		/// Milliseconds within one day. A full day is 24*60*60*1000 = 86400000, so the last
		/// in-range value is 86399999.
		/// </summary>
		private long millisecond;
		/// <summary>
		/// Count of twenty-four hour periods, documented as 0 - 64999.
		/// </summary>
		private int day;

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Millisecond content of TimeOfDay.<br> Valid Range: 0 - 86399999</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Millisecond
		//
		//	Description:	Provides Millisecond content of TimeOfDay
		//					Thus the duration covers a specific amount of time 
		//					within a day

		//	Input:			Valid values - integer starting from 0
		//
		//-----------------------------------------------------------------------
		public long Millisecond
		{
			get{return(millisecond);}
			set
			{
				try
				{
					long msecond = value;
					// Negatives throw FBBadArgumentException, and the catch below rethrows the
					// same type. Zero and values above one day are stored as given.
					if (msecond < 0)
					{
						throw new FBBadArgumentException();
					}
					millisecond = msecond;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Provides Day content of TimeOfDay. This is an identifier of a particular twenty-four hour 
		/// period.<br> Valid Range: 0 - 64999</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Day
		//
		//	Description:	Provides Day content of TimeOfDay
		//					This is an indentifier of a particular 
		//					twenty-four hour period
		//
		//	Input:			Valid values - integer starting from 0
		//
		//-----------------------------------------------------------------------
		public int Day
		{
			get{return(day);}
			set
			{
				try
				{
					int days = value;
					// Negative days throw FBBadArgumentException, and zero is accepted.
					if (days < 0)
					{
						throw new FBBadArgumentException();
					}
					day = days;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}
		#region Internal methods
		/// <summary>
		/// Only this assembly creates instances; both fields start at zero.
		/// </summary>
		internal TimeOfDay()
		{
		}
		#endregion
	}

	/// <summary>
	/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
	/// This class has data for an absolute time.</para>
	/// </summary>
	//-----------------------------------------------------------------------
	//	Class:			FBTime
	//
	//	Description:	This class has data for a absolute time
	//	Use for AbsTime and DLLocalTime Data type in Fieldbus H1 Stack
	//		Configurator and Services
	//
	//-----------------------------------------------------------------------
	public class FBTime
	{
		/// <summary>
		/// Upper and Lower together carry one time value split over two longs. Neither setter
		/// checks the values or relates them to each other.
		/// </summary>
		private long upper;
		private long lower;

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Upper bound ofmicrosecond value.</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Upper
		//
		//	Description:	Upper bound ofmicrosecond value 
		//					This variable was named as Left on Services attribute. 
		//					But changed to upper.
		//
		//	Input:			Any valid value
		//-----------------------------------------------------------------------
		public long Upper
		{
			get{return(upper);}
			set
			{
				try
				{
					upper = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Lower bound of microsecond value.</para>
		/// </summary>
		//-----------------------------------------------------------------------
		//	Property:		Lower
		//
		//	Description:	Lower bound of microsecond value
		//					This variable was named as Right on Services attribute. 
		//					But changed to Lower.
		//  Input:			Any valid value
		//
		//-----------------------------------------------------------------------
		public long Lower
		{
			get{return(lower);}
			set
			{
				try
				{
					lower = value;
				}
				catch(Exception)
				{
					throw new FBBadArgumentException();
				}
			}
		}
		#region Internal methods
		/// <summary>
		/// Only this assembly creates instances; both halves start at zero.
		/// </summary>
		internal FBTime()
		{

		}
		#endregion
	}
}
