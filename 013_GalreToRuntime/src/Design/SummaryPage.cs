/*
 * Wizard page that lists the form's pending actions, grouped by category, in a read-only text box.
 * Each activation clears the form's error reports and rebuilds the text from Form.Actions, so the
 * listing shows the actions registered at that moment.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class SummaryPage : WizardPage
    {
        private System.ComponentModel.IContainer components;
        public TextBox ActionsTextBox;
        public TableLayoutPanel LayoutPanel;
        public Label ActionsLabel;

        public SummaryPage()
            : base()
        {
            InitializeComponent();

            HeaderLabel = "Summary";

            // Prefix written before each action line; derived pages can change it through the
            // public setter.
            ActionSeparator = "  ";

            this.ActionsLabel.Font = WizardForm.RegularFont;
            this.ActionsTextBox.Font = WizardForm.RegularFont;
        }

        public string ActionSeparator { get; set; }

        protected internal override void OnActivated()
        {
            // Drops error reports from an earlier run before the page is shown.
            this.Form.ClearErrors();

            base.OnActivated();

            ShowActions();
        }

        protected virtual void ShowActions()
        {
            // Unlike ReportPage, categories keep the order in which they are first met and are not
            // sorted; the WizardAction constructor rejects a null Category, so each one is a valid
            // key.
            Dictionary<string, List<WizardAction>> actionsPerCategory = new Dictionary<string, List<WizardAction>>(StringComparer.OrdinalIgnoreCase);
            List<string> categories = new List<string>();

            foreach (WizardAction action in this.Form.Actions)
            {
                List<WizardAction> list;
                if (!actionsPerCategory.TryGetValue(action.Category, out list))
                {
                    list = new List<WizardAction>();
                    actionsPerCategory.Add(action.Category, list);
                    categories.Add(action.Category);
                }
                list.Add(action);
            }

            StringBuilder result = new StringBuilder();
            int i = 0;
            foreach (string category in categories)
            {
                // i puts a blank line between category groups but not before the first. Example:
                // actions A(Files), B(Registry), C(files) give "Files:" with A and C, a blank
                // line, then "Registry:" with B, each action prefixed by ActionSeparator.
                if (i > 0)
                {
                    result.AppendLine();
                }
                i++;

                result.Append(category);

                List<WizardAction> actions = actionsPerCategory[category];

                if (actions.Count > 0)
                {
                    result.AppendLine(":");

                    actions.Sort();

                    foreach (WizardAction action in actions)
                    {
                        result.Append(ActionSeparator);
                        result.AppendLine(action.Text);
                    }
                }
            }

            ActionsTextBox.Text = result.ToString();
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
            this.ActionsTextBox = new TextBox();
            this.ActionsLabel = new Label();
            this.LayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.ColumnCount = 1;
            this.LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.LayoutPanel.Controls.Add(this.ActionsTextBox, 0, 1);
            this.LayoutPanel.Controls.Add(this.ActionsLabel, 0, 0);
            this.LayoutPanel.Dock = DockStyle.Fill;
            this.LayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel.Name = "LayoutPanel";
            this.LayoutPanel.RowCount = 2;
            this.LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.LayoutPanel.RowStyles.Add(new RowStyle());
            this.LayoutPanel.Size = new System.Drawing.Size(410, 250);
            this.LayoutPanel.TabIndex = 2;
            // 
            // ActionsTextBox
            // 
            this.ActionsTextBox.Dock = DockStyle.Fill;
            this.ActionsTextBox.Location = new System.Drawing.Point(3, 23);
            this.ActionsTextBox.Multiline = true;
            this.ActionsTextBox.Name = "ActionsTextBox";
            this.ActionsTextBox.ReadOnly = true;
            this.ActionsTextBox.ScrollBars = ScrollBars.Vertical;
            this.ActionsTextBox.Size = new System.Drawing.Size(404, 224);
            this.ActionsTextBox.TabIndex = 3;
            // 
            // ActionsLabel
            // 
            this.ActionsLabel.AutoSize = true;
            this.ActionsLabel.Location = new System.Drawing.Point(3, 0);
            this.ActionsLabel.Name = "ActionsLabel";
            this.ActionsLabel.Size = new System.Drawing.Size(95, 13);
            this.ActionsLabel.TabIndex = 2;
            this.ActionsLabel.Text = "Actions to perform:";
            // 
            // SummaryPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.LayoutPanel);
            this.Name = "SummaryPage";
            this.LayoutPanel.ResumeLayout(false);
            this.LayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
