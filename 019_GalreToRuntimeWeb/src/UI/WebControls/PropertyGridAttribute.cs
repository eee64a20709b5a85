/*
 * Defines an attribute that carries a PropertyGridLineOptions value, which can still be changed
 * through Options after construction.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Security.Permissions;
    using System.Web.Util;

    public class PropertyGridAttribute : Attribute
    {
        private PropertyGridLineOptions _options;

        /// <summary>
        /// Lets the attribute be applied without arguments, giving Options the value None.
        /// </summary>
        public PropertyGridAttribute()
            : this(PropertyGridLineOptions.None)
        {
        }

        public PropertyGridAttribute(PropertyGridLineOptions options)
        {
            _options = options;
        }

        public PropertyGridLineOptions Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
            }
        }
    }
}
