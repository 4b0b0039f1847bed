namespace AMWS.Envelope {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ProcessingReportResult {
        
        private string messageIDField;
        
        private ProcessingReportResultResultCode resultCodeField;
        
        private string resultMessageCodeField;
        
        private string resultDescriptionField;
        
        private ProcessingReportResultAdditionalInfo additionalInfoField;
                
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string MessageID {
            get {
                return this.messageIDField;
            }
            set {
                this.messageIDField = value;
            }
        }
        
        public ProcessingReportResultResultCode ResultCode {
            get {
                return this.resultCodeField;
            }
            set {
                this.resultCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string ResultMessageCode {
            get {
                return this.resultMessageCodeField;
            }
            set {
                this.resultMessageCodeField = value;
            }
        }
        
        public string ResultDescription {
            get {
                return this.resultDescriptionField;
            }
            set {
                this.resultDescriptionField = value;
            }
        }
        
        public ProcessingReportResultAdditionalInfo AdditionalInfo {
            get {
                return this.additionalInfoField;
            }
            set {
                this.additionalInfoField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class AmazonEnvelopeMessage {
        
        private string messageIDField;
        
        private AmazonEnvelopeMessageOperationType operationTypeField;
        
        private bool operationTypeFieldSpecified;
        
        private object itemField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "positiveInteger")]
        public string MessageID {
            get {
                return this.messageIDField;
            }
            set {
                this.messageIDField = value;
            }
        }
        
        public AmazonEnvelopeMessageOperationType OperationType {
            get {
                return this.operationTypeField;
            }
            set {
                this.operationTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OperationTypeSpecified {
            get {
                return this.operationTypeFieldSpecified;
            }
            set {
                this.operationTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Listings", typeof(Listings))]
        [System.Xml.Serialization.XmlElementAttribute("Override", typeof(Override))]
        [System.Xml.Serialization.XmlElementAttribute("ProductImage", typeof(ProductImage))]
        [System.Xml.Serialization.XmlElementAttribute("ProcessingReport", typeof(ProcessingReport))]
        [System.Xml.Serialization.XmlElementAttribute("Relationship", typeof(Relationship))]
        [System.Xml.Serialization.XmlElementAttribute("Price", typeof(Price))]
        [System.Xml.Serialization.XmlElementAttribute("OrderReport", typeof(OrderReport))]
        [System.Xml.Serialization.XmlElementAttribute("OrderAcknowledgement", typeof(OrderAcknowledgement))]
        [System.Xml.Serialization.XmlElementAttribute("OrderFulfillment", typeof(OrderFulfillment))]
        [System.Xml.Serialization.XmlElementAttribute("Inventory", typeof(Inventory))]
        [System.Xml.Serialization.XmlElementAttribute("FulfillmentCenter", typeof(FulfillmentCenter))]
        [System.Xml.Serialization.XmlElementAttribute("Product", typeof(Product))]
        [System.Xml.Serialization.XmlElementAttribute("OrderAdjustment", typeof(OrderAdjustment))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
