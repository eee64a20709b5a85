namespace GalreTo.Model.Design
{
    using System.Xml;

    /// <summary>
    /// A shape that can be persisted on a surface.
    /// </summary>
    public interface IDesignShape
    {
        /// <summary>
        /// Gets the key of the shape.
        /// </summary>
        /// <value>A key.</value>
        string Key { get; }
        /// <summary>
        /// Gets the type of the shape.
        /// </summary>
        /// <value>A type name.</value>
        string Type { get; }
        /// <summary>
        /// Writes the shape.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="writer">The XML writer.</param>
        /// <param name="options">The save options.</param>
        void Write(Surface surface, XmlWriter writer, ProjectSaveOptions options);
        /// <summary>
        /// Reads the shape.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="element">The XML element.</param>
        void Read(Surface surface, XmlElement element);
    }
}
