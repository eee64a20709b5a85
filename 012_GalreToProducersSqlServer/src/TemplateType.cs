namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Defines types of a template.
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Template is a DROP statement.
        /// </summary>
        Drop = 1,
        
        /// <summary>
        /// Template is a CREATE statement.
        /// </summary>
        Create = 2,

        /// <summary>
        /// Template is a DIFFS.
        /// </summary>
        Diffs = 3,
        
        /// <summary>
        /// Template is a RELATIONS DROP.
        /// </summary>
        RelationsDrop = 4,

        /// <summary>
        /// Template is a RELATIONS CREATE.
        /// </summary>
        RelationsCreate = 5,
    }
}
