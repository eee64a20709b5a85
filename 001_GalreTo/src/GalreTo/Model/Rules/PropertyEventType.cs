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
        OnCollectionChanged,
        // Other names the tree uses for these members, and members only the tree names.
        Get = OnGet,
        BeforeSet = OnBeforeSet,
        AfterSet = OnAfterSet,
        Create = OnCreate,
        NotifyCollectionChanged = OnCollectionChanged,
        AfterGet = 7,
        Changed = 8,
        Compute = 9,
        ComputedFormat = 10,
        Init = 11,
        Load = 12,
        OnDownloaded = 13,
        OnUploaded = 14,
        Set = 15,
        SetValueChanged = 16,
        SomethingChanging = 17,
        SomethingSet = 18,
    }
}
