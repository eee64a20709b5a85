/*
 * Edits a method's or view's query body, plus optional raw bodies keyed by language, in a modal
 * dialog. The static entry points choose between this form and a snippet form. Both constructors
 * lead into Initialize, which builds the controls, puts the existing query text in the upper
 * editor, fills otherTexts from the bodies' raw texts and lists its keys. While the dialog is
 * open, the selection, text-change and Add/Change/Remove handlers keep the language list, the
 * lower editor and otherTexts in step, and the lower pane is shown only while the upper editor has
 * text. When the dialog closes with OK, ApplyChanges writes everything back into the body
 * collection, first creating and registering a new Method if none was given.
 */
using System;
using GalreTo.Model.Code;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{

    public class CfqlMethodForm : System.Windows.Forms.Form
    {

        #region Control Fields

        #region CQL

        /// <summary>
        /// Upper editor holding the query text that becomes each body's Text; created in Initialize
        /// rather than in the designer method.
        /// </summary>
        private CfqlEditorControl textCql;

        #endregion

        #region Other

        /// <summary>
        /// Lower editor showing the raw text of the language selected in listBoxLanguage; each edit
        /// is copied into otherTexts under that language.
        /// </summary>
        private LanguageEditorControl textOther;

        #endregion

        #endregion


        /// <summary>
        /// Entity that owns the edited method; it must be non-null, and a newly created Method is
        /// added to its Methods on OK.
        /// </summary>
        private Entity _entity;
        /// <summary>
        /// Method name used only when creating a new method; it is null when an existing body
        /// collection is being edited.
        /// </summary>
        private string _name;
        /// <summary>
        /// Body collection being edited; it stays null for a new method until ApplyChanges creates
        /// the Method on OK.
        /// </summary>
        private IBodyCollectionNode _cfqlBodies;
        /// <summary>
        /// Maps a language key to the raw text typed for it, ignoring case, so keys differing only
        /// in case share one entry. A null value means the language is listed but has no text yet.
        /// </summary>
        private readonly Dictionary<string, string> otherTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);


        /// <summary>
        /// Starts a dialog for a new method; no bodies exist yet, so nothing is written to the
        /// entity until OK.
        /// </summary>
        public CfqlMethodForm(Entity entity, string methodName)
        {
            if (methodName == null)
                throw new ArgumentNullException("methodName");

            Initialize(entity, null, methodName);
        }

        /// <summary>
        /// Starts a dialog for an existing method or view; its Entity becomes the owning entity.
        /// </summary>
        public CfqlMethodForm(IBodyCollectionNode bodiesNode)
        {
            if (bodiesNode == null)
                throw new ArgumentNullException("cfqlBodies");

            Initialize(bodiesNode.Entity, bodiesNode, null);
        }

        /// <summary>
        /// Shared setup. The designer controls must exist before anything touches the buttons or
        /// list. textOther must exist before the first list selection, because selecting an item
        /// loads its text into textOther.
        /// </summary>
        private void Initialize(Entity entity, IBodyCollectionNode bodiesNode, string methodName)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            _entity = entity;
            _cfqlBodies = bodiesNode;
            _name = methodName;

            CreateRichControlsComponentOnly();

            // The window title gets the method name, or else the name of the Method or View being
            // edited; any other node type leaves the title unchanged.
            Icon = ImageLibrary.CodeFluentIcon;
            if (methodName != null)
            {
                Text += ": " + methodName;
            }
            else
            {
                Method method = bodiesNode as Method;
                if (method != null)
                {
                    Text += ": " + method.Name;
                }
                else
                {
                    View view = bodiesNode as View;
                    if (view != null)
                    {
                        Text += ": " + view.Name;
                    }
                }
            }

            // textOther goes into column 1 of the language row, next to the fixed-width language
            // panel in column 0.
            textOther = new LanguageEditorControl(true, new CfqlIntelliPromptMemberListCommandHandler());
            textOther.TextChanged += this.OnOtherControlsTextChanged;
            textOther.Dock = DockStyle.Fill;
            this.LayoutPanel4.Controls.Add(this.textOther, 1, 0);

            textCql = new CfqlEditorControl(true);
            textCql.TabIndex = 0;
            textCql.TextChanged += this.OnCqlControlsTextChanged;
            textCql.Entity = entity;
            textCql.Dock = DockStyle.Fill;

            // Loads existing bodies; for a new method this is skipped, and the list is seeded with
            // the default key below.
            if (this._cfqlBodies != null)
            {

                // Looks up the body with no language, passing true; if none is found, the first
                // body in the collection is used instead. An empty collection leaves the upper
                // editor blank.
                Body cqlBody = this._cfqlBodies.GetBody(null, true);
                if (cqlBody == null && this._cfqlBodies.Bodies.Count > 0)
                    cqlBody = this._cfqlBodies.Bodies[0];

                if (cqlBody != null)
                {
                    textCql.Text = cqlBody.Text;
                }

                // Every body with non-empty raw text adds an entry to otherTexts. Bodies of
                // unspecified language share the single default 'other' key, so among several such
                // bodies, or keys that differ only in case, the last one wins.
                foreach (Body body in this._cfqlBodies.Bodies)
                {
                    if (!string.IsNullOrEmpty(body.RawText))
                    {
                        if (Body.IsUnspecifiedLanguage(body.Language))
                            otherTexts["http://www.codefluententities.com/other"] = body.RawText;
                        else
                            otherTexts[body.Language] = body.RawText;
                    }
                }
            }


            foreach (KeyValuePair<string, string> keyValuePair in otherTexts)
            {
                this.listBoxLanguage.Items.Add(keyValuePair.Key);
            }
            // With no raw text anywhere, the default key is added mapped to null, so the list
            // starts with exactly one entry and Remove stays disabled.
            if (listBoxLanguage.Items.Count == 0)
            {
                this.otherTexts["http://www.codefluententities.com/other"] = null;
                listBoxLanguage.Items.Add("http://www.codefluententities.com/other");
            }
            // Selecting the first entry fires OnLanguageSelectedIndexChanged, which loads that
            // language's text into textOther.
            if (listBoxLanguage.Items.Count > 0)
            {
                listBoxLanguage.SelectedIndex = 0;
            }
            this.TableLayoutPanel1.Controls.Add(this.textCql, 0, 1);

            // Syncs the lower pane's collapsed state and the button states with the text just
            // loaded into the upper editor.
            UpdateOtherContainer();
            UpdateOtherButtons();

            if (_cfqlBodies is View)
            {
                labelCql.Text = "View   ";
            }

            // Applies the saved window layout.
            LayoutOptions.Current.LoadForm(this, null);
        }


        /// <summary>
        /// Reapplies the saved layout when a layout pass reports a change to Visible, so the stored
        /// placement holds once the form is actually shown.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            if (levent.AffectedProperty == "Visible")
            {
                LayoutOptions.Current.LoadForm(this, null);
            }
        }

        /// <summary>
        /// Collapses the lower pane when the upper editor has no text and expands it when text
        /// appears. Example: clearing the query gives isEmpty true while wasCollapsed is false, so
        /// the pane collapses; typing the first character reverses that.
        /// </summary>
        private void UpdateOtherContainer()
        {
            bool wasCollapsed = this.splitContainer.Panel2Collapsed;
            bool isEmpty = !TextUtilities.HasText(textCql.Text);

            // Returning when the state already matches keeps the list from being rebuilt and
            // reselected on every keystroke.
            if (wasCollapsed == isEmpty)
                return;

            this.splitContainer.Panel2Collapsed = isEmpty;

            if (!isEmpty)
            {
                // On expanding, the list is rebuilt from otherTexts and its first entry is
                // selected, which reloads textOther; entries that exist only in the list are
                // dropped here.
                listBoxLanguage.Items.Clear();
                foreach (KeyValuePair<string, string> keyValuePair in this.otherTexts)
                {
                    listBoxLanguage.Items.Add(keyValuePair.Key);
                }
                if (listBoxLanguage.Items.Count == 0)
                {
                    this.otherTexts["http://www.codefluententities.com/other"] = null;
                    listBoxLanguage.Items.Add("http://www.codefluententities.com/other");
                }
                listBoxLanguage.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Asks for the kind of method to create. Type 0 opens this form; any other type opens the
        /// snippet form with that type and name. A cancelled choice returns its result without
        /// opening either form.
        /// </summary>
        public static DialogResult NewMethod(IWin32Window owner, Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            ChooseMethodType chooseMethodType = new ChooseMethodType();
            DialogResult result = chooseMethodType.ShowDialog(owner);
            if (result != DialogResult.OK)
                return result;

            // MethodType 0 stands for a query method here, and every other value goes to the
            // snippet editor.
            if (chooseMethodType.MethodType == 0)
            {
                return new CfqlMethodForm(entity, chooseMethodType.MethodName).ShowDialog(owner);
            }
            return new SnippetMethodForm(entity, chooseMethodType.MethodType, chooseMethodType.MethodName).ShowDialog(owner);
        }

        /// <summary>
        /// Opens the editor through a design-time editor service. Snippet methods get the snippet
        /// form; all other methods and views get this form.
        /// </summary>
        public static DialogResult Edit(IWindowsFormsEditorService editorService, IBodyCollectionNode bodiesNode)
        {
            if (bodiesNode == null)
                throw new ArgumentNullException("cfqlBodies");

            Method method = bodiesNode as Method;
            if (method != null && method.IsSnippet)
            {
                return editorService.ShowDialog(new SnippetMethodForm(method));
            }
            return editorService.ShowDialog(new CfqlMethodForm(bodiesNode));
        }

        /// <summary>
        /// Same choice as the editor-service overload, but shown as a modal dialog over the given
        /// owner window.
        /// </summary>
        public static DialogResult Edit(IWin32Window owner, IBodyCollectionNode bodiesNode)
        {
            if (bodiesNode == null)
                throw new ArgumentNullException("cfqlBodies");

            Method method = bodiesNode as Method;
            if (method != null && method.IsSnippet)
            {
                return new SnippetMethodForm(method).ShowDialog(owner);
            }
            return new CfqlMethodForm(bodiesNode).ShowDialog(owner);
        }

        /// <summary>
        /// Query edits can show or hide the lower pane and change which language buttons apply.
        /// </summary>
        private void OnCqlControlsTextChanged(object sender, EventArgs e)
        {
            UpdateOtherContainer();
            UpdateOtherButtons();
        }

        /// <summary>
        /// Change and Add stay enabled only while some default language is not yet listed. Remove
        /// needs at least two entries, so Remove can never empty the list.
        /// </summary>
        private void UpdateOtherButtons()
        {
            this.buttonChangeLanguage.Enabled = this.listBoxLanguage.SelectedIndex >= 0 && this.HasLanguage;
            this.buttonRemoveLanguage.Enabled = this.listBoxLanguage.SelectedIndex >= 0 && this.listBoxLanguage.Items.Count > 1;
            this.buttonAddLanguage.Enabled = this.HasLanguage;
        }

        /// <summary>
        /// Copies the lower editor's text into otherTexts under the selected language, so switching
        /// languages never loses typed text.
        /// </summary>
        private void OnOtherControlsTextChanged(object sender, EventArgs e)
        {
            UpdateOtherButtons();

            string prefix = (string)this.listBoxLanguage.SelectedItem;
            otherTexts[prefix] = textOther.Text;
        }


        /// <summary>
        /// Applies edits and saves the window layout on close. Any exception goes to the shared
        /// handler, so a failed apply is reported rather than thrown out of the event.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                ApplyChanges(e);
                LayoutOptions.Current.SaveForm(this, null);
            }
            catch (Exception exception)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.HandleException(exception, this);
            }
        }

        /// <summary>
        /// Runs only for user-initiated closes, or closes with CloseReason.None, which a modal
        /// dialog reports when DialogResult is set. It writes back only when DialogResult is OK;
        /// setting e.Cancel keeps the dialog open.
        /// </summary>
        private void ApplyChanges(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                // do not open dialog close is not from user closing

                if (this.DialogResult == DialogResult.OK)
                {
                    // The lower pane is visible only when the query has text, so the per-language
                    // bodies are written only in that case.
                    bool hasOtherBodies = TextUtilities.HasText(textCql.Text);
                    if (hasOtherBodies)
                    {
                        // Validation fails if any listed key counts as an unspecified language.
                        // The message box is shown and the close is cancelled before anything is
                        // changed, so the user can pick a specific language first.
                        foreach (string prefix in this.listBoxLanguage.Items)
                        {
                            if (Body.IsUnspecifiedLanguage(prefix))
                            {
                                MessageBox.Show(this, "Other body is required, please choose a stardard language (like yourlanguage_csharp).", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                e.Cancel = true;
                                return;
                            }
                        }
                    }

                    // New method: a Method is created, named, added to the entity and given a body
                    // holding the query text under the default key. This is the only place
                    // _cfqlBodies goes from null to a value.
                    if (this._cfqlBodies == null)
                    {
                        Method method = new Method();
                        this._cfqlBodies = method;
                        method.Name = _name;
                        _entity.Methods.Add(method);

                        var body = new Body();
                        this._cfqlBodies.Bodies.Add(body);

                        body.Text = textCql.Text;
                        body.RawText = null;
                        body.Language = "http://www.codefluententities.com/other";
                    }
                    else
                    {
                        // Existing collection: the body with no language is updated, or created if
                        // missing. Its raw text is cleared and its language is set to the default
                        // key.
                        var body = this._cfqlBodies.GetBody(null, true);
                        if (body == null)
                        {
                            body = new Body();
                            this._cfqlBodies.Bodies.Add(body);
                        }
                        body.Text = textCql.Text;
                        body.RawText = null;
                        body.Language = "http://www.codefluententities.com/other";
                    }

                    if (hasOtherBodies)
                    {
                        // Every listed language gets an entry in otherTexts, even if no text was
                        // typed for it, so the next loop creates a body for each listed language.
                        foreach (string prefix in this.listBoxLanguage.Items)
                        {
                            if (!this.otherTexts.ContainsKey(prefix))
                                this.otherTexts[prefix] = null;
                        }
                        // Each language in otherTexts gets a body, found or newly created, that
                        // carries the shared query text and that language's raw text.
                        foreach (KeyValuePair<string, string> keyValuePair in this.otherTexts)
                        {
                            var body = this._cfqlBodies.GetBody(keyValuePair.Key, false);
                            if (body == null)
                            {
                                body = new Body();
                                body.Language = keyValuePair.Key;
                                this._cfqlBodies.Bodies.Add(body);
                            }
                            body.Text = textCql.Text;
                            body.RawText = keyValuePair.Value;
                        }

                        // Iterates over a copy because bodies are removed from the collection
                        // inside the loop. Bodies with a specific language that is no longer in
                        // otherTexts are dropped.
                        foreach (Body body in new List<Body>(this._cfqlBodies.Bodies))
                        {
                            if (!Body.IsUnspecifiedLanguage(body.Language))
                            {
                                if (!otherTexts.ContainsKey(body.Language))
                                    this._cfqlBodies.Bodies.Remove(body);
                            }
                        }
                        {
                            // With language bodies present, the body with no language, looked up
                            // with true, is removed last.
                            var body = this._cfqlBodies.GetBody(null, true);
                            if (body != null)
                            {
                                this._cfqlBodies.Bodies.Remove(body);
                            }
                        }
                    }
                    else
                    {
                        // With no query text, every body of a specific language is removed and the
                        // remaining unspecified ones lose their raw text. Removals are collected
                        // first so the collection is not changed while it is being enumerated.
                        List<Body> deleted = new List<Body>();
                        foreach (Body body in this._cfqlBodies.Bodies)
                        {
                            if (!Body.IsUnspecifiedLanguage(body.Language))
                            {
                                deleted.Add(body);
                            }
                            else
                            {
                                body.RawText = null;
                            }
                        }
                        this._cfqlBodies.Bodies.RemoveRange(deleted);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the buttons, then loads the selected language's text into the lower editor. A
        /// missing key gives null, which clears the editor; no selection leaves it as it is.
        /// </summary>
        private void OnLanguageSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateOtherButtons();

            if (this.listBoxLanguage.SelectedIndex < 0)
                return;

            string prefix = (string)this.listBoxLanguage.SelectedItem;
            string text;
            otherTexts.TryGetValue(prefix, out text);
            textOther.Text = text;
        }

        /// <summary>
        /// True while at least one default language is still not listed; for example, with the
        /// default and basic query keys listed, three remain, so this returns true.
        /// </summary>
        private bool HasLanguage
        {
            get
            {
                return DefaultLanguages.Any();
            }
        }

        /// <summary>
        /// Yields, in a fixed order, each of the five standard language keys that is not yet in the
        /// list. The default key also counts as present when an empty string is listed.
        /// </summary>
        private IEnumerable<string> DefaultLanguages
        {
            get
            {
                if (!this.HasLanguagePrefix("http://www.codefluententities.com/other") && !this.HasLanguagePrefix(string.Empty))
                    yield return "http://www.codefluententities.com/other";
                if (!this.HasLanguagePrefix("http://www.codefluententities.com/cql"))
                    yield return "http://www.codefluententities.com/cql";
                if (!this.HasLanguagePrefix("http://www.codefluententities.com/cql/verbose"))
                    yield return "http://www.codefluententities.com/cql/verbose";
                if (!this.HasLanguagePrefix("http://www.codefluententities.com/cql/extended"))
                    yield return "http://www.codefluententities.com/cql/extended";
                if (!this.HasLanguagePrefix("http://www.codefluententities.com/csharp"))
                    yield return "http://www.codefluententities.com/csharp";
            }
        }

        /// <summary>
        /// Compares without case against every list entry.
        /// </summary>
        private bool HasLanguagePrefix(string prefix)
        {
            foreach (string item in this.listBoxLanguage.Items)
            {
                if (string.Compare(prefix, item, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Offers only languages not yet listed. The chosen one is appended and selected, which
        /// loads its stored text, or clears the editor if none is stored.
        /// </summary>
        private void OnAddLanguageClick(object sender, EventArgs e)
        {
            ChoosePersistenceLanguage choosePrefix = new ChoosePersistenceLanguage(this.DefaultLanguages);
            if (choosePrefix.ShowDialog(this) != DialogResult.OK)
                return;

            this.listBoxLanguage.Items.Add(choosePrefix.SelectedLanguage);
            this.listBoxLanguage.SelectedIndex = this.listBoxLanguage.Items.Count - 1;
        }

        /// <summary>
        /// Removes the selected language from both the list and otherTexts, then selects the first
        /// entry. Remove is enabled only with two or more entries, so index 0 always exists
        /// afterwards.
        /// </summary>
        private void OnRemoveLanguageClick(object sender, EventArgs e)
        {
            string prefix = (string)this.listBoxLanguage.SelectedItem;
            this.listBoxLanguage.Items.Remove(prefix);
            otherTexts.Remove(prefix);
            this.listBoxLanguage.SelectedIndex = 0;
        }

        /// <summary>
        /// Renames the selected language in place. Its text moves to the new key before the old key
        /// is removed, and textOther is reloaded with the same text.
        /// </summary>
        private void OnChangeLanguageClick(object sender, EventArgs e)
        {
            ChoosePersistenceLanguage choosePrefix = new ChoosePersistenceLanguage(this.DefaultLanguages);
            if (choosePrefix.ShowDialog(this) != DialogResult.OK)
                return;

            string oldPrefix = (string)this.listBoxLanguage.SelectedItem;
            string text;
            otherTexts.TryGetValue(oldPrefix, out text);
            // Replacing the item keeps its position in the list, so the selection still points at
            // the renamed entry.
            this.listBoxLanguage.Items[this.listBoxLanguage.SelectedIndex] = choosePrefix.SelectedLanguage;
            otherTexts[choosePrefix.SelectedLanguage] = text;
            otherTexts.Remove(oldPrefix);

            textOther.Text = text;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void CreateRichControlsComponentOnly()
        {
            // The designer-generated layout stays suspended until every control is configured,
            // then resumes in one pass at the end.
            this.LayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelCql = new System.Windows.Forms.Label();
            this.LayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.LayoutPanel5 = new System.Windows.Forms.Panel();
            this.buttonChangeLanguage = new System.Windows.Forms.Button();
            this.buttonRemoveLanguage = new System.Windows.Forms.Button();
            this.buttonAddLanguage = new System.Windows.Forms.Button();
            this.listBoxLanguage = new System.Windows.Forms.ListBox();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.LayoutPanel.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            this.LayoutPanel4.SuspendLayout();
            this.LayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.ColumnCount = 2;
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LayoutPanel.Controls.Add(this.ButtonOK, 0, 1);
            this.LayoutPanel.Controls.Add(this.ButtonCancel, 1, 1);
            this.LayoutPanel.Controls.Add(this.splitContainer, 0, 0);
            this.LayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel.Name = "tableLayoutPanelEditCQLFunction";
            this.LayoutPanel.RowCount = 2;
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
            this.LayoutPanel.Size = new System.Drawing.Size(544, 589);
            this.LayoutPanel.TabIndex = 0;
            // 
            // ButtonOK
            // 
            this.ButtonOK.AccessibleName = "OK";
            this.ButtonOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            // DialogResult OK closes the modal dialog, and ApplyChanges writes back only for that
            // result.
            this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ButtonOK.Location = new System.Drawing.Point(194, 565);
            this.ButtonOK.Name = "buttonOK";
            this.ButtonOK.Size = new System.Drawing.Size(75, 23);
            this.ButtonOK.TabIndex = 1;
            this.ButtonOK.Text = "&OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.AccessibleName = "OK";
            // Cancel closes with DialogResult.Cancel, so ApplyChanges writes nothing.
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(274, 565);
            this.ButtonCancel.Name = "buttonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 2;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // splitContainer
            // 
            this.LayoutPanel.SetColumnSpan(this.splitContainer, 2);
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer.Name = "splitContainer";
            // Horizontal split: the upper panel holds the query editor and the lower panel holds
            // the language list and raw-text editor; the lower panel is collapsed while the query
            // is empty.
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.TableLayoutPanel1);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.LayoutPanel4);
            this.splitContainer.Size = new System.Drawing.Size(544, 560);
            this.splitContainer.SplitterDistance = 355;
            this.splitContainer.TabIndex = 0;
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.ColumnCount = 1;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.labelCql, 0, 0);
            this.TableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.TableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.TableLayoutPanel1.Name = "tableLayoutPanelAllOther";
            this.TableLayoutPanel1.RowCount = 2;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(544, 355);
            this.TableLayoutPanel1.TabIndex = 0;
            // 
            // labelCql
            // 
            this.labelCql.AutoSize = true;
            this.labelCql.Location = new System.Drawing.Point(3, 3);
            this.labelCql.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.labelCql.Name = "labelCQL";
            this.labelCql.Size = new System.Drawing.Size(368, 26);
            this.labelCql.TabIndex = 0;
            this.labelCql.Text = "Method   ";
            // 
            // LayoutPanel4
            // 
            this.LayoutPanel4.ColumnCount = 2;
            this.LayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 107F));
            this.LayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LayoutPanel4.Controls.Add(this.LayoutPanel5, 0, 0);
            this.LayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanel4.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            this.LayoutPanel4.Name = "tableLayoutPanelOtherContainer";
            this.LayoutPanel4.RowCount = 1;
            this.LayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LayoutPanel4.Size = new System.Drawing.Size(544, 201);
            this.LayoutPanel4.TabIndex = 0;
            // 
            // LayoutPanel5
            // 
            this.LayoutPanel5.Controls.Add(this.buttonChangeLanguage);
            this.LayoutPanel5.Controls.Add(this.buttonRemoveLanguage);
            this.LayoutPanel5.Controls.Add(this.buttonAddLanguage);
            this.LayoutPanel5.Controls.Add(this.listBoxLanguage);
            this.LayoutPanel5.Controls.Add(this.labelLanguage);
            this.LayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanel5.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel5.Margin = new System.Windows.Forms.Padding(0);
            this.LayoutPanel5.Name = "otherLanguagePanel";
            this.LayoutPanel5.Size = new System.Drawing.Size(107, 201);
            this.LayoutPanel5.TabIndex = 0;
            // 
            // buttonChangeLanguage
            // 
            this.buttonChangeLanguage.Location = new System.Drawing.Point(22, 355);
            this.buttonChangeLanguage.Name = "buttonChangeLanguage";
            this.buttonChangeLanguage.Size = new System.Drawing.Size(56, 23);
            this.buttonChangeLanguage.TabIndex = 4;
            this.buttonChangeLanguage.Text = "Change";
            this.buttonChangeLanguage.UseVisualStyleBackColor = true;
            this.buttonChangeLanguage.Click += new System.EventHandler(this.OnChangeLanguageClick);
            // 
            // buttonRemoveLanguage
            // 
            this.buttonRemoveLanguage.Location = new System.Drawing.Point(20, 355);
            this.buttonRemoveLanguage.Name = "buttonRemoveLanguage";
            this.buttonRemoveLanguage.Size = new System.Drawing.Size(58, 23);
            this.buttonRemoveLanguage.TabIndex = 3;
            this.buttonRemoveLanguage.Text = "Remove";
            this.buttonRemoveLanguage.UseVisualStyleBackColor = true;
            this.buttonRemoveLanguage.Click += new System.EventHandler(this.OnRemoveLanguageClick);
            // 
            // buttonAddLanguage
            // 
            this.buttonAddLanguage.Location = new System.Drawing.Point(6, 355);
            this.buttonAddLanguage.Name = "buttonAddLanguage";
            this.buttonAddLanguage.Size = new System.Drawing.Size(58, 23);
            this.buttonAddLanguage.TabIndex = 2;
            this.buttonAddLanguage.Text = "Add...";
            this.buttonAddLanguage.UseVisualStyleBackColor = true;
            this.buttonAddLanguage.Click += new System.EventHandler(this.OnAddLanguageClick);
            // 
            // listBoxLanguage
            // 
            this.listBoxLanguage.FormattingEnabled = true;
            this.listBoxLanguage.Location = new System.Drawing.Point(6, 23);
            this.listBoxLanguage.Name = "listBoxLanguage";
            this.listBoxLanguage.Size = new System.Drawing.Size(100, 160);
            this.listBoxLanguage.TabIndex = 1;
            // Selection changes drive both the loading of textOther and the button states.
            this.listBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.OnLanguageSelectedIndexChanged);
            // 
            // labelLanguage
            // 
            this.labelLanguage.AutoSize = true;
            this.labelLanguage.Location = new System.Drawing.Point(3, 3);
            this.labelLanguage.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(116, 26);
            this.labelLanguage.TabIndex = 0;
            this.labelLanguage.Text = "Language:";
            // 
            // CfqlMethodForm
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 589);
            this.Controls.Add(this.LayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEditCQLFunction";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Method";
            // The FormClosing handler is where every edit is committed.
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.LayoutPanel.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.TableLayoutPanel1.ResumeLayout(false);
            this.TableLayoutPanel1.PerformLayout();
            this.LayoutPanel4.ResumeLayout(false);
            this.LayoutPanel5.ResumeLayout(false);
            this.LayoutPanel5.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Control Declarations

        /// <remarks>
        /// Required by the Windows Form Designer
        /// </remarks>
        public System.Windows.Forms.Button ButtonCancel;

        /// <remarks>
        /// Required by the Windows Form Designer
        /// </remarks>
        public System.Windows.Forms.Button ButtonOK;

        /// <remarks>
        /// Required by the Windows Form Designer
        /// </remarks>
        protected System.Windows.Forms.TableLayoutPanel LayoutPanel;
        /// <summary>
        /// Its Panel2 collapse state is switched by UpdateOtherContainer.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel1;
        /// <summary>
        /// Its text is switched to View when a View is edited.
        /// </summary>
        private System.Windows.Forms.Label labelCql;
        private System.Windows.Forms.TableLayoutPanel LayoutPanel4;
        private System.Windows.Forms.Panel LayoutPanel5;
        private System.Windows.Forms.Button buttonAddLanguage;
        private System.Windows.Forms.Button buttonChangeLanguage;
        private System.Windows.Forms.Button buttonRemoveLanguage;
        /// <summary>
        /// Holds the listed language keys; they match the keys of otherTexts except while an added
        /// language has no entry yet.
        /// </summary>
        private System.Windows.Forms.ListBox listBoxLanguage;
        private System.Windows.Forms.Label labelLanguage;

        /// <remarks>
        /// Required by the Windows Form Designer
        /// </remarks>
        private System.ComponentModel.IContainer components;

        #endregion
    }
}
