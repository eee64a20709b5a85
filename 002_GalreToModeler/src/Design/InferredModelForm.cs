/*
 * Shows a read-only view of a project's inferred model, together with any errors the project
 * reports. The public ShowModel overloads find an owner window, offer to save a modified package,
 * and pass the package file path to RemoteObject. When it runs in the default application domain,
 * RemoteObject creates a fresh domain and hooks the assembly resolver there. It then reloads the
 * project through ProgressForm on a worker thread, shows InferredModelForm over the result, and
 * unloads the domain afterwards. Holding Shift skips the reload and shows the in-memory project
 * directly. Selecting an error selects its node, and double-clicking one shows the surrounding
 * file text.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

#endregion

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Hosts an InferredModelControl filling row 0 of the table layout, an error list when the
    /// project has errors, and a Close button; window layout is restored from LayoutOptions on
    /// construction and saved back on closing.
    /// </summary>
    public class InferredModelForm : Form
    {
        /// <summary>
        /// Payload stored in each error list item's Tag; Info may carry no line information, in
        /// which case only Message is usable.
        /// </summary>
        private class ErrorInfo
        {
            public string Message;
            public INodeInfo Info;
        }

        /// <summary>
        /// Modal dialog that loads the project at ProjectPath on a background thread while showing
        /// its progress; on success DialogResult is OK and Project is set, on failure the error is
        /// shown and DialogResult is Abort, and on Cancel Project stays null.
        /// </summary>
        private class ProgressForm : Form
        {
            private readonly ProgressBar _progress;
            private readonly Label _message;
            private readonly Button _cancel;
            /// <summary>
            /// Created once the window handle exists and reset to null by CloseThread.
            /// </summary>
            private Thread _thread;

            public ProgressForm(string projectPath)
            {
                this.ProjectPath = projectPath;

                this.ClientSize = new Size(400, 120);
                this._progress = new ProgressBar();
                this._progress.Location = new Point(8, 8);
                this._progress.Size = new Size(this.ClientSize.Width - 10, 23);
                this._progress.TabIndex = 0;
                this._message = new Label();
                this._message.Location = new Point(8, 40);
                this._message.Size = this._progress.Size;
                this._message.TabIndex = 1;
                this._cancel = new Button();
                this._cancel.DialogResult = DialogResult.Cancel;
                this._cancel.Location = new Point(167, 88);
                this._cancel.Size = new Size(75, 23);
                this._cancel.TabIndex = 2;
                this._cancel.Text = "&Cancel";
                this._cancel.Click += this.OnCancelClick;

                this.CancelButton = this._cancel;
                this.ControlBox = false;
                this.Controls.Add(this._cancel);
                this.Controls.Add(this._message);
                this.Controls.Add(this._progress);
                this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.StartPosition = FormStartPosition.CenterParent;
                this.Text = "Processing Model ...";
            }

            public sealed override string Text
            {
                get => base.Text;
                set => base.Text = value;
            }

            public string ProjectPath { get; private set; }

            public Project Project { get; private set; }

            /// <summary>
            /// The worker starts only after the handle exists, because its BeginInvoke calls need a
            /// handle to marshal work onto the UI thread.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);

                this._thread = new Thread(this.LoadProjectThread);
                this._thread.Start(new ThreadInfo {ProjectPath = this.ProjectPath});
            }

            /// <summary>
            /// Runs on the worker thread and touches controls only through BeginInvoke; load
            /// exceptions are caught and stored in the ThreadInfo instead of ending the thread.
            /// </summary>
            private void LoadProjectThread(object state)
            {
                ThreadInfo info = (ThreadInfo)state;

                Project project = new Project();

                try
                {
                    // Each Loading event posts its percentage and message to the UI thread; the
                    // percentage must fall within the progress bar's range, which is left at its
                    // defaults here. CrossAppDomainDelegate serves only as a parameterless void
                    // delegate type.
                    project.Loading +=
                        (sender, e) =>
                            this.BeginInvoke(new CrossAppDomainDelegate(
                                () =>
                                {
                                    this._progress.Value = e.Percentage;
                                    this._message.Text = e.Message;
                                }));

                    project.Load(info.ProjectPath, ProjectLoadOptions.DoNotPreserveErrors | ProjectLoadOptions.Annotations);

                    // Set only when Load returns without throwing, so a failed load leaves Project
                    // null.
                    this.Project = project;
                }
                catch (Exception ex)
                {
                    info.Exception = ex;
                }

                // Completion is posted to the UI thread: on error the form is hidden first, so
                // only the error message stays on screen, and the result is Abort; otherwise the
                // result is OK, and the dialog closes either way.
                this.BeginInvoke(new CrossAppDomainDelegate(
                    () =>
                    {
                        if (info.Exception != null)
                        {
                            this.Visible = false;
                            FormUtilities.ShowError(this, "Model is invalid: " + GalreToRuntimeException.GetAllMessages(info.Exception));
                            this.DialogResult = DialogResult.Abort;
                        }
                        else
                            this.DialogResult = DialogResult.OK;
                        this.Close();
                    }));
            }

            /// <summary>
            /// Base disposal runs first, then the worker thread is waited for or stopped.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                this.CloseThread();
            }

            /// <summary>
            /// Waits up to one second for the worker, then interrupts it and waits one more second,
            /// and aborts it if it is still alive, so this blocks for about two seconds at most
            /// before the abort.
            /// </summary>
            private void CloseThread()
            {
                if (this._thread != null && this._thread.IsAlive)
                {
                    if (!this._thread.Join(1000))
                    {
                        this._thread.Interrupt();
                        this._thread.Join(1000);
                    }

                    if (this._thread.IsAlive)
                        this._thread.Abort();
                }
                this._thread = null;
            }

            /// <summary>
            /// The button's DialogResult is Cancel, so after the thread is stopped
            /// RemoteObject.Show returns Cancel and no model form is opened.
            /// </summary>
            private void OnCancelClick(object sender, EventArgs e)
            {
                this.CloseThread();
                this.Close();
            }
        }

        /// <summary>
        /// Shared between the worker and its completion callback; Exception is filled only when
        /// loading throws.
        /// </summary>
        private class ThreadInfo
        {
            public string ProjectPath;
            public Exception Exception;
        }

        /// <summary>
        /// Derives from MarshalByRefObject so an instance created in another domain is reached
        /// through a proxy; only a window handle and a path string cross the boundary, and the
        /// project is reloaded from that path.
        /// </summary>
        private class RemoteObject : MarshalByRefObject
        {
            public static DialogResult ShowModel(IntPtr owner, string projectPath)
            {
                AppDomain domain = null;

                RemoteObject obj;
                // Only the default domain spawns a new domain, named by a GUID in "N" form (32 hex
                // digits, no hyphens); any other domain runs the dialogs in place and unloads
                // nothing.
                if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                {
                    domain = AppDomain.CreateDomain(Guid.NewGuid().ToString("N"));
                    obj = (RemoteObject)domain.CreateInstanceFromAndUnwrap(Assembly.GetExecutingAssembly().Location, typeof(RemoteObject).FullName);
                }
                else
                {
                    obj = new RemoteObject();
                }

                DialogResult result;
                try
                {
                    result = obj.Show(owner, projectPath);
                }
                finally
                {
                    // Unloads the created domain even when Show throws, releasing what was loaded
                    // into it for this view.
                    if (domain != null)
                        AppDomain.Unload(domain);
                }
                return result;
            }

            /// <summary>
            /// Hooks the resolver in the domain where it runs, shows the progress dialog, and opens
            /// the model form only when loading ended with OK; the owner arrives as a raw handle
            /// and is rewrapped as an IWin32Window.
            /// </summary>
            private DialogResult Show(IntPtr owner, string projectPath)
            {
                AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;

                ProgressForm progressForm = new ProgressForm(projectPath);
                Win32Window ownerWindow = new Win32Window(owner);
                DialogResult result = progressForm.ShowDialog(ownerWindow);

                if (result != DialogResult.OK)
                    return result;

                InferredModelForm form = new InferredModelForm(progressForm.Project);
                form.Text = "Inferred Model from '" + progressForm.Project.DefaultNamespace + "' - Read Only";

                return form.ShowDialog(ownerWindow);
            }
        }

        /// <summary>
        /// Wraps a raw window handle so it can act as a dialog owner.
        /// </summary>
        private class Win32Window : IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                this.Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }

        /// <summary>
        /// Resolution order: assemblies of a few known types, then any loaded assembly with the
        /// exact full name, then a GalreTo.* file beside the producers assembly. Returns null when
        /// none match.
        /// </summary>
        internal static Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Each check runs only while nothing has matched yet, so the first type whose assembly
            // matches wins.
            Assembly assembly = ResolveUsingType(args.Name, typeof(CodeFluentException));

            if (assembly == null)
                assembly = ResolveUsingType(args.Name, typeof(Project));
            if (assembly == null)
                assembly = ResolveUsingType(args.Name, typeof(GalreToContext));
            if (assembly == null)
                assembly = ResolveUsingType(args.Name, typeof(GalreToModelerException));
            if (assembly == null)
                assembly = ResolveUsingType(args.Name, typeof(GalreTo.Producers.CodeDom.BaseProducer));
            if (assembly == null)
                assembly = ResolveUsingType(args.Name, typeof(GalreTo.Runtime.Database.GalreToRuntimeDatabaseException));

            if (assembly == null)
                assembly = ResolveUsingType(args.Name, typeof(GalreTo.Model.Common.Templating.Template));

            if (assembly == null)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.FullName == args.Name)
                    {
                        assembly = a;
                        break;
                    }
                }
            }

            // File probing applies only to names starting with "GalreTo." and looks in the
            // directory that holds the producers assembly.
            if (assembly == null && args.Name.StartsWith("GalreTo."))
            {
                string name = args.Name;
                // Only the simple name is kept: "GalreTo.X, Culture=neutral" becomes
                // "GalreTo.X", looked up as GalreTo.X.dll.
                int index = name.IndexOf(',');
                if (index >= 0)
                    name = name.Substring(0, index).Trim();

                string file = Path.Combine(Path.GetDirectoryName(typeof(GalreTo.Producers.CodeDom.BaseProducer).Assembly.Location), name + ".dll");
                if (IOUtilities.FileExists(file))
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
            }

            return assembly;
        }

        /// <summary>
        /// Matches when the requested name equals the type's assembly full name, or equals the
        /// type's namespace exactly; for example a request for "GalreTo.Model" matches a type whose
        /// namespace is GalreTo.Model. A request with only a simple name never matches the
        /// full-name test.
        /// </summary>
        private static Assembly ResolveUsingType(string name, Type type)
        {
            if (type.Assembly.FullName == name)
                return type.Assembly;
            if (type.Namespace == name)
                return type.Assembly;
            return null;
        }

        private InferredModelControl _ctl;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private Button buttonOK;

        /// <summary>
        /// Throws on a null project; the model control is docked into cell (0,0) and spans both
        /// columns.
        /// </summary>
        public InferredModelForm(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            InitializeComponent();

            Icon = ImageLibrary.GalreToIcon;
            this._ctl = new InferredModelControl();
            this._ctl.Project = project;
            this._ctl.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Controls.Add(this._ctl, 0, 0);
            this.tableLayoutPanel.SetColumnSpan(this._ctl, 2);

            // Makes room for the error list: a row is added, row 0 shrinks from 100 to 70 percent,
            // a 30 percent row is inserted at index 1, and the Close button moves from row 1 to
            // row 2.
            if (project.Errors.Count > 0)
            {
                this.tableLayoutPanel.RowCount += 1;
                this.tableLayoutPanel.RowStyles[0].Height = 70;
                this.tableLayoutPanel.RowStyles.Insert(1, new RowStyle(SizeType.Percent, 30));
                this.tableLayoutPanel.SetRow(this.buttonOK, this.tableLayoutPanel.GetRow(this.buttonOK) + 1);

                ListView listview = new ListView();
                listview.DoubleClick += this.OnListviewDoubleClick;
                listview.SelectedIndexChanged += this.OnListviewSelectedIndexChanged;

                listview.Dock = DockStyle.Fill;
                listview.FullRowSelect = true;
                listview.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                listview.View = System.Windows.Forms.View.Details;
                listview.MultiSelect = false;

                listview.Columns.Add("Error");
                listview.Columns.Add("Concept");
                listview.Columns.Add("File");
                listview.Columns.Add("Line");
                listview.Columns.Add("Column");

                this.tableLayoutPanel.Controls.Add(listview, 0, 1);
                this.tableLayoutPanel.SetColumnSpan(listview, 2);

                // Each error gets a row; the Concept, File, Line and Column cells are filled only
                // when the error has line info, and a line or column of 0 or less is shown blank.
                foreach (Exception ex in project.Errors)
                {
                    string message = GalreToRuntimeException.GetInterestingExceptionMessage(ex);

                    ListViewItem item = listview.Items.Add(message);
                    item.ToolTipText = message;

                    INodeInfo info = CodeFluentException.GetNodeInfo(ex);

                    if (info.HasLineInfo())
                    {
                        // The node text stays empty when the error's Id resolves to no node.
                        Node node = project.GetNode(info.Id);
                        string nodeText;
                        if (node != null)
                        {
                            nodeText = node.NodeType + ": " + Node.GetNodeText(node);
                        }
                        else
                        {
                            nodeText = string.Empty;
                        }

                        item.SubItems.Add(nodeText);
                        item.SubItems.Add(!string.IsNullOrEmpty(info.FilePath) ? Path.GetFileName(info.FilePath) : string.Empty);
                        item.SubItems.Add(info.LineNumber > 0 ? info.LineNumber.ToString() : string.Empty);
                        item.SubItems.Add(info.LinePosition > 0 ? info.LinePosition.ToString() : string.Empty);
                    }

                    // The Tag is set for every error, including those without line info, so the
                    // selection handlers can read it.
                    item.Tag = new ErrorInfo { Message = message, Info = info };
                }

                // All columns are first fitted to their headers, then Error is set to 70 percent
                // of the form width; if Width were 733, Error would be 733*70/100 = 513 pixels.
                // Line and Column are then refitted to their headers.
                listview.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
                listview.Columns[0].Width = this.Width * 70 / 100;
                listview.AutoResizeColumn(3, ColumnHeaderAutoResizeStyle.HeaderSize);
                listview.AutoResizeColumn(4, ColumnHeaderAutoResizeStyle.HeaderSize);
            }

            // Runs after all controls exist so saved layout applies to the final form;
            // InferredModelForm_FormClosing saves it again.
            LayoutOptions.Current.LoadForm(this, null);
        }

        /// <summary>
        /// Selects the error's node in the model control; does nothing when there is no selection,
        /// no error info, or the Id resolves to no node.
        /// </summary>
        private void OnListviewSelectedIndexChanged(object sender, EventArgs e)
        {
            ListView listview = (ListView)sender;

            if (listview.SelectedItems.Count == 0)
                return;

            ErrorInfo info = (ErrorInfo)listview.SelectedItems[0].Tag;

            if (info == null || info.Info == null)
                return;

            Node node = this._ctl.Project.GetNode(info.Info.Id);
            if (node == null)
                return;

            this._ctl.Select(node);
        }

        /// <summary>
        /// Shows the error's file text in a FileError dialog, with the extract framed by "..."
        /// lines, when the error has line info, its file exists and extraction returns text;
        /// otherwise only the message is shown in a message box.
        /// </summary>
        private void OnListviewDoubleClick(object sender, EventArgs e)
        {
            ListView listview = (ListView)sender;

            if (listview.SelectedItems.Count == 0)
                return;

            ErrorInfo info = (ErrorInfo)listview.SelectedItems[0].Tag;

            if (string.IsNullOrEmpty(info.Message))
                return;

            if (info.Info.HasLineInfo() && info.Info.FilePath != null && IOUtilities.FileExists(info.Info.FilePath))
            {
                string text = ConvertUtilities.ExtractFileText(info.Info.FilePath, null, info.Info.LinePosition, info.Info.LineNumber, 20, info.Message);
                if (text != null)
                {
                    if (!text.EndsWith(Environment.NewLine))
                        text += Environment.NewLine;
                    text = "..." + Environment.NewLine + text + "...";

                    FileError f = new FileError();
                    f.Text = "Error in " + Path.GetFileName(info.Info.FilePath);
                    f.ErrorLabel.Text = info.Message;
                    f.ErrorTextBox.Text = text;
                    f.ErrorTextBox.Select(0, 0);
                    f.buttonClose.Focus();
                    f.ShowDialog(this);
                    return;
                }
            }

            MessageBox.Show(this, info.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Prompts only when the package is dirty and saves only on Yes. The message box is used
        /// when an owner is given or there is no uiService; the single call here passes a null
        /// uiService.
        /// </summary>
        private static void CheckSave(IWin32Window owner, IUIService uiService, Project project)
        {
            if (!project.Package.IsDirty)
                return;

            DialogResult result;

            if (owner != null || uiService == null)
                result = MessageBox.Show(owner, "Project has been modified. Do you want to save it first?", "View Inferred Model", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
            else
                result = uiService.ShowMessage("Project has been modified. Do you want to save it first?", "View Inferred Model", MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
                project.Package.Save(ProjectSaveOptions.All);
        }

        /// <summary>
        /// Uses the IUIService dialog owner window when the site provides one, otherwise shows with
        /// no owner.
        /// </summary>
        public static DialogResult ShowModel(IServiceProvider site, Project project)
        {
            IUIService uiService = null;

            if (site != null)
                uiService = site.GetService(typeof(IUIService)) as IUIService;

            if (uiService != null)
                return ShowModel(uiService.GetDialogOwnerWindow(), project);

            return ShowModel((IWin32Window)null, project);
        }

        /// <summary>
        /// With Shift held, the current in-memory project is shown in this domain without a save
        /// prompt or reload. Otherwise the project is reloaded from its package file in another
        /// domain, so only saved content appears there.
        /// </summary>
        public static DialogResult ShowModel(IWin32Window owner, Project project)
        {
            bool logException = (ModifierKeys & Keys.Shift) == Keys.Shift;

            if (logException)
            {
                InferredModelForm f = new InferredModelForm(project);
                f.Text = "In-memory Model from '" + project.DefaultNamespace + "'";
                return f.ShowDialog(owner);
            }

            CheckSave(owner, null, project);
            return RemoteObject.ShowModel(owner != null ? owner.Handle : IntPtr.Zero, project.Package.FilePath);
        }

        /// <summary>
        /// KeyPreview is enabled, so Escape reaches the form even when a child control has focus.
        /// </summary>
        private void InferredModelForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        private void InferredModelForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            LayoutOptions.Current.SaveForm(this, null);
        }

        /// <summary>
        /// Disposes designer components only on explicit disposal, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.Controls.Add(this.buttonOK, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(733, 530);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tableLayoutPanel.SetColumnSpan(this.buttonOK, 2);
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(329, 503);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 6;
            this.buttonOK.Text = "Close";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // InferredModelForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(733, 530);
            this.Controls.Add(this.tableLayoutPanel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InferredModelForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Inferred Model";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InferredModelForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InferredModelForm_KeyDown);
            this.tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
