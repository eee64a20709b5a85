namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Handler for builder output events.
    /// </summary>
    public delegate void BuilderOutputEventHandler(object sender, BuilderOutputEventArgs e);
}
