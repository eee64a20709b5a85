namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Which way the layout tree grows from its root.
    /// </summary>
    public enum WalkerOrientation
    {
        North,
        South,
        East,
        West
    }
}
