using System;
using System.Windows.Forms.Design;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    public class EnumEditor<T> : EnumEditor where T: struct, IComparable, IFormattable
    {
        private object _initialValue;
        private object _finalValue;

        /// <summary>
        /// Gets or sets the initial value.
        /// </summary>
        /// <value>The initial value.</value>
        protected override object InitialValue
        {
            get { return _initialValue; }
            // The incoming value is converted to T so the editor always works with the enum type.
            set { _initialValue = ConvertUtilities.ChangeType<T>(value); }
        }

        /// <summary>
        /// Gets or sets the final value.
        /// </summary>
        /// <value>The final value.</value>
        protected override object FinalValue
        {
            get { return _finalValue; }
            set
            {
                if (Context.PropertyDescriptor != null)
                {
                    // The edited value is converted back to the property's declared type before it
                    // is handed to the property.
                    _finalValue = ConvertUtilities.ChangeType(value, Context.PropertyDescriptor.PropertyType);
                }
                else
                {
                    // When there is no property descriptor, the value is passed through unchanged.
                    _finalValue = value;
                }
            }
        }
   }
}
