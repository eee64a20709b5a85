/*
 * Wizard dialog that hosts an ordered chain of WizardPage instances, shows one page at a time in
 * the Page panel, and drives Previous, Next, Finish and Close navigation. The navigation buttons
 * go through virtual OnX methods, which first notify the current page and then call
 * SetCurrentPage. SetCurrentPage deactivates the old page, installs the new one, refreshes the
 * buttons and activates the new page. Pages also share two stores on the form, both keyed by Id:
 * planned actions, and reports that may carry exceptions. On closing, the dialog result depends on
 * CancelOnClose and on whether the last page is current.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Runtime.Design
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WizardForm : Form
    {
        /// <summary>
        /// Shared by every form and page instance; ReportPage and SummaryPage assign these to their
        /// own controls.
        /// </summary>
        public static Font BoldFont = new Font(SystemFonts.MenuFont, FontStyle.Bold);
        public static Font RegularFont = new Font(SystemFonts.MenuFont, FontStyle.Regular);

        private System.ComponentModel.IContainer components;
        private Panel panelFooterLine;
        public Label HeaderLabel;
        public Panel Header;
        public PictureBox LabelLogo;
        public Button FinishButton;
        public Button NextButton;
        public Button CloseButton;
        public Panel Page;
        public Button PreviousButton;
        public Label FooterLabel;

        public WizardForm()
        {
            InitializeComponent();

            HeaderLabel.Font = BoldFont;

            _footerToolTip = new ToolTip();

            this.NextButton.Font = RegularFont;
            this.PreviousButton.Font = RegularFont;
            this.CloseButton .Font = RegularFont;
            this.FinishButton.Font = RegularFont;

            _pages = new LinkedList<WizardPage>();
            // With no pages added yet, this disables Previous, Next and Finish.
            UpdateButtons();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// When true, the button handlers pass an exception to ExceptionHandler.HandleException
        /// before rethrowing it.
        /// </summary>
        protected bool ShowExceptions { get; set; }
        /// <summary>
        /// When true, closing past the confirmation step sets DialogResult.Cancel, even from the
        /// last page.
        /// </summary>
        protected bool CancelOnClose { get; set; }

        /// <summary>
        /// Both stores key by WizardAction.Id without regard to case, so adding an entry whose Id
        /// matches an existing one in any casing replaces it.
        /// </summary>
        private readonly Dictionary<string, WizardAction> _actions = new Dictionary<string, WizardAction>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, WizardAction> _reports = new Dictionary<string, WizardAction>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<WizardAction> Reports
        {
            get
            {
                return this._reports.Values;
            }
        }

        public bool HasErrors
        {
            get
            {
                foreach (WizardAction action in this._reports.Values)
                {
                    if (action.Error != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Lazily yields the Error of each failed report; changing the reports while this is being
        /// enumerated makes the dictionary throw InvalidOperationException.
        /// </summary>
        public IEnumerable<Exception> Errors
        {
            get
            {
                foreach (WizardAction action in this._reports.Values)
                {
                    if (action.Error != null)
                    {
                        yield return action.Error;
                    }
                }
            }
        }

        public void ClearErrors()
        {
            // Keys are gathered first because removing entries from a Dictionary while enumerating
            // it throws; reports without an Error are kept.
            List<string> toRemove = new List<string>();
            foreach (KeyValuePair<string, WizardAction> kp in this._reports)
            {
                if (kp.Value.Error != null)
                {
                    toRemove.Add(kp.Key);
                }
            }

            foreach (string id in toRemove)
            {
                this._reports.Remove(id);
            }
        }

        public void AddReport(Exception report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            // The Guid makes each exception's Id unique, so repeated failures add separate entries
            // under the Errors category instead of replacing one another.
            WizardAction action = new WizardAction("_exception" + Guid.NewGuid(), "Errors", GalreToRuntimeException.GetAllMessages(report));
            action.Error = report;

            this.AddReport(action);
        }

        public void AddReport(WizardAction report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            this._reports[report.Id] = report;
        }

        public IEnumerable<WizardAction> Actions
        {
            get
            {
                return this._actions.Values;
            }
        }

        public WizardAction GetAction(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            WizardAction action;
            // Returns null rather than throwing when no action has this Id.
            if (!this._actions.TryGetValue(id, out action))
            {
                return null;
            }

            return action;
        }

        public void ClearActions()
        {
            this._actions.Clear();
        }

        public void AddAction(WizardAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            this._actions[action.Id] = action;
        }

        private WizardPage _currentPage;

        public WizardPage CurrentPage
        {
            get
            {
                return this._currentPage;
            }
        }

        public WizardPage PreviousPage
        {
            get
            {
                if (_currentPage == null)
                {
                    return null;
                }

                // A page's own GetPreviousPage result takes precedence over list order; the
                // neighbour in _pages is used only when it returns null, and the first page has no
                // neighbour.
                WizardPage previousPage = _currentPage.GetPreviousPage();
                if (previousPage != null)
                {
                    return previousPage;
                }

                LinkedListNode<WizardPage> node = _pages.Find(_currentPage);
                if (node.Previous != null)
                {
                    return node.Previous.Value;
                }

                return null;
            }
        }

        public WizardPage NextPage
        {
            get
            {
                if (_currentPage == null)
                {
                    return null;
                }

                // Same rule as PreviousPage: GetNextPage wins, otherwise the following page in
                // insertion order is used.
                WizardPage nextPage = _currentPage.GetNextPage();
                if (nextPage != null)
                {
                    return nextPage;
                }

                LinkedListNode<WizardPage> node = _pages.Find(_currentPage);
                if (node.Next != null)
                {
                    return node.Next.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Target of OnFinish; derived forms can point Finish at a page other than the last one.
        /// </summary>
        public virtual WizardPage FinishPage
        {
            get
            {
                return this.LastPage;
            }
        }

        public WizardPage LastPage
        {
            get
            {
                if (_pages.Count == 0)
                {
                    return null;
                }

                return _pages.Last.Value;
            }
        }

        private readonly LinkedList<WizardPage> _pages;

        /// <summary>
        /// Pages are appended in navigation order. The first page added becomes current and is
        /// activated at once, before any later page is linked to it.
        /// </summary>
        public void AddPage(WizardPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            page.Form = this;
            page.Dock = DockStyle.Fill;

            this._pages.AddLast(page);

            if (this._currentPage == null)
            {
                this._currentPage = page;

                // Here the header text is copied before OnActivated, whereas SetCurrentPage copies
                // it after activation.
                HeaderLabel.Text = this._currentPage.HeaderLabel;
                Page.Controls.Add(this._currentPage);
                HeaderLabel.ForeColor = Color.Black;

                this._currentPage.OnActivated();
            }

            // Keeps each page's PreviousPage and NextPage fields in step with list order; after
            // AddLast, the new node's predecessor is the page added before it.
            LinkedListNode<WizardPage> node = _pages.Find(page);

            if (node.Next != null)
            {
                page.NextPage = node.Next.Value;
                node.Next.Value.PreviousPage = page;
            }

            if (node.Previous != null)
            {
                page.PreviousPage = node.Previous.Value;
                node.Previous.Value.NextPage = page;
            }

            this.UpdateButtons();
        }

        protected virtual void OnCancel()
        {
            if (_currentPage != null)
            {
                _currentPage.OnCancel();
            }

            // The page's OnCancel runs before Close, and Close still passes through OnClosing,
            // which may prompt and cancel.
            Close();
        }

        protected virtual void OnFinish()
        {
            if (_currentPage != null)
            {
                _currentPage.OnFinish();
            }

            SetCurrentPage(FinishPage);
        }

        protected virtual void OnPrevious()
        {
            if (_currentPage != null)
            {
                _currentPage.OnPrevious();
            }

            SetCurrentPage(PreviousPage);
        }

        /// <summary>
        /// NextPage is read only after the current page's OnNext has run, so state the page changes
        /// there can affect where navigation goes.
        /// </summary>
        protected virtual void OnNext()
        {
            if (_currentPage != null)
            {
                _currentPage.OnNext();
            }

            SetCurrentPage(NextPage);
        }

        public virtual void SetCurrentPage(WizardPage page)
        {
            if (_currentPage != null)
            {
                // The old page is deactivated and detached before the new page is touched. Passing
                // null leaves no page shown and returns before the buttons and header are updated.
                _currentPage.OnDeactivated();
                Page.Controls.Remove(_currentPage);
                _currentPage = null;
            }

            if (page == null)
            {
                return;
            }

            _currentPage = page;

            Page.Controls.Add(_currentPage);

            // Order matters here: the buttons are reset and the header colour set to black before
            // OnActivated, so a page can override both during activation, as ReportPage does by
            // disabling buttons and turning the header red. The header text is read afterwards for
            // the same reason.
            UpdateButtons();

            HeaderLabel.ForeColor = Color.Black;

            _currentPage.OnActivated();

            HeaderLabel.Text = _currentPage.HeaderLabel;
        }

        protected virtual void UpdateButtons()
        {
            bool hasCurrentPage = (_currentPage != null);

            PreviousButton.Enabled = (hasCurrentPage && PreviousPage != null);
            NextButton.Enabled = (hasCurrentPage && NextPage != null);
            // Finish needs only a current page and at least one added page; OnButtonsUpdated then
            // lets the page adjust the result.
            FinishButton.Enabled = (hasCurrentPage && LastPage != null);

            if (hasCurrentPage)
            {
                _currentPage.OnButtonsUpdated();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Pages with ConfirmClose ask first; the default button is Cancel, and choosing it
            // keeps the wizard open.
            if (_currentPage != null && _currentPage.ConfirmClose)
            {
                if (MessageBox.Show(this, "Are you sure you want to close the wizard?", this.Text,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Otherwise the result is set to OK only when the last page is current. In other cases
            // DialogResult is left as it is, for example Cancel or OK set through the DialogResult
            // of CloseButton or FinishButton in a modal dialog.
            if (this.CancelOnClose)
            {
                this.DialogResult = DialogResult.Cancel;
            }
            else if (_currentPage != null && _currentPage == this.LastPage)
            {
                this.DialogResult = DialogResult.OK;
            }

            base.OnClosing(e);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // All four button handlers follow this pattern: with ShowExceptions set, the exception
            // is shown through ExceptionHandler and then rethrown unchanged; otherwise it
            // propagates directly.
            if (ShowExceptions)
            {
                try
                {
                    OnCancel();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this);
                    throw;
                }
            }
            else
            {
                OnCancel();
            }
        }

        private void FinishButton_Click(object sender, EventArgs e)
        {
            if (ShowExceptions)
            {
                try
                {
                    OnFinish();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this);
                    throw;
                }
            }
            else
            {
                OnFinish();
            }
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (ShowExceptions)
            {
                try
                {
                    OnNext();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this);
                    throw;
                }
            }
            else
            {
                OnNext();
            }
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            if (ShowExceptions)
            {
                try
                {
                    OnPrevious();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this);
                    throw;
                }
            }
            else
            {
                OnPrevious();
            }
        }

        private readonly ToolTip _footerToolTip;

        private void FooterLabel_TextChanged(object sender, EventArgs e)
        {
            // Copies the footer text into a tooltip so the full text can be read on hover over the
            // fixed-size footer label.
            this._footerToolTip.SetToolTip(this.FooterLabel, this.FooterLabel.Text);
        }

        /// <summary>
        /// Designer layout: the logo image and window icon are loaded from the form's resources,
        /// and Finish is the AcceptButton, so pressing Enter triggers it.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WizardForm));
            this.Header = new Panel();
            this.HeaderLabel = new Label();
            this.LabelLogo = new PictureBox();
            this.panelFooterLine = new Panel();
            this.CloseButton = new Button();
            this.FinishButton = new Button();
            this.NextButton = new Button();
            this.PreviousButton = new Button();
            this.Page = new Panel();
            this.FooterLabel = new Label();
            this.Header.SuspendLayout();
            ((ISupportInitialize)(this.LabelLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // Header
            // 
            this.Header.BackColor = Color.White;
            this.Header.Controls.Add(this.HeaderLabel);
            this.Header.Controls.Add(this.LabelLogo);
            this.Header.Dock = DockStyle.Top;
            this.Header.Location = new Point(0, 0);
            this.Header.Name = "Header";
            this.Header.Size = new Size(529, 64);
            this.Header.TabIndex = 0;
            // 
            // HeaderLabel
            // 
            this.HeaderLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.HeaderLabel.Location = new Point(80, 9);
            this.HeaderLabel.Name = "HeaderLabel";
            this.HeaderLabel.Size = new Size(438, 45);
            this.HeaderLabel.TabIndex = 1;
            this.HeaderLabel.Text = "Wizard";
            this.HeaderLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LabelLogo
            // 
            this.LabelLogo.BackgroundImageLayout = ImageLayout.None;
            this.LabelLogo.Image = ((Image)(resources.GetObject("LabelLogo.Image")));
            this.LabelLogo.Location = new Point(0, 0);
            this.LabelLogo.Name = "LabelLogo";
            this.LabelLogo.Size = new Size(64, 64);
            this.LabelLogo.SizeMode = PictureBoxSizeMode.AutoSize;
            this.LabelLogo.TabIndex = 0;
            this.LabelLogo.TabStop = false;
            // 
            // panelFooterLine
            // 
            this.panelFooterLine.AutoSize = true;
            this.panelFooterLine.BackColor = Color.White;
            this.panelFooterLine.Location = new Point(0, 446);
            this.panelFooterLine.Name = "panelFooterLine";
            this.panelFooterLine.Size = new Size(527, 1);
            this.panelFooterLine.TabIndex = 1;
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = DialogResult.Cancel;
            this.CloseButton.Location = new Point(440, 462);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new Size(75, 23);
            this.CloseButton.TabIndex = 2;
            this.CloseButton.Text = "Cancel";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new EventHandler(this.CloseButton_Click);
            // 
            // FinishButton
            // 
            this.FinishButton.DialogResult = DialogResult.OK;
            this.FinishButton.Location = new Point(359, 462);
            this.FinishButton.Name = "FinishButton";
            this.FinishButton.Size = new Size(75, 23);
            this.FinishButton.TabIndex = 3;
            this.FinishButton.Text = "&Finish";
            this.FinishButton.UseVisualStyleBackColor = true;
            this.FinishButton.Click += new EventHandler(this.FinishButton_Click);
            // 
            // NextButton
            // 
            this.NextButton.Location = new Point(278, 462);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new Size(75, 23);
            this.NextButton.TabIndex = 4;
            this.NextButton.Text = "&Next >";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new EventHandler(this.NextButton_Click);
            // 
            // PreviousButton
            // 
            this.PreviousButton.Location = new Point(197, 462);
            this.PreviousButton.Name = "PreviousButton";
            this.PreviousButton.Size = new Size(75, 23);
            this.PreviousButton.TabIndex = 5;
            this.PreviousButton.Text = "< &Previous";
            this.PreviousButton.UseVisualStyleBackColor = true;
            this.PreviousButton.Click += new EventHandler(this.PreviousButton_Click);
            // 
            // Page
            // 
            this.Page.Location = new Point(12, 79);
            this.Page.Name = "Page";
            this.Page.Size = new Size(506, 352);
            this.Page.TabIndex = 6;
            // 
            // FooterLabel
            // 
            this.FooterLabel.Location = new Point(12, 454);
            this.FooterLabel.Name = "FooterLabel";
            this.FooterLabel.Size = new Size(179, 36);
            this.FooterLabel.TabIndex = 7;
            this.FooterLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.FooterLabel.Visible = false;
            this.FooterLabel.TextChanged += new EventHandler(this.FooterLabel_TextChanged);
            // 
            // WizardForm
            // 
            this.AcceptButton = this.FinishButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(529, 499);
            this.Controls.Add(this.FooterLabel);
            this.Controls.Add(this.Page);
            this.Controls.Add(this.PreviousButton);
            this.Controls.Add(this.NextButton);
            this.Controls.Add(this.FinishButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.panelFooterLine);
            this.Controls.Add(this.Header);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WizardForm";
            this.Header.ResumeLayout(false);
            this.Header.PerformLayout();
            ((ISupportInitialize)(this.LabelLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
