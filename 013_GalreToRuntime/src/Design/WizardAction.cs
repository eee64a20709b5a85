using System;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// One planned or performed step. WizardForm keys its actions and reports by Id, so a second
    /// action with the same Id replaces the first.
    /// </summary>
    public class WizardAction : IComparable, IComparable<WizardAction>
    {
        /// <summary>
        /// Each call gets a new braced GUID as its Id, so these actions never replace one another.
        /// </summary>
        public WizardAction(string category, string text)
            : this(Guid.NewGuid().ToString("B"), category, text)
        {
        }

        public WizardAction(string id, string category, string text)
            : this(id, category, text, null)
        {
        }

        public WizardAction(string id, string category, string text, object tag)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            this.Id = id;
            this.Category = category;
            this.Text = text;

            // The static counter is shared by every instance and never reset. Comparisons use
            // SortOrder, so sorting restores construction order. A caller can overwrite it to
            // reorder.
            this.SortOrder = _sortOrder++;
            this.Tag = tag;
        }

        private static int _sortOrder;

        public override string ToString()
        {
            return this.Id + "/" + this.Category + "/" + this.Text;
        }

        /// <summary>
        /// A non-null Error marks the action as failed. HasErrors, Errors, ClearErrors and
        /// ReportPage all check only this.
        /// </summary>
        public Exception Error { get; set; }

        public object Tag { get; set; }

        public int SortOrder { get; set; }

        public string Id { get; private set; }

        public string Category { get; private set; }

        public string Text { get; private set; }

        #region IComparable<WizardAction> Members

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="other"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other"/>. Greater than zero This instance follows <paramref name="other"/> in the sort order.
        /// </returns>
        public int CompareTo(WizardAction other)
        {
            // A null argument throws instead of sorting first. Through the non-generic path, any
            // object that is not a WizardAction becomes null and throws here too.
            if (other == null)
            {
                throw new ArgumentNullException("obj");
            }

            return this.SortOrder.CompareTo(other.SortOrder);
        }


        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as WizardAction);
        }

        #endregion
    }
}
