namespace GalreTo.Producers.UI
{
    /// <summary>
    /// Defines the mode of a form.
    /// </summary>
    public enum FormMode
    {
        /// <summary>
        /// The form is read only.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// The form edits an existing item.
        /// </summary>
        Edit,

        /// <summary>
        /// The form inserts a new item.
        /// </summary>
        Insert
    }
}
