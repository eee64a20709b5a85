namespace GalreTo.Model.Design
{
    /// <summary>
    /// Part editor that allow to return NULL (no type).
    /// </summary>
    public class NullablePartEditor : PartEditor
    {
        #region Constructors

        /// <summary>
        /// Create a new instance of <see cref="NullablePartEditor"/>.
        /// </summary>
        public NullablePartEditor() : base()
        {
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Gets a value indicating whether this editor accept no type.
        /// </summary>
        /// <value><c>true</c> if nullable; otherwise, <c>false</c>.</value>
        protected override bool Nullable
        {
            // Always true, so this editor lets the part be cleared to no type, unlike the base
            // PartEditor.
            get { return true; }
        }

        #endregion
    }
}
