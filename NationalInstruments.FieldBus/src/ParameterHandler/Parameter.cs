using System;
using System.Text ;
using NationalInstruments.FieldBus.Wrapper ;
using NationalInstruments.FieldBus.ExceptionHandler ;

namespace NationalInstruments.FieldBus.ParameterHandler {
	//////////////////////////////////////
	//Meta Factory for Parameter
	public abstract class Parameter {
		//////////////////////////////////////
		//Attributes
		internal ParameterType type = ParameterType.ODT_NULL ;
		/// <summary>
		/// Base class for the typed parameter objects. CreateInstance chooses the subclass from the
		/// driver's object code.
		/// </summary>
		public ParameterType Type {
			get {
				return type;
			}
		}
		internal short size = 0;
		public short Size {
			get {
				return size;
			}
		}
		/// <summary>
		/// Stays null until a Vfd read method assigns the trimmed name.
		/// </summary>
		internal string name = null;
		public string Name {
			get {
				return name;
			}
		}
		internal int index = 0 ;
		internal bool isAlive = true ;
		internal FBObject parent = null;

		internal Parameter() {
		}
		
		//////////////////////////////////////
		//Methods
		public virtual void Read() {}
		/// <summary>
		/// The base class does nothing. Subclasses override it.
		/// </summary>
		public virtual void Write() {}
		public override string ToString () {
			StringBuilder sb = new StringBuilder () ;
			sb.Append ("Parameter: Name=") ;
			sb.Append (name) ;
			sb.Append (" Type=") ;
			sb.Append (type) ;
			sb.Append (" Size=") ;
			sb.Append (size) ;
			sb.Append ("\n") ;
			return sb.ToString() ;
		}

		internal virtual void Read (byte[] buffer) {}

		//////////////////////////////////////
		//Factory Method
		internal static Parameter CreateInstance (nifObjTypeList_t TypeData, FBObject parent) {
			// Only these nine object codes produce a parameter, and every other code returns null.
			// The structured and variable kinds also receive the type data, and a variable list
			// also the parent, whose descriptor it needs to look up its members while it is built.
			switch ((ParameterType)TypeData.objectCode) {
				case ParameterType.ODT_DOMAIN :
					return new DomainParameter() ;
				case ParameterType.ODT_PI :
					return new PIParameter() ;
				case ParameterType.ODT_EVENT :
					return new EventParameter() ;
				case ParameterType.ODT_SIMPLETYPE :
					return new SimpleTypeParameter() ;
				case ParameterType.ODT_STRUCTTYPE :
					return new StructureParameter(TypeData) ;
				case ParameterType.ODT_SIMPLEVAR :
					return new SimpleVarParameter(TypeData) ;
				case ParameterType.ODT_ARRAY :					
					return new ArrayParameter(TypeData) ;
				case ParameterType.ODT_RECORD :
					return new RecordParameter (TypeData) ;
				case ParameterType.ODT_VARLIST :
					return new VarListParameter(TypeData, parent) ;
				default :
					return null ;
			}
		}

		/// <summary>
		/// The base class does nothing. It is called after name, size and parent are set and before
		/// Read.
		/// </summary>
		internal virtual void SetElementName() {
		}
	}
}
