/*
 * Enumerations hold the options a starter wizard offers: a persistence layer, a language for
 * generated code, and an application architecture, the last sorted into the groups of
 * StarterWizardArchitectureGroup. Each option carries a StarterWizardItem attribute with display
 * text, an ImageIndex and, for architectures, a Group, plus a System.ComponentModel Description
 * with a longer explanation. The three option enums each start with an Undefined member at 0
 * marked Show = false, so a zeroed or unset value maps to that member.
 */
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Members after Undefined take implicit values in declaration order, None = 1 up to PostgreSQL
    /// = 6, so inserting or reordering a member renumbers every member that follows it.
    /// </summary>
    public enum StarterWizardPersistenceType
    {
        [StarterWizardItem(Show = false)]
        Undefined = 0,
        [StarterWizardItem("No Persistence Layer", ImageIndex = 15), Description("Select this if you don't want to configure a persistence layer.")]
        None,
        /// <summary>
        /// ImageIndex values do not follow declaration order: SqlAzure uses 1 and SqlServer 2,
        /// while MySQL and PostgreSQL jump to 19 and 20, so a new entry needs its index set
        /// explicitly.
        /// </summary>
        [StarterWizardItem("Microsoft SQL Server", ImageIndex = 2), Description("Use a Microsoft SQL Server database as your persistence layer.")]
        SqlServer,
        [StarterWizardItem("Microsoft SQL Azure", ImageIndex = 1), Description("Use a Microsoft SQL Azure database as your persistence layer.")]
        SqlAzure,
        [StarterWizardItem("Oracle Database", ImageIndex = 3), Description("Use an Oracle database as your persistence layer.")]
        Oracle,
        [StarterWizardItem("MySQL Server", ImageIndex = 19), Description("Use a MySQL Server as your persistence layer.")]
        MySQL,
        [StarterWizardItem("PostgreSQL Server", ImageIndex = 20), Description("Use a PostgreSQL Server as your persistence layer.")]
        PostgreSQL,
    }

    /// <summary>
    /// CSharp is 1 and VisualBasic 2; the Undefined member at 0 has no display text.
    /// </summary>
    public enum StarterWizardLanguageType
    {
        [StarterWizardItem(Show = false)]
        Undefined = 0,
        [StarterWizardItem("C#", ImageIndex = 16), Description("Generate .NET code using the C# language")]
        CSharp,
        [StarterWizardItem("VB.NET", ImageIndex = 17), Description("Generate .NET code using the VB.NET language")]
        VisualBasic,
    }

    /// <summary>
    /// Unlike the other enums this one has no Undefined member and its values are explicit, with
    /// Web at 0; only ClientServer and Ria carry a Description, the other two have none.
    /// </summary>
    public enum StarterWizardArchitectureGroup
    {
        Web = 0,
        [Description("Client-Server")]
        ClientServer = 1,
        SmartClient = 2,
        [Description("Rich Internet Application")]
        Ria = 3,
    }

    /// <summary>
    /// Values are implicit, running from WebAspNetMvc2 = 1 to ClientServerWinForms = 13; each
    /// member's name prefix matches the Group set in its attribute, and members of one group are
    /// declared together, though the groups appear here as Web, Ria, SmartClient, ClientServer
    /// rather than in StarterWizardArchitectureGroup's order.
    /// </summary>
    public enum StarterWizardArchitectureType
    {
        [StarterWizardItem(Show = false)]
        Undefined = 0,
        /// <summary>
        /// All three MVC entries share ImageIndex 13 and differ only in their text and description.
        /// </summary>
        [StarterWizardItem("ASP.NET MVC2", ImageIndex = 13, Group = StarterWizardArchitectureGroup.Web), Description("Use a N-Tier architecture with a Web Client Application as the user interface, based on ASP.NET MVC 2.")]
        WebAspNetMvc2,
        [StarterWizardItem("ASP.NET MVC3", ImageIndex = 13, Group = StarterWizardArchitectureGroup.Web), Description("Use a N-Tier architecture with a Web Client Application as the user interface, based on ASP.NET MVC 3. Requires .NET Framework 4 or higher.")]
        WebAspNetMvc3,
        [StarterWizardItem("ASP.NET MVC4", ImageIndex = 13, Group = StarterWizardArchitectureGroup.Web), Description("Use a N-Tier architecture with a Web Client Application as the user interface, based on ASP.NET MVC 4. Requires .NET Framework 4 or higher.")]
        WebAspNetMvc4,
        [StarterWizardItem("ASP.NET WebForms", ImageIndex = 6, Group = StarterWizardArchitectureGroup.Web), Description("Use a N-Tier architecture with a Web Client Application as the user interface, based on ASP.NET WebForms.")]
        WebAspNetForms,
        [StarterWizardItem("ASP.NET Ajax/Json", ImageIndex = 18, Group = StarterWizardArchitectureGroup.Web), Description("Use a N-Tier architecture with a Web Client jQuery/jqGrid Application as the user interface, with JSON automatic web services.")]
        WebAspNetAjax,
        [StarterWizardItem("Microsoft SharePoint Application", ImageIndex = 8, Group = StarterWizardArchitectureGroup.Web), Description("Use a N-Tier architecture with a Microsoft SharePoint Application as the user interface.")]
        WebSharePoint,

        [StarterWizardItem("Microsoft Silverlight", ImageIndex = 5, Group = StarterWizardArchitectureGroup.Ria), Description("Use a Service-Oriented Architecture (SOA) with a Silverlight application as the user interface")]
        RiaSilverlight,
        [StarterWizardItem("Microsoft Windows Phone 7.0", ImageIndex = 7, Group = StarterWizardArchitectureGroup.Ria), Description("Use a Service-Oriented Architecture (SOA) with a Windows Phone 7.0 application as the user interface")]
        RiaWindowsPhone70,
        [StarterWizardItem("Microsoft Windows Phone 7.1", ImageIndex = 7, Group = StarterWizardArchitectureGroup.Ria), Description("Use a Service-Oriented Architecture (SOA) with a Windows Phone 7.1 application as the user interface")]
        RiaWindowsPhone71,

        [StarterWizardItem("WPF Smart Client Application", ImageIndex = 14, Group = StarterWizardArchitectureGroup.SmartClient), Description("Use a Service Oriented Architecture with a desktop WPF application as the user interface.")]
        SmartClientWpf,
        [StarterWizardItem("Windows Forms Smart Client Application", ImageIndex = 9, Group = StarterWizardArchitectureGroup.SmartClient), Description("Use a Service Oriented Architecture with a desktop Windows Forms application as the user interface.")]
        SmartClientWinForms,

        /// <summary>
        /// These two reuse ImageIndex 14 and 9 from the SmartClient entries above, so the icon
        /// alone does not tell a client-server option from a smart-client one.
        /// </summary>
        [StarterWizardItem("WPF Desktop Application", ImageIndex = 14, Group = StarterWizardArchitectureGroup.ClientServer), Description("Use a N-Tier architecture with a WPF desktop application as the user interface.")]
        ClientServerWpf,
        [StarterWizardItem("Windows Forms Desktop Application", ImageIndex = 9, Group = StarterWizardArchitectureGroup.ClientServer), Description("Use a N-Tier architecture with a Windows Forms desktop application as the user interface.")]
        ClientServerWinForms,
    }
}
