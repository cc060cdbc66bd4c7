using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class CONFIG {
    
    private CONFIGHEADER hEADERField;
    
    private CONFIGPARAMETER[] pARAMETERSField;
    
    public CONFIGHEADER HEADER {
        get {
            return this.hEADERField;
        }
        set {
            this.hEADERField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayItemAttribute("PARAMETER", IsNullable=false)]
    public CONFIGPARAMETER[] PARAMETERS {
        get {
            return this.pARAMETERSField;
        }
        set {
            this.pARAMETERSField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class CONFIGHEADER {
    
    private string aCTField;
    
    private string sOFTREVField;
    
    public string ACT {
        get {
            return this.aCTField;
        }
        set {
            this.aCTField = value;
        }
    }
    
    public string SOFTREV {
        get {
            return this.sOFTREVField;
        }
        set {
            this.sOFTREVField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class CONFIGPARAMETER {
    
    private string nameField;
    
    private string valueField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}
