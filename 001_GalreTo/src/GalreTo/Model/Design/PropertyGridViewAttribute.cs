using System;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Gives a property's column in a <see cref="PropertyGridView"/> its initial width.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class PropertyGridViewAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyGridViewAttribute"/> class.
        /// </summary>
        /// <param name="initialColumnWidth">The initial width of the column, in pixels; 0 keeps the default.</param>
        public PropertyGridViewAttribute(int initialColumnWidth)
        {
            InitialColumnWidth = initialColumnWidth;
        }

        /// <summary>
        /// Gets the initial width of the column.
        /// </summary>
        public int InitialColumnWidth { get; private set; }
    }
}
