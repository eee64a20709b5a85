namespace GalreTo.Model.Design
{
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// SqlCeConnectionStringEditor is a class that allows to edit a SqlCe ConnectionString.
    /// </summary>
    public class SqlCeConnectionStringEditor : FilePathEditor
    {
        private bool isConnectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlCeConnectionStringEditor"/> class.
        /// </summary>
        public SqlCeConnectionStringEditor()
            : base()
        {
            Filter = "Database Files (*.sdf)|*.sdf|All Files (*.*)|*.*";
            DefaultExt = ".sdf";
        }

        /// <summary>
        /// Converts the user's input into a string represetation used by the associated property.
        /// </summary>
        protected override string ConvertFrom(object value)
        {
            string s = base.ConvertFrom(value);
            NameValueCollectionCollection c = new NameValueCollectionCollection(s);
            // A value without a "Data Source" entry is treated as a plain file path and passed
            // through unchanged.
            NameValueCollection n = c["Data Source"];
            if (n == null)
            {
                return s;
            }
            string result;
            if (n.Count == 0)
            {
                // An entry with no values yields null rather than an empty path.
                result = null;
            }
            else
            {
                result = (string)n[0];
            }
            // Set only once the stored value has held a "Data Source" entry, so that ConvertTo wraps
            // the chosen path back into a connection string instead of storing a bare path.
            this.isConnectionString = true;
            return result;
        }

        /// <summary>
        /// Converts the string used by the property to a UITypeEditor-friendly version.
        /// </summary>
        /// <param name="path">The path.</param>
        protected override object ConvertTo(string path)
        {
            if (this.isConnectionString == false)
            {
                return base.ConvertTo(path);
            }
            // For example, a picked path "a.sdf" is stored as "Data Source=a.sdf".
            return "Data Source=" + path;
        }
    }
}
