using System;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Defines a column.
    /// </summary>
    public class GalreToColumnDescriptor : IFormattable, IDisplayable, INamed
    {
        private GalreToTabDescriptor _tab;
        private GalreToFieldDescriptor[] _fields;
        private int _index;
        private string _labelWidth;

        /// <summary>
        /// Creates a new instance of the <see cref="GalreToColumnDescriptor"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="fields">The fields.</param>
        public GalreToColumnDescriptor(int index, GalreToFieldDescriptor[] fields)
        {
            if (fields == null)
                throw new ArgumentNullException("fields");

            _index = index;
            _fields = fields;

            foreach (GalreToFieldDescriptor field in _fields)
            {
                field.Column = this;
            }
        }

        /// <summary>
        /// Gets or sets the width of the labels.
        /// </summary>
        public string LabelWidth
        {
            get
            {
                if (_labelWidth == null)
                    return Tab.Form.Project.Configuration.FormLabelWidth;
                return _labelWidth;
            }
            // A value that Nullify turns to null makes the getter fall back to the project's
            // configured label width.
            set
            {
                _labelWidth = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        public virtual GalreToFieldDescriptor[] Fields
        {
            get
            {
                return _fields;
            }
        }

        #region IDisplayable Members

        string IDisplayable.DisplayName
        {
            get
            {
                return Index.ToString();
            }
        }

        string INamed.Name
        {
            get
            {
                return Index.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Gets the column index.
        /// </summary>
        public virtual int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Gets the parent tab.
        /// </summary>
        public GalreToTabDescriptor Tab
        {
            get
            {
                return _tab;
            }
            // Binds each field to the form's context: for a method form the field takes the
            // method's entity and the method; otherwise it takes the form's entity. The tab's form
            // must be set first.
            internal set
            {
                _tab = value;
                foreach (GalreToFieldDescriptor @field in _fields)
                {
                    if (_tab.Form.Method != null)
                    {
                        @field.SetEntity(_tab.Form.Method.Entity, false);
                        @field.SetMethod(_tab.Form.Method, true);
                    }
                    else
                    {
                        @field.SetEntity(_tab.Form.Entity, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the string representation of this <see cref="GalreToColumnDescriptor"/>.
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
