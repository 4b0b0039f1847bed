namespace AMWS.Envelope {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class OrderReport {
        
        private string amazonOrderIDField;
        
        private System.DateTime orderDateField;
        
        private OrderReportBillingData billingDataField;
        
        private OrderReportFulfillmentData fulfillmentDataField;
        
        private OrderReportItem[] itemField;
        
        public string AmazonOrderID {
            get {
                return this.amazonOrderIDField;
            }
            set {
                this.amazonOrderIDField = value;
            }
        }
        
        public System.DateTime OrderDate {
            get {
                return this.orderDateField;
            }
            set {
                this.orderDateField = value;
            }
        }
        
        public OrderReportBillingData BillingData {
            get {
                return this.billingDataField;
            }
            set {
                this.billingDataField = value;
            }
        }
        
        public OrderReportFulfillmentData FulfillmentData {
            get {
                return this.fulfillmentDataField;
            }
            set {
                this.fulfillmentDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Item")]
        public OrderReportItem[] Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderReportBillingData {
        
        private string buyerEmailAddressField;
        
        private string buyerNameField;
        
        private string buyerPhoneNumberField;
        
        private AddressType addressField;
        
        public string BuyerEmailAddress {
            get {
                return this.buyerEmailAddressField;
            }
            set {
                this.buyerEmailAddressField = value;
            }
        }
        
        public string BuyerName {
            get {
                return this.buyerNameField;
            }
            set {
                this.buyerNameField = value;
            }
        }
        
        public string BuyerPhoneNumber {
            get {
                return this.buyerPhoneNumberField;
            }
            set {
                this.buyerPhoneNumberField = value;
            }
        }
        
        public AddressType Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderReportFulfillmentData {
        
        private AddressType addressField;
        
        public AddressType Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderReportItem {
        
        private string sKUField;
        
        private string titleField;
        
        private string quantityField;
        
        private BuyerPriceComponent[] itemPriceField;
        
        public string SKU {
            get {
                return this.sKUField;
            }
            set {
                this.sKUField = value;
            }
        }
        
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Component", IsNullable=false)]
        public BuyerPriceComponent[] ItemPrice {
            get {
                return this.itemPriceField;
            }
            set {
                this.itemPriceField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AddressType {
        
        private string nameField;
        
        private string addressFieldOneField;
        
        private string addressFieldTwoField;
        
        private string cityField;
        
        private string postalCodeField;
        
        private string countryCodeField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string AddressFieldOne {
            get {
                return this.addressFieldOneField;
            }
            set {
                this.addressFieldOneField = value;
            }
        }
        
        public string AddressFieldTwo {
            get {
                return this.addressFieldTwoField;
            }
            set {
                this.addressFieldTwoField = value;
            }
        }
        
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        public string PostalCode {
            get {
                return this.postalCodeField;
            }
            set {
                this.postalCodeField = value;
            }
        }
        
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                this.countryCodeField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class BuyerPriceComponent {
        
        private BuyerPriceComponentType typeField;
        
        private CurrencyAmount amountField;
        
        public BuyerPriceComponentType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public CurrencyAmount Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BuyerPriceComponentType {
        
        Principal,
        
        Shipping,
        
        CODFee,
        
        Tax,
        
        ShippingTax,
        
        RestockingFee,
        
        RestockingFeeTax,
        
        GiftWrap,
        
        GiftWrapTax,
        
        Surcharge,
        
        ReturnShipping,
        
        Goodwill,
        
        ExportCharge,
        
        COD,
        
        CODTax,
        
        Other,
        
        FreeReplacementReturnShipping,
    }
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CurrencyAmount {
        
        private BaseCurrencyCode currencyField;
        
        private decimal valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BaseCurrencyCode currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
