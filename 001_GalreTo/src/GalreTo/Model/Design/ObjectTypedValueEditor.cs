namespace GalreTo.Model.Design
{
    /// <summary>
    /// A custom editor that allow to edit an object with a type and a literal value.
    /// </summary>
    public class ObjectTypedValueEditor : ObjectTypeEditor
    {
        #region Constructors

        /// <summary>
        /// Create a new instance of <see cref="ObjectTypedValueEditor"/>.
        /// </summary>
        public ObjectTypedValueEditor() : base(true)
        {
        }

        #endregion
    }
}
