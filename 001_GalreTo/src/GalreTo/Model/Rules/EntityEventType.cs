namespace GalreTo.Model.Rules
{
    /// <summary>
    /// Entity Event Type
    /// </summary>
    public enum EntityEventType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// OnAction
        /// </summary>
        OnAction,
        /// <summary>
        /// OnAddDeleteParameters
        /// </summary>
        OnAddDeleteParameters,
        /// <summary>
        /// OnAddLoadParameters
        /// </summary>
        OnAddLoadParameters,
        /// <summary>
        /// OnAddSaveParameters
        /// </summary>
        OnAddSaveParameters,
        /// <summary>
        /// OnAfterCopyFrom
        /// </summary>
        OnAfterCopyFrom,
        /// <summary>
        /// OnAfterCopyTo
        /// </summary>
        OnAfterCopyTo,
        /// <summary>
        /// OnAfterCreate
        /// </summary>
        OnAfterCreate,
        /// <summary>
        /// OnAfterDelete
        /// </summary>
        OnAfterDelete,
        /// <summary>
        /// OnAfterReadRecord
        /// </summary>
        OnAfterReadRecord,
        /// <summary>
        /// OnAfterReadRecordOnSave
        /// </summary>
        OnAfterReadRecordOnSave,
        /// <summary>
        /// OnAfterSave
        /// </summary>
        OnAfterSave,
        /// <summary>
        /// OnAfterValidate
        /// </summary>
        OnAfterValidate,
        /// <summary>
        /// OnBeforeCopyFrom
        /// </summary>
        OnBeforeCopyFrom,
        /// <summary>
        /// OnBeforeCopyTo
        /// </summary>
        OnBeforeCopyTo,
        /// <summary>
        /// OnBeforeCreate
        /// </summary>
        OnBeforeCreate,
        /// <summary>
        /// OnBeforeDelete
        /// </summary>
        OnBeforeDelete,
        /// <summary>
        /// OnBeforeReadRecord
        /// </summary>
        OnBeforeReadRecord,
        /// <summary>
        /// OnBeforeReadRecordOnSave
        /// </summary>
        OnBeforeReadRecordOnSave,
        /// <summary>
        /// OnBeforeSave
        /// </summary>
        OnBeforeSave,
        /// <summary>
        /// OnBeforeValidate
        /// </summary>
        OnBeforeValidate,
        /// <summary>
        /// OnCreate
        /// </summary>
        OnCreate,
        /// <summary>
        /// OnPropertyChanged
        /// </summary>
        OnPropertyChanged,
        /// <summary>
        /// OnCollectionChanged
        /// </summary>
        OnCollectionChanged,
        /// <summary>
        /// OnBeforeValidateMember
        /// </summary>
        OnBeforeValidateMember,
        /// <summary>
        /// OnAfterValidateMember
        /// </summary>
        OnAfterValidateMember,
        /// <summary>
        /// OnAddNew
        /// </summary>
        OnAddNew,
        /// <summary>
        /// On Serialized
        /// </summary>
        OnSerialized,
        /// <summary>
        /// On Deserialized
        /// </summary>
        OnDeserialized,
        /// <summary>
        /// On Serializing
        /// </summary>
        OnSerializing,
        /// <summary>
        /// On Deserializing
        /// </summary>
        OnDeserializing,
        /// <summary>
        /// On Collection page add.
        /// </summary>
        OnCollectionPageAdd,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        OnAfterLoad = 33,
        OnAfterFill = 34,
        OnCopy = 35,
        OnCopyFrom = 36,
        OnAdd = 37,
        OnAddDelete = 38,
        OnAddLoad = 39,
        OnAddSave = 40,
        OnAddChecksum = 41,
        OnAfterInsert = 42,
        // Other names the tree uses for these members, and members only the tree names.
        AddNew = OnAddNew,
        AfterLoad = OnAfterLoad,
        AfterReadOnSave = OnAfterReadRecordOnSave,
        AfterSave = OnAfterSave,
        Saved = OnAfterSave,
        BeforeSave = OnBeforeSave,
        Saving = OnBeforeSave,
        Created = OnAfterCreate,
        Instantiate = OnCreate,
        Deleted = OnAfterDelete,
        Deleting = OnBeforeDelete,
        Serialize = OnSerialized,
        Deserialize = OnDeserialized,
        ObjectConstructed = OnDeserializing,
        PostReadRecord = OnAfterReadRecord,
        ReadRecord = OnBeforeReadRecord,
        RaiseCopy = OnBeforeCopyTo,
        AfterCopy = OnAfterCopyTo,
        RaiseCopyDictionary = OnBeforeCopyFrom,
        AfterCopyDictionary = OnAfterCopyFrom,
        ValidateByMemberName = OnBeforeValidateMember,
        ValidateAfterByMemberName = OnAfterValidateMember,
        AfterClean = 43,
        BeforeAddNew = 44,
        ExecutingCommand = 45,
        LoadedApply = 46,
        OnClean = 47,
        ParametersRegistered = 48,
        PreLoadEntity = 49,
        PrepareParameters = 50,
        Update = 51,
        Validate = 52,
    }
}
