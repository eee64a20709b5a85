using System;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Defines a tab.
    /// </summary>
    public class GalreToTabDescriptor : IFormattable, IDisplayable, INamed
    {
        private GalreToFormDescriptor _form;
        private GalreToColumnDescriptor[] _columns;
        private string _textResourceKey;
        private string _defaultText;
        private string _name;

        /// <summary>
        /// Creates a new instance of the <see cref="GalreToTabDescriptor"/> class.
        /// </summary>
        /// <param name="name">The name of the tab.</param>
        /// <param name="textResourceKey">The text resource key of the tab.</param>
        /// <param name="columns">The columns.</param>
        public GalreToTabDescriptor(string name, string textResourceKey, GalreToColumnDescriptor[] columns)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (textResourceKey == null)
                throw new ArgumentNullException("textResourceKey");
            if (columns == null)
                throw new ArgumentNullException("columns");

            _name = name;
            _textResourceKey = textResourceKey;
            // The default text is the decamelized name, shown when no resource exists for the key.
            _defaultText = ConvertUtilities.Decamelize(name);
            _columns = columns;
        }

        /// <summary>
        /// Gets the tab's name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the columns.
        /// </summary>
        public virtual GalreToColumnDescriptor[] Columns
        {
            get
            {
                return _columns;
            }
        }

        #region IDisplayable Members

        /// <summary>
        /// Gets the value returned by <see cref="Runtime.Design.IDisplayable.DisplayName"/>.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return Form.Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        /// <summary>
        /// Gets the text resource key.
        /// </summary>
        public string Key
        {
            get
            {
                return _textResourceKey;
            }
        }

        /// <summary>
        /// Gets the parent form.
        /// </summary>
        public GalreToFormDescriptor Form
        {
            get
            {
                return _form;
            }
            // Propagates the parent down to every column; the form's entity or method must already
            // be set, because the columns read them.
            internal set
            {
                _form = value;
                foreach (GalreToColumnDescriptor column in _columns)
                {
                    column.Tab = this;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the string representation of this <see cref="GalreToTabDescriptor"/>.
        /// </summary>
        /// <param name="format">A string format.</param>
        /// <param name="formatProvider">An <see cref="System.IFormatProvider"/>.</param>
        /// <returns>The string representation.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2301:EmbeddableTypesInContainersRule", MessageId = "System.Runtime.Serialization.ISerializable", Justification = "Legacy")]
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return base.ToString();
            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
