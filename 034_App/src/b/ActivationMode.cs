namespace b
{
    /// <summary>
    /// Whether the product may contact the licence server to activate itself.
    /// </summary>
    internal enum ActivationMode
    {
        AllowedAnyTime,
        Disabled,
    }
}
