namespace GalreTo.Model.Design
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides a list of connection strings.
    /// </summary>
    public interface IConnectionStringsHolder
    {
        /// <summary>
        /// Gets the connection strings.
        /// </summary>
        /// <value>An enumeration of connection strings.</value>
        IEnumerable<string> ConnectionStrings { get; }
    }
}
