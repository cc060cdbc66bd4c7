/*
 * Typed wrappers over the Element base each hold one fieldbus value, built from an nifObjElem_t
 * descriptor whose objSize becomes size. Each constructor sets size, the ElementType tag and a
 * default myValue. Each Value setter checks the incoming object's type, and for some types its
 * range or length, and turns any failure into FBBadArgumentException. Where a class overrides
 * them, Decode copies a wrapper struct or byte array into the existing myValue, and Encode builds
 * the wrapper form from myValue; classes without overrides rely on Element. The second namespace
 * defines the FBException family, where each subclass fixes an ErrorCode and a message in its
 * constructor.
 */
using System;
using System.Text;
using NationalInstruments.FieldBus.Wrapper;


namespace NationalInstruments.FieldBus.ElementHandler 
{
    /// <summary>
    /// Summary description for BitString.
    /// </summary>
    public class BitStringElement : Element 
    {
	    /// <summary>
	    /// The getter hands out the live byte array, so a caller that writes into it changes the
	    /// element's stored bits directly.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return this.myValue; 
		    }
		    // Only a byte[] of exactly the current buffer length is accepted. A null value is not
		    // checked and throws from GetType before either FBBadArgumentException can be raised.
		    set
		    {
			    //
			    // check the type and the length
			    //
			    if (value.GetType() != typeof(byte[]))
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
			    byte[] val = (byte[]) value;
			    // The buffer length was fixed by the constructor from objSize, so with size 4 only
			    // 4-byte arrays pass.
			    if (val.Length != ((byte[])this.myValue).Length)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }

