/*
 * Final wizard page that turns the form's collected reports into a grouped, read-only text listing
 * and signals failure when any report carries an error. OnActivated leaves only Close enabled and
 * then calls ShowReport, whose result decides whether Previous is enabled again. OnPrevious clears
 * the form's error reports before jumping back.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Windows.Forms;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    public class ReportPage : WizardPage
    {
        private System.ComponentModel.IContainer components;
        public TextBox ReportTextBox;
        public Label ReportLabel;
        public TableLayoutPanel LayoutPanel;

        public ReportPage()
        {
            InitializeComponent();
            // Closing from this page skips the confirmation prompt that WizardForm.OnClosing shows
            // for pages with ConfirmClose set.
            ConfirmClose = false;

            ReportLabel.Font = WizardForm.RegularFont;
        }

        protected internal override void OnActivated()
        {
            base.OnActivated();

            this.HeaderLabel = "Actions Report";

            Form.FinishButton.Enabled = false;
            Form.PreviousButton.Enabled = false;

            Form.CloseButton.Enabled = true;
            Form.CloseButton.Text = "&Close";
            Form.NextButton.Enabled = false;
            Form.FooterLabel.Text = "To finish the wizard, click Close.";
            Form.FooterLabel.Visible = true;

            // ShowReport returns false only when some report has an Error; Previous is then
            // enabled again so the user can go back.
            if (!ShowReport())
            {
                Form.PreviousButton.Enabled = true;
            }
        }

        protected internal override void OnPrevious()
        {
            Form.ClearErrors();

            // Moves two pages back, skipping the page directly before this one.
            this.SetCurrentPage(this.PreviousPage.PreviousPage);
        }

        protected internal override void OnFinish()
        {
            base.OnFinish();
            Form.Close();
        }

        protected virtual bool ShowReport()
        {
            List<WizardAction> errors = new List<WizardAction>();

            // Case-insensitive keys merge categories that differ only in case, and the categories
            // list keeps the spelling of the first report seen; the sort below orders those names
            // with the default string comparer.
            Dictionary<string, List<WizardAction>> actionsPerCategory = new Dictionary<string, List<WizardAction>>(StringComparer.OrdinalIgnoreCase);
            List<string> categories = new List<string>();

            foreach (WizardAction action in this.Form.Reports)
            {
                if (action.Error != null)
                {
                    errors.Add(action);
                }

                string key = ConvertUtilities.Nullify(action.Category, true);
                // A category that Nullify turns into null is grouped under the empty string, which
                // sorts before any other name.
                if (key == null)
                {
                    key = string.Empty;
                }

                List<WizardAction> list;
                if (!actionsPerCategory.TryGetValue(key, out list))
                {
                    list = new List<WizardAction>();
                    actionsPerCategory.Add(key, list);
                    categories.Add(key);
                }

                list.Add(action);
            }

            categories.Sort();

            StringBuilder result = new StringBuilder();

            int j = 0;
            foreach (string category in categories)
            {
                List<WizardAction> actions = actionsPerCategory[category];
                if (actions.Count == 0)
                {
                    continue;
                }

                // WizardAction compares by SortOrder, so actions within a category appear in
                // creation order.
                actions.Sort();

                // j counts printed categories so that a blank line separates groups but none comes
                // before the first. Example: reports X(Files), Y(errors), Z(files) give "errors:"
                // with Y, a blank line, then "Files:" with X and Z, each indented four spaces.
                if (j > 0)
                {
                    result.AppendLine();
                }
                j++;

                result.Append(category);
                result.AppendLine(":");

                foreach (WizardAction action in actions)
                {
                    result.Append("    ");

                    string text = ConvertUtilities.Nullify(action.Text, true);
                    if (text == null)
                    {
                        result.AppendLine();
                    }
                    else
                    {
                        result.AppendLine(action.Text);
                    }
                }
            }

            ReportTextBox.Text = result.ToString();

            if (errors.Count > 0)
            {
                // The red colour stays because SetCurrentPage resets it to black before
                // OnActivated, not after.
                this.Form.HeaderLabel.ForeColor = System.Drawing.Color.Red;
                this.HeaderLabel = "Errors have occurred";

                return false;
            }
            else
            {
                return true;
            }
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
            this.LayoutPanel = new TableLayoutPanel();
            this.ReportTextBox = new TextBox();
            this.ReportLabel = new Label();
            this.LayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.ColumnCount = 1;
            this.LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.LayoutPanel.Controls.Add(this.ReportTextBox, 0, 1);
            this.LayoutPanel.Controls.Add(this.ReportLabel, 0, 0);
            this.LayoutPanel.Dock = DockStyle.Fill;
            this.LayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel.Name = "LayoutPanel";
            this.LayoutPanel.RowCount = 2;
            this.LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.LayoutPanel.RowStyles.Add(new RowStyle());
            this.LayoutPanel.Size = new System.Drawing.Size(410, 250);
            this.LayoutPanel.TabIndex = 2;
            // 
            // ReportTextBox
            // 
            this.ReportTextBox.Dock = DockStyle.Fill;
            this.ReportTextBox.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ReportTextBox.Location = new System.Drawing.Point(3, 23);
            this.ReportTextBox.Multiline = true;
            this.ReportTextBox.Name = "ReportTextBox";
            this.ReportTextBox.ReadOnly = true;
            this.ReportTextBox.ScrollBars = ScrollBars.Vertical;
            this.ReportTextBox.Size = new System.Drawing.Size(404, 224);
            this.ReportTextBox.TabIndex = 3;
            // 
            // ReportLabel
            // 
            this.ReportLabel.AutoSize = true;
            this.ReportLabel.Location = new System.Drawing.Point(3, 0);
            this.ReportLabel.Name = "ReportLabel";
            this.ReportLabel.Size = new System.Drawing.Size(42, 13);
            this.ReportLabel.TabIndex = 2;
            this.ReportLabel.Text = "Report:";
            // 
            // ReportPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.LayoutPanel);
            this.Name = "ReportPage";
            this.LayoutPanel.ResumeLayout(false);
            this.LayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
