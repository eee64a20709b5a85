using System;
using System.ComponentModel;

using GalreTo.Runtime.Web.Resources;

namespace GalreTo.Runtime.Web
{
    /// <summary>
    /// A property category whose name is looked up in the assembly's texts; unknown names (such as "Behavior") stay as they are.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class WebCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebCategoryAttribute"/> class.
        /// </summary>
        /// <param name="category">The category name or text key.</param>
        public WebCategoryAttribute(string category) : base(category)
        {
        }

        /// <summary>
        /// Looks up the localized name of the category.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            string text = base.GetLocalizedString(value);
            if (text != null)
                return text;

            return SR.GetString(value);
        }
    }
}
