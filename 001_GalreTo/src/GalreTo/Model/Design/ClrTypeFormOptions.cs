namespace GalreTo.Model.Design
{
    using System;

    /// <summary>
    /// Type Dialog Option Flags
    /// </summary>
    [Flags]
    public enum ClrTypeFormOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Add Standard Assemblies
        /// </summary>
        AddStandardAssemblies = 0x1,
        /// <summary>
        /// Filter Interfaces
        /// </summary>
        FilterInterfaces = 0x2,
        /// <summary>
        /// Only Enumeration
        /// </summary>
        OnlyEnums = 0x4,
        /// <summary>
        /// Only Enumeration without Flags
        /// </summary>
        OnlyEnumsWithoutFlags = 0x8,
        /// <summary>
        /// Only Attribute
        /// </summary>
        OnlyAttributes = 0x10,
        /// <summary>
        /// Entity Attribute
        /// </summary>
        EntityAttributes = 0x20,
        /// <summary>
        /// Property Attribute
        /// </summary>
        PropertyAttributes = 0x40,
        /// <summary>
        /// Method Attribute
        /// </summary>
        MethodAttributes = 0x80,
        /// <summary>
        /// Method Parameter Attribute
        /// </summary>
        ParameterAttributes = 0x100,
        /// <summary>
        /// Enumeration Value Attribute
        /// </summary>
        EnumerationValueAttributes = 0x200,
        /// <summary>
        /// Enumeration Attribute
        /// </summary>
        EnumerationAttributes = 0x400,
        /// <summary>
        /// Interface Attribute
        /// </summary>
        InterfaceAttributes = 0x800,
        /// <summary>
        /// Add Project Assemblies
        /// </summary>
        AddProjectAssemblies = 0x1000,
        /// <summary>
        /// Number types can be keys.
        /// </summary>
        AssociateNumberKeys = 0x2000,
        /// <summary>
        /// Exclude arrays of objects.
        /// </summary>
        ExcludeArrayObject = 0x4000,
        /// <summary>
        /// Default
        /// </summary>
        Default = AddStandardAssemblies | FilterInterfaces,
    }
}
