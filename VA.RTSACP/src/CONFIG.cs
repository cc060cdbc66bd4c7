using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
public class CONFIG
{
    private CONFIGHEADER hEADERField;

    private CONFIGREGISTER[] rEGISTERSField;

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

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public class CONFIGHEADER
{

    private string lorsaVanVERSIONField;

    private byte uSERLEVELField;

    private string fILECONTENTField;

    public string LORSAVANVERSION
    {
        get
        {
            return this.lorsaVanVERSIONField;
        }
        set
        {
            this.lorsaVanVERSIONField = value;
        }
    }

    public byte USERLEVEL
    {
        get
        {
            return this.uSERLEVELField;
        }
        set
        {
            this.uSERLEVELField = value;
        }
    }

    public string FILECONTENT
    {
        get
        {
            return this.fILECONTENTField;
        }
        set
        {
            this.fILECONTENTField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public class CONFIGREGISTER
{

    private ushort nUMBERField;

    private string tYPEField;

    private string vALUEField;

    public ushort NUMBER
    {
        get
        {
            return this.nUMBERField;
        }
        set
        {
            this.nUMBERField = value;
        }
    }

    public string TYPE
    {
        get
        {
            return this.tYPEField;
        }
        set
        {
            this.tYPEField = value;
        }
    }

    public string VALUE
    {
        get
        {
            return this.vALUEField;
        }
        set
        {
            this.vALUEField = value;
        }
    }
}
