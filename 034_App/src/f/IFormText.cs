namespace f
{
    /// <summary>
    /// A key entry window: the text the user typed.
    /// </summary>
    internal interface IFormText
    {
        string Text { get; }
    }
}
