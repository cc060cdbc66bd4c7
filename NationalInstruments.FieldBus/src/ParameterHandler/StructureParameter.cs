using System;
using System.Text;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.ParameterHandler;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ElementHandler;

namespace NationalInstruments.FieldBus.ParameterHandler
{
	/// <summary>
	/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: This 
	/// class models the type definition of structure of Fieldbus describing the sub items and it controls the read 
	/// and write to sub item</para>
	/// </summary>
	//--------------------------------------------------------------------
	//	Function:		StructureParameter
	//
	//	Description:	This class models the type structure of Fieldbus 
	//					describing the sub items
	//	Called from:	Internal class FBLogicalDevice, FBPhysicalBlock, FBTransducerBlock,FBFunctionBlock, FBResourceBlock,
	//                  FBDiscreteTransducerBlock, ParameterHandler.StructureParameter, FBAView, FBLView
	//					
	//	Calls:			
	//
	//	Input:			None
	//	Output:			None
	//
	//--------------------------------------------------------------------
	public class StructureParameter: Parameter, IElement
	{
		private Element[] elements;
		
		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: A 
		/// collection of sub parameters in the structure.</para>
		/// </summary>
		//--------------------------------------------------------------------
		//	Function:		Elements[]
		//
		//	Description:	This is the collection of sub parameters
		//	Called from:	External
		//					
		//	Calls:			
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public Element[] Elements
		{
			get{return (elements);}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// This function read the value of all the sub items in the 
		/// structure.<br> To read the value interact with device synchronously<br> <br></para>
		/// </summary>
		/// <returns></returns>		
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBParameterCheckException: Invalid paramters are passed.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBCommunicationErrorException: It indicates a communication error has occurred.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSmNotOperationalException: Function call interrupted due the device is not in operational state.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSymbolFileNotFoundException: Symbol file not found.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObsoleteDescriptorException: Obsolete Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObjectAccessDeniedException: Object Access denied.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBInvalidDescriptorException: Invalid Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBMultipleException: Multiple Error occured.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBNotFoundException: item is not present.</exception>				
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBServerConnectionLostException: Server Connection lost.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBUnknownException: Unknown Exception.</exception>
		//--------------------------------------------------------------------
		//	Function:		Read
		//
		//	Description:	This function read the value of all the sub 
		//					items in the structure
		//	Called from:	External
		//					
		//	Calls:			NationalInstruments.FieldBus.Wrapper.nifb.nifReadObject
		//					Read
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public override void Read()
		{
			ErrorCode	retVal;
			byte[]		data;

			retVal = (ErrorCode)nifb.nifReadObject(parent.ud, name, out data);
			switch(retVal) 
			{
				case ErrorCode.E_OBJECT_ACCESS_DENIED:
					throw new FBObjectAccessDeniedException();

				case ErrorCode.E_COMM_ERROR :
					throw new FBCommunicationErrorException();

				case ErrorCode.E_SM_NOT_OPERATIONAL :
					throw new FBSmNotOperationalException();

				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND :
					throw new FBSymbolFileNotFoundException();

				case ErrorCode.E_MULTIPLE :
					throw new FBMultipleException();

				case ErrorCode.E_PARAMETER_CHECK:
					throw new FBParameterCheckException(); 

				case ErrorCode.E_OBSOLETE_DESC :
					throw new FBObsoleteDescriptorException();
				
				case ErrorCode.E_INVALID_DESCRIPTOR :
					throw new FBInvalidDescriptorException();

				case ErrorCode.E_NOT_FOUND :
					throw new FBNotFoundException();

				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException();

				case ErrorCode.E_OK :
					if (data.Length < size)
					{
						throw new FBParameterCheckException();
					}
					this.Read(data);
					break;

				default :
					throw new FBUnknownException();
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0pt" align="left">Description: This 
		/// function write the value of all the sub elements in the structure. <br> To write the value 
		/// interact with device synchronously<br> <br> </para>
		/// </summary>
		/// <returns></returns>		
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBParameterCheckException: Invalid paramters are passed.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBCommunicationErrorException: It indicates a communication error has occurred.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSmNotOperationalException: Function call interrupted due the device is not in operational state.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSymbolFileNotFoundException: Symbol file not found.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObjectAccessUnsupportedException: Object Access unsupported.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBExceedLimitException: Limit exceeded.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBWrongModeForRequestException: Wrong mode for request.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBWriteIsProhibitedException: Write is prohibited.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBDataNeverWritableException: Data never writable.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBInvalidDescriptorException: Invalid Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBMultipleException: Multiple Error occured.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBServerConnectionLostException: Server Connection lost.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBUnknownException: Unknown Exception.</exception>
		//--------------------------------------------------------------------
		//	Function:		Write
		//
		//	Description:	This function write the value of all the 
		//					sub elements in the structure
		//	Called from:	External
		//					
		//	Calls:			NationalInstruments.FieldBus.Wrapper.nifb.nifWriteObject
		//					WriteData
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public override void Write()
		{
			ErrorCode	retVal;
			byte[]		data = new byte[size];
			byte[]		temp;
			int			index = 0;

			foreach (Element element in elements)
			{
				element.WriteData(out temp);
				Array.Copy(temp, 0, data, index, temp.Length);
				index += temp.Length;
			}

			retVal = (ErrorCode)nifb.nifWriteObject(parent.ud, name, data);

			switch(retVal) 
			{
				case ErrorCode.E_OBJECT_ACCESS_UNSUPPORTED :
					throw new FBObjectAccessUnsupportedException();

				case ErrorCode.E_COMM_ERROR :
					throw new FBCommunicationErrorException();
  
				case ErrorCode.E_SM_NOT_OPERATIONAL :
					throw new FBSmNotOperationalException();

				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND :
					throw new FBSymbolFileNotFoundException();

				case ErrorCode.E_MULTIPLE :
					throw new FBMultipleException();

				case ErrorCode.E_PARAMETER_CHECK:
					throw new FBParameterCheckException(); 

				case ErrorCode.E_EXCEED_LIMIT :
					throw new FBExceedLimitException();

				case ErrorCode.E_WRONG_MODE_FOR_REQUEST :
					throw new FBWrongModeForRequestException();

				case ErrorCode.E_WRITE_IS_PROHIBITED :
					throw new FBWriteIsProhibitedException();

				case ErrorCode.E_INVALID_DESCRIPTOR :
					throw new FBInvalidDescriptorException();

				case ErrorCode.E_DATA_NEVER_WRITABLE :
					throw new FBDataNeverWritableException();

				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException();

				case ErrorCode.E_OK :
					break;			

				default :
					throw new FBUnknownException();
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Returns a string representation of the StructureParameter.</para>
		/// </summary>
		/// <returns>A string containing the value of StructureParameter.</returns>		
		//--------------------------------------------------------------------
		//	Function:		ToString
		//
		//	Description:	Returns a string representation of the 
		//					StructureParameter
		//	Called from:	
		//					
		//	Calls:			ToString
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append(base.ToString());

			if (elements != null)
				for (int i = 0; i < elements.Length; ++i)
					str.Append(elements[i].ToString());

			return str.ToString();
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Gets the sub element of the structure by its name.</para>
		/// </summary>
		/// <returns>The element with the given name.</returns>		
		//--------------------------------------------------------------------
		//	Function:		GetElementByName
		//
		//	Description:	Gets the sub element of the structure by its name.
		//	Called from:	External
		//					
		//	Calls:			
		//
		//	Input:			ArgumentNulLException if argument name is null.
		//  Then get the element of structure by its element name.
		//  and check element of structure name is equal to element name
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public Element GetElementByName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException();
			}
			Element item;
			for (int i = 0; i < elements.Length; ++i)
			{
				item = (Element) elements[i];
				if (item.Name == name)
				{
					return item;
				}
			}

			throw new FBNotFoundException();
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Gets the sub element of the structure by its index.</para>
		/// </summary>
		/// <returns>The element at the given index.</returns>		
		//--------------------------------------------------------------------
		//	Function:		GetElementByIndex
		//
		//	Description:	A collection of sub element in the structure by its index
		//	Called from:	External
		//				
		//	Calls:			
		//
		//	Input:			None
		//	Output:			Gets the element of structure by its element index.
		// 
		//
		//--------------------------------------------------------------------
		public Element GetElementByIndex(int index)
		{
			if (index < 0 || index >= elements.Length)
			{
				throw new FBNotFoundException();
			}
			return (Element)elements[index];
		}

		#region Internal methods
		//--------------------------------------------------------------------
		//	Function:		Constructor 
		//
		//	Description:	Creates the elements of the structure from the 
		//					type information
		//	Called from:	
		//					
		//	Calls:			
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		internal StructureParameter(nifObjTypeList_t TypeData)
		{
			type = ParameterType.ODT_STRUCTTYPE;
			elements = new Element[TypeData.allElems.Length];
			for (int i=0; i<elements.Length; ++i)
			{
				elements[i] = Element.CreateInstance(TypeData.allElems[i]);
			}
		}

		//--------------------------------------------------------------------
		//	Function:		SetElementName
		//
		//	Description:	Construct from field bus and set to element name
		//	Called from:	FBLogicalDevice, FBPhysicalBlock, FBTransducerBlock, 
		//                  FBFunctionBlock, FBResourceBlock, FBDiscreteTransducerBlock, 
		//                  ParameterHandler.StructureParameter, FBAView, FBLView
		//					
		//	Calls:			
		//
		//	Input:			arguments the driver object, name, call the element and call SetName
		//                  UINT64 interMac.NIFB_NAME_SUBINDEX(String astart, int index)
		//                  Allows the index to be part of the item string, instead of a second parameter.
		//						Requires the item string be less then NIFB_MAX_STRING characters.
		//						Usually the "index" is just to allow a MACRO to be used for the item string,
		//						as in VariableList, arrays or other simple use cases.
		//	Output:			None
		//
		//--------------------------------------------------------------------
		internal override void SetElementName()
		{
			for (int i=0; i<elements.Length;++i)
			{
				elements[i].SetName(parent.ud, interMac.NIFB_NAME_SUBINDEX(name, i+1));
			}
		}

		//--------------------------------------------------------------------
		//	Function:		Read
		//
		//	Description:	To copy an array of bytes to buffer
		//	Called from:	Internal
		//					
		//	Calls:			Read
		//
		//	Input:			Arguments an array of bytes message is retrieved and returns overloaded call
		//  and assign the values to variible length list and buffer
		//  array of bytes message is transmitted and returns void result of the call
		//	Output:			None
		//
		//--------------------------------------------------------------------
		internal override void Read(byte[] buffer)
		{
			byte[] data = new byte[buffer.Length];
			int index = 0;
			for (int i=0; i<elements.Length; ++i)
			{
				Array.Copy(buffer, index, data, 0, elements[i].Size);
				index += elements[i].Size;
				elements[i].ReadData(data);
			}
		}
		#endregion
	}

	/// <summary>
	/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: This 
	/// class models the type definition of  list of parameter of Fieldbus.</para>
	/// </summary>
	//--------------------------------------------------------------------
	//	Function:		VarListParameter
	//
	//	Description:	This class models the type definition of  list of
	//					parameter of Fieldbus
	//	Called from:	
	//					
	//	Calls:			
	//
	//	Input:			None
	//	Output:			None
	//
	//--------------------------------------------------------------------
	public class VarListParameter : Parameter
	{
		private Parameter[] subParameters;
		
		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: A 
		/// collection of sub parameters in the list.</para>
		/// </summary>
		//--------------------------------------------------------------------
		//	Function:		SubParameters[]
		//
		//	Description:	This is the collection of sub parameters
		//	Called from:	External
		//					
		//	Calls:			
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public Parameter[] SubParameters
		{
			get{return (subParameters);}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// This function read the value of all the sub items in the list.<br> To read the value 
		/// interact with device synchronously<br> <br></para>
		/// </summary>
		/// <returns></returns>		
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBParameterCheckException: Invalid paramters are passed.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBCommunicationErrorException: It indicates a communication error has occurred.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSmNotOperationalException: Function call interrupted due the device is not in operational state.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSymbolFileNotFoundException: Symbol file not found.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObsoleteDescriptorException: Obsolete Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObjectAccessDeniedException: Object Access denied.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBInvalidDescriptorException: Invalid Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBMultipleException: Multiple Error occured.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBNotFoundException: item is not present.</exception>						
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBServerConnectionLostException: Server Connection lost.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBUnknownException: Unknown Exception.</exception>
		//--------------------------------------------------------------------
		//	Function:		Read
		//
		//	Description:	This function read the value of all the sub 
		//					items in the list
		//	Called from:	External
		//					
		//	Calls:			NationalInstruments.FieldBus.Wrapper.nifb.nifReadObject
		//					Read
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public override void Read()
		{
			ErrorCode	retVal;
			byte[]		data;
			
			retVal = (ErrorCode)nifb.nifReadObject(parent.ud, name, out data);
			
			switch(retVal) 
			{
				case ErrorCode.E_OBJECT_ACCESS_DENIED:
					throw new FBObjectAccessDeniedException();

				case ErrorCode.E_COMM_ERROR:
					throw new FBCommunicationErrorException();
  
				case ErrorCode.E_SM_NOT_OPERATIONAL :
					throw new FBSmNotOperationalException();

				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND :
					throw new FBSymbolFileNotFoundException();

				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException();

				case ErrorCode.E_PARAMETER_CHECK:
					throw new FBParameterCheckException();

				case ErrorCode.E_OBSOLETE_DESC :
					throw new FBObsoleteDescriptorException();

				case ErrorCode.E_INVALID_DESCRIPTOR :
					throw new FBInvalidDescriptorException();

				case ErrorCode.E_NOT_FOUND :
					throw new FBNotFoundException();

				case ErrorCode.E_SERVER_CONNECTION_LOST :
					throw new FBServerConnectionLostException();
				
				case ErrorCode.E_OK :
					if (data.Length < size)
					{
						throw new FBParameterCheckException();
					}
					
					byte[] block;
					int dataindex;
					int subindex;
					// Read all sub parameters
					block = new byte[data.Length];
					dataindex = 0;
					for (subindex = 0; subindex < subParameters.Length; ++subindex)
					{
						Array.Copy(data, dataindex, block, 0, subParameters[subindex].Size);		
						dataindex += subParameters[subindex].Size;

						subParameters[subindex].Read(block);
					}
					break;
  
				default :
					throw new FBUnknownException();
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// This function write the value of all the sub elements in the list.<br> To write the 
		/// value interact with device synchronously<br> <br> </para>
		/// </summary>
		/// <returns></returns>		
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBParameterCheckException: Invalid paramters are passed.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBCommunicationErrorException: It indicates a communication error has occurred.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSmNotOperationalException: Function call interrupted due the device is not in operational state.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBSymbolFileNotFoundException: Symbol file not found.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObsoleteDescriptorException: Obsolete Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBObjectAccessDeniedException: Object Access denied.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBInvalidDescriptorException: Invalid Descriptor.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBMultipleException: Multiple Error occured.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBServerConnectionLostException: Server Connection lost.</exception>
		///<exception cref="">NationalInstruments.FieldBus.ExceptionHandler.FBUnknownException: Unknown Exception.</exception>
		//--------------------------------------------------------------------
		//	Function:		Write
		//
		//	Description:	This function write the value of all the sub 
		//					elements in the arraf of parameters
		//	Called from:	External
		//					
		//	Calls:			Parameter.Write
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public override void Write()
		{	
			foreach (Parameter param in subParameters)
			{
				param.Write();
			}
		}

		/// <summary>
		/// <para class="MsoCommentText" style="MARGIN: 0cm 0cm 0pt" align="left">Description: 
		/// Returns a string representation of the VarListParameter.</para>
		/// </summary>
		/// <returns>A string containing the value of VarListParameter.</returns>		
		//--------------------------------------------------------------------
		//	Function:		ToString
		//
		//	Description:	Returns a string representation of the 
		//					VarListParameter
		//	Called from:	External
		//					
		//	Calls:			ToString
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append(base.ToString());
			if (subParameters != null)
				for (int i = 0; i < subParameters.Length; ++i)
					str.Append(subParameters[i].ToString());

			return str.ToString();
		}

		#region Internal methods
		//--------------------------------------------------------------------
		//	Function:		Constructor
		//
		//	Description:	Called by class DataTypeFactory to create an array
		//					of VarListParameter instances
		//	Called from:	
		//					
		//	Calls:			
		//
		//	Input:			None
		//	Output:			None
		//
		//--------------------------------------------------------------------
		internal VarListParameter(nifObjTypeList_t TypeData, FBObject parent)
		{
			type = ParameterType.ODT_VARLIST;
			this.parent = parent;

			subParameters = new Parameter[TypeData.allElems.Length];
			ErrorCode	retVal;
			string		tem;
			nifObjTypeList_t objType;

			// Get all sub parameters' name and type info
			for (int j=0; j<subParameters.Length; ++j)
			{
				// Get the name of subparameter
				retVal = (ErrorCode)nifb.nifGetObjectName(parent.ud, interMac.NIFB_INDEX(TypeData.allElems[j].objTypeIndex), out tem);
				switch(retVal)
				{
					case ErrorCode.E_BAD_ARGUMENT :
						throw new FBBadArgumentException();

					case ErrorCode.E_RESOURCES:
						throw new FBResourceException();

					case ErrorCode.E_DEVICE_CHANGED:
						throw new FBDeviceChangedException();

					case ErrorCode.E_VFD_CHANGED:
						throw new FBVfdChangedException(); 

					case ErrorCode.E_OBSOLETE_BLOCK:
						throw new FBObsoleteBlockException();

					case ErrorCode.E_COMM_ERROR:
						throw new FBCommunicationErrorException();

					case ErrorCode.E_INVALID_DESCRIPTOR :
						throw new FBInvalidDescriptorException();

					case ErrorCode.E_NOT_FOUND :
						throw new FBNotFoundException();

					case ErrorCode.E_SYMBOL_FILE_NOT_FOUND :
						throw new FBSymbolFileNotFoundException();

					case ErrorCode.E_SERVER_CONNECTION_LOST :
						throw new FBServerConnectionLostException();

					case ErrorCode.E_OK :
						break;

					default :
						throw new FBUnknownException();
				}

				// Get the type of subparameter
				retVal = (ErrorCode)nifb.nifGetObjectType(parent.ud, interMac.NIFB_INDEX(TypeData.allElems[j].objTypeIndex), out objType);
				switch(retVal) 
				{
					case ErrorCode.E_BAD_ARGUMENT : 
						throw new FBBadArgumentException();

					case ErrorCode.E_RESOURCES :
						throw new FBResourceException();

					case ErrorCode.E_TIMEOUT :
						throw new FBTimeoutException();

					case ErrorCode.E_MULTIPLE :
						throw new FBMultipleException();

					case ErrorCode.E_INVALID_DESCRIPTOR :
						throw new FBInvalidDescriptorException();

					case ErrorCode.E_NOT_FOUND :
						throw new FBNotFoundException();

					case ErrorCode.E_SERVER_CONNECTION_LOST :
						throw new FBServerConnectionLostException();

					case ErrorCode.E_OK :
						break;
				
					default :
						throw new FBUnknownException();
				}				
				subParameters[j] = Parameter.CreateInstance(objType, parent);
				subParameters[j].name = tem;
				subParameters[j].size = (short)TypeData.allElems[j].objSize;
				subParameters[j].parent = parent;
				subParameters[j].SetElementName();
			}
		}

		#endregion
	}
}
