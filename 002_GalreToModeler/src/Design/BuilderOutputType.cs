namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Tells informational builder output from task output.
    /// </summary>
    public enum BuilderOutputType
    {
        //
        // Summary:
        //     The output is informational.
        Information,
        //
        // Summary:
        //     The output is from a task.
        Task
    }
}
