namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Procedure types already recognized
    /// </summary>
    public enum ProcedureType
    {
        /// <summary>
        /// Load entity
        /// </summary>
        LoadMethod,
        /// <summary>
        /// Delete an entity
        /// </summary>
        DeleteEntity,
        /// <summary>
        /// Delete relation
        /// </summary>
        DeleteRelation,
        /// <summary>
        /// Save entity
        /// </summary>
        SaveEntity,
        /// <summary>
        /// Save relation
        /// </summary>
        SaveRelation,
        /// <summary>
        /// Load blob of entity
        /// </summary>
        LoadBinaryLargeObject,
        /// <summary>
        /// Save blob of entity
        /// </summary>
        SaveBinaryLargeObject,
        /// <summary>
        /// Save blob of entity in chunk
        /// </summary>
        SaveBinaryLargeObjectChunk,
        /// <summary>
        /// Delete entity or relation
        /// </summary>
        Delete,
        /// <summary>
        /// Count number of entities
        /// </summary>
        Count,
        /// <summary>
        /// Check existing by unique constraint
        /// </summary>
        SaveByUniqueConstraint,
        /// <summary>
        /// Raw snippet
        /// </summary>
        Raw,
        /// <summary>
        /// Search
        /// </summary>
        Search,
        // Other names the tree uses for these members, and members only the tree names.
        Load = LoadMethod,
        Save = SaveEntity,
        SaveUnique = SaveByUniqueConstraint,
        BlobKey = 13,
        CascadeDelete = 14,
        ClearCount = 15,
        Insert = 16,
        Update = 17,
    }
}
