namespace GalreTo.Runtime.Diagnostics
{
    /// <summary>
    /// Trace source identifiers of the runtime.
    /// </summary>
    public enum TraceLevel
    {
        Default = 10000,
        UnhandledException = 10010,
        BinaryLargeObject = 10020,
        Warning = 10030,
        Error = 10040,
    }
}
