using System;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Indicates that the method is an action attached to the GalreTo server control.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GalreToMethodAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToMethodAttribute"/> class.
        /// </summary>
        public GalreToMethodAttribute() : base()
        {
        }
    }
}
