/*
 * Holds the database browsing dialog and the property grid editors that open it or pick files.
 * DbExplorer loads one database's tables, and each table's columns, into a tree through the
 * runtime Database class, choosing the provider by a kind name and the typed connection string.
 * GetAvailableConnectionStrings gathers candidate strings from a project and its producers.
 * DbExplorerEditor opens the explorer only to browse, TableNamesEditor turns a comma separated
 * text into checked tables and back, and FileError is a plain message and excerpt window with
 * internal controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Browses a database: its tables and their columns, read through the runtime's database
    /// management classes for the chosen kind of database. With CheckTables the tables can be
    /// checked (the table names editor reads SelectedTableNames).
    /// </summary>
    public class DbExplorer : Form
    {
        /// <summary>
        /// Kind names passed as is to Database.Get; their order is the combo box order, and the
        /// first, sqlserver, is selected by default.
        /// </summary>
        private static readonly string[] DatabaseKinds = { "sqlserver", "oracle", "access", "oledb" };

        private ComboBox comboBoxKind;
        private TextBox textBoxConnectionString;
        private Button buttonConnect;
        private TreeView treeView;
        private Button buttonClose;

        public DbExplorer(string connectionString)
        {
            InitializeComponent();
            Text = "Database Explorer";
            comboBoxKind.Items.AddRange(DatabaseKinds);
            comboBoxKind.SelectedIndex = 0;
            textBoxConnectionString.Text = connectionString;
        }

        /// <summary>
        /// Collects the project's default connection string, then at most one string per enabled
        /// producer whose instance is a database producer or a SQL Server producer with a non-empty
        /// connection string. A null project gives an empty collection.
        /// </summary>
        public static DistinctDictionary<string> GetAvailableConnectionStrings(GalreTo.Model.Project project)
        {
            DistinctDictionary<string> cnx = new DistinctDictionary<string>();
            if (project == null)
            {
                return cnx;
            }

            // The project default always comes first, whatever its value.
            cnx.Add(project.DefaultConnectionString);
            foreach (GalreTo.Model.Producer producer in project.Producers)
            {
                // Each producer is initialized with the project before its Enabled flag is read;
                // if getting or initializing the instance throws, the producer is skipped
                // entirely.
                try
                {
                    GalreTo.Model.IProducer p = producer.Instance;
                    if (p != null)
                    {
                        p.Initialize(project, producer);
                    }
                }
                catch
                {
                    continue;
                }

                if (!producer.Enabled)
                {
                    continue;
                }

                try
                {
                    // The database producer is tried first; when it yields a string, continue
                    // skips the SQL Server check. Exceptions from either check are swallowed and
                    // the loop moves on.
                    GalreTo.Producers.Database.DatabaseProducer dp = producer.Instance as GalreTo.Producers.Database.DatabaseProducer;
                    if (dp != null && !String.IsNullOrEmpty(dp.ConnectionString))
                    {
                        cnx.Add(dp.ConnectionString);
                        continue;
                    }
                }
                catch
                {
                }

                try
                {
                    GalreTo.Producers.SqlServer.SqlServerProducer sp = producer.Instance as GalreTo.Producers.SqlServer.SqlServerProducer;
                    if (sp != null && !String.IsNullOrEmpty(sp.ConnectionString))
                    {
                        cnx.Add(sp.ConnectionString);
                        continue;
                    }
                }
                catch
                {
                }
            }

            return cnx;
        }

        /// <summary>
        /// Shows check boxes on the tables.
        /// </summary>
        public bool CheckTables
        {
            get { return treeView.CheckBoxes; }
            set { treeView.CheckBoxes = value; }
        }

        /// <summary>
        /// Tables checked (or to check once loaded).
        /// </summary>
        public ICollection<string> SelectedTableNames
        {
            get
            {
                // Before any connection the tree is empty, so the names given to the setter are
                // returned unchanged.
                if (treeView.Nodes.Count == 0)
                    return _initialSelection;

                // After a connection, only checked second-level nodes count, which are the tables
                // under the database root. If the connection failed, the single root is the error
                // node, which has no children, so the result is an empty list.
                return treeView.Nodes[0].Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => n.Text).ToList();
            }
            set
            {
                // Stored as a copy; a null value becomes an empty list, so the getter and Connect
                // never see null.
                _initialSelection = value == null ? new List<string>() : new List<string>(value);
            }
        }

        private List<string> _initialSelection = new List<string>();

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Connects on its own once the form is first shown, but only when a connection string
            // was passed in; otherwise the user types one and presses Connect.
            if (!string.IsNullOrEmpty(textBoxConnectionString.Text))
            {
                Connect();
            }
        }

        private void OnConnect(object sender, EventArgs e)
        {
            Connect();
        }

        /// <summary>
        /// Reads the database's tables and columns; a failure is shown in the tree.
        /// </summary>
        private void Connect()
        {
            // Clearing first means a second Connect replaces the tree instead of adding a second
            // root.
            treeView.Nodes.Clear();
            Cursor = Cursors.WaitCursor;
            try
            {
                // Uses the kind currently selected in the combo box and the text as typed, so the
                // user can retry with edited values.
                Database database = Database.Get((string)comboBoxKind.SelectedItem, textBoxConnectionString.Text);
                TreeNode root = treeView.Nodes.Add(database.ToString());
                foreach (Table table in database.Tables)
                {
                    TreeNode tableNode = root.Nodes.Add(table.FullName);
                    // Tables named in the initial selection start checked, matched ignoring case:
                    // "DBO.ORDERS" checks a table whose FullName is "dbo.Orders".
                    tableNode.Checked = _initialSelection.Contains(table.FullName, StringComparer.OrdinalIgnoreCase);
                    foreach (Column column in table.Columns)
                    {
                        tableNode.Nodes.Add(column.ToString());
                    }
                }
                root.Expand();
            }
            catch (Exception ex)
            {
                // On failure the tree holds just one node with the exception type name and
                // message.
                treeView.Nodes.Add(ex.GetType().Name + ": " + ex.Message);
            }
            finally
            {
                // The wait cursor is restored whether loading succeeded or failed.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Lays out the kind combo box, the connection text box and the Connect button on one row,
        /// with the tree filling the rest. The Close button returns OK and is also the cancel
        /// button, so Escape closes the dialog with OK as well.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxKind = new ComboBox();
            this.textBoxConnectionString = new TextBox();
            this.buttonConnect = new Button();
            this.treeView = new TreeView();
            this.buttonClose = new Button();
            this.SuspendLayout();

            this.comboBoxKind.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxKind.Location = new Point(12, 12);
            this.comboBoxKind.Size = new Size(100, 21);

            this.textBoxConnectionString.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxConnectionString.Location = new Point(118, 12);
            this.textBoxConnectionString.Size = new Size(373, 20);

            this.buttonConnect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonConnect.Location = new Point(497, 10);
            this.buttonConnect.Size = new Size(75, 23);
            this.buttonConnect.Text = "&Connect";
            this.buttonConnect.Click += OnConnect;

            this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.treeView.Location = new Point(12, 42);
            this.treeView.Size = new Size(560, 340);

            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Location = new Point(497, 392);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.Text = "Close";

            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(584, 427);
            this.Controls.Add(this.comboBoxKind);
            this.Controls.Add(this.textBoxConnectionString);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Names the property of the edited object that holds the connection string the database
    /// explorer opens with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DbExplorerEditorAttribute : Attribute
    {
        /// <summary>
        /// Null leaves GetConnectionString to fall back to a property named ConnectionString.
        /// </summary>
        public string ConnectionStringPropertyName { get; set; }
    }

    /// <summary>
    /// Opens the database explorer on the edited object's connection string.
    /// </summary>
    public class DbExplorerEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Reads a connection string from the object being edited. With no explicit name, the
        /// ConnectionStringPropertyName of a DbExplorerEditorAttribute on the edited property is
        /// used, else ConnectionString; an attribute naming "TargetConnection" reads that property
        /// of context.Instance. A missing context, instance or property, or a non-string value,
        /// gives null.
        /// </summary>
        internal static string GetConnectionString(ITypeDescriptorContext context, string propertyName)
        {
            if (context == null || context.Instance == null)
                return null;

            if (propertyName == null && context.PropertyDescriptor != null)
            {
                DbExplorerEditorAttribute attribute = (DbExplorerEditorAttribute)context.PropertyDescriptor.Attributes[typeof(DbExplorerEditorAttribute)];
                propertyName = attribute == null ? null : attribute.ConnectionStringPropertyName;
            }

            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(context.Instance)[propertyName ?? "ConnectionString"];
            return descriptor == null ? null : descriptor.GetValue(context.Instance) as string;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // The explorer is shown only for browsing: whatever happens in it, the edited value is
            // returned unchanged.
            using (DbExplorer explorer = new DbExplorer(GetConnectionString(context, null)))
            {
                if (service != null)
                {
                    service.ShowDialog(explorer);
                }
                else
                {
                    explorer.ShowDialog();
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Edits a comma separated list of table names by checking tables in the database explorer.
    /// </summary>
    public class TableNamesEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // The name is passed explicitly, so any DbExplorerEditorAttribute on the edited
            // property is ignored and ConnectionString is always read.
            using (DbExplorer explorer = new DbExplorer(DbExplorerEditor.GetConnectionString(context, "ConnectionString")))
            {
                explorer.CheckTables = true;
                string text = value as string;
                // Splits the text on commas, trimming and dropping empty parts: " Orders,
                // ,dbo.Customers" becomes Orders and dbo.Customers. A null or empty text gives
                // null, which the setter turns into an empty list.
                explorer.SelectedTableNames = string.IsNullOrEmpty(text) ? null : text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                DialogResult result = service != null ? service.ShowDialog(explorer) : explorer.ShowDialog();
                if (result != DialogResult.OK)
                    return value;

                ICollection<string> names = explorer.SelectedTableNames;
                // Joins without spaces, so if both tables above stay checked the result is
                // "Orders,dbo.Customers"; no checked table gives null rather than an empty text.
                return names.Count == 0 ? null : string.Join(",", names.ToArray());
            }
        }
    }

    /// <summary>
    /// Chooses an XMI model file.
    /// </summary>
    public class XmiFilePathEditor : FileNameEditor
    {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);
            // The first filter entry, XMI files, is the one the dialog starts with.
            openFileDialog.Filter = "XMI Files (*.xmi;*.xml)|*.xmi;*.xml|All Files (*.*)|*.*";
        }
    }

    /// <summary>
    /// Chooses an Entity Framework model file.
    /// </summary>
    public class EntityFrameworkFilePathEditor : FileNameEditor
    {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);
            openFileDialog.Filter = "Entity Data Model Files (*.edmx;*.csdl)|*.edmx;*.csdl|All Files (*.*)|*.*";
        }
    }

    /// <summary>
    /// Shows where a model file is wrong: the message, and an excerpt of the file around the
    /// error.
    /// </summary>
    public class FileError : Form
    {
        internal Label ErrorLabel;
        internal TextBox ErrorTextBox;
        internal Button buttonClose;

        public FileError()
        {
            this.ErrorLabel = new Label();
            this.ErrorTextBox = new TextBox();
            this.buttonClose = new Button();
            this.SuspendLayout();

            this.ErrorLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.ErrorLabel.Location = new Point(12, 9);
            this.ErrorLabel.Size = new Size(560, 40);

            this.ErrorTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // A monospace font keeps the columns of the file excerpt aligned.
            this.ErrorTextBox.Font = new Font(FontFamily.GenericMonospace, 9f);
            this.ErrorTextBox.Location = new Point(12, 52);
            this.ErrorTextBox.Multiline = true;
            this.ErrorTextBox.ReadOnly = true;
            this.ErrorTextBox.ScrollBars = ScrollBars.Both;
            this.ErrorTextBox.WordWrap = false;
            this.ErrorTextBox.Size = new Size(560, 300);

            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Location = new Point(497, 362);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.Text = "Close";

            // Close is both the accept and the cancel button, so Enter and Escape both dismiss the
            // window.
            this.AcceptButton = this.buttonClose;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(584, 397);
            this.Controls.Add(this.ErrorLabel);
            this.Controls.Add(this.ErrorTextBox);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
