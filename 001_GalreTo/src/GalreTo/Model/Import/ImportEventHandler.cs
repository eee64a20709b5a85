namespace GalreTo.Model.Import
{
    /// <summary>
    /// Represents the method that handles an import event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    public delegate void ImportEventHandler(object sender, ImportEventArgs e);
}
