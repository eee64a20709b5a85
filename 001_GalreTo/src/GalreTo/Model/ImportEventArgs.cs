using System;
using System.ComponentModel;
using System.Xml;

namespace GalreTo.Model
{
    /// <summary>
    /// Event arguments for the <see cref="Project.Importing"/> and <see cref="Project.Imported"/>
    /// events: the import element of the model; setting <see cref="CancelEventArgs.Cancel"/> while
    /// importing skips the import.
    /// </summary>
    public class ImportEventArgs : CancelEventArgs
    {
        private readonly XmlElement element;

        /// <summary>
        /// Inits this instance of the <see cref="ImportEventArgs"/> class.
        /// </summary>
        /// <param name="element">The import element.</param>
        public ImportEventArgs(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            this.element = element;
        }

        /// <summary>
        /// Gets the import element.
        /// </summary>
        public XmlElement Element
        {
            get { return this.element; }
        }
    }
}
