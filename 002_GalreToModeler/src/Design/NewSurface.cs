/*
 * Shows a dialog that either creates a design surface with its own project part or edits the
 * selector lists of an existing surface. On opening, Construct sorts the surface's selectors into
 * pipe-separated text boxes: include and exclude namespaces, categories, include and exclude base
 * types, and a custom query list. While the dialog is open, the TextChanged and browse handlers
 * keep each include box disjoint from its exclude box through RemoveConcepts. When the dialog
 * closes with OK, HandleFormClosing rebuilds the whole selector collection from those boxes. It
 * needs _project to be set, either by the three-argument constructor or by IEditorForm.Initialize,
 * before the dialog is confirmed.
 */
namespace GalreTo.Modeler.Design
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using GalreTo.Model;
    using GalreTo.Model.Design;
    using GalreTo.Model.Packaging;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using System.Collections.Generic;
    using GalreTo.Modeler.Utilities;
    using System.IO;

    /// <summary>
    /// Modal form that is also usable as an IEditorForm, where the host fills Value and then calls
    /// Initialize.
    /// </summary>
    public class NewSurface : Form, IEditorForm
    {
        /// <summary>
        /// Project that owns the surface; it is null when the parameterless constructor is used and
        /// Initialize has not run, and then the browse buttons do nothing and closing with OK
        /// throws.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Name text as it was before the latest edit, kept so that TextBoxNameTextChanged can tell
        /// whether the part name still follows the default.
        /// </summary>
        private String _oldText;
        /// <summary>
        /// Namespace used only to prefill the name and the namespaces box for a new surface.
        /// </summary>
        private Namespace _namespaceSurface;

        private IContainer components;
        private Label labelName;
        private TextBox textBoxName;
        private Button buttonOK;
        private Button buttonCancel;
        private Label labelSurface;
        private TextBox partName;
        private Label labelContent;
        private CheckBox checkBoxAll;
        private TextBox textBoxExcludeNamespaces;
        private Button buttonBrowseExcludeNamespaces;
        private Label labelExcludeNamespaces;
        private TextBox textBoxExcludeConcepts;
        private Button buttonBrowseExclude;
        private Label labelExcludeConcepts;
        private TextBox textBoxConcepts;
        private Button buttonBrowseConcepts;
        private Label labelConcepts;
        private TextBox textBoxQueries;
        private Button buttonBrowseQueries;
        private Label labelQueries;
        private TextBox textBoxCategories;
        private Button buttonBrowseCategories;
        private Label labelCategories;
        private TextBox textBoxNamespaces;
        private Button buttonBrowseNamespaces;
        private Label labelNamespaces;

        public NewSurface() 
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Any of the three arguments may be null; a non-null surface puts the form in edit mode,
        /// otherwise it creates a new surface.
        /// </summary>
        public NewSurface(Project project, Surface surface, Namespace namespaceSurface)
        {
            this.InitializeComponent();
            this.Icon = Model.Design.ImageLibrary.CodeFluentIcon;
            this.Construct(project, surface, namespaceSurface);
        }

        /// <summary>
        /// Copies the surface's state into the controls; it can run twice, once from the
        /// constructor and again from Initialize.
        /// </summary>
        private void Construct(Project project, Surface surface, Namespace namespaceSurface)
        {
            this.Surface = surface;
            _project = project;
            _namespaceSurface = namespaceSurface;
            // The name and part of an existing surface are fixed, so both boxes are editable only
            // when a new surface is being created.
            this.textBoxName.Enabled = surface == null;
            this.partName.Enabled = this.textBoxName.Enabled;

            if (surface != null)
            {
                this.Text = "Surface Selectors Editor";
                this.textBoxName.Text = surface.Name;

                if (surface.Part != null)
                {
                    this.partName.Text = surface.Part.RelativePath;
                }
               
                // The select-all state is shown by the checkbox, not as a list entry, and the loop
                // below skips select-all and select-nothing selectors for the same reason.
                this.checkBoxAll.Checked = surface.SelectsAll;

                // DistinctDictionary collapses repeated expressions, so two selectors with the
                // same namespace show up once in the box.
                DistinctDictionary<String> namespaces = new DistinctDictionary<String>();
                DistinctDictionary<String> categories = new DistinctDictionary<String>();
                DistinctDictionary<String> concepts = new DistinctDictionary<String>();
                DistinctDictionary<String> noconcepts = new DistinctDictionary<String>();
                DistinctDictionary<String> nonamespaces = new DistinctDictionary<String>();
                List<SurfaceSelector> customers = new List<SurfaceSelector>();
                String expression;

                // Each selector lands in exactly one bucket, checked in a fixed order: namespace,
                // then category path, then base type, and anything else counts as a custom query.
                foreach (SurfaceSelector selector in surface.Selectors)
                {
                    if (!selector.SelectsAll && !selector.SelectsNothing)
                    {
                        expression = selector.SelectsNamespace;

                        if (!String.IsNullOrEmpty(expression))
                        {
                            // Namespace and base-type selectors go to the include or exclude box
                            // depending on Include; category selectors are added whatever their
                            // Include value is.
                            if (selector.Include)
                            {
                                namespaces.Add(expression);
                            }
                            else 
                            {
                                nonamespaces.Add(expression);
                            }
                        }
                        else
                        {
                            expression = selector.SelectsCategoryPath;

                            if (!String.IsNullOrEmpty(expression))
                            {
                                categories.Add(expression);
                            }
                            else
                            {
                                expression = selector.SelectsBaseType;

                                if (!String.IsNullOrEmpty(expression))
                                {
                                    if (selector.Include)
                                    {
                                        concepts.Add(expression);
                                    }
                                    else 
                                    {
                                        noconcepts.Add(expression);
                                    }
                                }
                                else
                                {
                                    customers.Add(selector);
                                }
                            }
                        }
                    }
                }

                // Values are joined with '|', the same separator that HandleFormClosing splits on,
                // so the text can make the round trip.
                this.textBoxNamespaces.Text = ConvertUtilities.Concatenate(namespaces.ToArray(), '|'.ToString());
                this.textBoxCategories.Text = ConvertUtilities.Concatenate(categories.ToArray(), '|'.ToString());
                this.textBoxConcepts.Text = ConvertUtilities.Concatenate(concepts.ToArray(), '|'.ToString());
                this.textBoxExcludeConcepts.Text = ConvertUtilities.Concatenate(noconcepts.ToArray(), '|'.ToString());
                this.textBoxExcludeNamespaces.Text = ConvertUtilities.Concatenate(nonamespaces.ToArray(), '|'.ToString());

                // Selectors that match no known kind are written in the query syntax that
                // SurfaceQueries.Query.ParseList reads back on save.
                this.textBoxQueries.Text = SurfaceQueries.Query.ToString(customers);

                // When the surface reports that its selectors cannot be edited, every selector
                // control is disabled, but the lists are still shown.
                if (!surface.HasEditableSelectors)
                {
                    this.checkBoxAll.Enabled = false;
                    this.textBoxCategories.Enabled = false;
                    this.textBoxConcepts.Enabled = false;
                    this.textBoxExcludeConcepts.Enabled = false;
                    this.textBoxExcludeNamespaces.Enabled = false;
                    this.textBoxNamespaces.Enabled = false;
                    this.textBoxQueries.Enabled = false;
                    this.labelCategories.Enabled = false;
                    this.labelConcepts.Enabled = false;
                    this.labelExcludeConcepts.Enabled = false;
                    this.labelExcludeNamespaces.Enabled = false;
                    this.labelNamespaces.Enabled = false;
                    this.labelQueries.Enabled = false;
                    this.buttonBrowseCategories.Enabled = false;
                    this.buttonBrowseConcepts.Enabled = false;
                    this.buttonBrowseExclude.Enabled = false;
                    this.buttonBrowseExcludeNamespaces.Enabled = false;
                    this.buttonBrowseNamespaces.Enabled = false;
                    this.buttonBrowseQueries.Enabled = false;
                }
            }
            else if (namespaceSurface != null)
            {
                // New surface for a namespace: the name comes from the options and the
                // include-namespace box starts with that namespace's full name.
                this.textBoxName.Text = Options.Current.GetNamespaceSurfaceName(_namespaceSurface);
                this.textBoxNamespaces.Text = namespaceSurface.FullName;
            }
        }

        public Surface Surface
        {
            get;
            private set;
        }

        /// <summary>
        /// Context, Provider and Value are the IEditorForm members; of these, only Value is read in
        /// this class, by Initialize.
        /// </summary>
        public ITypeDescriptorContext Context
        {
            get;
            set;
        }

        public IServiceProvider Provider
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }

        /// <summary>
        /// Accepts only a Value that is an IChildNode whose Parent is a Surface; any other value
        /// throws NotSupportedException, so the editor cannot open on it.
        /// </summary>
        void IEditorForm.Initialize()
        {
            IChildNode node = this.Value as IChildNode;

            if (node != null)
            {
                Surface surface = node.Parent as Surface;

                if (surface != null)
                {
                    // The project is taken from the surface here, which gives HandleFormClosing
                    // the _project it requires.
                    this.Construct(surface.Project, surface, null);
                    return;
                }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// OK is enabled only when both the name and the part path are non-empty; whitespace-only
        /// text still counts as non-empty here.
        /// </summary>
        private void UpdateControls()
        {
            this.buttonOK.Enabled = !String.IsNullOrEmpty(this.textBoxName.Text) 
                && !String.IsNullOrEmpty(this.partName.Text)
                ;
        }

        /// <summary>
        /// Writes the dialog's contents back to the model; it sets e.Cancel and returns early when
        /// a new surface cannot be created, so the user can correct the input.
        /// </summary>
        private void HandleFormClosing(FormClosingEventArgs e)
        {
            if (_project == null)
            {
                throw new InvalidOperationException();
            }

            // Only the name is trimmed; the part path is used exactly as typed.
            String name = this.textBoxName.Text.Trim();

            if (this.Surface != null)
            {
                // All existing selectors, including custom and select-all ones, are discarded and
                // rebuilt from the text boxes below.
                this.Surface.Selectors.Clear();

                if (this.checkBoxAll.Checked)
                {
                    this.Surface.EnsureSelectAllSelector();
                }
            }
            else
            {
                // Duplicate check against the trimmed name, for example " Main " is checked as
                // "Main".
                if (_project.Surfaces[name] != null)
                {
                    MessageBox.Show(this, "Surface '" + name + "' already exists", "CodeFluent Entities");
                    e.Cancel = true;
                    return;
                }

                String path;

                // Path.Combine can throw on malformed input such as illegal path characters; the
                // catch turns any such failure into the "Part is invalid" message and keeps the
                // dialog open.
                try
                {
                    path = System.IO.Path.Combine(_project.Package.DirectoryPath, this.partName.Text);

                    // The form refuses to reuse an existing file, so a new surface always gets a
                    // fresh part.
                    if (File.Exists(path))
                    {
                        MessageBox.Show(this, "Part '" + path + "' already exists", "CodeFluent Entities");
                        e.Cancel = true;
                        return;
                    }
                }
                catch
                {
                    MessageBox.Show(this, "Part is invalid", "CodeFluent Entities");
                    e.Cancel = true;
                    return;
                }

                // The part is created, imported by the root model part (skipped if the import is a
                // duplicate or overlaps) and registered with the package before the surface that
                // points to it is added to the project.
                ProjectPart part = _project.Package.CreateSurfacePart(path);
                _project.Package.RootModelPart.AddImport(part, AddImportOptions.SkipIfDuplicate | AddImportOptions.SkipIfOverlap);
                _project.Package.Parts.Add(part);
                this.Surface = new Surface();
                this.Surface.Name = name;
                this.Surface.Part = part;
                _project.Surfaces.Add(this.Surface);

                if (this.checkBoxAll.Checked)
                {
                    this.Surface.EnsureSelectAllSelector();
                }
            }
           
            // Each box is split case-insensitively, so "Sales|sales" yields a single selector; an
            // empty box adds none.
            DistinctDictionary<String> nss = ConvertUtilities.SplitToDistinctDictionary(this.textBoxNamespaces.Text, StringComparer.OrdinalIgnoreCase, '|');

            foreach (String ns in nss)
            {
                SurfaceSelector namespaceSelector = new SurfaceSelector();
                // The name prefix encodes the selector kind, for example namespace Sales becomes
                // "_ns_Sales" and, when excluded, "_ns_x_Sales".
                namespaceSelector.Name = "_ns_" + ns;
                namespaceSelector.Expression = SurfaceSelector.GetNamespaceSelectorExpression(ns);
                this.Surface.Selectors.Add(namespaceSelector);
            }

            DistinctDictionary<String> cats = ConvertUtilities.SplitToDistinctDictionary(this.textBoxCategories.Text, StringComparer.OrdinalIgnoreCase, '|');

            foreach (String cat in cats)
            {
                SurfaceSelector categorySelector = new SurfaceSelector();
                categorySelector.Name = "_cat_" + cat;
                categorySelector.Expression = SurfaceSelector.GetCategoryPathSelectorExpression(cat);
                this.Surface.Selectors.Add(categorySelector);
            }

            DistinctDictionary<String> apis = ConvertUtilities.SplitToDistinctDictionary(this.textBoxConcepts.Text, StringComparer.OrdinalIgnoreCase, '|');

            foreach (String api in apis)
            {
                SurfaceSelector conceptSelector = new SurfaceSelector();
                conceptSelector.Name = "_bt_" + api;
                conceptSelector.Expression = SurfaceSelector.GetBaseTypeSelectorExpression(api);
                this.Surface.Selectors.Add(conceptSelector);
            }

            DistinctDictionary<String> noapis = ConvertUtilities.SplitToDistinctDictionary(this.textBoxExcludeConcepts.Text, StringComparer.OrdinalIgnoreCase, '|');

            foreach (String api in noapis)
            {
                SurfaceSelector conceptSelector = new SurfaceSelector();
                // Exclusions differ from the include loop above only in Include = false and the
                // "_x_" name infix.
                conceptSelector.Include = false;
                conceptSelector.Name = "_bt_x_" + api;
                conceptSelector.Expression = SurfaceSelector.GetBaseTypeSelectorExpression(api);
                this.Surface.Selectors.Add(conceptSelector);
            }

            DistinctDictionary<String> excludeNamespaces = ConvertUtilities.SplitToDistinctDictionary(this.textBoxExcludeNamespaces.Text, StringComparer.OrdinalIgnoreCase, '|');

            foreach (String excludeNamespace in excludeNamespaces)
            {
                SurfaceSelector namespaceSelector = new SurfaceSelector();
                namespaceSelector.Include = false;
                namespaceSelector.Name = "_ns_x_" + excludeNamespace;
                namespaceSelector.Expression = SurfaceSelector.GetNamespaceSelectorExpression(excludeNamespace);
                this.Surface.Selectors.Add(namespaceSelector);
            }

            // Custom queries are re-added from the parsed query text and keep their expressions
            // unchanged.
            foreach (SurfaceQueries.Query nameExpression in SurfaceQueries.Query.ParseList(this.textBoxQueries.Text))
            {
                SurfaceSelector customSelector = new SurfaceSelector();

                // A leading underscore is removed from the query name, so "_foo" becomes "foo"; a
                // name that is only "_" leaves nothing, and that query is skipped.
                if (nameExpression.Name.StartsWith("_"))
                {
                    if (nameExpression.Name.Length == 1)
                    {
                        continue;
                    }
                    customSelector.Name = nameExpression.Name.Substring(1);
                }
                else
                {
                    customSelector.Name = nameExpression.Name;
                }

                customSelector.Expression = nameExpression.Expression;
                this.Surface.Selectors.Add(customSelector);
            }

            // Raised once after all selector changes, so listeners see the rebuilt collection and
            // not each intermediate step.
            this.Surface.RaiseOnPropertyChanged("Selectors");
        }

        /// <summary>
        /// Applies changes only when the user or code closes the form with DialogResult OK; Cancel
        /// or closes from other reasons leave the model untouched.
        /// </summary>
        private void NewSurfaceFormClosing(Object sender, FormClosingEventArgs e)
        {
            if ((e.CloseReason == CloseReason.UserClosing) || (e.CloseReason == CloseReason.None))
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    try
                    {
                        this.HandleFormClosing(e);
                    }
                    catch (CodeFluentException ex)
                    {
                        FormUtilities.ShowError(this, GalreToRuntimeException.GetAllMessages(ex));
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The part name follows the surface name only while it still equals the default part name
        /// of the previous text; once the user edits the part name, typing in the name box no
        /// longer changes it.
        /// </summary>
        private void TextBoxNameTextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();

            if (Options.Current.GetStandardSurfacePartName(_oldText) == this.partName.Text)
            {
                this.partName.Text = Options.Current.GetStandardSurfacePartName(this.textBoxName.Text);
            }

            _oldText = this.textBoxName.Text;
        }

        private void RadioButtonSelectAllCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private void RadioButtonFilterCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        /// <summary>
        /// Any namespace typed into the include box is removed from the exclude box, compared
        /// case-insensitively.
        /// </summary>
        private void TextBoxNamespacesTextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();

            DistinctDictionary<String> namespaces = ConvertUtilities.SplitToDistinctDictionary(this.textBoxNamespaces.Text, StringComparer.OrdinalIgnoreCase, '|');
            // Setting the other box's Text raises that box's own handler, which filters this box
            // in return; since the two lists are already disjoint, no value is removed a second
            // time.
            this.textBoxExcludeNamespaces.Text = RemoveConcepts(this.textBoxExcludeNamespaces.Text, namespaces);
        }

        /// <summary>
        /// Mirror of TextBoxNamespacesTextChanged: an excluded namespace is removed from the
        /// include list.
        /// </summary>
        private void textBoxExcludeNamespaces_TextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();

            DistinctDictionary<String> namespaces = ConvertUtilities.SplitToDistinctDictionary(this.textBoxExcludeNamespaces.Text, StringComparer.OrdinalIgnoreCase, '|');
            this.textBoxNamespaces.Text = RemoveConcepts(this.textBoxNamespaces.Text, namespaces);
        }

        private void TextBoxCategoriesTextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private void TextBoxQueriesTextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        /// <summary>
        /// The dialog is opened with false for exclusion and the current text as the starting
        /// selection; Cancel leaves both boxes as they were.
        /// </summary>
        private void buttonBrowseExcludeNamespaces_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }
            
            SurfaceNamespaces selection = new SurfaceNamespaces(_project, false, this.textBoxExcludeNamespaces.Text);

            if (selection.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            this.textBoxExcludeNamespaces.Text = ConvertUtilities.Concatenate(selection.SelectedNamespaces, '|'.ToString());
            // Namespaces just chosen for exclusion are removed from the include list as well.
            this.textBoxNamespaces.Text = RemoveConcepts(this.textBoxNamespaces.Text, selection.SelectedNamespaces);
        }

        private void ButtonBrowseNamespacesClick(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }
            
            SurfaceNamespaces selection = new SurfaceNamespaces(_project, true, this.textBoxNamespaces.Text);
  
            if (selection.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            this.textBoxNamespaces.Text = ConvertUtilities.Concatenate(selection.SelectedNamespaces, '|'.ToString());
            this.textBoxExcludeNamespaces.Text = RemoveConcepts(this.textBoxExcludeNamespaces.Text, selection.SelectedNamespaces);
        }

        /// <summary>
        /// Returns s with every entry from remove deleted, case-insensitively; for example "A|B|c"
        /// minus ["b"] gives A and c joined by '|'. An empty s or a null remove returns s
        /// unchanged, and null or empty entries in remove are ignored.
        /// </summary>
        private static String RemoveConcepts(String s, IEnumerable<String> remove)
        {
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }

            if (remove == null)
            {
                return s;
            }

            // Splitting also removes duplicates, so the returned text can be shorter than the
            // input even when nothing is removed.
            DistinctDictionary<String> concepts = ConvertUtilities.SplitToDistinctDictionary(s, StringComparer.OrdinalIgnoreCase, '|');

            foreach (String removeConcept in remove)
            {
                if (!String.IsNullOrEmpty(removeConcept))
                {
                    concepts.Remove(removeConcept);
                }
            }

            return ConvertUtilities.Concatenate(concepts, '|'.ToString());
        }

        /// <summary>
        /// Same pattern as the namespace browse: true means inclusion, and the chosen concepts are
        /// removed from the exclude box.
        /// </summary>
        private void ButtonBrowseConceptsClick(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            SurfaceConcepts selection = new SurfaceConcepts(_project, true, this.textBoxConcepts.Text);

            if (selection.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            this.textBoxConcepts.Text = ConvertUtilities.Concatenate(selection.SelectedConcepts, '|'.ToString());
            this.textBoxExcludeConcepts.Text = RemoveConcepts(this.textBoxExcludeConcepts.Text, selection.SelectedConcepts);
        }

        /// <summary>
        /// The exclusion browse replaces the exclude box and removes the chosen concepts from the
        /// include box.
        /// </summary>
        private void buttonBrowseExclude_Click(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            SurfaceConcepts selection = new SurfaceConcepts(_project, false, this.textBoxExcludeConcepts.Text);

            if (selection.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            this.textBoxExcludeConcepts.Text = ConvertUtilities.Concatenate(selection.SelectedConcepts, '|'.ToString());
            this.textBoxConcepts.Text = RemoveConcepts(this.textBoxConcepts.Text, selection.SelectedConcepts);
        }

        /// <summary>
        /// Categories have no exclude counterpart, so only this one box is updated.
        /// </summary>
        private void ButtonBrowseCategoriesClick(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            SurfaceCategories selection = new SurfaceCategories(_project, this.textBoxCategories.Text);

            if (selection.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            this.textBoxCategories.Text = ConvertUtilities.Concatenate(selection.SelectedCategories, '|'.ToString());
        }

        /// <summary>
        /// The query dialog's result is written back in the same text form that HandleFormClosing
        /// parses with ParseList.
        /// </summary>
        private void ButtonBrowseQueriesClick(object sender, EventArgs e)
        {
            if (_project == null)
            {
                return;
            }

            SurfaceQueries selection = new SurfaceQueries(_project, this.textBoxQueries.Text);

            if (selection.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            this.textBoxQueries.Text = SurfaceQueries.Query.ToString(selection.Queries);
        }

        private void PartNameTextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        /// <summary>
        /// Keeps the base-type include and exclude boxes disjoint, in the same way as the namespace
        /// pair.
        /// </summary>
        private void TextBoxConceptsTextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();

            DistinctDictionary<String> concepts = ConvertUtilities.SplitToDistinctDictionary(this.textBoxConcepts.Text, StringComparer.OrdinalIgnoreCase, '|');
            this.textBoxExcludeConcepts.Text = RemoveConcepts(this.textBoxExcludeConcepts.Text, concepts);
        }

        private void textBoxExcludeConcepts_TextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();

            DistinctDictionary<String> concepts = ConvertUtilities.SplitToDistinctDictionary(this.textBoxExcludeConcepts.Text, StringComparer.OrdinalIgnoreCase, '|');
            this.textBoxConcepts.Text = RemoveConcepts(this.textBoxConcepts.Text, concepts);
        }

        /// <summary>
        /// Releases the designer's component container before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: buttonOK starts disabled and returns DialogResult.OK, and it is also
        /// the AcceptButton, so Enter can confirm the dialog only after UpdateControls has enabled
        /// it.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.labelSurface = new Label();
            this.partName = new TextBox();
            this.labelContent = new Label();
            this.checkBoxAll = new CheckBox();
            this.textBoxExcludeNamespaces = new TextBox();
            this.buttonBrowseExcludeNamespaces = new Button();
            this.labelExcludeNamespaces = new Label();
            this.textBoxExcludeConcepts = new TextBox();
            this.buttonBrowseExclude = new Button();
            this.labelExcludeConcepts = new Label();
            this.textBoxConcepts = new TextBox();
            this.buttonBrowseConcepts = new Button();
            this.labelConcepts = new Label();
            this.textBoxQueries = new TextBox();
            this.buttonBrowseQueries = new Button();
            this.labelQueries = new Label();
            this.textBoxCategories = new TextBox();
            this.buttonBrowseCategories = new Button();
            this.labelCategories = new Label();
            this.textBoxNamespaces = new TextBox();
            this.buttonBrowseNamespaces = new Button();
            this.labelNamespaces = new Label();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(12, 9);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(76, 13);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "&Surface name:";
            // 
            // textBoxName
            // 
            this.textBoxName.AccessibleName = "Name";
            this.textBoxName.Location = new System.Drawing.Point(15, 25);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(196, 20);
            this.textBoxName.TabIndex = 1;
            this.textBoxName.TextChanged += new EventHandler(this.TextBoxNameTextChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(28, 452);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 24;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(120, 452);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 25;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelSurface
            // 
            this.labelSurface.AutoSize = true;
            this.labelSurface.Location = new System.Drawing.Point(12, 57);
            this.labelSurface.Name = "labelSurface";
            this.labelSurface.Size = new System.Drawing.Size(120, 13);
            this.labelSurface.TabIndex = 2;
            this.labelSurface.Text = "&Part to save surface on:";
            // 
            // partName
            // 
            this.partName.AccessibleName = "Name";
            this.partName.Location = new System.Drawing.Point(15, 73);
            this.partName.Name = "partName";
            this.partName.Size = new System.Drawing.Size(196, 20);
            this.partName.TabIndex = 3;
            this.partName.TextChanged += new EventHandler(this.PartNameTextChanged);
            // 
            // labelContent
            // 
            this.labelContent.AutoSize = true;
            this.labelContent.Location = new System.Drawing.Point(12, 106);
            this.labelContent.Name = "labelContent";
            this.labelContent.Size = new System.Drawing.Size(86, 13);
            this.labelContent.TabIndex = 4;
            this.labelContent.Text = "Surface &content:";
            // 
            // checkBoxAll
            // 
            this.checkBoxAll.AutoSize = true;
            this.checkBoxAll.Location = new System.Drawing.Point(15, 126);
            this.checkBoxAll.Name = "checkBoxAll";
            this.checkBoxAll.Size = new System.Drawing.Size(152, 17);
            this.checkBoxAll.TabIndex = 5;
            this.checkBoxAll.Text = "Include &all model concepts";
            this.checkBoxAll.UseVisualStyleBackColor = true;
            // 
            // textBoxExcludeNamespaces
            // 
            this.textBoxExcludeNamespaces.AccessibleName = "Categories";
            this.textBoxExcludeNamespaces.Location = new System.Drawing.Point(15, 215);
            this.textBoxExcludeNamespaces.Name = "textBoxExcludeNamespaces";
            this.textBoxExcludeNamespaces.Size = new System.Drawing.Size(165, 20);
            this.textBoxExcludeNamespaces.TabIndex = 10;
            this.textBoxExcludeNamespaces.TextChanged += new EventHandler(this.textBoxExcludeNamespaces_TextChanged);
            // 
            // buttonBrowseExcludeNamespaces
            // 
            this.buttonBrowseExcludeNamespaces.AccessibleName = "Browse Categories";
            this.buttonBrowseExcludeNamespaces.Location = new System.Drawing.Point(186, 213);
            this.buttonBrowseExcludeNamespaces.Name = "buttonBrowseExcludeNamespaces";
            this.buttonBrowseExcludeNamespaces.Size = new System.Drawing.Size(25, 23);
            this.buttonBrowseExcludeNamespaces.TabIndex = 11;
            this.buttonBrowseExcludeNamespaces.Text = "...";
            this.buttonBrowseExcludeNamespaces.UseVisualStyleBackColor = true;
            this.buttonBrowseExcludeNamespaces.Click += new EventHandler(this.buttonBrowseExcludeNamespaces_Click);
            // 
            // labelExcludeNamespaces
            // 
            this.labelExcludeNamespaces.AutoSize = true;
            this.labelExcludeNamespaces.Location = new System.Drawing.Point(12, 199);
            this.labelExcludeNamespaces.Name = "labelExcludeNamespaces";
            this.labelExcludeNamespaces.Size = new System.Drawing.Size(158, 13);
            this.labelExcludeNamespaces.TabIndex = 9;
            this.labelExcludeNamespaces.Text = "E&xclude concepts namespaces:";
            // 
            // textBoxExcludeConcepts
            // 
            this.textBoxExcludeConcepts.AccessibleName = "Categories";
            this.textBoxExcludeConcepts.Location = new System.Drawing.Point(15, 314);
            this.textBoxExcludeConcepts.Name = "textBoxExcludeConcepts";
            this.textBoxExcludeConcepts.Size = new System.Drawing.Size(165, 20);
            this.textBoxExcludeConcepts.TabIndex = 16;
            this.textBoxExcludeConcepts.TextChanged += new EventHandler(this.textBoxExcludeConcepts_TextChanged);
            // 
            // buttonBrowseExclude
            // 
            this.buttonBrowseExclude.AccessibleName = "Browse Categories";
            this.buttonBrowseExclude.Location = new System.Drawing.Point(186, 312);
            this.buttonBrowseExclude.Name = "buttonBrowseExclude";
            this.buttonBrowseExclude.Size = new System.Drawing.Size(25, 23);
            this.buttonBrowseExclude.TabIndex = 17;
            this.buttonBrowseExclude.Text = "...";
            this.buttonBrowseExclude.UseVisualStyleBackColor = true;
            this.buttonBrowseExclude.Click += new EventHandler(this.buttonBrowseExclude_Click);
            // 
            // labelExcludeConcepts
            // 
            this.labelExcludeConcepts.AutoSize = true;
            this.labelExcludeConcepts.Location = new System.Drawing.Point(12, 298);
            this.labelExcludeConcepts.Name = "labelExcludeConcepts";
            this.labelExcludeConcepts.Size = new System.Drawing.Size(95, 13);
            this.labelExcludeConcepts.TabIndex = 15;
            this.labelExcludeConcepts.Text = "E&xclude concepts:";
            // 
            // textBoxConcepts
            // 
            this.textBoxConcepts.AccessibleName = "Categories";
            this.textBoxConcepts.Location = new System.Drawing.Point(15, 264);
            this.textBoxConcepts.Name = "textBoxConcepts";
            this.textBoxConcepts.Size = new System.Drawing.Size(165, 20);
            this.textBoxConcepts.TabIndex = 13;
            this.textBoxConcepts.TextChanged += new EventHandler(this.TextBoxConceptsTextChanged);
            // 
            // buttonBrowseConcepts
            // 
            this.buttonBrowseConcepts.AccessibleName = "Browse Categories";
            this.buttonBrowseConcepts.Location = new System.Drawing.Point(186, 262);
            this.buttonBrowseConcepts.Name = "buttonBrowseConcepts";
            this.buttonBrowseConcepts.Size = new System.Drawing.Size(25, 23);
            this.buttonBrowseConcepts.TabIndex = 14;
            this.buttonBrowseConcepts.Text = "...";
            this.buttonBrowseConcepts.UseVisualStyleBackColor = true;
            this.buttonBrowseConcepts.Click += new EventHandler(this.ButtonBrowseConceptsClick);
            // 
            // labelConcepts
            // 
            this.labelConcepts.AutoSize = true;
            this.labelConcepts.Location = new System.Drawing.Point(12, 248);
            this.labelConcepts.Name = "labelConcepts";
            this.labelConcepts.Size = new System.Drawing.Size(92, 13);
            this.labelConcepts.TabIndex = 12;
            this.labelConcepts.Text = "In&clude concepts:";
            // 
            // textBoxQueries
            // 
            this.textBoxQueries.AccessibleName = "Queries";
            this.textBoxQueries.Location = new System.Drawing.Point(15, 413);
            this.textBoxQueries.Name = "textBoxQueries";
            this.textBoxQueries.Size = new System.Drawing.Size(165, 20);
            this.textBoxQueries.TabIndex = 22;
            this.textBoxQueries.TextChanged += new EventHandler(this.TextBoxQueriesTextChanged);
            // 
            // buttonBrowseQueries
            // 
            this.buttonBrowseQueries.AccessibleName = "Browse Queries";
            this.buttonBrowseQueries.Location = new System.Drawing.Point(186, 411);
            this.buttonBrowseQueries.Name = "buttonBrowseQueries";
            this.buttonBrowseQueries.Size = new System.Drawing.Size(25, 23);
            this.buttonBrowseQueries.TabIndex = 23;
            this.buttonBrowseQueries.Text = "...";
            this.buttonBrowseQueries.UseVisualStyleBackColor = true;
            this.buttonBrowseQueries.Click += new EventHandler(this.ButtonBrowseQueriesClick);
            // 
            // labelQueries
            // 
            this.labelQueries.AutoSize = true;
            this.labelQueries.Location = new System.Drawing.Point(12, 397);
            this.labelQueries.Name = "labelQueries";
            this.labelQueries.Size = new System.Drawing.Size(100, 13);
            this.labelQueries.TabIndex = 21;
            this.labelQueries.Text = "Custom M3 &queries:";
            // 
            // textBoxCategories
            // 
            this.textBoxCategories.AccessibleName = "Categories";
            this.textBoxCategories.Location = new System.Drawing.Point(15, 363);
            this.textBoxCategories.Name = "textBoxCategories";
            this.textBoxCategories.Size = new System.Drawing.Size(165, 20);
            this.textBoxCategories.TabIndex = 19;
            this.textBoxCategories.TextChanged += new EventHandler(this.TextBoxCategoriesTextChanged);
            // 
            // buttonBrowseCategories
            // 
            this.buttonBrowseCategories.AccessibleName = "Browse Categories";
            this.buttonBrowseCategories.Location = new System.Drawing.Point(186, 361);
            this.buttonBrowseCategories.Name = "buttonBrowseCategories";
            this.buttonBrowseCategories.Size = new System.Drawing.Size(25, 23);
            this.buttonBrowseCategories.TabIndex = 20;
            this.buttonBrowseCategories.Text = "...";
            this.buttonBrowseCategories.UseVisualStyleBackColor = true;
            this.buttonBrowseCategories.Click += new EventHandler(this.ButtonBrowseCategoriesClick);
            // 
            // labelCategories
            // 
            this.labelCategories.AutoSize = true;
            this.labelCategories.Location = new System.Drawing.Point(12, 347);
            this.labelCategories.Name = "labelCategories";
            this.labelCategories.Size = new System.Drawing.Size(139, 13);
            this.labelCategories.TabIndex = 18;
            this.labelCategories.Text = "Include concept ca&tegories:";
            // 
            // textBoxNamespaces
            // 
            this.textBoxNamespaces.AccessibleName = "Namespaces";
            this.textBoxNamespaces.Location = new System.Drawing.Point(15, 168);
            this.textBoxNamespaces.Name = "textBoxNamespaces";
            this.textBoxNamespaces.Size = new System.Drawing.Size(165, 20);
            this.textBoxNamespaces.TabIndex = 7;
            this.textBoxNamespaces.TextChanged += new EventHandler(this.TextBoxNamespacesTextChanged);
            // 
            // buttonBrowseNamespaces
            // 
            this.buttonBrowseNamespaces.AccessibleName = "Browse Namespaces";
            this.buttonBrowseNamespaces.Location = new System.Drawing.Point(186, 166);
            this.buttonBrowseNamespaces.Name = "buttonBrowseNamespaces";
            this.buttonBrowseNamespaces.Size = new System.Drawing.Size(25, 23);
            this.buttonBrowseNamespaces.TabIndex = 8;
            this.buttonBrowseNamespaces.Text = "...";
            this.buttonBrowseNamespaces.UseVisualStyleBackColor = true;
            this.buttonBrowseNamespaces.Click += new EventHandler(this.ButtonBrowseNamespacesClick);
            // 
            // labelNamespaces
            // 
            this.labelNamespaces.AutoSize = true;
            this.labelNamespaces.Location = new System.Drawing.Point(12, 152);
            this.labelNamespaces.Name = "labelNamespaces";
            this.labelNamespaces.Size = new System.Drawing.Size(155, 13);
            this.labelNamespaces.TabIndex = 6;
            this.labelNamespaces.Text = "&Include concepts namespaces:";
            // 
            // NewSurface
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(223, 489);
            this.Controls.Add(this.textBoxExcludeNamespaces);
            this.Controls.Add(this.buttonBrowseExcludeNamespaces);
            this.Controls.Add(this.labelExcludeNamespaces);
            this.Controls.Add(this.textBoxExcludeConcepts);
            this.Controls.Add(this.buttonBrowseExclude);
            this.Controls.Add(this.labelExcludeConcepts);
            this.Controls.Add(this.textBoxConcepts);
            this.Controls.Add(this.buttonBrowseConcepts);
            this.Controls.Add(this.labelConcepts);
            this.Controls.Add(this.textBoxQueries);
            this.Controls.Add(this.buttonBrowseQueries);
            this.Controls.Add(this.labelQueries);
            this.Controls.Add(this.textBoxCategories);
            this.Controls.Add(this.buttonBrowseCategories);
            this.Controls.Add(this.labelCategories);
            this.Controls.Add(this.textBoxNamespaces);
            this.Controls.Add(this.buttonBrowseNamespaces);
            this.Controls.Add(this.labelNamespaces);
            this.Controls.Add(this.checkBoxAll);
            this.Controls.Add(this.labelContent);
            this.Controls.Add(this.partName);
            this.Controls.Add(this.labelSurface);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewSurface";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add New Design Surface";
            this.FormClosing += new FormClosingEventHandler(this.NewSurfaceFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
