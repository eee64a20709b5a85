using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents a field that provides a 'decamelize' feature for <see cref="BoundField"/>.
    /// </summary>
    public class DecamelizeBoundField : BoundField
    {
        /// <summary>
        /// Default option flags used when none are set in ViewState; the attribute below must use
        /// this same constant.
        /// </summary>
        private const ConvertUtilities.DecamelizeOptions DefaultDecamelizeOptions = (ConvertUtilities.DecamelizeOptions)141;

        ///<summary>
        /// Formats the field value and decamelizes it using <see cref="DecamelizeOptions"/>.
        ///</summary>
        ///<param name="dataValue">The data value to be formatted.</param>
        ///<param name="encode">True if the data value should be HTML encoded; otherwise, false.</param>
        protected override string FormatDataValue(Object dataValue, bool encode)
        {
            // Base formatting, and HTML encoding when requested, happen before decamelizing, so
            // the decamelizer sees the encoded text.
            string value = base.FormatDataValue(dataValue, encode);

            if (value == null)
            {
                return null;
            }

            return ConvertUtilities.Decamelize(value, DecamelizeOptions);
        }

        /// <summary>
        /// Gets or sets a value for applying a specific <see cref="ConvertUtilities.DecamelizeOptions"/>.
        /// </summary>
        [DefaultValue(DefaultDecamelizeOptions)]
        public virtual ConvertUtilities.DecamelizeOptions DecamelizeOptions
        {
            get
            {
                object value = ViewState["DecamelizeOptions"];

                if (value != null)
                {
                    return ((ConvertUtilities.DecamelizeOptions)(value));
                }

                return DefaultDecamelizeOptions;
            }

            set
            {
                if (!Object.Equals(value, ViewState["DecamelizeOptions"]))
                {
                    ViewState["DecamelizeOptions"] = value;
                    // Notifies the owning grid so it re-renders with the new options; it only
                    // fires when the value actually changes.
                    OnFieldChanged();
                }
            }
        }
    }
}
