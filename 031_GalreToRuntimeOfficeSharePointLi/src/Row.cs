using System;
using System.Collections;
using System.Collections.Specialized;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// One row of list data: field name to value, in the order the view sets them.
    /// </summary>
    public class Row
    {
        private readonly OrderedDictionary _values = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the values of the row, by field name.
        /// </summary>
        public IDictionary Values
        {
            get
            {
                return _values;
            }
        }

        /// <summary>
        /// Sets the Attachments field: 1 when the entity's attachments property holds anything, else 0.
        /// </summary>
        /// <param name="entity">The entity of the row.</param>
        /// <param name="propertyName">The name of the entity's attachments property.</param>
        public virtual void EvaluateAttachments(object entity, string propertyName)
        {
            object value = ConvertUtilities.Evaluate(entity, propertyName, typeof(object), null, null);
            bool any = false;
            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null && !(value is string))
            {
                foreach (object o in enumerable)
                {
                    any = true;
                    break;
                }
            }
            else
            {
                any = value != null;
            }
            _values["Attachments"] = any ? 1 : 0;
        }
    }
}
