namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Defines the implementation mode of the ToType(Entity) methods
    /// </summary>
    public enum ToTypeImplementationMode
    {
        /// <summary>
        /// Statically check each concrete type.
        /// </summary>
        Static,

        /// <summary>
        /// Use Clone virtual method.
        /// </summary>
        Dynamic
    }
}
