/*
 * Provides design-time UI pieces for the model: a modal dialog for choosing a type name,
 * file-dialog editors with preset filters, display comparers for methods and properties, and an
 * attribute describing a project-level property. TypeNameForm wraps a TypeNameControl and enables
 * its OK button only when the control holds a non-empty type name. A double-click in the control
 * acts like OK when that button is enabled. The dialog's layout is restored through
 * LayoutOptions.Current when it is built and saved again whenever it closes.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    public class TypeNameForm : Form
    {
        /// <summary>
        /// Created in the constructor and placed in cell (0,0), spanning both columns, so it fills
        /// the row above the OK/Cancel row.
        /// </summary>
        private readonly TypeNameControl control;
        private System.ComponentModel.IContainer components;
        private Button buttonCancel;
        private TableLayoutPanel tableLayoutPanel1;
        private Button buttonOk;

        public TypeNameForm(Project project, object target, TypeNameControlOptions options)
        {
            // Must run first, because it creates tableLayoutPanel1 and buttonOk, which the lines
            // below use.
            InitializeComponent();

            this.Icon = ImageLibrary.CodeFluentIcon;

            control = new TypeNameControl(project, target, options);
            control.AccessibleName = SytaRa.License.Handler.GetValue<String>(1144, System.Reflection.Assembly.GetExecutingAssembly());

            control.SelectOnSingleClick = true;
            // TypeChanged keeps buttonOk in step with the current name, and TypeDoubleClick gives
            // a shortcut for accepting it.
            control.TypeChanged += new EventHandler<EventArgs>(TypeNameForm_TypeChanged);
            control.TypeDoubleClick += new EventHandler<EventArgs>(control_TypeDoubleClick);
            control.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Controls.Add(this.control, 0, 0);
            this.tableLayoutPanel1.SetColumnSpan(this.control, 2);
            // Captures the designer size as the smallest size the user can resize to; it is taken
            // before LoadForm, so the limit is the designer size rather than any size LoadForm
            // applies.
            this.MinimumSize = this.Size;

            // Paired with SaveForm in TypeNameForm_FormClosing, so a stored layout is reapplied
            // each time the dialog opens.
            LayoutOptions.Current.LoadForm(this, null);
        }

        public bool IsEmpty
        {
            get
            {
                return control.IsEmpty;
            }
        }

        public String TypeName
        {
            get
            {
                return control.TypeName;
            }
            set
            {
                control.TypeName = value;
                // After the name is pushed into the control, SelectTypeName is called so the
                // control shows that name as the current choice.
                control.SelectTypeName();
            }
        }

        void control_TypeDoubleClick(object sender, EventArgs e)
        {
            // buttonOk is enabled only while the name is non-empty, so a double-click on nothing
            // usable does not close the dialog; otherwise this does the same as pressing OK.
            if (buttonOk.Enabled)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void TypeNameForm_TypeChanged(object sender, EventArgs e)
        {
            // A null or empty name disables OK; the button also starts disabled in
            // InitializeComponent until the first TypeChanged event.
            buttonOk.Enabled = !String.IsNullOrEmpty(control.TypeName);
        }

        private void TypeNameForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, whether by OK, Cancel or the window's close box, so the last
            // size and position are always stored.
            LayoutOptions.Current.SaveForm(this, null);
        }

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
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonOk = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "TypeNameForm.Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(355, 215);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 26);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.buttonOk, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(448, 248);
            this.tableLayoutPanel1.TabIndex = 9;
            // 
            // buttonOk
            // 
            this.buttonOk.AccessibleName = SytaRa.License.Handler.GetValue<String>(245, System.Reflection.Assembly.GetExecutingAssembly());
            this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Enabled = false;
            this.buttonOk.Location = new System.Drawing.Point(124, 215);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(90, 26);
            this.buttonOk.TabIndex = 8;
            this.buttonOk.Text = SytaRa.License.Handler.GetValue<String>(245, System.Reflection.Assembly.GetExecutingAssembly());
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // TypeNameForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(448, 248);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TypeNameForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose a Type Name";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TypeNameForm_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// The filter string alternates a description and its patterns, separated by '|', with multiple
    /// patterns separated by ';'. The last pair offers all files.
    /// </summary>
    public class VideoBinaryLargeObjectEditor : BinaryLargeObjectEditor
    {
        public VideoBinaryLargeObjectEditor()
        {
            this.Filter = "Video Files (*.avi;*.mpeg;*.mpg;*.m1v;*.mp2;*.mpa;*.mpe;*.asf;*.wm;*.wma;*.wmv;*.wmd)|*.avi;*.mpeg;*.mpg;*.m1v;*.mp2;*.mpa;*.mpe;*.asf;*.wm;*.wma;*.wmv;*.wmd|All Files (*.*)|*.*";
        }
    }

    public class VisualMethodComparer : System.Collections.Generic.IComparer<GalreTo.Model.Code.Method>
    {
        public VisualMethodComparer()
        {
        }

        /// <summary>
        /// Orders methods by Name alone. A null argument throws ArgumentNullException, and the same
        /// instance passed twice returns 0 without reading Name.
        /// </summary>
        public static int Compare(GalreTo.Model.Code.Method x, GalreTo.Model.Code.Method y)
        {
            if (x == null)
            {
                throw new System.ArgumentNullException(SytaRa.License.Handler.GetValue<String>(1690, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            if (y == null)
            {
                throw new System.ArgumentNullException(SytaRa.License.Handler.GetValue<String>(1178, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            if (x == y)
            {
                return 0;
            }

            return x.Name.CompareTo(y.Name);
        }

        int System.Collections.Generic.IComparer<GalreTo.Model.Code.Method>.Compare(GalreTo.Model.Code.Method x, GalreTo.Model.Code.Method y)
        {
            // The explicit interface method forwards to the static Compare, so the same logic
            // serves both as an IComparer instance and as a static call.
            return VisualMethodComparer.Compare(x, y);
        }
    }

    public class VisualPropertyComparer : System.Collections.Generic.IComparer<Property>
    {
        public VisualPropertyComparer()
        {
        }

        /// <summary>
        /// Sorts properties into three groups: keys first, then properties with no ProjectRelation,
        /// then properties with a ProjectRelation, ordered by Name within each group. For example,
        /// a key "Id", a plain "Title" and a relation "Author" sort as Id, Title, Author, even
        /// though "Author" comes first by name.
        /// </summary>
        public static int Compare(Property x, Property y)
        {
            if (x == null)
            {
                throw new System.ArgumentNullException(SytaRa.License.Handler.GetValue<String>(1690, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            if (y == null)
            {
                throw new System.ArgumentNullException(SytaRa.License.Handler.GetValue<String>(1178, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            if (x == y)
            {
                return 0;
            }

            if (x.IsKey)
            {
                if (y.IsKey)
                {
                    return x.Name.CompareTo(y.Name);
                }
                else
                {
                    return -1;
                }
            }
            else if (y.IsKey)
            {
                return 1;
            }
            else if (x.ProjectRelation != null)
            {
                if (y.ProjectRelation != null)
                {
                    return x.Name.CompareTo(y.Name);
                }
                else
                {
                    // A property with a relation goes after one without, which is the reverse of
                    // how keys are placed.
                    return 1;
                }
            }
            else if (y.ProjectRelation != null)
            {
                return -1;
            }

            return x.Name.CompareTo(y.Name);
        }

        int System.Collections.Generic.IComparer<Property>.Compare(Property x, Property y)
        {
            return VisualPropertyComparer.Compare(x, y);
        }
    }

    /// <summary>
    /// The constructor stores projectTypes and fills the name, display name and description with
    /// strings returned by SytaRa.License.Handler. The public setters let named arguments in an
    /// attribute usage override those defaults.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VisualStudioTargetProjectAttribute  : System.Attribute
    {
        private String projectTypes;
        private String propertyName;
        private String propertyDisplayName;
        private String propertyDescription;
        private bool propertyReadOnly;
        private object defaultValue;

        public VisualStudioTargetProjectAttribute(String projectTypes)
        {
            this.ProjectTypes = projectTypes;
            this.PropertyDescription = SytaRa.License.Handler.GetValue<String>(1319, System.Reflection.Assembly.GetExecutingAssembly());
            this.PropertyName = SytaRa.License.Handler.GetValue<String>(3217, System.Reflection.Assembly.GetExecutingAssembly());
            this.PropertyDisplayName = SytaRa.License.Handler.GetValue<String>(917, System.Reflection.Assembly.GetExecutingAssembly());
            // The described property is read-only unless the attribute usage sets
            // PropertyIsReadOnly to false.
            this.PropertyIsReadOnly = true;
        }

        public String ProjectTypes
        {
            get
            {
                return projectTypes;
            }
            set
            {
                projectTypes = value;
            }
        }

        public String PropertyName
        {
            get
            {
                return propertyName;
            }
            set
            {
                propertyName = value;
            }
        }

        public String PropertyDisplayName
        {
            get
            {
                return propertyDisplayName;
            }
            set
            {
                propertyDisplayName = value;
            }
        }

        public String PropertyDescription
        {
            get
            {
                return propertyDescription;
            }
            set
            {
                propertyDescription = value;
            }
        }

        public bool PropertyIsReadOnly
        {
            get
            {
                return propertyReadOnly;
            }
            set
            {
                propertyReadOnly = value;
            }
        }

        public object PropertyDefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                defaultValue = value;
            }
        }
    }

    public class WarningConnectionStringEditor : ConnectionStringEditor
    {
        public WarningConnectionStringEditor() : base()
        {
            // This is the only difference from the base ConnectionStringEditor: ShowWarning is
            // turned on.
            this.ShowWarning = true;
        }
    }

    public class XmlFilePathEditor : FilePathEditor
    {
        public XmlFilePathEditor()
            : base()
        {
            this.Filter = "Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
        }
    }
}
