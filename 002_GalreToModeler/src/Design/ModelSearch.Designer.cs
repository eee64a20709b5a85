namespace GalreTo.Modeler.Design
{
    partial class ModelSearch
    {
        private System.ComponentModel.IContainer components = null;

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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxQuery = new System.Windows.Forms.TextBox();
            this.labelFind = new System.Windows.Forms.Label();
            this.buttonFind = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 307F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 131F));
            this.tableLayoutPanel1.Controls.Add(this.textBoxQuery, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelFind, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonFind, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(438, 432);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // textBoxQuery
            // 
            this.textBoxQuery.AccessibleName = "Query";
            this.textBoxQuery.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxQuery.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.textBoxQuery.Location = new System.Drawing.Point(9, 23);
            this.textBoxQuery.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            this.textBoxQuery.Name = "textBoxQuery";
            this.textBoxQuery.Size = new System.Drawing.Size(295, 20);
            this.textBoxQuery.TabIndex = 10;
            this.textBoxQuery.TextChanged += new System.EventHandler(this.textBoxQuery_TextChanged);
            this.textBoxQuery.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxQuery_KeyDown);
            // 
            // labelFind
            // 
            this.labelFind.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelFind, 2);
            this.labelFind.Location = new System.Drawing.Point(6, 6);
            this.labelFind.Margin = new System.Windows.Forms.Padding(6, 6, 3, 0);
            this.labelFind.Name = "labelFind";
            this.labelFind.Size = new System.Drawing.Size(143, 13);
            this.labelFind.TabIndex = 9;
            this.labelFind.Text = "&Find what (minimum 2 chars):";
            // 
            // buttonFind
            // 
            this.buttonFind.AccessibleName = "Find";
            this.buttonFind.Location = new System.Drawing.Point(310, 23);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(75, 19);
            this.buttonFind.TabIndex = 11;
            this.buttonFind.Text = "&Find";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // ModelSearch
            // 
            this.AccessibleName = "ModelSearch";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(438, 432);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(446, 458);
            this.Name = "ModelSearch";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Model Search";
            this.SizeChanged += new System.EventHandler(this.ModelSearch_SizeChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ModelSearch_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ModelSearch_KeyDown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox textBoxQuery;
        private System.Windows.Forms.Label labelFind;
        private System.Windows.Forms.Button buttonFind;
    }
}
