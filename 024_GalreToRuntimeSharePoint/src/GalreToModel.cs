/*
 * Declares the option enums for enumerations, entities, methods, views and parameters. Each is a
 * Flags enum with None = 0 and single-bit members, so settings combine with | and are tested with
 * &.
 */
using System;
using System.Xml.Serialization;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime;
using Microsoft.CSharp;
using System.CodeDom;
using System.Security.Cryptography;

namespace GalreTo.Runtime.SharePoint
{
    //
    // Mark Option enums as System.FlagsAttribute when multiple flags can be combined.
    //
    [Flags]
    public enum EnumerationOptions
    {
        None = 0,
        Flags = 0x1,
    }

    [Flags]
    public enum EntityOptions
    {
        None = 0,
        RowVersion = 0x1,
        HasManyToManyRelations = 0x2,
        LightWeight = 0x4,
        ProjectDerived = 0x8,
    }

    [Flags]
    public enum MethodOptions
    {
        None = 0,
        OnEntity = 0x1,
        OnCollection = 0x2,
        ReturnsEntity = 0x4,
        ReturnsCollection = 0x8,
        NoParameters = 0x10,
        Paged = 0x20,
        LoadAll = 0x40,
        LoadByKey = 0x80,
        RunWithElevatedPrivileges = 0x100,
        EndUserEnabled = 0x200,
    }

    [Flags]
    public enum ViewOptions
    {
        None = 0,
        ReadOnly = 0x1,
        Default = 0x2,
        /// <summary>
        /// Skips 0x4 through 0x100 and uses 0x200, the same bit as MethodOptions.EndUserEnabled.
        /// </summary>
        EndUserEnabled = 0x200,
    }

    [Flags]
    public enum ParameterOptions
    {
        None = 0,
        Required = 0x1,
    }
}
