using System;
using System.ComponentModel;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.Wrapper;

namespace NationalInstruments.FieldBus.Wrapper.Attribute
{
	/// <summary>
	/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: This 
	/// class contains the attribute's data and also the attribute type specified in Remote 
	/// Operation Specification.</para>
	/// </summary>
	//
	//	Class:			nifAttributes_t
	//
	//	Description:	This class contains the attribute's data and also
	//					the attribute type specified in Remote Operation
	//					Specification
	//
	internal class nifAttributes_t
	{
		/// <summary>
		/// Type code for item. Check it before casting item.
		/// </summary>
		public short item_type;
		/// <summary>
		/// Attribute data held as object, so value types arrive boxed.
		/// </summary>
		public object item;

		public nifAttributes_t() 
		{
		}
	}

}
