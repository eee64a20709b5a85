namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Enumeration trace context mode.
    /// </summary>
    public enum TraceContextMode
    {
        /// <summary>
        /// No trace.
        /// </summary>
        None,

        /// <summary>
        /// Constructor enter trace.
        /// </summary>
        ConstructorEnter,

        /// <summary>
        /// Constructor exit trace.
        /// </summary>
        ConstructorExit,

        /// <summary>
        /// Type constructor enter trace.
        /// </summary>
        TypeConstructorEnter,

        /// <summary>
        /// Type constructor exit trace.
        /// </summary>
        TypeConstructorExit,

        /// <summary>
        /// Method enter trace.
        /// </summary>
        MethodEnter,

        /// <summary>
        /// Method exit trace.
        /// </summary>
        MethodExit,

        /// <summary>
        /// Property setter enter trace.
        /// </summary>
        PropertySetEnter,

        /// <summary>
        /// Property setter exit trace.
        /// </summary>
        PropertySetExit,

        /// <summary>
        /// Property getter enter trace.
        /// </summary>
        PropertyGetEnter,

        /// <summary>
        /// Property getter exit trace.
        /// </summary>
        PropertyGetExit
    }
}
