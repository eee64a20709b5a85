using System;
using System.Windows.Forms;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
namespace GalreTo.Model.Design
{
    public class NewPropertyName : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewPropertyName"/> class.
        /// </summary>
        /// <param name="entity">The entity that receives the Property</param>
        public NewPropertyName(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3003, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            this.InitializeComponent();

            this.m_tip = new ToolTip();
            this.m_tip.ShowAlways = true;
            this.m_tip.InitialDelay = 1;
            this.m_tip.AutoPopDelay = SytaRa.License.Handler.GetValue<int>(1756, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_tip.IsBalloon = true;
            this.Icon = ImageLibrary.CodeFluentIcon;
            this.m_ok.Enabled = false;

            this.m_entity = entity;
        }

        /// <summary>
        /// Gets or sets the Property.
        /// </summary>
        /// <value>The Property.</value>
        public Property Property
        {
            get
            {
                return this.m_Property;
            }
            private set
            {
                this.m_Property = value;
            }
        }

        private void OnPropertyNameTextChanged(object sender, EventArgs e)
        {
            this.m_ok.Enabled = (!String.IsNullOrEmpty(this.PropertyName.Text) && ConvertUtilities.IsValidIdentifier(this.PropertyName.Text) && !Property.IsReservedName(this.PropertyName.Text) && (this.m_entity.Name != this.PropertyName.Text));

            bool propertyAlreadyExists = (this.PropertyName.Text != null && this.m_entity.Properties[this.PropertyName.Text] != null);
            if (propertyAlreadyExists)
            {
                this.m_ok.Enabled = false;
            }

            string tip = null;
            if (!this.m_ok.Enabled)
            {
                if (!String.IsNullOrEmpty(this.PropertyName.Text))
                {
                    if (!ConvertUtilities.IsValidIdentifier(this.PropertyName.Text))
                    {
                        tip = SytaRa.License.Handler.GetValue<string>(2697, System.Reflection.Assembly.GetExecutingAssembly());
                    }
                    else if (this.m_entity.Name == this.PropertyName.Text)
                    {
                        tip = SytaRa.License.Handler.GetValue<string>(2913, System.Reflection.Assembly.GetExecutingAssembly());
                    }
                    else if (Property.IsReservedName(this.PropertyName.Text))
                    {
                        tip = SytaRa.License.Handler.GetValue<string>(2666, System.Reflection.Assembly.GetExecutingAssembly()) + this.PropertyName.Text + SytaRa.License.Handler.GetValue<string>(133, System.Reflection.Assembly.GetExecutingAssembly());
                    }
                    else if (propertyAlreadyExists)
                    {
                        tip = SytaRa.License.Handler.GetValue<string>(1858, System.Reflection.Assembly.GetExecutingAssembly());
                    }
                }
            }

            this.m_tip.SetToolTip(this.PropertyName, tip);
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    this.Property = new Property();
                    this.Property.Name = this.PropertyName.Text;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_ok = new System.Windows.Forms.Button();
            this.m_cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.PropertyName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_ok
            // 
            this.m_ok.AccessibleName = SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_ok.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2338, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly()));
            this.m_ok.Name = SytaRa.License.Handler.GetValue<string>(1799, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_ok.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly()));
            this.m_ok.TabIndex = 1;
            this.m_ok.Text = SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_ok.UseVisualStyleBackColor = true;
            // 
            // m_cancel
            // 
            this.m_cancel.AccessibleName = SytaRa.License.Handler.GetValue<string>(131, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancel.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(134, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly()));
            this.m_cancel.Name = SytaRa.License.Handler.GetValue<string>(1247, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_cancel.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly()));
            this.m_cancel.TabIndex = 2;
            this.m_cancel.Text = SytaRa.License.Handler.GetValue<string>(131, System.Reflection.Assembly.GetExecutingAssembly());
            this.m_cancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(749, System.Reflection.Assembly.GetExecutingAssembly()));
            this.label1.Name = SytaRa.License.Handler.GetValue<string>(664, System.Reflection.Assembly.GetExecutingAssembly());
            this.label1.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1336, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2314, System.Reflection.Assembly.GetExecutingAssembly()));
            this.label1.TabIndex = 2;
            this.label1.Text = SytaRa.License.Handler.GetValue<string>(3045, System.Reflection.Assembly.GetExecutingAssembly());
            // 
            // PropertyName
            // 
            this.PropertyName.AccessibleName = SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly());
            this.PropertyName.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2728, System.Reflection.Assembly.GetExecutingAssembly()), 6);
            this.PropertyName.Name = SytaRa.License.Handler.GetValue<string>(1957, System.Reflection.Assembly.GetExecutingAssembly());
            this.PropertyName.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(925, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2060, System.Reflection.Assembly.GetExecutingAssembly()));
            this.PropertyName.TabIndex = 0;
            this.PropertyName.TextChanged += new System.EventHandler(this.OnPropertyNameTextChanged);
            // 
            // NewPropertyName
            // 
            this.AcceptButton = this.m_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(SytaRa.License.Handler.GetValue<float>(3405, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<float>(802, System.Reflection.Assembly.GetExecutingAssembly()));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancel;
            this.ClientSize = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1045, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2950, System.Reflection.Assembly.GetExecutingAssembly()));
            this.Controls.Add(this.PropertyName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_cancel);
            this.Controls.Add(this.m_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = SytaRa.License.Handler.GetValue<string>(268, System.Reflection.Assembly.GetExecutingAssembly());
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = SytaRa.License.Handler.GetValue<string>(3271, System.Reflection.Assembly.GetExecutingAssembly());
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private ToolTip m_tip;
        private System.ComponentModel.IContainer components;

        private readonly Entity m_entity;

        private System.Windows.Forms.Button m_ok;
        private System.Windows.Forms.Button m_cancel;
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.TextBox PropertyName;

        private Property m_Property;
    }
}
