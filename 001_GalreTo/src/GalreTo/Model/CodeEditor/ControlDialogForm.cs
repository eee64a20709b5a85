/*
 * Shows any given control inside a fixed-size dialog with OK and Cancel buttons. When the control
 * raises PropertyChanged, OK is enabled only while the control reports no error. The constructor
 * subscribes to the event, builds the layout, then places the control in the host panel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GalreTo.Model.Design;
using SytaRa.License;
namespace GalreTo.Model.CodeEditor
{
    internal class ControlDialogForm : Form
    {
        private INotifyPropertyChanged _notifier;
        private System.ComponentModel.IContainer _components;
        private TableLayoutPanel _tableLayoutPanel;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Panel _hostPanel;

        public ControlDialogForm(Control control)
        {
            // OK starts enabled, because buttons are enabled by default, and is re-evaluated only
            // when the control raises its first PropertyChanged.
            _notifier = control as INotifyPropertyChanged;
            if (_notifier != null)
            {
                _notifier.PropertyChanged += new PropertyChangedEventHandler(OnControlPropertyChanged);
            }
            InitializeComponent();
            _hostPanel.Controls.Add(control);
            Icon = ImageLibrary.CodeFluentIcon;
        }

        private void OnControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IDataErrorInfo errorInfo = _notifier as IDataErrorInfo;
            if (errorInfo != null)
            {
                // OK stays enabled only while Error is null or empty; an empty string counts as "no
                // error", as the error-info convention prescribes.
                _okButton.Enabled = string.IsNullOrEmpty(errorInfo.Error);
                return;
            }
            // Reached when the control reports changes but does not implement IDataErrorInfo, so
            // any change leaves OK enabled.
            _okButton.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The layout has two equal-width columns and two rows. The host panel fills row 0 across
        /// both columns, and OK and Cancel sit side by side in row 1. AcceptButton and CancelButton
        /// bind Enter and Escape to those buttons.
        /// </summary>
        private void InitializeComponent()
        {
            _tableLayoutPanel = new TableLayoutPanel();
            _okButton = new System.Windows.Forms.Button();
            _hostPanel = new System.Windows.Forms.Panel();
            _cancelButton = new System.Windows.Forms.Button();
            _tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            _tableLayoutPanel.ColumnCount = 2;
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, Handler.GetValue<float>(1776, Assembly.GetExecutingAssembly())));
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, Handler.GetValue<float>(1776, Assembly.GetExecutingAssembly())));
            _tableLayoutPanel.Controls.Add(_okButton, 0, 1);
            _tableLayoutPanel.Controls.Add(_hostPanel, 0, 0);
            _tableLayoutPanel.Controls.Add(_cancelButton, 1, 1);
            _tableLayoutPanel.Dock = DockStyle.Fill;
            _tableLayoutPanel.Location = new Point(0, 0);
            _tableLayoutPanel.Name = Handler.GetValue<string>(2428, Assembly.GetExecutingAssembly());
            _tableLayoutPanel.RowCount = 2;
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, Handler.GetValue<float>(2998, Assembly.GetExecutingAssembly())));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, Handler.GetValue<float>(1410, Assembly.GetExecutingAssembly())));
            _tableLayoutPanel.Size = new Size(Handler.GetValue<int>(87, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(853, Assembly.GetExecutingAssembly()));
            _tableLayoutPanel.TabIndex = 3;
            _okButton.AccessibleName = Handler.GetValue<string>(245, Assembly.GetExecutingAssembly());
            _okButton.Anchor = (AnchorStyles)Handler.GetValue<int>(749, Assembly.GetExecutingAssembly());
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Location = new Point(Handler.GetValue<int>(2203, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(2415, Assembly.GetExecutingAssembly()));
            _okButton.Name = Handler.GetValue<string>(1799, Assembly.GetExecutingAssembly());
            _okButton.Size = new Size(Handler.GetValue<int>(3375, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()));
            _okButton.TabIndex = 1;
            _okButton.Text = Handler.GetValue<string>(245, Assembly.GetExecutingAssembly());
            _okButton.UseVisualStyleBackColor = true;
            _tableLayoutPanel.SetColumnSpan(_hostPanel, 2);
            _hostPanel.Dock = DockStyle.Fill;
            _hostPanel.Location = new Point(3, 3);
            _hostPanel.Name = Handler.GetValue<string>(2753, Assembly.GetExecutingAssembly());
            _hostPanel.Size = new Size(Handler.GetValue<int>(348, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(3434, Assembly.GetExecutingAssembly()));
            _hostPanel.TabIndex = 0;
            _cancelButton.AccessibleName = Handler.GetValue<string>(131, Assembly.GetExecutingAssembly());
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new Point(Handler.GetValue<int>(1774, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(2415, Assembly.GetExecutingAssembly()));
            _cancelButton.Name = Handler.GetValue<string>(1247, Assembly.GetExecutingAssembly());
            _cancelButton.Size = new Size(Handler.GetValue<int>(3375, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()));
            _cancelButton.TabIndex = 2;
            _cancelButton.Text = Handler.GetValue<string>(1316, Assembly.GetExecutingAssembly());
            _cancelButton.UseVisualStyleBackColor = true;
            AcceptButton = _okButton;
            AutoScaleDimensions = new SizeF(Handler.GetValue<float>(3405, Assembly.GetExecutingAssembly()), Handler.GetValue<float>(802, Assembly.GetExecutingAssembly()));
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new Size(Handler.GetValue<int>(87, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(853, Assembly.GetExecutingAssembly()));
            Controls.Add(_tableLayoutPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = Handler.GetValue<string>(1707, Assembly.GetExecutingAssembly());
            StartPosition = FormStartPosition.CenterParent;
            Text = Handler.GetValue<string>(3270, Assembly.GetExecutingAssembly());
            _tableLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
