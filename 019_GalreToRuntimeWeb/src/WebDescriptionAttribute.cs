using System;
using System.ComponentModel;

using GalreTo.Runtime.Web.Resources;

namespace GalreTo.Runtime.Web
{
    /// <summary>
    /// A property description given by the key of its text in the assembly's texts.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class WebDescriptionAttribute : DescriptionAttribute
    {
        private bool _replaced;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="description">The text key of the description.</param>
        public WebDescriptionAttribute(string description) : base(description)
        {
        }

        /// <summary>
        /// Gets the description text.
        /// </summary>
        public override string Description
        {
            get
            {
                if (!_replaced)
                {
                    _replaced = true;
                    DescriptionValue = SR.GetString(base.Description);
                }
                return base.Description;
            }
        }
    }
}
