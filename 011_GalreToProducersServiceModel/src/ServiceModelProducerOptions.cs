using System;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// Specifies the options for generating <see cref="Binary"/> large object instance methods.
    /// </summary>
    [Flags]
    public enum BinaryLargeObjectMethodsOptions
    {
        /// <summary>
        /// No methods generated.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Methods is generated for loading streams.
        /// </summary>
        StreamedLoad = 0x1,

        /// <summary>
        /// Methods is generated for saving streams.
        /// </summary>
        StreamedSave = 0x2,

        /// <summary>
        /// Both save and load methods are generated for streamed processing. This is the default behavior.
        /// </summary>
        Default = 0x3
    }

    /// <summary>
    /// Specifies the options for generating <see langword="Json"/> <see cref="System.Runtime.Serialization.DataMember"/> data.
    /// </summary>
    [Flags]
    [System.ComponentModel.Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum JsonOptions
    {
        /// <summary>
        /// No Json specific code will be added to data members.
        /// </summary>
        [System.ComponentModel.Description("No JSON support")]
        NoJson = 0x0,

        /// <summary>
        /// Json attributes will be automatically added to data members.
        /// </summary>
        [System.ComponentModel.Description("Automatic JSON support")]
        EnableJson = 0x1
    }

    /// <summary>
    /// Specifies the options for optimizing serialization, remoting and storage size.
    /// </summary>
    [Flags]
    [System.ComponentModel.Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum SerializationOptimization
    {
        /// <summary>
        /// No serialization optimization will be done.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Data members will not be serialized when they are default value (ex: null for a string).
        /// </summary>
        DataMembers = 0x1,
    }

    /// <summary>
    /// Specifies the associated <see cref="Service"/> production event type.
    /// </summary>
    public enum ServiceModelProductionEventType
    {
        /// <summary>
        /// A <see cref="CodeCompileUnit"/> will be produced.
        /// </summary>
        UnitProducing,

        /// <summary>
        /// A <see cref="CodeCompileUnit"/> was produced.
        /// </summary>
        UnitProduced,

        /// <summary>
        /// A web type will be produced.
        /// </summary>
        WebTypeProducing,

        /// <summary>
        /// A web type was produced.
        /// </summary>
        WebTypeProduced,

        /// <summary>
        /// Web resources will be produced.
        /// </summary>
        ResourcesProducing,

        /// <summary>
        /// Web resources were produced.
        /// </summary>
        ResourcesProduced,

        /// <summary>
        /// Constants for proxy were produced.
        /// </summary>
        ProxyConstantsProduced,

        /// <summary>
        /// Constants for proxy will be produced.
        /// </summary>
        ProxyConstantsProducing,

        /// <summary>
        /// Resource type for a proxy type will be produced.
        /// </summary>
        ProxyResourcesManagerProducing,

        /// <summary>
        /// Resource type for a proxy type was produced.
        /// </summary>
        ProxyResourcesManagerProduced,

        /// <summary>
        /// Enumeration for a proxy will be produced.
        /// </summary>
        ProxyEnumerationProducing,

        /// <summary>
        /// Enumeration for a proxy was produced.
        /// </summary>
        ProxyEnumerationProduced,

        /// <summary>
        /// A unit containing interface and a proxy will be produced.
        /// </summary>
        InterfaceAndProxyUnitProducing,

        /// <summary>
        /// A unit containing interface and a proxy was produced.
        /// </summary>
        InterfaceAndProxyUnitProduced,

        /// <summary>
        /// An entity proxy unit will be producerd.
        /// </summary>
        EntityProxyUnitProducing,

        /// <summary>
        /// An entity proxy unit was producerd.
        /// </summary>
        EntityProxyUnitProduced,

        /// <summary>
        /// A proxy unit for a set of entities will be produced.
        /// </summary>
        SetProxyUnitProducing,

        /// <summary>
        /// A proxy unit for a set of entities was produced.
        /// </summary>
        SetProxyUnitProduced,

        /// <summary>
        /// A service interface unit will be produced.
        /// </summary>
        ServiceInterfaceUnitProducing,

        /// <summary>
        /// A service interface unit was produced.
        /// </summary>
        ServiceInterfaceUnitProduced,

        /// <summary>
        /// A type member for entity proxy type will be produced.
        /// </summary>
        EntityProxyTypeMemberProducing,

        /// <summary>
        /// A type member for entity proxy type was produced.
        /// </summary>
        EntityProxyTypeMemberProduced,

        /// <summary>
        /// A type member for a proxy type for a set of entities will be produced.
        /// </summary>
        SetProxyTypeMemberProducing,

        /// <summary>
        /// A type member for a proxy type for a set of entities was produced.
        /// </summary>
        SetProxyTypeMemberProduced,

        /// <summary>
        /// Units will be produced.
        /// </summary>
        UnitsProducing,

        /// <summary>
        /// Units have been produced.
        /// </summary>
        UnitsProduced
    }

    /// <summary>
    /// Specifies the options for the Silverlight target version.
    /// </summary>
    [Flags]
    [System.ComponentModel.Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum SilverlightTargetVersion
    {
        /// <summary>
        /// Not Silverlight target.
        /// </summary>
        [System.ComponentModel.Description("Not Silverlight")]
        Unspecified = 0x0,

        /// <summary>
        /// Silverlight 1.0. Not supported.
        /// </summary>
        [System.ComponentModel.Description("Silverlight 1 - Not supported")]
        [System.ComponentModel.Browsable(false)]
        Silverlight1 = 0x0001,

        /// <summary>
        /// Silverlight 2.0.
        /// </summary>
        [System.ComponentModel.Description("Silverlight 2")]
        Silverlight2 = 0x0002,

        /// <summary>
        /// Silverlight 3.0.
        /// </summary>
        [System.ComponentModel.Description("Silverlight 3")]
        Silverlight3 = 0x0004,

        /// <summary>
        /// Silverlight 4.0.
        /// </summary>
        [System.ComponentModel.Description("Silverlight 4")]
        Silverlight4 = 0x0008,

        /// <summary>
        /// Windows Phone 7.0.
        /// </summary>
        [System.ComponentModel.Description("Windows Phone 7.0")]
        WindowsPhone70 = 0x00010000,

        /// <summary>
        /// Windows Phone 7.1.
        /// </summary>
        [System.ComponentModel.Description("Windows Phone 7.1")]
        WindowsPhone71 = 0x00020000
    }
}
