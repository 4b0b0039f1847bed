namespace AMWS.Envelope {
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum AgeRecommendedUnitOfMeasure {
        
        /// <remarks/>
        months,
        
        /// <remarks/>
        years,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AlcoholicBeveragesAlcoholContentUnitOfMeasure {
        
        /// <remarks/>
        percent_by_volume,
        
        /// <remarks/>
        percent_by_weight,
        
        /// <remarks/>
        proof,
        
        /// <remarks/>
        unit_of_alcohol,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AlcoholicBeveragesVariationDataParentage {
        
        /// <remarks/>
        parent,
        
        /// <remarks/>
        child,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AlcoholicBeveragesVariationDataVariationTheme {
        
        /// <remarks/>
        Size,
        
        /// <remarks/>
        Flavor,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Flavor-Size")]
        FlavorSize,
        
        /// <remarks/>
        PatternName,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum AllergenInformation {
        
        /// <remarks/>
        barley,
        
        /// <remarks/>
        celery,
        
        /// <remarks/>
        dairy,
        
        /// <remarks/>
        dairy_free,
        
        /// <remarks/>
        egg_free,
        
        /// <remarks/>
        eggs,
        
        /// <remarks/>
        fish,
        
        /// <remarks/>
        fish_free,
        
        /// <remarks/>
        gluten,
        
        /// <remarks/>
        gluten_free,
        
        /// <remarks/>
        peanut_free,
        
        /// <remarks/>
        peanuts,
        
        /// <remarks/>
        sesame_seeds,
        
        /// <remarks/>
        shellfish,
        
        /// <remarks/>
        shellfish_free,
        
        /// <remarks/>
        soy,
        
        /// <remarks/>
        soy_free,
        
        /// <remarks/>
        tree_nut_free,
        
        /// <remarks/>
        tree_nuts,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AmazonEnvelopeMessageOperationType {
        
        /// <remarks/>
        Update,
        
        /// <remarks/>
        Delete,
        
        /// <remarks/>
        PartialUpdate,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AmazonEnvelopeMessageType {
        
        /// <remarks/>
        FulfillmentCenter,
        
        /// <remarks/>
        Inventory,
        
        /// <remarks/>
        Listings,
        
        /// <remarks/>
        OrderAcknowledgement,
        
        /// <remarks/>
        OrderAdjustment,
        
        /// <remarks/>
        OrderFulfillment,
        
        /// <remarks/>
        OrderReport,
        
        /// <remarks/>
        Override,
        
        /// <remarks/>
        Price,
        
        /// <remarks/>
        ProcessingReport,
        
        /// <remarks/>
        Product,
        
        /// <remarks/>
        ProductImage,
        
        /// <remarks/>
        Relationship,
        
        /// <remarks/>
        SettlementReport,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum AmperageUnitOfMeasure {
        
        /// <remarks/>
        amps,
        
        /// <remarks/>
        milliamps,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ApertureUnitOfMeasure {
        
        /// <remarks/>
        f,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ArtSuppliesVariationDataParentage {
        
        /// <remarks/>
        parent,
        
        /// <remarks/>
        child,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ArtSuppliesVariationDataVariationTheme {
        
        /// <remarks/>
        Color,
        
        /// <remarks/>
        PaperSize,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Color-PaperSize")]
        ColorPaperSize,
        
        /// <remarks/>
        MaximumExpandableSize,
        
        /// <remarks/>
        LineSize,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum AssemblyTimeUnitOfMeasure {
        
        /// <remarks/>
        minutes,
        
        /// <remarks/>
        hours,
        
        /// <remarks/>
        days,
        
        /// <remarks/>
        weeks,
        
        /// <remarks/>
        months,
        
        /// <remarks/>
        years,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoAccessoryMiscVariationDataParentage {
        
        /// <remarks/>
        parent,
        
        /// <remarks/>
        child,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoAccessoryMiscVariationDataVariationTheme {
        
        /// <remarks/>
        Size,
        
        /// <remarks/>
        Color,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Size-Color")]
        SizeColor,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoPartOrientation {
        
        /// <remarks/>
        passengers_side,
        
        /// <remarks/>
        drivers_side,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoPartProfile {
        
        /// <remarks/>
        high,
        
        /// <remarks/>
        low,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoPartPulleyType {
        
        /// <remarks/>
        serpentine,
        
        /// <remarks/>
        v_belt,
        
        /// <remarks/>
        dual_v_belt,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoPartVariationDataParentage {
        
        /// <remarks/>
        parent,
        
        /// <remarks/>
        child,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum AutoPartVariationDataVariationTheme {
        
        /// <remarks/>
        Size,
        
        /// <remarks/>
        Color,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Size-Color")]
        SizeColor,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum BBFCRatingType {
        
        /// <remarks/>
        ages_12_and_over,
        
        /// <remarks/>
        ages_15_and_over,
        
        /// <remarks/>
        ages_18_and_over,
        
        /// <remarks/>
        exempt,
        
        /// <remarks/>
        parental_guidance,
        
        /// <remarks/>
        to_be_announced,
        
        /// <remarks/>
        universal_childrens,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BagCaseBagCaseType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("binocular-cases")]
        binocularcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("camcorder-cases")]
        camcordercases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("camera-cases")]
        cameracases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("combination-cases")]
        combinationcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("electronic-equipment-cases")]
        electronicequipmentcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("filter-cases")]
        filtercases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("lens-cases")]
        lenscases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("lighting-cases")]
        lightingcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("projection-cases")]
        projectioncases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("scope-cases")]
        scopecases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("stand-cases")]
        standcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("system-cases")]
        systemcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("telescope-cases")]
        telescopecases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("tripod-cases")]
        tripodcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("light-meter-cases")]
        lightmetercases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("other-purpose-cases")]
        otherpurposecases,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BagCaseFeatures {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("x-ray-protection")]
        xrayprotection,
        
        /// <remarks/>
        weatherproof,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BagCaseMaterialType {
        
        /// <remarks/>
        hard,
        
        /// <remarks/>
        soft,
        
        /// <remarks/>
        air,
        
        /// <remarks/>
        plastic,
        
        /// <remarks/>
        metal,
        
        /// <remarks/>
        cloth,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BagCaseSpecificUses {
        
        /// <remarks/>
        travel,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("hiking-and-outdoors")]
        hikingandoutdoors,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("hunting-and-shooting")]
        huntingandshooting,
        
        /// <remarks/>
        sports,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BagCaseStyle {
        
        /// <remarks/>
        backpacks,
        
        /// <remarks/>
        beltpacks,
        
        /// <remarks/>
        briefcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("holster-style-cases")]
        holsterstylecases,
        
        /// <remarks/>
        portfolios,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("print-cases")]
        printcases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("roller-cases")]
        rollercases,
        
        /// <remarks/>
        vests,
        
        /// <remarks/>
        wraps,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("waist-style-cases")]
        waiststylecases,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("compact-cases")]
        compactcases,
        
        /// <remarks/>
        pouches,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum BaseCurrencyCode {
        
        /// <remarks/>
        USD,
        
        /// <remarks/>
        GBP,
        
        /// <remarks/>
        EUR,
        
        /// <remarks/>
        JPY,
        
        /// <remarks/>
        CAD,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum BaseCurrencyCodeWithDefault {
        
        /// <remarks/>
        USD,
        
        /// <remarks/>
        GBP,
        
        /// <remarks/>
        EUR,
        
        /// <remarks/>
        JPY,
        
        /// <remarks/>
        CAD,
        
        /// <remarks/>
        DEFAULT,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum BatteryBatterySubgroupBatteryType {
        
        /// <remarks/>
        battery_type_9v,
        
        /// <remarks/>
        battery_type_a,
        
        /// <remarks/>
        battery_type_aa,
        
        /// <remarks/>
        battery_type_aaa,
        
        /// <remarks/>
        battery_type_c,
        
        /// <remarks/>
        battery_type_cr123a,
        
        /// <remarks/>
        battery_type_cr2,
        
        /// <remarks/>
        battery_type_cr5,
        
        /// <remarks/>
        battery_type_d,
        
        /// <remarks/>
        battery_type_lithium_ion,
        
        /// <remarks/>
        battery_type_p76,
        
        /// <remarks/>
        battery_type_product_specific,
    }
}
