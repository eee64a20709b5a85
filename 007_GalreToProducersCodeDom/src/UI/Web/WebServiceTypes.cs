using System;
using System.ComponentModel;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Specifies flags used to define a Web service type.
    /// </summary>
    [Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Flags]
    public enum WebServiceTypes
    {
        /// <summary>
        /// No Web service.
        /// </summary>
        None = 0,

        /// <summary>
        /// Generates a global Web service.
        /// </summary>
        Global = 1,

        /// <summary>
        /// Generates one Web service per entity.
        /// </summary>
        PerEntity = 2,

        /// <summary>
        /// Defaults to Global | PerEntity.
        /// </summary>
        Default = Global | PerEntity
    }
}
