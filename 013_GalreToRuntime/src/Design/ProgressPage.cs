/*
 * Wizard page that shows the progress of a BackgroundWorker. A subclass does its work in
 * OnWorkerDoWork; reported progress moves the bar and may replace the description text. On
 * completion the page moves the wizard to NextPage. Cancelling asks for confirmation, then
 * requests cancellation from the worker.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
	public class ProgressPage : WizardPage
	{
		readonly BackgroundWorker _worker;
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.Label StatusLabel;
		public System.Windows.Forms.ProgressBar Progress;
		public System.Windows.Forms.Label DescriptionLabel;

		public ProgressPage()
		{
			InitializeComponent();

			HeaderLabel = "Progress";
			StatusLabel.Font = WizardForm.BoldFont;
			DescriptionLabel.Font = WizardForm.RegularFont;

			_worker = new BackgroundWorker();
			_worker.WorkerReportsProgress = true;
			_worker.WorkerSupportsCancellation = true;
			_worker.ProgressChanged += OnWorkerProgressChanged;
			_worker.RunWorkerCompleted += OnWorkerRunWorkerCompleted;
			_worker.DoWork += OnWorkerDoWork;

			// Closing is not confirmed on this page, unlike the WizardPage default.
			ProgressStateIsDescription = true;
			ConfirmClose = false;
		}

		public bool ProgressStateIsDescription
		{
			get;
			set;
		}

		protected internal override void OnCancel()
		{
			// Choosing Cancel in the box leaves the worker running and the page open.
			if (MessageBox.Show(this, "Are you sure you want to stop this?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
				return;

			// Only requests cancellation; the DoWork handler must check CancellationPending to
			// stop.
			Worker.CancelAsync();
			base.OnCancel();
		}

		protected virtual void OnWorkerDoWork(object sender, DoWorkEventArgs e)
		{
		}

		protected virtual void OnWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Form.SetCurrentPage(NextPage);
		}

		protected virtual void OnWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Maps the percentage into the bar's range with integer math: minimum 10, maximum 110
			// and 50% give 10 + 100 × 50 / 100 = 60.
			Progress.Value = Progress.Minimum + (((Progress.Maximum - Progress.Minimum) * e.ProgressPercentage) / 100);
			if (ProgressStateIsDescription)
			{
				// A UserState that is not a string clears the description.
				string userState = e.UserState as string;
				DescriptionLabel.Text = userState;
			}
		}

		protected virtual BackgroundWorker Worker
		{
			get
			{
				return _worker;
			}
		}

		/// <summary>
		/// While the work runs, only Close stays enabled.
		/// </summary>
		protected internal override void OnActivated()
		{
			base.OnActivated();
			this.Form.FinishButton.Enabled = false;
			this.Form.PreviousButton.Enabled = false;
			this.Form.CloseButton.Enabled = true;
			this.Form.NextButton.Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.StatusLabel = new System.Windows.Forms.Label();
			this.Progress = new System.Windows.Forms.ProgressBar();
			this.DescriptionLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// StatusLabel
			// 
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Location = new System.Drawing.Point(0, 0);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(40, 13);
			this.StatusLabel.TabIndex = 1;
			this.StatusLabel.Text = "Status:";
			// 
			// Progress
			// 
			this.Progress.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.Progress.Location = new System.Drawing.Point(72, 72);
			this.Progress.Name = "Progress";
			this.Progress.Size = new System.Drawing.Size(275, 23);
			this.Progress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.Progress.TabIndex = 2;
			// 
			// DescriptionLabel
			// 
			this.DescriptionLabel.Location = new System.Drawing.Point(46, 0);
			this.DescriptionLabel.Name = "DescriptionLabel";
			this.DescriptionLabel.Size = new System.Drawing.Size(364, 60);
			this.DescriptionLabel.TabIndex = 3;
			// 
			// ProgressPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.DescriptionLabel);
			this.Controls.Add(this.Progress);
			this.Controls.Add(this.StatusLabel);
			this.Name = "ProgressPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
