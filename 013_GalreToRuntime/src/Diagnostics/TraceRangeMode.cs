/*
 * Defines two modes, Include and Exclude, for a trace range.
 */
namespace GalreTo.Runtime.Diagnostics
{
    public enum TraceRangeMode
    {
        Include,
        Exclude
    }
}
