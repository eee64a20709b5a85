namespace GalreTo.Model.Security
{
    /// <summary>
    /// CodeFluent Directory Entity Type
    /// </summary>
    public enum DirectoryEntityType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// User
        /// </summary>
        User,
        /// <summary>
        /// Role
        /// </summary>
        Role,
        /// <summary>
        /// User
        /// </summary>
        UserAndProfile,
        /// <summary>
        /// UserRole
        /// </summary>
        UserRole,
        // Other names the tree uses for these members.
        None = Undefined,
    }
}
