namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Defines modes that define how snippets are converted.
    /// </summary>
    public enum SnippetConversionMode
    {
        /// <summary>
        /// Snippets are forced to upper case and not converted.
        /// </summary>
        None,

        /// <summary>
        /// Snippets are converted according to <see cref="HelpProducer.DefaultLocalizationSnippets"/>.
        /// </summary>
        Localized,
        
        /// <summary>
        /// Snippets are converted properly.
        /// </summary>
        Loose,

        /// <summary>
        /// Snippets are forced to use underlying provider natives functions.
        /// </summary>
        Forced,

        /// <summary>
        /// Snippets are written as they are.
        /// </summary>
        Literal,
    }
}
