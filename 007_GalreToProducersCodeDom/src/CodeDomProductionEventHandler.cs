namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents the method that will handle a CodeDom production event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="CodeDomProductionEventArgs"/> that contains the event data.</param>
    public delegate void CodeDomProductionEventHandler(object sender, CodeDomProductionEventArgs e);
}
