using System;

namespace PRINENOR.Modbus
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
	public class CONFIG
	{

		private CONFIGHEADER hEADERField;

		private CONFIGPARAMETER[] pARAMETERSField;

		private CONFIGREGISTER[] rEGISTERSField;

		/// <remarks/>
		public CONFIGHEADER HEADER
		{
			get
			{
				return this.hEADERField;
			}
			set
			{
				this.hEADERField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlArrayItemAttribute("PARAMETER", IsNullable = false)]
		public CONFIGPARAMETER[] PARAMETERS
		{
			get
			{
				return this.pARAMETERSField;
			}
			set
			{
				this.pARAMETERSField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlArrayItemAttribute("REGISTER", IsNullable = false)]
		public CONFIGREGISTER[] REGISTERS
		{
			get
			{
				return this.rEGISTERSField;
			}
			set
			{
				this.rEGISTERSField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class CONFIGHEADER
	{

		private string aCTField;

		private string lorsaVanRevField;

		/// <remarks/>
		public string ACT
		{
			get
			{
				return this.aCTField;
			}
			set
			{
				this.aCTField = value;
			}
		}

		/// <remarks/>
		public string LorsaVanRev
		{
			get
			{
				return this.lorsaVanRevField;
			}
			set
			{
				this.lorsaVanRevField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class CONFIGPARAMETER
	{

		private string nameField;

		private string valueField;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value
		{
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	public class CONFIGREGISTER
	{

		private ushort numberField;

		private ushort valueField;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public ushort Number
		{
			get
			{
				return this.numberField;
			}
			set
			{
				this.numberField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlTextAttribute()]
		public ushort Value
		{
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}
	}
}