			    // The bytes are copied into the existing array rather than replacing the
			    // reference, so an array obtained earlier from the getter sees the new contents.
			    System.Array.Copy(val, 0, ((byte[])this.myValue), 0, this.size);
		    }
	    }

	    /// <summary>
	    /// Each byte is appended in decimal with no separator. For example, {1, 23} gives
	    /// "Value=123", the same text as {12, 3}.
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    for (int i = 0; i < size; i++)
			    buf.Append(((byte[])this.myValue)[i]);
		    buf.Append("\n");

		    return buf.ToString();
	    }

	    /// <summary>
	    /// Each byte becomes eight '0'/'1' characters, most significant bit first, in array order.
	    /// For example, {0x05, 0x80} gives "0000010110000000", and the result is always 8 * size
	    /// characters long.
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();
		    // i is byte;
		    for (int i = 0; i < size; i++)
		    // c is bit
			    for (int c = 7; c >= 0; c--)
				    if ( ( ((byte[])this.myValue) [i]  & (1<<c)) > 0 )
					    buf.Append("1");
				    else
					    buf.Append("0");

		    return buf.ToString();
	    }

	    /// <summary>
	    /// The buffer is allocated once here with objSize bytes, all zero. The setter and Decode
	    /// both write into this same array.
	    /// </summary>
	    internal BitStringElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_BIT_STRING;
		    myValue = new byte[size];
	    }
	
	    /// <summary>
	    /// The source length drives the copy. A source longer than the buffer makes Array.Copy
	    /// throw ArgumentException, and a shorter one leaves the trailing bytes unchanged.
	    /// </summary>
	    internal override void Decode(object var)
	    {
		    byte[] rv = (byte[]) this.myValue;
		    byte[] bs = (byte[]) var;
		    System.Array.Copy(bs, 0, rv, 0, bs.Length);
	    }

	    /// <summary>
	    /// The caller receives the same array object as myValue, so writing into the encoded array
	    /// also changes the element.
	    /// </summary>
	    internal override void Encode(out object var)
	    {
		    byte[] val = myValue as byte[];
		    var = new byte[val.Length];
		    var = val;
	    }
	
    }


    /// <summary>
    /// <para>
    /// Summary description for BoolElement.
    /// </para>
    /// </summary>
    ///
    public class BoolElement : Element
    {	
	    /// <summary>
	    /// The setter accepts only a boxed bool. Any other boxed type, or null, fails the unboxing,
	    /// and the catch rethrows that failure, along with any exception from base.Value, as
	    /// FBBadArgumentException.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return this.myValue; 
		    }
		    set
		    {
			    try
			    {
				    bool val = (bool) value;
				    base.Value = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    /// <summary>
	    /// The bool is appended through its ToString, giving "Value=True" or "Value=False".
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(this.myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }


	    /// <summary>
	    /// The element starts as false. This class has no Decode or Encode override, so conversion
	    /// is left to Element.
	    /// </summary>
	    internal BoolElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_BOOLEAN;
		    myValue = false;
	    }
    }

    /// <summary>
    /// Summary description for DateElement.
    /// </summary>
    public class DateElement : Element
    {
	    /// <summary>
	    /// A non-FBDate object fails the cast and is rethrown as FBBadArgumentException. A null
	    /// reference passes the cast and is handed to base.Value.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    FBDate val = (FBDate) value;
				    base.Value = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    /// <summary>
	    /// The date fields are joined with ':' in the order year, month, day of month, hour,
	    /// minute, millisecond. DayOfWeek and Summertime are not printed.
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());
		    FBDate time = myValue as FBDate;
	
		    buf.Append("Value=");
		    buf.Append(time.Year);
		    buf.Append(":");
		    buf.Append(time.Month);
		    buf.Append(":");
		    buf.Append(time.DayOfMonth);
		    buf.Append(":");
		    buf.Append(time.Hour);
		    buf.Append(":");
		    buf.Append(time.Minute);
		    buf.Append(":");
		    buf.Append(time.Millisecond);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// This produces the same field sequence as ToString, without the base prefix, the "Value="
	    /// label or the newline.
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();
		    FBDate time = myValue as FBDate;
		
		    buf.Append(time.Year);
		    buf.Append(":");
		    buf.Append(time.Month);
		    buf.Append(":");
		    buf.Append(time.DayOfMonth);
		    buf.Append(":");
		    buf.Append(time.Hour);
		    buf.Append(":");
		    buf.Append(time.Minute);
		    buf.Append(":");
		    buf.Append(time.Millisecond);
			
		    return buf.ToString();		
	    }

	    /// <summary>
	    /// A fresh FBDate is created here, and Decode later fills it in place.
	    /// </summary>
	    internal DateElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_DATE;
		    myValue = new FBDate();
	    }

	    /// <summary>
	    /// var must hold an FF_Date_t. Each field is copied into the existing FBDate rather than
	    /// replacing it, so references obtained through Value see the decoded date. dayOfWeek is
	    /// converted between the two enums by numeric value.
	    /// </summary>
	    internal override void Decode(object var)
	    {
		    FBDate val = myValue as FBDate;		
		    FF_Date_t date = (FF_Date_t)var; 
		
		    val.DayOfMonth = date.dayOfMonth;
		    val.DayOfWeek = (Day)date.dayOfWeek;
		    val.Hour = date.hour;
		    val.Minute = date.min;
		    val.Month = date.month;
		    val.Millisecond = date.msec;
		    val.Summertime = date.summerTime;
		    val.Year = date.year;
	    }

	    /// <summary>
	    /// This reverses Decode field by field. Millisecond is cast to ushort, so only values in
	    /// 0..65535 round-trip unchanged.
	    /// </summary>
	    internal override void Encode(out object var)
	    {
		    FBDate val = myValue as FBDate;
		    FF_Date_t date = new FF_Date_t();
		
		    date.dayOfMonth = val.DayOfMonth;
		    date.dayOfWeek = (Day_t)(val.DayOfWeek);
		    date.hour = val.Hour;
		    date.min = val.Minute;
		    date.month = val.Month;
		    date.msec = (ushort)(val.Millisecond);
		    date.summerTime = val.Summertime;
		    date.year = val.Year;

		    var = date;
	    }
		
    }

    /// <summary>
    /// Summary description for FloatElement.
    /// </summary>
    public class FloatElement : Element 
    {
	    /// <summary>
	    /// Unboxing needs an exact boxed float. Value = 1.5 (a double) or a boxed int is rejected,
	    /// while 1.5f passes. The value is stored directly in myValue rather than through
	    /// base.Value.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    float val = (float) value;
                    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
	
		    return buf.ToString();
	    }

	    /// <summary>
	    /// The default 0.0 is stored as a boxed float, which matches the type the setter accepts.
	    /// </summary>
	    internal FloatElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_FLOAT;
		    myValue = (float)0.0;
	    }
    }


    /// <summary>
    /// Summary description for Int16Element.
    /// </summary>
    public class Int16Element : Element 
    {
	    /// <summary>
	    /// Only a boxed Int16 unboxes. A plain int literal such as 5 is rejected unless the caller
	    /// casts it to short first.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    Int16 val = (Int16) value;
                    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// This writes the decimal value, then the hex value in parentheses with a trailing space.
	    /// "x2" sets a minimum of two digits, so 10 gives "10 (0x0a) ", 300 gives "300 (0x12c) "
	    /// and -1 gives "-1 (0xffff) ".
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();

		    buf.Append(this.myValue); 
		    buf.Append(" (");
		    buf.Append("0x");
		    buf.Append( ((Int16)this.myValue).ToString("x2") );
		    buf.Append(") ");
		
		
		    return buf.ToString();
	    }

	    internal Int16Element(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_INTEGER16;
		    myValue = (Int16)0;
	    }
    }

    /// <summary>
    /// Summary description for Int32Element.
    /// </summary>
    public class Int32Element : Element 
    {
	    /// <summary>
	    /// Only a boxed Int32 unboxes. Boxed shorts or longs are rejected even when they hold a
	    /// value that would fit.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    Int32 val = (Int32) value;
                    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// "x4" pads to at least four hex digits, so 10 gives "10 (0x000a) ", and -1 prints eight
	    /// digits, "ffffffff".
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();

		    buf.Append(this.myValue); 
		    buf.Append(" (");
		    buf.Append("0x");
		    buf.Append( ((Int32)this.myValue).ToString("x4"));
		    buf.Append(") ");
		
		
		    return buf.ToString();
	    }


	    internal Int32Element(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_INTEGER32;
		    myValue = (Int32)0;
	    }
    }

    /// <summary>
    /// Summary description for Int8Element.
    /// </summary>
    public class Int8Element : Element 
    {

	    /// <summary>
	    /// The signed 8-bit value is carried as a short. The input must be a boxed short, and its
	    /// range is checked against -128..127. The FBBadArgumentException thrown inside the try is
	    /// caught by the same catch and replaced with a new one. A boxed sbyte or int fails the
	    /// unboxing.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    short val;

			    try
			    {
				    val = (short) value;

				    // check range
				    if ( val < sbyte.MinValue || val > sbyte.MaxValue)
				    {
					    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
					    throw exp;
				    }
                    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }				
		    }
	    }


	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// The hex form comes from the stored short, so 5 gives "5 (0x5) " but -1 gives "-1
	    /// (0xffff) ", showing sixteen bits rather than eight.
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();

		    buf.Append(this.myValue); 
		    buf.Append(" (");
		    buf.Append("0x");
		    buf.Append( ((short)this.myValue).ToString("x1"));
		    buf.Append(") ");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// The default is a boxed short, which keeps the getter's type consistent with what the
	    /// setter stores.
	    /// </summary>
	    internal Int8Element(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_INTEGER8;
		    myValue = (short)0;
	    }
    }

    /// <summary>
    /// Summary description for OctetString.
    /// </summary>
    public class OctetStringElement : Element 
    {
	    /// <summary>
	    /// This follows the same rules as BitStringElement: an exact byte[] of the current length,
	    /// copied into the existing buffer.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return this.myValue; 
		    }
		    set
		    {
			    //
			    // check the type and the length
			    //
			    if (value.GetType() != typeof(byte[]))
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
			    byte[] val = (byte[]) value;
			    if (val.Length != ((byte[])this.myValue).Length)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }

			    System.Array.Copy(val, 0, ((byte[])this.myValue), 0, size);
		    }
	    }

	    /// <summary>
	    /// Each byte is printed in decimal followed by a comma, including the last one, so {1, 2}
	    /// gives "Value=1,2,".
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    for (int i = 0; i < size; i++)
		    {
			    buf.Append(((byte[])this.myValue)[i]);
			    buf.Append(",");
		    }
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// Bytes are concatenated in decimal with a leading zero only when below 10, and no
	    /// separator is added. For example, {5, 200, 12} gives "0520012", since each byte takes two
	    /// or three digits.
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();

		    byte[] b = myValue as byte[];
		
		    for(int i = 0; i < size; i++)
		    {
			    if (b[i] < 10)
			    {
				    buf.Append("0");
			    }
				
			    buf.Append(b[i]);		
		    }			

		    return buf.ToString();
	    }

	    /// <summary>
	    /// The zero-filled buffer of objSize bytes is created here. No Decode or Encode override is
	    /// shown in this class, so conversion goes through Element.
	    /// </summary>
	    internal OctetStringElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_OCTET_STRING;
		    myValue = new byte[size];
	    }

    }

    /// <summary>
    /// Summary description for TimeDiffElement.
    /// </summary>
    public class TimeDiffElement : Element
    {
	    /// <summary>
	    /// Only a TimeOfDay object passes the cast, and it is stored via base.Value. Any other type
	    /// is rethrown as FBBadArgumentException.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    TimeOfDay val = (TimeOfDay) value;
				    base.Value = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    /// <summary>
	    /// The value prints as "Value=Day:Millisecond", for example "Value=3:500".
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());
		    TimeOfDay time = myValue as TimeOfDay;
	
		    buf.Append("Value=");
		    buf.Append(time.Day);
		    buf.Append(":");
		    buf.Append(time.Millisecond);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();
		    TimeOfDay time = myValue as TimeOfDay;
		
		    buf.Append(time.Day);
		    buf.Append(":");
		    buf.Append(time.Millisecond);
			
		    return buf.ToString();		
	    }

	    internal TimeDiffElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_TIME_DIFF;
		    myValue = new TimeOfDay();
	    }

	    /// <summary>
	    /// Day and millisecond are copied from the FF_TimeOfDay_t into the existing TimeOfDay
	    /// object rather than replacing it.
	    /// </summary>
	    internal override void Decode(object var)
	    {
		    TimeOfDay val = myValue as TimeOfDay;		
		    FF_TimeOfDay_t time = (FF_TimeOfDay_t)var; 
		
		    val.Day = time.day;
		    val.Millisecond = time.msec;
	    }

	    /// <summary>
	    /// Day is narrowed to ushort and Millisecond to uint. Values outside those ranges do not
	    /// round-trip unchanged.
	    /// </summary>
	    internal override void Encode(out object var)
	    {
		    FF_TimeOfDay_t time = new FF_TimeOfDay_t();
		    TimeOfDay val = myValue as TimeOfDay;
		
		    time.day = (ushort)(val.Day);
		    time.msec = (uint)(val.Millisecond);

		    var = time;
	    }
		
    }

    /// <summary>
    /// Summary description for TimeOfDayElement.
    /// </summary>
    public class TimeOfDayElement : Element
    {
	    /// <summary>
	    /// The setter has the same rules as TimeDiffElement. The two classes differ only in the
	    /// ElementType tag set by the constructor.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    TimeOfDay val = (TimeOfDay) value;
				    base.Value = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    /// <summary>
	    /// The output is "Value=Day:Millisecond", the same layout as TimeDiffElement.
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());
		    TimeOfDay time = myValue as TimeOfDay;
	
		    buf.Append("Value=");
		    buf.Append(time.Day);
		    buf.Append(":");
		    buf.Append(time.Millisecond);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();
		    TimeOfDay time = myValue as TimeOfDay;
		
		    buf.Append(time.Day);
		    buf.Append(":");
		    buf.Append(time.Millisecond);
			
		    return buf.ToString();		
	    }

	    internal TimeOfDayElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_TIMEOFDAY;
		    myValue = new TimeOfDay();
	    }

	    /// <summary>
	    /// This copies day and msec into the existing TimeOfDay, mirroring TimeDiffElement.Decode.
	    /// </summary>
	    internal override void Decode(object var)
	    {
		    TimeOfDay val = myValue as TimeOfDay;		
		    FF_TimeOfDay_t time = (FF_TimeOfDay_t)var; 
		
		    val.Day = time.day;
		    val.Millisecond = time.msec;
	    }

	    /// <summary>
	    /// This builds an FF_TimeOfDay_t from the stored TimeOfDay, with day cast to ushort and
	    /// msec cast to uint.
	    /// </summary>
	    internal override void Encode(out object var)
	    {
		    FF_TimeOfDay_t time = new FF_TimeOfDay_t();
		    TimeOfDay val = myValue as TimeOfDay;
		
		    time.day = (ushort)(val.Day);
		    time.msec = (uint)(val.Millisecond);

		    var = time;
	    }
		
    }


    /// <summary>
    /// Summary description for TimeValueElement.
    /// </summary>
    public class TimeValueElement : Element 
    {
	    /// <summary>
	    /// Only an FBTime object passes the cast, and it is stored via base.Value. A failed cast or
	    /// any failure in the base setter is rethrown as FBBadArgumentException.
	    /// </summary>
	    public override object Value 
	    {
		    get 
		    {
			    return this.myValue;
		    }
		    set 
		    {
			    try
			    {
				    FBTime val = (FBTime)value;
				    base.Value = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    /// <summary>
	    /// The two halves are printed as Lower, then Upper, separated by ':'.
	    /// </summary>
	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());
		    
		    buf.Append("Value=");
		    FBTime a = (FBTime)this.myValue;
		    buf.Append(a.Lower);
		    buf.Append(":");
		    buf.Append(a.Upper);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();
		    FBTime time = myValue as FBTime;
		
		    buf.Append(time.Lower);
		    buf.Append(":");
		    buf.Append(time.Upper);
			
		    return buf.ToString();		
	    }


	    /// <summary>
	    /// A fresh FBTime is created here, and Decode later fills it in place.
	    /// </summary>
	    internal TimeValueElement(nifObjElem_t ElementData)
	    {
		    this.size = (short)ElementData.objSize;
		    this.type = ElementType.FF_TIME_VALUE;
		    this.myValue = new FBTime();
	    }

	    /// <summary>
	    /// var must hold an FF_Time_t. Its lower and upper parts are copied into the existing
	    /// FBTime.
	    /// </summary>
	    internal override void Decode( object var )
	    {
		    FBTime val = (FBTime)this.myValue;
		    FF_Time_t time = (FF_Time_t)var;
		    val.Lower = time.lower;
		    val.Upper = time.upper;
	    }

	    /// <summary>
	    /// Both halves are cast to uint for the wire struct, so each must fit 32 bits to
	    /// round-trip.
	    /// </summary>
	    internal override void Encode(out object var)
	    {
		    FF_Time_t time = new FF_Time_t();
		    FBTime val = (FBTime)this.myValue;
		    time.lower = (uint)val.Lower;
		    time.upper = (uint)val.Upper;
		
		    var = time;
	    }
		
    }

    /// <summary>
    /// Summary description for UInt16Element.
    /// </summary>
    public class UInt16Element : Element 
    {
	    /// <summary>
	    /// The unsigned 16-bit value is carried as an int. The input must be a boxed int, not a
	    /// boxed ushort, and must lie in 0..65535. For example, 70000 or -1 is rejected, while
	    /// (ushort)5 fails the unboxing.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    int val = (int) value;

				    // check range
				    if ( val < 0 || val > ushort.MaxValue)
				    {
					    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
					    throw exp;
				    }
				    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }				
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// "x2" pads to two hex digits at minimum, so 4660 gives "4660 (0x1234) " and 7 gives "7
	    /// (0x07) ".
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();

		    buf.Append(this.myValue); 
		    buf.Append(" (");
		    buf.Append("0x");
		    buf.Append( ((int)this.myValue).ToString("x2") );
		    buf.Append(") ");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// The literal 0 boxes as int, which matches the type the setter stores.
	    /// </summary>
	    internal UInt16Element(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_UNSIGNED16;
		    myValue = 0;
	    }
    }

    /// <summary>
    /// Summary description for UInt32Element.
    /// </summary>
    public class UInt32Element : Element 
    {
	    /// <summary>
	    /// The unsigned 32-bit value is carried as a long. The input must be a boxed long in
	    /// 0..4294967295, so 5L passes, while a boxed int or uint 5 fails the unboxing.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    long val = (long) value;

				    // check range
				    if ( val < 0 || val > uint.MaxValue)
				    {
					    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
					    throw exp;
				    }
				    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		        
		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();		
	    }

	    /// <summary>
	    /// "x4" pads to four hex digits at minimum, so 10 gives "10 (0x000a) " and 4294967295 gives
	    /// "4294967295 (0xffffffff) ".
	    /// </summary>
	    public override string ValueString()
	    {
		    System.Text.StringBuilder buf = new StringBuilder();

		    buf.Append(this.myValue); 
		    buf.Append(" (");
		    buf.Append("0x");
		    buf.Append( ((long)this.myValue).ToString("x4") );
		    buf.Append(") ");
		
		    return buf.ToString();
	    }

	    /// <summary>
	    /// The default is a boxed long, consistent with the setter.
	    /// </summary>
	    internal UInt32Element(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_UNSIGNED32;
		    myValue = (long)0;
	    }
    }

    /// <summary>
    /// Summary description for UInt8Element.
    /// </summary>
    public class UInt8Element : Element 
    {
	    /// <summary>
	    /// Only a boxed byte unboxes, so no range check is needed. A boxed int 200 is rejected even
	    /// though it would fit.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    byte val;

			    try
			    {
				    val = (byte) value;
				    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }				
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }


	    /// <summary>
	    /// "x1" adds no padding, so 5 gives "5 (0x5) " and 255 gives "255 (0xff) ".
	    /// </summary>
	    public override string ValueString()
	    {
		    StringBuilder buf = new StringBuilder();

		    buf.Append(this.myValue); 
		    buf.Append(" (");
		    buf.Append("0x");
		    buf.Append( ((byte)this.myValue).ToString("x1"));
		    buf.Append(") ");
		
		    return buf.ToString();
	    }

	    internal UInt8Element(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_UNSIGNED8;
		    myValue = (byte)0;
	    }
    }

    /// <summary>
    /// Summary description for VisibleStringElement.
    /// </summary>
    public class VisibleStringElement : Element 
    {
	    /// <summary>
	    /// Any string is stored as-is, and its length is not compared with size. A null reference
	    /// passes the string cast and is stored.
	    /// </summary>
	    public override object Value
	    {
		    get
		    {
			    return myValue; 
		    }
		    set
		    {
			    try
			    {
				    String val = (String) value;
				    myValue = val;
			    }
			    catch(Exception)
			    {
				    NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException exp = new NationalInstruments.FieldBus.ExceptionHandler.FBBadArgumentException();
				    throw exp;
			    }				
		    }
	    }

	    public override string ToString()
	    {
		    StringBuilder buf = new StringBuilder();
		    buf.Append(base.ToString());

		    buf.Append("Value=");
		    buf.Append(myValue);
		    buf.Append("\n");
		
		    return buf.ToString();
	    }


	    /// <summary>
	    /// The element starts as an empty string.
	    /// </summary>
	    internal VisibleStringElement(nifObjElem_t ElementData)
	    {
		    size = (short)ElementData.objSize;
		    type = ElementType.FF_VISIBLE_STRING;
		    myValue = new String(' ', 0);
	    }
    }
}

