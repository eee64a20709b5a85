/*
 * Builds a modal dialog that shows a web page above a text-entry area and can produce a plain-text
 * report of the machine's network interfaces. The constructor runs Bootstrapper, registers the
 * form, builds the controls and keeps the browser hidden until a navigation reaches a different
 * page. Typed text goes through InputRouter for key filtering and formatting, and the entered
 * value is exposed through f.IFormText. ApplyLayout can remove the browser area and shrink the
 * window to fit. GetLogoBitmap keeps one static bitmap shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using w;
using x;
using y;

namespace NetworkInfoViewer
{
	internal partial class NetworkInfoForm : Form, f.IFormText
	{
		/// <summary>
		/// It is never created in InitializeComponent, so wb_Navigated checks it for null before
		/// hiding it.
		/// </summary>
		private Control lbl_Loading;
		private static Bitmap logoBitmap;
		private IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private Button btn_Cancel;
		private Button btn_OK;
		private GroupBox groupBox1;
		private TableLayoutPanel tableLayoutPanel2;
		private Panel bottomPanel;
		private Label lbl_Header;
		private Label lbl_Status;
		internal Label noticeLabel;
		internal TextBox inputTextBox;
		private Label lbl_Input;
		private Panel browserPanel;
		private WebBrowser wb;

		public NetworkInfoForm()
		{
			// Bootstrapper runs and registers this instance before any control exists.
			Bootstrapper.Execute();
			Bootstrapper.RegisterInstance(this);
			this.InitializeComponent();
			this.wb.Visible = false;
			this.wb.Navigated += this.wb_Navigated;
		}

		private static Bitmap GetLogoBitmap()
		{
			// The bitmap is loaded from the embedded resource stream only on the first call and
			// reused afterwards.
			if (logoBitmap == null)
			{
				logoBitmap = new Bitmap(Type.GetTypeFromHandle(TokenResolver.bsx(33554441)).Assembly.GetManifestResourceStream(StringTable.GetString(1762)));
			}
			return logoBitmap;
		}

		internal static object GetLogo()
		{
			return GetLogoBitmap();
		}

		private void wb_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			// The browser only becomes visible once it reaches a page other than this fixed
			// address, so the loading state stays until then.
			if (e.Url.ToString() != StringTable.GetString(1826))
			{
				this.wb.Visible = true;
				if (this.lbl_Loading != null)
				{
					this.lbl_Loading.Visible = false;
				}
			}
		}

		internal void ApplyLayout()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.browserPanel.Dock = DockStyle.None;
			// The panel height is read before its size is zeroed. With the designed height of 306,
			// a 567-high client area becomes 261.
			this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height - this.browserPanel.Height);
			this.browserPanel.Size = default(Size);
			this.browserPanel.Visible = false;
		}

		internal Uri GetBrowserUrl()
		{
			return this.wb.Url;
		}

		internal void SetBrowserUrl(Uri url)
		{
			this.wb.Url = url;
		}

		internal static string BuildNetworkReport()
		{
			if (StringTable.GetFlag(96))
			{
				throw new NullReferenceException();
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(string.Concat(StringTable.GetString(1852), NetworkInterface.GetIsNetworkAvailable()));
			// The threshold is in bits per second, so 10000000 means 10 Mbit/s.
			stringBuilder.AppendLine(string.Concat(StringTable.GetString(1906), HasFastActiveInterface(10000000L)));
			stringBuilder.AppendLine();
			NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			for (int pNetworkInterfacesIdx = 0; pNetworkInterfacesIdx < allNetworkInterfaces.Length; pNetworkInterfacesIdx++)
			{
				NetworkInterface networkInterface = allNetworkInterfaces[pNetworkInterfacesIdx];
				stringBuilder.AppendLine(string.Concat(networkInterface.Name, StringTable.GetString(1970)));
				stringBuilder.AppendLine(string.Concat(StringTable.GetString(1976), networkInterface.Description));
				stringBuilder.AppendLine(string.Concat(StringTable.GetString(2008), networkInterface.OperationalStatus));
				stringBuilder.AppendLine(string.Concat(StringTable.GetString(2052), networkInterface.NetworkInterfaceType));
				stringBuilder.AppendLine(string.Concat(StringTable.GetString(2102), networkInterface.Speed));
				stringBuilder.AppendLine();
			}
			return stringBuilder.ToString();
		}

		internal static bool HasFastActiveInterface(long minimumSpeed)
		{
			// When no network is available, the method returns false without listing interfaces.
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				return false;
			}
			NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			for (int pNetworkInterfacesIdx = 0; pNetworkInterfacesIdx < allNetworkInterfaces.Length; pNetworkInterfacesIdx++)
			{
				NetworkInterface networkInterface = allNetworkInterfaces[pNetworkInterfacesIdx];
				// The checks skip interfaces that are down, loopback or tunnel, or slower than the
				// minimum. For example, a 100000000 bps Ethernet link that is up passes and
				// returns true at once.
				if (networkInterface.OperationalStatus != OperationalStatus.Up)
				{
					continue;
				}
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				{
					continue;
				}
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
				{
					continue;
				}
				if (networkInterface.Speed < minimumSpeed)
				{
					continue;
				}
				return true;
			}
			return false;
		}

		private void inputTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			InputRouter.FilterKeyPress(e);
		}

		private void inputTextBox_TextChanged(object sender, EventArgs e)
		{
			// btn_OK starts disabled and is passed along with the box on every text change.
			InputRouter.FormatLicenseText(this.inputTextBox, this.btn_OK);
		}

		string f.IFormText.Text
		{
			get
			{
				return this.inputTextBox.Text;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This method builds the control tree only when StringTable.GetFlag(100) is true. Layout
		/// is suspended while the controls are built and resumed at the end.
		/// </summary>
		private void InitializeComponent()
		{
			if (!StringTable.GetFlag(100))
			{
				return;
			}
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(Type.GetTypeFromHandle(TokenResolver.bsx(33554441)));
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.groupBox1 = new GroupBox();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.bottomPanel = new Panel();
			this.lbl_Header = new Label();
			this.lbl_Status = new Label();
			this.noticeLabel = new Label();
			this.inputTextBox = new TextBox();
			this.lbl_Input = new Label();
			this.browserPanel = new Panel();
			this.wb = new WebBrowser();
			this.btn_Cancel = new Button();
			this.btn_OK = new Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.bottomPanel.SuspendLayout();
			this.browserPanel.SuspendLayout();
			base.SuspendLayout();
			// tableLayoutPanel1
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.btn_Cancel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.btn_OK, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = StringTable.GetString(2122);
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
			this.tableLayoutPanel1.Size = new Size(530, 567);
			this.tableLayoutPanel1.TabIndex = 0;
			this.tableLayoutPanel1.SetColumnSpan(this.groupBox1, 2);
			// groupBox1
			this.groupBox1.Controls.Add(this.tableLayoutPanel2);
			this.groupBox1.Dock = DockStyle.Fill;
			this.groupBox1.Location = new Point(3, 3);
			this.groupBox1.Name = StringTable.GetString(2160);
			this.groupBox1.Size = new Size(524, 531);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = StringTable.GetString(2182);
			// tableLayoutPanel2
			this.tableLayoutPanel2.ColumnCount = 1;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel2.Controls.Add(this.bottomPanel, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.browserPanel, 0, 0);
			this.tableLayoutPanel2.Dock = DockStyle.Fill;
			this.tableLayoutPanel2.Location = new Point(3, 16);
			this.tableLayoutPanel2.Name = StringTable.GetString(2258);
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 200f));
			this.tableLayoutPanel2.Size = new Size(518, 512);
			this.tableLayoutPanel2.TabIndex = 0;
			// bottomPanel
			this.bottomPanel.Controls.Add(this.lbl_Header);
			this.bottomPanel.Controls.Add(this.lbl_Status);
			this.bottomPanel.Controls.Add(this.noticeLabel);
			this.bottomPanel.Controls.Add(this.inputTextBox);
			this.bottomPanel.Controls.Add(this.lbl_Input);
			this.bottomPanel.Dock = DockStyle.Fill;
			this.bottomPanel.Location = new Point(3, 315);
			this.bottomPanel.Name = StringTable.GetString(2296);
			this.bottomPanel.Size = new Size(512, 194);
			this.bottomPanel.TabIndex = 0;
			// lbl_Header
			this.lbl_Header.AutoSize = true;
			this.lbl_Header.Location = new Point(3, 119);
			this.lbl_Header.Name = StringTable.GetString(2312);
			this.lbl_Header.Size = new Size(154, 13);
			this.lbl_Header.TabIndex = 15;
			this.lbl_Header.Text = StringTable.GetString(2328);
			this.lbl_Header.Font = new Font(StringTable.GetString(2396), 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			// lbl_Status
			this.lbl_Status.Location = new Point(3, 137);
			this.lbl_Status.Name = StringTable.GetString(2410);
			this.lbl_Status.Size = new Size(339, 19);
			this.lbl_Status.TabIndex = 13;
			this.lbl_Status.Text = StringTable.GetString(2426);
			// noticeLabel
			this.noticeLabel.Location = new Point(3, 5);
			this.noticeLabel.Name = StringTable.GetString(2498);
			this.noticeLabel.Size = new Size(497, 92);
			this.noticeLabel.TabIndex = 12;
			this.noticeLabel.Text = componentResourceManager.GetString(StringTable.GetString(2514));
			// inputTextBox
			this.inputTextBox.CharacterCasing = CharacterCasing.Upper;
			this.inputTextBox.Font = new Font(StringTable.GetString(2540), 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.inputTextBox.Location = new Point(3, 173);
			this.inputTextBox.Name = StringTable.GetString(2572);
			this.inputTextBox.Size = new Size(347, 18);
			this.inputTextBox.TabIndex = 11;
			this.inputTextBox.TextChanged += new EventHandler(this.inputTextBox_TextChanged);
			this.inputTextBox.KeyPress += new KeyPressEventHandler(this.inputTextBox_KeyPress);
			// lbl_Input
			this.lbl_Input.AutoSize = true;
			this.lbl_Input.Location = new Point(3, 157);
			this.lbl_Input.Name = StringTable.GetString(2596);
			this.lbl_Input.Size = new Size(239, 13);
			this.lbl_Input.TabIndex = 14;
			this.lbl_Input.Text = StringTable.GetString(2640);
			// browserPanel
			this.browserPanel.BackColor = Color.White;
			this.browserPanel.BorderStyle = BorderStyle.Fixed3D;
			this.browserPanel.Controls.Add(this.wb);
			this.browserPanel.Dock = DockStyle.Fill;
			this.browserPanel.Location = new Point(3, 3);
			this.browserPanel.Name = StringTable.GetString(2742);
			this.browserPanel.Size = new Size(512, 306);
			this.browserPanel.TabIndex = 1;
			// wb
			this.wb.Dock = DockStyle.Fill;
			this.wb.Location = new Point(0, 0);
			this.wb.MinimumSize = new Size(20, 20);
			this.wb.Name = StringTable.GetString(2776);
			this.wb.ScriptErrorsSuppressed = true;
			this.wb.Size = new Size(508, 302);
			this.wb.TabIndex = 0;
			this.wb.Url = new Uri("", UriKind.Relative);
			// btn_Cancel
			this.btn_Cancel.Anchor = AnchorStyles.Left;
			this.btn_Cancel.DialogResult = DialogResult.Cancel;
			this.btn_Cancel.Location = new Point(268, 540);
			this.btn_Cancel.Name = StringTable.GetString(2800);
			this.btn_Cancel.Size = new Size(75, 23);
			this.btn_Cancel.TabIndex = 3;
			this.btn_Cancel.Text = StringTable.GetString(2828);
			this.btn_Cancel.UseVisualStyleBackColor = true;
			// btn_OK
			this.btn_OK.Anchor = AnchorStyles.Right;
			this.btn_OK.DialogResult = DialogResult.OK;
			this.btn_OK.Enabled = false;
			this.btn_OK.Location = new Point(187, 540);
			this.btn_OK.Name = StringTable.GetString(2846);
			this.btn_OK.Size = new Size(75, 23);
			this.btn_OK.TabIndex = 2;
			this.btn_OK.Text = StringTable.GetString(2866);
			this.btn_OK.UseVisualStyleBackColor = true;
			// form
			this.AcceptButton = this.btn_OK;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new Size(530, 567);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Icon = (Icon)componentResourceManager.GetObject(StringTable.GetString(2888));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = StringTable.GetString(2912);
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = StringTable.GetString(2936);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.bottomPanel.ResumeLayout(false);
			this.bottomPanel.PerformLayout();
			this.browserPanel.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
