/*
 * Models a SQLite connection string as an object that a property grid can edit. Every public
 * property reads and writes through the base class's GetProperty and SetProperty, and carries the
 * connection-string key it maps to plus the grid metadata: category, display name, default and
 * design level. SetDefaultNamespace and GetDefaultConnectionString both derive a data source from
 * a namespace through EscapeDatabaseName. TestConnection serializes the current values, asks the
 * database management layer for a "sqlite" database and reports the outcome in message boxes. The
 * nested FilePathEditor gives the Data Source property a modal open-file dialog in the grid.
 */
namespace GalreTo.Runtime.Database.Design
{
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Design;
    using System.Data;
    using System;
    using GalreTo.Runtime.Diagnostics;

    [DefaultProperty("DatabaseName")]
    public class SQLiteConnectionStringObject : ConnectionStringObject
    {
        /// <summary>
        /// The class declares no fields of its own, so all handling of the incoming string and all
        /// value storage is left to the base constructor.
        /// </summary>
        public SQLiteConnectionStringObject(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Fills DataSource only when it is null or empty, so a path the user already chose is
        /// never overwritten. The namespace goes through the same EscapeDatabaseName call as
        /// GetDefaultConnectionString, so both give the same file name for a given namespace.
        /// </summary>
        public override void SetDefaultNamespace(string defaultNamespace)
        {
            if (string.IsNullOrEmpty(this.DataSource))
            {
                this.DataSource = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
            }
        }

        public override void TestConnection(IWin32Window owner)
        {
            // The string is built before the try block, so an exception thrown by ToString reaches
            // the caller instead of a message box.
            var connectionString = ToString(true);

            try
            {
                // Failure can show up in two ways: the returned database reports Exists as false
                // and carries LastError, or the call throws. Both end in an error box with the
                // Hand icon.
                var db = GalreTo.Runtime.Database.Management.Database.Get("sqlite", connectionString);

                if (!db.Exists)
                {
                    MessageBox.Show(owner, GalreToRuntimeException.GetInterestingExceptionMessage(db.LastError), Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // Returning here keeps the success box from appearing after the error box.
                    return;
                }

                MessageBox.Show(Success, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exp)
            {
                MessageBox.Show(owner, GalreToRuntimeException.GetInterestingExceptionMessage(exp), Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Builds a minimal connection string from a namespace. For example, if EscapeDatabaseName
        /// returns "MyApp", the result is "Data Source=MyApp;FailIfMissing=true". Note that this
        /// string sets FailIfMissing to true, while the FailIfMissing property declares false as
        /// its default.
        /// </summary>
        public static string GetDefaultConnectionString(string defaultNamespace)
        {
            var name = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
            return "Data Source=" + name + ";FailIfMissing=true";
        }

        /// <summary>
        /// Edited in the grid through the nested FilePathEditor. The declared default is null, and
        /// SetDefaultNamespace treats null and empty alike.
        /// </summary>
        [ConnectionStringValue("Data Source", "Uri")]
        [DefaultValue(null)]
        [Category("Configuration")]
        [DisplayName("Data Source")]
        [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
        [Description("The SQLite database file path.")]
        [DesignLevel(DesignLevel.Normal)]
        public virtual string DataSource
        {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// RefreshProperties.All, used on this and every later property, makes the grid query all
        /// properties again after a change, so dependent displays stay current.
        /// </summary>
        [DefaultValue("sqlite_default_schema")]
        [ConnectionStringValue("baseschemaname")]
        [Description("Defines the placeholder base schema name used for .NET Framework compatibility purposes.")]
        [Category("Connection")]
        [DisplayName("Base Schema Name")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string BaseSchemaName
        {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// PasswordPropertyText only masks the value in the grid. The value is still stored under
        /// the "password" key like any other property.
        /// </summary>
        [DefaultValue("")]
        [ConnectionStringValue("password")]
        [Description("Defines the database encryption password.")]
        [Category("Storage")]
        [DisplayName("Password")]
        [DesignLevel(DesignLevel.Advanced)]
        [PasswordPropertyText(true)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual string Password
        {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Defaults to true, the only boolean besides Enlist whose declared default is true.
        /// </summary>
        [DefaultValue(true)]
        [ConnectionStringValue("binaryguid")]
        [Description("Determines if Guid are stored in binary format. The default is True which saves space in the database.")]
        [Category("Storage")]
        [DisplayName("Binary Guid")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool BinaryGuid
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(true)]
        [ConnectionStringValue("enlist")]
        [Description("Determines whether or not the connection will automatically participate in the current distributed transaction (if one exists).")]
        [Category("Connection")]
        [DisplayName("Enlist")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool Enlist
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [ConnectionStringValue("foreign keys")]
        [Description("If enabled, use foreign key constraints.")]
        [Category("Connection")]
        [DisplayName("Foreign Keys")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(false)]
        public virtual bool ForeignKeys
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// This declared default of false differs from the "FailIfMissing=true" that
        /// GetDefaultConnectionString writes into a default string.
        /// </summary>
        [DefaultValue(false)]
        [ConnectionStringValue("failifmissing")]
        [Description("If set to true, will throw an exception if the database specified in the connection string does not exist. If false, the database will be created automatically.")]
        [Category("Connection")]
        [DisplayName("Fail If Missing")]
        [DesignLevel(DesignLevel.Normal)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool FailIfMissing
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(false)]
        [ConnectionStringValue("legacy format")]
        [Description("If enabled, uses the legacy 3.xx format for maximum compatibility, but results in larger database sizes.")]
        [Category("Storage")]
        [DisplayName("Legacy Format")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool LegacyFormat
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(false)]
        [ConnectionStringValue("pooling")]
        [Description("Determines whether or not to use connection pooling.")]
        [Category("Connection")]
        [DisplayName("Pooling")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool Pooling
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Maps to the "read only" key.
        /// </summary>
        [DefaultValue(false)]
        [ConnectionStringValue("read only")]
        [Description("When enabled, the database will be opened for read-only access and writing will be disabled.")]
        [Category("Storage")]
        [DisplayName("Read Only")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool ReadOnly
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(false)]
        [ConnectionStringValue("useutf16encoding")]
        [Description("Determines if the encoding for the connection is UTF8 or UTF16.")]
        [Category("Connection")]
        [DisplayName("Use UTF16 Encoding")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual bool UseUTF16Encoding
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The declared default is 3.
        /// </summary>
        [DefaultValue(3)]
        [ConnectionStringValue("version")]
        [Description("Gets/Sets the default version of the SQLite engine to instantiate. Currently the only valid value is 3.")]
        [Category("Connection")]
        [DisplayName("Version")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int Version
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The declared defaults of this property and the next two are 2000 for cache size, 1024
        /// for page size and 0 for max page count.
        /// </summary>
        [DefaultValue(2000)]
        [ConnectionStringValue("cache size")]
        [Description("Defines the cache size for the connection.")]
        [Category("Connection")]
        [DisplayName("Cache Size")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int CacheSize
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(1024)]
        [ConnectionStringValue("page size")]
        [Description("Defines the page size for the connection.")]
        [Category("Connection")]
        [DisplayName("Page Size")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int PageSize
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }


        [DefaultValue(0)]
        [ConnectionStringValue("max page count")]
        [Description("Defines  the maximum number of pages the database may hold.")]
        [Category("Storage")]
        [DisplayName("Max Page Count")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int MaxPageCount
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The defaults of this and the following enum-typed properties are the enum members named
        /// in their DefaultValue attributes.
        /// </summary>
        [DefaultValue(SQLiteSynchronizationMode.Normal)]
        [ConnectionStringValue("synchronous")]
        [Description("Defines the synchronization mode (file flushing).")]
        [Category("Storage")]
        [DisplayName("Synchronization Mode")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual SQLiteSynchronizationMode SynchronizationMode
        {
            get { return GetProperty<SQLiteSynchronizationMode>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(SQLiteDateFormats.Default)]
        [ConnectionStringValue("datetimeformat")]
        [Description("Defines the DateTime format for the connection.")]
        [Category("Connection")]
        [DisplayName("Date Time Format")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual SQLiteDateFormats DateTimeFormat
        {
            get { return GetProperty<SQLiteDateFormats>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(DateTimeKind.Unspecified)]
        [ConnectionStringValue("datetimekind")]
        [Description("Defines the DateTime kind for the connection.")]
        [Category("Connection")]
        [DisplayName("Date Time Kind")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual DateTimeKind DateTimeKind
        {
            get { return GetProperty<DateTimeKind>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// IsolationLevel is the System.Data enum, imported at the top of the file.
        /// </summary>
        [DefaultValue(IsolationLevel.Serializable)]
        [ConnectionStringValue("default isolationlevel")]
        [Description("Defines the default isolation level for transactions on the connection.")]
        [Category("Connection")]
        [DisplayName("Default Isolation Level")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual IsolationLevel DefaultIsolationLevel
        {
            get { return GetProperty<IsolationLevel>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Listed under the "Logging" category even though it maps to the general "flags" key.
        /// </summary>
        [DefaultValue(SQLiteConnectionFlags.Default)]
        [ConnectionStringValue("flags")]
        [Description("Defines extra behavioral flags.")]
        [Category("Logging")]
        [DisplayName("Flags")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual SQLiteConnectionFlags Flags
        {
            get { return GetProperty<SQLiteConnectionFlags>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(SQLiteJournalModeEnum.Default)]
        [ConnectionStringValue("journal mode")]
        [Description("Determines how SQLite handles the transaction journal file.")]
        [Category("Storage")]
        [DisplayName("Journal Mode")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual SQLiteJournalModeEnum JournalMode
        {
            get { return GetProperty<SQLiteJournalModeEnum>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The declared default is 30.
        /// </summary>
        [DefaultValue(30)]
        [ConnectionStringValue("default timeout")]
        [Description("Defines the default command timeout for newly-created commands. This is especially useful for commands used internally such as inside a SQLiteTransaction, where setting the timeout is not possible.")]
        [Category("Connection")]
        [DisplayName("Default Timeout")]
        [DesignLevel(DesignLevel.Advanced)]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int DefaultTimeout
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// A property-grid editor that lets the user pick a single existing file for a string
        /// property. Its members are virtual so a subclass can change the filter, the dialog setup
        /// or how values convert to and from a path.
        /// </summary>
        internal class FilePathEditor : UITypeEditor
        {
            /// <summary>
            /// Fetched anew on each EditValue call. Whether it is present decides whether the
            /// dialog is shown at all.
            /// </summary>
            private IWindowsFormsEditorService _editorService;

            /// <summary>
            /// Defaults: show all files and require the chosen file to exist. DefaultExt stays
            /// null, so CreateFileDialog adds no extension.
            /// </summary>
            public FilePathEditor()
            {
                Filter = "All Files (*.*)|*.*";
                CheckFileExists = true;
                ReturnsPortablePath = true;
            }

            public virtual bool ReturnsPortablePath { get; set; }

            public virtual string DefaultExt { get; set; }

            public virtual string Filter { get; set; }

            public virtual bool CheckFileExists { get; set; }

            /// <summary>
            /// Builds the dialog for a single selection and requires the selected path to exist.
            /// For example, a current value of "C:\data\app.db" is rooted, so InitialDirectory
            /// becomes "C:\data". A relative "app.db" leaves InitialDirectory unset.
            /// </summary>
            protected virtual OpenFileDialog CreateFileDialog(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                var dlg = new OpenFileDialog();

                dlg.Filter = this.Filter;
                dlg.Multiselect = false;
                dlg.CheckFileExists = this.CheckFileExists;
                dlg.AutoUpgradeEnabled = true;
                dlg.CheckPathExists = true;

                // An extension is only appended automatically when a default extension has been
                // configured.
                if (!string.IsNullOrEmpty(this.DefaultExt))
                {
                    dlg.DefaultExt = this.DefaultExt;
                    dlg.AddExtension = true;
                }

                // some smart pre-initialization
                var path = value != null ? value.ToString() : null;

                if (path != null && System.IO.Path.IsPathRooted(path))
                {
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(path);
                }

                return dlg;
            }

            /// <summary>
            /// Modal style makes the property grid show an ellipsis button that calls EditValue.
            /// </summary>
            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return UITypeEditorEditStyle.Modal;
            }

            /// <summary>
            /// Any value that is not a string becomes null, which then goes into the dialog's
            /// FileName.
            /// </summary>
            protected virtual string ConvertFrom(object value)
            {
                return value as string;
            }

            /// <summary>
            /// Returns the chosen path unchanged. Subclasses can override this to turn it into
            /// another type.
            /// </summary>
            protected virtual object ConvertTo(string path)
            {
                return path;
            }

            /// <summary>
            /// Falls back to base.EditValue in four cases: when no editor service is available,
            /// when CreateFileDialog returns null, when the dialog is not confirmed with OK, and
            /// after any exception. The base UITypeEditor returns the value unchanged, so the
            /// property keeps its old value in every one of these cases.
            /// </summary>
            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                try
                {
                    // If provider is null, the resulting exception is caught below and reported
                    // instead of being thrown into the grid.
                    _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                    if (_editorService == null)
                    {
                        return base.EditValue(context, provider, value);
                    }

                    // get a new open file dialog
                    var dlg = CreateFileDialog(context, provider, value);

                    if (dlg == null)
                    {
                        return base.EditValue(context, provider, value);
                    }

                    // get obvious value
                    var path = ConvertFrom(value);
                    dlg.FileName = path;

                    // display modal dialog
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // The dialog's full FileName is returned through ConvertTo without further
                        // processing.
                        return ConvertTo(dlg.FileName);
                    }
                }
                catch (Exception exp)
                {
                    // Errors go to the application's current exception handler. The method then
                    // still returns the original value through the final fallback.
                    ExceptionHandler.Current.Report(exp);
                }

                return base.EditValue(context, provider, value);
            }
        }
    }
}