namespace NationalInstruments.FieldBus.ExceptionHandler
{
	/// <summary>
	/// This is the abstract base of the library's error types. Message is overridden to return
	/// myMessage instead of System.Exception's own text, and ErrorCode exposes code, which stays
	/// E_OK until a subclass constructor sets it.
	/// </summary>
	public abstract class FBException : System.Exception
	{
		internal string myMessage = "";
		internal ExceptionHandler.ErrorCode code = ExceptionHandler.ErrorCode.E_OK;

		/// <summary>
		/// The protected constructor means only subclasses can be instantiated. Each one assigns
		/// its own code and message.
		/// </summary>
		protected FBException() {}

		public ExceptionHandler.ErrorCode ErrorCode { get { return code; } }

		public override string Message { get  { return myMessage; } }
		
	}
	
	/// <summary>
	/// Every subclass below has only a parameterless constructor that fixes one ErrorCode and one
	/// message. None of them takes a custom message or an inner exception.
	/// </summary>
	public class FBInvalidDescriptorException : FBException
	{
		public FBInvalidDescriptorException()
		{
			this.code = ErrorCode.E_INVALID_DESCRIPTOR;
			myMessage = "The descriptor is invalid!";
		}
	}


	public class FBNotFoundException : FBException
	{
		public FBNotFoundException()
		{
			this.code = ExceptionHandler.ErrorCode.E_NOT_FOUND;
			myMessage = "Can not find the specified object!";
		}
	}


