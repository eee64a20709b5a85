namespace GalreTo.Model.Design
{
    using System;

    /// <summary>
    /// Type Form List Options
    /// </summary>
    [Flags]
    public enum TypeNameControlOptions : long
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Remove Standard types
        /// </summary>
        RemoveStandardTypes = 0x01,
        /// <summary>
        /// Derivable entities only
        /// </summary>
        DerivableEntitiesOnly = 0x02 | RemoveStandardTypes,
        /// <summary>
        /// Derivable types
        /// </summary>
        DerivableTypesOnly = 0x04 | RemoveStandardTypes,
        /// <summary>
        /// Namespaces
        /// </summary>
        NamespacesOnly = 0x08 | RemoveStandardTypes,
        /// <summary>
        /// Type name can be null or empty
        /// </summary>
        TypeNameCanBeNull = 0x10,
        /// <summary>
        /// Expand Standard types
        /// </summary>
        ExpandStandardTypes = 0x20,
        /// <summary>
        /// Expand project types
        /// </summary>
        ExpandProjectTypes = 0x40,
        /// <summary>
        /// Expand Favorite types
        /// </summary>
        ExpandFavoritesTypes = 0x80,
        /// <summary>
        /// Only simple key types.
        /// </summary>
        SimpleKeyTypesOnly = 0x100,
        /// <summary>
        /// Only key types.
        /// </summary>
        KeyTypesOnly = 0x200,
        /// <summary>
        /// Remove project types if none
        /// </summary>
        RemoveProjectTypesIfNone = 0x400,
        /// <summary>
        /// Remove favorite types
        /// </summary>
        RemoveFavoriteTypes = 0x800,
        /// <summary>
        /// Remove clr types
        /// </summary>
        RemoveClrTypes = 0x1000,
        /// <summary>
        /// Remove others types
        /// </summary>
        RemoveOtherTypes = 0x2000,
        /// <summary>
        /// Remove CLR objects
        /// </summary>
        RemoveExternalTypes = 0x4000,
        /// <summary>
        /// Remove Collections
        /// </summary>
        RemoveCollections = 0x8000,
        /// <summary>
        /// Display CLR enums only.
        /// </summary>
        ClrTypesOnlyEnums = 0x10000,
        /// <summary>
        /// Expand User Types
        /// </summary>
        ExpandUserTypes = 0x20000,
        /// <summary>
        /// Remove User Types If None
        /// </summary>
        RemoveUserTypesIfNone = 0x40000,
        /// <summary>
        /// Only Enums
        /// </summary>
        OnlyEnums = 0x80000,
        /// <summary>
        /// Remove Enumerations
        /// </summary>
        RemoveEnumerations = 0x100000,
        /// <summary>
        /// Remove Entities With No ID
        /// </summary>
        RemoveLightweightEntities = 0x200000,
        /// <summary>
        /// Null (no type) can be chosen.
        /// </summary>
        NullAllowed = TypeNameCanBeNull,
        /// <summary>
        /// The standard types node lists types.
        /// </summary>
        StandardType = 0x400000,
        /// <summary>
        /// The standard types node lists dictionaries.
        /// </summary>
        StandardDictionary = 0x800000,
        /// <summary>
        /// Exclude array types.
        /// </summary>
        ExcludeArray = 0x1000000,
        /// <summary>
        /// Exclude arrays of objects.
        /// </summary>
        ExcludeArrayObject = 0x2000000,
        /// <summary>
        /// Exclude the project's type names.
        /// </summary>
        ExcludeTypeNames = 0x4000000,
        /// <summary>
        /// Exclude custom types.
        /// </summary>
        ExcludeCustomTypes = 0x8000000,
        /// <summary>
        /// Exclude namespaces.
        /// </summary>
        ExcludeNamespaces = 0x10000000,
        /// <summary>
        /// Exclude references.
        /// </summary>
        ExcludeReferences = 0x20000000,
        /// <summary>
        /// Exclude .NET types.
        /// </summary>
        ExcludeDotNetTypes = 0x40000000,
        /// <summary>
        /// Collapse the standard types node.
        /// </summary>
        CollapseStandardTypes = 0x80000000,
        /// <summary>
        /// Collapse the custom types node.
        /// </summary>
        CollapseCustomTypes = 0x100000000,
        /// <summary>
        /// Collapse the namespaces node.
        /// </summary>
        CollapseNamespaces = 0x200000000,
        /// <summary>
        /// Exclude sets.
        /// </summary>
        NoSet = 0x400000000,
        /// <summary>
        /// Exclude enumerations.
        /// </summary>
        NoEnum = 0x800000000,
        /// <summary>
        /// Only entities that can be associated.
        /// </summary>
        AssociatedOnly = 0x1000000000,
        /// <summary>
        /// Only the project's own types.
        /// </summary>
        Project = 0x2000000000,
        /// <summary>
        /// Offer entities.
        /// </summary>
        Entity = 0x4000000000,
        /// <summary>
        /// Offer sets.
        /// </summary>
        Set = 0x8000000000,
        /// <summary>
        /// Offer primitive types.
        /// </summary>
        Primitive = 0x10000000000,
        /// <summary>
        /// Offer binary large object types.
        /// </summary>
        Blob = 0x20000000000,
    }
}
