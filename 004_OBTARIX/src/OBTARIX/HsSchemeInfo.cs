namespace OBTARIX
{
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/HybridStore.API")]
    public class HsSchemeInfo
    {
        
        private string nameField;
        
        private int schemeIdField;
        
        private bool schemeIdFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int SchemeId
        {
            get
            {
                return this.schemeIdField;
            }
            set
            {
                this.schemeIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SchemeIdSpecified
        {
            get
            {
                return this.schemeIdFieldSpecified;
            }
            set
            {
                this.schemeIdFieldSpecified = value;
            }
        }
    }
}
