namespace AMWS.Envelope {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ProcessingReport {
        
        private string documentTransactionIDField;
        
        private ProcessingReportStatusCode statusCodeField;
        
        private ProcessingReportProcessingSummary processingSummaryField;
        
        private ProcessingReportResult[] resultField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string DocumentTransactionID {
            get {
                return this.documentTransactionIDField;
            }
            set {
                this.documentTransactionIDField = value;
            }
        }
        
        public ProcessingReportStatusCode StatusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        public ProcessingReportProcessingSummary ProcessingSummary {
            get {
                return this.processingSummaryField;
            }
            set {
                this.processingSummaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Result")]
        public ProcessingReportResult[] Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ProcessingReportStatusCode {
        
        Complete,
        
        Processing,
        
        Rejected,
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ProcessingReportProcessingSummary {
        
        private string messagesProcessedField;
        
        private string messagesSuccessfulField;
        
        private string messagesWithErrorField;
        
        private string messagesWithWarningField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MessagesProcessed {
            get {
                return this.messagesProcessedField;
            }
            set {
                this.messagesProcessedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MessagesSuccessful {
            get {
                return this.messagesSuccessfulField;
            }
            set {
                this.messagesSuccessfulField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MessagesWithError {
            get {
                return this.messagesWithErrorField;
            }
            set {
                this.messagesWithErrorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MessagesWithWarning {
            get {
                return this.messagesWithWarningField;
            }
            set {
                this.messagesWithWarningField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ProcessingReportResultResultCode {
        
        Error,
        
        Warning,
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ProcessingReportResultAdditionalInfo {
        
        private string sKUField;
        
        public string SKU {
            get {
                return this.sKUField;
            }
            set {
                this.sKUField = value;
            }
        }
    }
}