	public class FBMultipleException : FBException
	{
		public FBMultipleException()
		{
			this.code = ExceptionHandler.ErrorCode.E_MULTIPLE;
			myMessage = "Multiple object found!";
		}
	}


	public class FBTimeoutException : FBException
	{
		public FBTimeoutException()
		{
			this.code = ExceptionHandler.ErrorCode.E_TIMEOUT;
			myMessage = "The object did not respond within the timeout period!";
		}
	}


	/// <summary>
	/// Every Value setter in the element classes above throws this one, whether the failure was a
	/// wrong type, an out-of-range number or a wrong array length. The message always reads as a
	/// wrong-type error.
	/// </summary>
	public class FBBadArgumentException : FBException
	{
		public FBBadArgumentException()
		{
			this.code = ExceptionHandler.ErrorCode.E_BAD_ARGUMENT;
			myMessage = "Wrong parameter type!";
		}
	}


	public class FBResourceException : FBException
	{
		public FBResourceException()
		{
			this.code = ExceptionHandler.ErrorCode.E_RESOURCES;
			myMessage = "A system resource problem occurred. it is usually a memory shortage!";
		}

	}

	/// <summary>
	/// This carries E_BUF_TOO_SMALL, and its message describes data larger than the caller's
	/// buffer.
	/// </summary>
	public class FBBufferTooSmallException : FBException
	{
		public FBBufferTooSmallException()
		{
			this.code = ExceptionHandler.ErrorCode.E_BUF_TOO_SMALL;
			myMessage = "The size of the data  is larger than your buffer!";
		}
	}

