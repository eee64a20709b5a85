/*
 * A details list view parses a project in the background and lists each resulting exception as a
 * row with its code, type name and message. Parse starts a BackgroundWorker when it is idle;
 * otherwise the project is parked and a 500 ms timer retries until the worker is free, so only the
 * latest parked project is parsed next. The worker fills a fresh list, and on completion the rows
 * are rebuilt on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    public class ProjectErrors : ListView
    {
        private BackgroundWorker _worker;
        private Timer _timer;
        /// <summary>
        /// Replaced with a new list just before each run, filled on the worker thread and read
        /// after completion.
        /// </summary>
        private List<Exception> _dataSource;
        /// <summary>
        /// Latest project requested while the worker was busy; a newer Parse call overwrites it.
        /// </summary>
        private Project _pendingProject;
        private IContainer components;

        public ProjectErrors()
        {
            this.InitializeComponent();

            this.Dock = DockStyle.Fill;
            this.View = System.Windows.Forms.View.Details;
            this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.MultiSelect = false;
            this.FullRowSelect = true;

            // Default load options passed to each parse; callers may change LoadOptions before
            // Parse.
            LoadOptions = ProjectLoadOptions.NoConfiguration;

            // A Windows Forms timer, so Tick and the retry in DoWork run on the UI thread.
            _timer = new Timer();
            _timer.Interval = 500;
            _timer.Tick += this.OnTimerTick;

            _worker = new BackgroundWorker();
            _worker.RunWorkerCompleted += this.OnWorkerRunWorkerCompleted;
            _worker.DoWork += this.OnWorkerDoWork;

            ColumnHeader col = new ColumnHeader();
            col.Text = "Code";
            col.Width = 60;
            this.Columns.Add(col);

            col = new ColumnHeader();
            col.Text = "Type";
            col.Width = 100;
            this.Columns.Add(col);

            col = new ColumnHeader();
            col.Text = "Description";
            col.Width = 400;
            this.Columns.Add(col);
        }

        protected virtual void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var p = (Project)e.Argument;
            // Runs on a worker thread; the exceptions returned by the out-of-process parse, using
            // the current build platform and background compilation options, are appended to the
            // current list.
            this._dataSource.AddRange(p.ParseOutOfProcess(this.LoadOptions, Options.Current.BuildPlatform, Options.Current.BackgroundCompilationOptions));
        }

        protected virtual void OnWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BeginInvoke posts the refresh to the thread that owns the list view.
            this.BeginInvoke(new Action(delegate
            {
                this.UpdateItems();
            }));
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            DoWork(_pendingProject);
        }

        private void UpdateItems()
        {
            this.Items.Clear();
            foreach (Exception exception in _dataSource)
            {
                this.AddException(exception);
            }

            this.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        /// <summary>
        /// Adds one row per exception in the inner exception chain, outer first; a
        /// TargetInvocationException with an inner exception adds no row itself. For example, a
        /// TargetInvocationException wrapping A, which wraps B, adds rows for A then B. Each row's
        /// tooltip holds its stack trace.
        /// </summary>
        public void AddException(Exception e)
        {
            if (e == null)
                return;

            if (e is System.Reflection.TargetInvocationException)
            {
                if (e.InnerException != null)
                {
                    this.AddException(e.InnerException);
                    return;
                }
            }

            // The code column comes from the message text through CodeFluentException.GetCode.
            ListViewItem ii = this.Items.Add(GalreTo.Model.Common.CodeFluentException.GetCode(e.Message).ToString());

            ii.SubItems.Add(e.GetType().Name);
            ii.SubItems.Add(e.Message);
            ii.ToolTipText = e.StackTrace;

            this.AddException(e.InnerException);
        }

        /// <summary>
        /// A null project clears the list without parsing.
        /// </summary>
        public void Parse(Project project)
        {
            if (project == null)
            {
                this.Items.Clear();
                return;
            }

            if (!_worker.IsBusy)
                DoWork(project);
            else
            {
                _pendingProject = project;
                _timer.Start();
            }
        }

        private void DoWork(object state)
        {
            // Checked again because the timer may tick while a run is still going; the timer then
            // keeps running and retries.
            if (_worker.IsBusy)
                return;

            // Stopping the timer here ends the retry loop once a run starts.
            _timer.Stop();
            _dataSource = new List<Exception>();
            _worker.RunWorkerAsync((Project)state);
        }

        public ProjectLoadOptions LoadOptions { get; set; }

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
            this.SuspendLayout();
            // 
            // ProjectErrors
            // 
            this.Name = "ProjectErrors";
            this.Size = new Size(419, 193);
            this.ResumeLayout(false);
        }
    }
}
