/*
 * Declares small contracts for web controls: access to a project descriptor, entity list settings,
 * a view, method or form name with its form descriptors, and a Rebind call. RelationRendererModes
 * is a flags set of rendering choices with preset combinations.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using System.Web.UI.HtmlControls;
using System.Drawing.Design;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.Security.Permissions;
using GalreTo.Runtime;
using GalreTo.Runtime.Web;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public interface IProjectObject
    {
        GalreToProjectDescriptor Project { get; }
    }

    public interface IEntityListControl
    {
        string EntityTypeName { get; set; }
        string ChoiceMethodName { get; set; }
        bool AllowDetach { get; set; }
        string DetachedName { get; set; }
    }

    public interface IViewEntityPart
    {
        string ViewName { get; set; }
    }

    public interface IMethodEntityPart
    {
        string MethodName { get; set; }
    }

    public interface IFormEntityPart
    {
        string FormName { get; set; }
        GalreToFormDescriptor Form { get; }
        GalreToFormDescriptor[] GalreToForms { get; }
        /// <summary>
        /// Settable, unlike Form and GalreToForms, which are read-only.
        /// </summary>
        GalreToForm[] GalreToCustomForms { get; set; }
    }

    [Flags]
    public enum RelationRendererModes
    {
        None = 0,

        Format = 1,
        DropDownList = 2,
        ListBox = 4,
        Popup = 8,
        View = 16,

        /// <summary>
        /// Bit 30 sits well apart from the render bits 1 through 16.
        /// </summary>
        Unspecified = 1 << 30,

        CollectionDefault = Popup, // others need joins and entity values => too restrictive
        /// <summary>
        /// Equals 9, Format plus Popup.
        /// </summary>
        EntityDefault = Format | Popup,

        /// <summary>
        /// Has the same value as None, so the two can't be told apart at run time.
        /// </summary>
        Default = 0,
    }

    public interface IRebindable
    {
        void Rebind();
    }
}
