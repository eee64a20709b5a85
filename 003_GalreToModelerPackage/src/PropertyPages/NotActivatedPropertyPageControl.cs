/*
 * Page content used when the package is not licensed: a single label asking for activation, with
 * the designer container disposed together with the control.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GalreTo.Modeler.Package.PropertyPages
{
    public class NotActivatedPropertyPageControl : BasePropertyPageControl
    {
        private IContainer components;
        private Label label1;

        public NotActivatedPropertyPageControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(282, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "CodeFluent Entities is not activated. Please activate it first.";
            // 
            // NotActivatedPropertyPageControl
            // 
            this.Controls.Add(this.label1);
            this.Name = "NotActivatedPropertyPageControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
