namespace GalreTo.Model.Design
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using ActiproSoftware.SyntaxEditor;

    using GalreTo.Model.Code;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;
#if !WindowsCE
    using System.Xml;
#endif
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// SnippetMethodForm is a form that allows the user to edit the method's source code.
    /// </summary>
    public class SnippetMethodForm : Form, IEditorForm
    {
        private LanguageEditorControl editor;
        private Entity entity;
        private Method method;
        private MethodFormType formType;
        private string methodName;

        private EnumComboBox<LanguageCode> languageComboBox;

        // Required designer variable.
        private System.ComponentModel.IContainer components;
        public Button ButtonCancel;
        public Button ButtonOK;
        protected TableLayoutPanel LayoutPanel;
        private Panel methodNamePanel;
        private Label methodNameLabel;
        private ComboBox methodNameTextBox;
        private ITypeDescriptorContext context;
        private IServiceProvider provider;
        private object editedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnippetMethodForm"/> class.
        /// </summary>
        /// <param name="method">The method.</param>
        public SnippetMethodForm(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            if (method.IsSnippet == false)
            {
                throw new ArgumentException(null, "method");
            }
            this.Initialize(method.Entity, method, (MethodFormType)method.MethodType, method.Name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SnippetMethodForm"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="methodName">Name of the method.</param>
        public SnippetMethodForm(Entity entity, MethodFormType methodType, string methodName)
        {
            if (methodName == null)
            {
                throw new ArgumentNullException("methodName");
            }
            if (methodType == MethodFormType.Undefined || methodType == MethodFormType.RawCfql)
            {
                throw new ArgumentException(null, "methodType");
            }
            this.Initialize(entity, null, methodType, methodName);
        }

        private void Initialize(Entity entity, Method method, MethodFormType formType, string methodName)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            this.entity = entity;
            this.method = method;
            this.formType = formType;
            this.methodName = methodName;
            this.InitializeComponent();
            this.Icon = ImageLibrary.GalreToIcon;
            LayoutOptions.Current.LoadForm(this, null);
            languageComboBox = new EnumComboBox<LanguageCode>();
            languageComboBox.Size = methodNameTextBox.Size;
            languageComboBox.Location = methodNameTextBox.Location;
            languageComboBox.SelectedValueChanged += this.OnLanguageChanged;
            methodNamePanel.Controls.Add(languageComboBox);
            languageComboBox.SelectedValue = this.GetLanguageCode();
            methodNameTextBox.Visible = false;
            methodNameTextBox.TabStop = false;
            methodNameTextBox.Enabled = false;

            UpdateUI();

            this.UpdateEditor(this.GetLanguageCode());

            if (this.method != null && this.method.Bodies.Count > 0)
            {
                editor.Text = this.method.Bodies[0].Text;
            }

            editor.Focus();

            this.Text += DesignResources.Edit;
            switch (formType)
            {
                case MethodFormType.Snippet:
                    this.Text += DesignResources.Method;
                    break;
                case MethodFormType.BodySnippet:
                    this.Text += DesignResources.BodySnippet;
                    break;
                case MethodFormType.SetSnippet:
                    this.Text += DesignResources.SetAccessor;
                    break;
                case MethodFormType.SetBodySnippet:
                    this.Text += DesignResources.SetBodySnippet;
                    break;
            }
            this.Text += " - " + methodName + "()";
        }

        public static LanguageCode GetDefaultLanguageCode(Project project)
        {
            if (project != null)
            {
                foreach (Producer producer in project.Producers)
                {
                    XmlNode languageNode = producer.Element.SelectSingleNode("Language");
                    if (languageNode != null)
                    {
                        LanguageCode language = ConvertUtilities.ChangeType<LanguageCode>(languageNode.InnerText, LanguageCode.Unknown);
                        if ((language != LanguageCode.Unknown) && (language != LanguageCode.Undefined))
                        {
                            return language;
                        }
                    }
                }
            }
            return LanguageCode.CSharp;
        }

        private LanguageCode GetLanguageCode()
        {
            if (method == null || (method.Bodies.Count == 0))
            {
                return GetDefaultLanguageCode(entity.Project);
            }
            else if (Body.IsUnspecifiedLanguage(method.Bodies[0].Language))
            {
                return GetDefaultLanguageCode(entity.Project);
            }
            else
            {
                LanguageCode l = ConvertUtilities.ChangeType<LanguageCode>(method.Bodies[0].Language, LanguageCode.Unknown);
                if ((l != LanguageCode.Unknown) && (l != LanguageCode.Undefined))
                {
                    return l;
                }
                else
                {
                    return LanguageCode.CSharp;
                }
            }
        }

        private void UpdateEditor(LanguageCode language)
        {
            SyntaxLanguage l;
            switch (language)
            {
                case LanguageCode.VisualBasic:
                    l = new VisualBasicSyntaxLanguage();
                    break;
                case LanguageCode.CSharp:
                    l = new CSharpSyntaxLanguage();
                    break;
                default:
                    l = new CSharpSyntaxLanguage();
                    break;
            }

            string text = null;
            if (editor != null)
            {
                if (l.GetType() == editor.Language.GetType())
                {
                    return;
                }
                else
                {
                    text = editor.Text;
                    LayoutPanel.Controls.Remove(editor);
                }
            }

            editor = new LanguageEditorControl(true, l);
            editor.Dock = DockStyle.Fill;

            editor.TextChanged += this.OnLanguageEditorTextChanged;
            if (text != null)
            {
                editor.Text = text;
            }

            LayoutPanel.Controls.Add(editor, 0, 0);
            LayoutPanel.SetColumnSpan(editor, 3);
        }

        private void UpdateUI()
        {
        }

        private void OnLanguageEditorTextChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
            this.UpdateEditor(languageComboBox.SelectedValue);
        }

        #region IEditorForm Members

        /// <summary>
        /// Gets the type descriptor context that may be used to obtain additional information about the context.
        /// </summary>
        public ITypeDescriptorContext Context
        {
            get
            {
                return context;
            }
            set
            {
                context = value;
            }
        }

        /// <summary>
        /// Gets the service provider that may be used by the editor dialog box to obtain services other than object browsing.
        /// </summary>
        public IServiceProvider Provider
        {
            get
            {
                return provider;
            }
            set
            {
                provider = value;
            }
        }

        /// <summary>
        /// Gets the user-edited value to store.
        /// </summary>
        public virtual object Value
        {
            get
            {
                return editedValue;
            }
            set
            {
                editedValue = value;
            }
        }

        /// <summary>
        /// Initializes this form's control using the specified value.
        /// </summary>
        public virtual void Initialize()
        {

        }

        #endregion

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.HandleFormClosing(e);

                LayoutOptions.Current.SaveForm(this, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void HandleFormClosing(FormClosingEventArgs e)
        {
            if ((e.CloseReason == CloseReason.UserClosing) || (e.CloseReason == CloseReason.None))
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    Body body;

                    if (method == null)
                    {
                        method = new Method();
                        switch (formType)
                        {
                            case MethodFormType.BodySnippet:
                            case MethodFormType.SetBodySnippet:
                            case MethodFormType.Snippet:
                            case MethodFormType.SetSnippet:
                                method.MethodType = (MethodType)formType;
                                method.Name = methodName != null ? methodName : entity.GetReservedMethodName(method.MethodType);
                                break;
                        }

                        body = new Body();
                        if (languageComboBox.SelectedValue != LanguageCode.Undefined)
                        {
                            body.Language = languageComboBox.SelectedValue.ToString();
                        }
                        body.Text = editor.Text;
                        entity.Methods.Add(method);
                        method.Bodies.Add(body);
                    }
                    else
                    {
                        if (method.Bodies.Count == 0)
                        {
                            body = new Body();
                            method.Bodies.Add(body);
                        }
                        else
                        {
                            body = method.Bodies[0];
                        }

                        if (languageComboBox.SelectedValue != LanguageCode.Undefined)
                        {
                            body.Language = languageComboBox.SelectedValue.ToString();
                        }
                        body.Text = editor.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
#pragma warning disable 1591
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.methodNamePanel = new System.Windows.Forms.Panel();
            this.methodNameLabel = new System.Windows.Forms.Label();
            this.methodNameTextBox = new System.Windows.Forms.ComboBox();
            this.LayoutPanel.SuspendLayout();
            this.methodNamePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.ColumnCount = 3;
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.LayoutPanel.Controls.Add(this.ButtonCancel, 2, 1);
            this.LayoutPanel.Controls.Add(this.ButtonOK, 1, 1);
            this.LayoutPanel.Controls.Add(this.methodNamePanel, 0, 1);
            this.LayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel.Name = "LayoutPanel";
            this.LayoutPanel.RowCount = 2;
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.LayoutPanel.Size = new System.Drawing.Size(650, 457);
            this.LayoutPanel.TabIndex = 0;
            // 
            // ButtonOK
            // 
            this.ButtonOK.AccessibleName = "OK";
            this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ButtonOK.Location = new System.Drawing.Point(482, 422);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(75, 23);
            this.ButtonOK.TabIndex = 0;
            this.ButtonOK.Text = "&OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.AccessibleName = "Cancel";
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(566, 422);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 1;
            this.ButtonCancel.Text = "&Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // methodNamePanel
            // 
            this.methodNamePanel.Controls.Add(this.methodNameTextBox);
            this.methodNamePanel.Controls.Add(this.methodNameLabel);
            this.methodNamePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.methodNamePanel.Location = new System.Drawing.Point(0, 412);
            this.methodNamePanel.Margin = new System.Windows.Forms.Padding(0);
            this.methodNamePanel.Name = "methodNamePanel";
            this.methodNamePanel.Size = new System.Drawing.Size(474, 45);
            this.methodNamePanel.TabIndex = 2;
            // 
            // methodNameLabel
            // 
            this.methodNameLabel.AutoSize = true;
            this.methodNameLabel.Location = new System.Drawing.Point(3, 8);
            this.methodNameLabel.Name = "methodNameLabel";
            this.methodNameLabel.Size = new System.Drawing.Size(53, 15);
            this.methodNameLabel.TabIndex = 0;
            this.methodNameLabel.Text = "Language";
            // 
            // methodNameTextBox
            // 
            this.methodNameTextBox.FormattingEnabled = true;
            this.methodNameTextBox.Location = new System.Drawing.Point(62, 3);
            this.methodNameTextBox.Name = "methodNameTextBox";
            this.methodNameTextBox.Size = new System.Drawing.Size(402, 23);
            this.methodNameTextBox.TabIndex = 1;
            // 
            // SnippetMethodForm
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 457);
            this.Controls.Add(this.LayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SnippetMethodForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Snippet";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.LayoutPanel.ResumeLayout(false);
            this.methodNamePanel.ResumeLayout(false);
            this.methodNamePanel.PerformLayout();
            this.ResumeLayout(false);

        }
#pragma warning restore 1591
        #endregion
    }
}
