namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Trace values of the shared helpers. Core is also handed to the tracer as the number of frames
    /// to skip, so the trace names the caller of the helper rather than the helper.
    /// </summary>
    internal enum TraceRanges
    {
        Core = 1,
        CommandExecution = GalreTo.Modeler.Diagnostics.TraceLevel.Command,
    }
}
