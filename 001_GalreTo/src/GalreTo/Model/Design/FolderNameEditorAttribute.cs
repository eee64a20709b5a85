using System;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Specifies options for the folder name type editor.
    /// </summary>
    public class FolderNameEditorAttribute  : System.Attribute
    {
        private FolderNameEditorOptions _options;

        public FolderNameEditorAttribute()
        {
        }

        /// <summary>
        /// Gets or sets the folder name editor options.
        /// </summary>
        /// <value>The options.</value>
        public FolderNameEditorOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Returns defaultValue only when the attribute is absent; an attribute whose Options was
        /// never set returns the enum's zero value. A null descriptor throws.
        /// </summary>
        public static FolderNameEditorOptions GetOptions(PropertyDescriptor descriptor, FolderNameEditorOptions defaultValue)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }
            FolderNameEditorAttribute attr = descriptor.GetAttribute<FolderNameEditorAttribute>();
            if (attr == null)
            {
                return defaultValue;
            }
            return attr.Options;
        }
    }
}
