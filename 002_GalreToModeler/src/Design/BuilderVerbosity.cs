/*
 * Five builder verbosity levels, numbered 0 (Quiet) to 4 (Diagnostic) in declaration order.
 */
namespace GalreTo.Modeler.Design
{
    public enum BuilderVerbosity
    {
        Quiet,
        Minimal,
        Normal,
        Detailed,
        Diagnostic        
    }
}
