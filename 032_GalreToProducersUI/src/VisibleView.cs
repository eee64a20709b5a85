namespace GalreTo.Producers.UI
{
    using System;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a visible <see cref="View"/> object.
    /// </summary>
    public class VisibleView : IComparable, IComparable<VisibleView>, INamedObject, IDisplayNamedObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleView"/> class.
        /// </summary>
        /// <param name="view">A <see cref="View"/> object.</param>
        public VisibleView(View view) {
            // A null view is rejected here so that Name and DisplayName can read the view without
            // a check.
            if (view == null) {
                throw new ArgumentNullException("view");
            }
            this.View = view;
        }

        #region Properties

        /// <summary>
        /// Gets the current <see cref="View"/> object.
        /// </summary>
        /// <value>The <b>View</b> object.</value>
        public View View {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the current visible view.
        /// </summary>
        public virtual string Name {
            get {
                return this.View.Name;
            }
        }

        /// <summary>
        /// Gets the display name of the current visible view.
        /// </summary>
        public virtual string DisplayName {
            get {
                return this.View.Name.Decamelize();
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Any object that is not a VisibleView arrives as null and throws in the generic
        /// CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj) {
            return this.CompareTo(obj as VisibleView);
        }

        #endregion

        /// <summary>
        /// Compares to another visible view.
        /// </summary>
        /// <param name="other">A <see cref="VisibleView"/> object.</param>
        /// <returns>An integer.</returns>
        public virtual int CompareTo(VisibleView other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            // Views sort by their decamelized name, so the order follows what the user sees rather
            // than the raw identifiers.
            return this.DisplayName.CompareTo(other.DisplayName);
        }
    }
}