	public class FBConfigErrorException : FBException
	{
		public FBConfigErrorException()
		{
			this.code = ExceptionHandler.ErrorCode.E_CONFIG_ERROR;
			myMessage = "Some configuration information, such as registry information or network configuration is incorrect!";
		}
	}

	public class FBSymbolFileNotFoundException : FBException
	{
		public FBSymbolFileNotFoundException()
		{
			this.code = ExceptionHandler.ErrorCode.E_SYMBOL_FILE_NOT_FOUND;
			myMessage = "Can not find the symbol file!";
		}
	}

	public class FBCommunicationErrorException : FBException
	{
		public FBCommunicationErrorException()
		{
			this.code = ExceptionHandler.ErrorCode.E_COMM_ERROR;
			myMessage = "An error occurred when the NI-FBUS Communication Manager tried to communicate with the device!";
		}
	}

	/// <summary>
	/// This pairs E_OBSOLETE_DESC with a message about a descriptor that is no longer valid.
	/// FBInvalidDescriptorException carries a separate code, E_INVALID_DESCRIPTOR.
	/// </summary>
	public class FBObsoleteDescriptorException : FBException
	{
		public FBObsoleteDescriptorException()
		{
			this.code = ExceptionHandler.ErrorCode.E_OBSOLETE_DESC;
			myMessage = "The descriptor is no longer valid!";
		}
	}

	public class FBServerNotRespondingException : FBException
	{
		public FBServerNotRespondingException()
		{
			this.code = ExceptionHandler.ErrorCode.E_SERVER_NOT_RESPONDING;
			myMessage = "NI-FBUS Communications Manager can not respond to the request!";
		}
	}

	/// <summary>
	/// This carries E_ORDINAL_NUM_OUT_OF_RANGE for an ordinal number outside the device's range.
	/// </summary>
	public class FBOrdinalNumberOutOfRangeException : FBException
	{
		public FBOrdinalNumberOutOfRangeException()
		{
			this.code = ExceptionHandler.ErrorCode.E_ORDINAL_NUM_OUT_OF_RANGE;
			myMessage = "The ordinal number is out of the device range!";
		}
	}

	/// <summary>
	/// This carries E_SM_NOT_OPERATIONAL, whose message describes a device that is present but
	/// still at a default address.
	/// </summary>
	public class FBSmNotOperationalException : FBException
	{
		public FBSmNotOperationalException()
		{
			this.code = ExceptionHandler.ErrorCode.E_SM_NOT_OPERATIONAL;
			myMessage = "The device is present, but cannot respond because it is at a default address!";
		}
	}

}
