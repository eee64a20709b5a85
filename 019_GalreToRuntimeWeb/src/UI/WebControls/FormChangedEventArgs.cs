using System;
using System.Collections.Specialized;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Carries the values of a form when it changes.
    /// </summary>
    public class FormChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormChangedEventArgs"/> class.
        /// </summary>
        /// <param name="values">The values of the form.</param>
        public FormChangedEventArgs(IOrderedDictionary values)
        {
            Values = values;
        }

        /// <summary>
        /// Gets the values of the form.
        /// </summary>
        public IOrderedDictionary Values { get; private set; }
    }
}
