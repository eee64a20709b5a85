namespace GalreTo.Model.Rules
{
    /// <summary>
    /// Property Event Type
    /// </summary>
    public enum PropertyEventType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// OnGet
        /// </summary>
        OnGet,
        /// <summary>
        /// OnBeforeSet
        /// </summary>
        OnBeforeSet,
        /// <summary>
        /// OnAfterSet
        /// </summary>
        OnAfterSet,
        /// <summary>
        /// OnAction
        /// </summary>
        OnAction,
        /// <summary>
        /// OnCreate
        /// </summary>
        OnCreate,
        /// <summary>
        /// OnCollectionChanged
        /// </summary>
        OnCollectionChanged
    }
}
