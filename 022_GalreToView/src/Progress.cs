/*
 * Modal dialog that runs one background job, either deleting the contents of a cache folder or
 * loading a Project from a file, while showing its progress. The public Show methods store their
 * inputs in fields and start the job thread once the window is shown. The thread never touches
 * controls directly and posts AdvanceProgressBar through BeginInvoke instead. A post with null
 * text is the completion signal: it sets the bar and closes the form, which ends ShowDialog.
 * Errors from the thread are kept in _exception and handed back by ShowLoadingProjectDialog, and
 * Cancel stops the thread and makes that method return null.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;

using System.Windows.Forms;

using GalreTo.Model;
using GalreTo.Model.Design;

namespace GalreTo.View
{
    /// <summary>
    /// Summary description for Progress.
    /// </summary>
    public class Progress : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelProductionMessage;

        private System.ComponentModel.Container components;
        private Project _project;
        private string _fileName;
        private ProjectLoadOptions _loadOptions;
        private string _cachePath;
        /// <summary>
        /// Set only by Cancel. It makes ShowLoadingProjectDialog discard any loaded project.
        /// </summary>
        private bool _canceled;
        private System.Windows.Forms.Button buttonCancel;
        private Thread _backgroundThread;
        /// <summary>
        /// Written on the worker thread before the completion post and read on the UI thread after
        /// ShowDialog returns.
        /// </summary>
        private Exception _exception;

        public Progress()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Icon = ImageLibrary.CodeFluentIcon;
        }

        private DateTime _startTime = DateTime.Now;
        /// <summary>
        /// Started just before Project.Load and never stopped, so the elapsed time returned covers
        /// the load plus the time until the dialog closes.
        /// </summary>
        private Stopwatch _elapsed = new Stopwatch();

        /// <summary>
        /// Stops any earlier worker first. It waits up to one second, interrupts the thread, waits
        /// up to one more second, and aborts it if it is still alive. Passing null only stops the
        /// current thread, as Cancel does.
        /// </summary>
        private void StartBackgroundThread(ThreadStart start)
        {
            if (_backgroundThread != null)
            {
                try
                {
                    _backgroundThread.Join(1000);
                    _backgroundThread.Interrupt();
                    _backgroundThread.Join(1000);
                    if ((_backgroundThread != null) && (_backgroundThread.IsAlive))
                    {
                        _backgroundThread.Abort();
                    }
                }
                catch (ThreadInterruptedException)
                {
                }

                _backgroundThread = null;
            }

            if (start != null)
            {
                _backgroundThread = new Thread(start);
                _backgroundThread.Start();
            }
        }

        /// <summary>
        /// Stores the error and posts the completion signal, so the dialog closes and the caller
        /// can read the error afterwards. A failing BeginInvoke is ignored.
        /// </summary>
        private void HandleThreadException(Exception e)
        {
            _exception = e;

            try
            {
                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 100, null });
            }
            catch
            {
            }
        }

        private void DeleteCache()
        {
            DirectoryInfo di = new DirectoryInfo(_cachePath);

            if (!di.Exists)
            {
                // A missing folder counts as nothing to delete, and the dialog closes at once.
                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 100, null });
                return;
            }

            try
            {
                FileSystemInfo[] fsis = di.GetFileSystemInfos();
                // Each top-level entry is removed on its own. Subfolders are deleted recursively,
                // and entries that fail to delete are skipped silently.
                for (int i = 0; i < fsis.Length; i++)
                {
                    if ((fsis[i].Attributes & FileAttributes.Directory) != 0)
                    {
                        DirectoryInfo d = (DirectoryInfo)fsis[i];

                        try
                        {
                            d.Delete(true);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        FileInfo f = (FileInfo)fsis[i];

                        try
                        {
                            f.Delete();
                        }
                        catch
                        {
                        }

                        // Only files report progress, as the share of entries visited so far. With
                        // 8 entries, the file at index 2 shows 100 * 2 / 8 = 25 percent.
                        this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 100 * i / fsis.Length, f.Name });
                    }
                }

                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 100, null });
            }
            catch (Exception e)
            {
                HandleThreadException(e);
                return;
            }
        }

        private void LoadProject()
        {
            try
            {
                // A TypeInitializationException from constructing Project is unwrapped to its
                // inner exception when it has one, so the caller sees the underlying error.
                _project = new Project();
            }
            catch (TypeInitializationException tie)
            {
                if (tie.InnerException != null)
                {
                    HandleThreadException(tie.InnerException);
                    return;
                }

                HandleThreadException(tie);
                return;
            }
            catch (Exception e)
            {
                HandleThreadException(e);
                return;
            }

            Producer.OnProductionEventHandler prodHandler = new Producer.OnProductionEventHandler(this.OnProjectProduction);

            _project.Producing += prodHandler;
            _project.Loading += new Project.OnLoadEventHandler(this.OnProjectLoading);

            // With a debugger attached, exceptions from Load are not caught here and are not
            // reported through HandleThreadException.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                _elapsed.Start();
                _project.Load(_fileName, _loadOptions);

                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 100, null });
                return;
            }

            try
            {
                _elapsed.Start();
                _project.Load(_fileName, _loadOptions);

                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 100, null });
            }
            catch (Exception e)
            {
                // On failure the Producing handler is detached and the project dropped, so the
                // caller gets null together with the exception.
                if (_project != null)
                {
                    _project.Producing -= prodHandler;
                }

                _project = null;
                HandleThreadException(e);
                return;
            }
        }

        public void ShowDeleteCacheDialog(IWin32Window owner, string cachePath)
        {
            _cachePath = cachePath;

            this.Text = "Deleting cache '" + cachePath + "' ...";
            // started once the dialog is shown: the thread reports through BeginInvoke, which needs the window
            this.Shown += delegate { this.StartBackgroundThread(new ThreadStart(this.DeleteCache)); };
            this.ShowDialog(owner);
        }

        public Project ShowLoadingProjectDialog(IWin32Window owner, string fileName, ProjectLoadOptions loadOptions, out Exception exception, out TimeSpan elapsed)
        {
            _fileName = fileName;
            _loadOptions = loadOptions;

            this.Text = "Loading '" + fileName + "' ...";
            // started once the dialog is shown: the thread reports through BeginInvoke, which needs the window
            this.Shown += delegate { this.StartBackgroundThread(new ThreadStart(this.LoadProject)); };
            this.ShowDialog(owner);

            // After Cancel the worker may have been stopped part way through, so any project it
            // left is discarded.
            if (_canceled)
            {
                _project = null;
            }

            exception = _exception;
            elapsed = _elapsed.Elapsed;

            return _project;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private delegate void Advance(int percentage, string text);

        /// <summary>
        /// Null text means the job finished: the bar is set and the form closes, which ends the
        /// ShowDialog call in the Show methods. Any other text updates the bar and the message
        /// label.
        /// </summary>
        private void AdvanceProgressBar(int percentage, string text)
        {
            if (text == null)
            {
                progressBar1.Value = percentage;
                this.Close();
            }
            else
            {
                progressBar1.Value = percentage;
                labelProductionMessage.Text = text;
            }
        }

        /// <summary>
        /// Runs on the loading thread and forwards the load percentage and message to the UI
        /// thread. Errors from BeginInvoke, such as after the window is gone, are ignored.
        /// </summary>
        private void OnProjectLoading(object sender, LoadEventArgs e)
        {
            try
            {
                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { e.Percentage, e.Message });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Production events carry no percentage here, so the bar is reset to 0 while the label
        /// shows the item's display name.
        /// </summary>
        private void OnProjectProduction(object sender, ProductionEventArgs e)
        {
            try
            {
                this.BeginInvoke(new Advance(AdvanceProgressBar), new object[] { 0, e.GetDisplayName(null, false) });
            }
            catch
            {
            }
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelProductionMessage = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 8);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(392, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // labelProductionMessage
            // 
            this.labelProductionMessage.Location = new System.Drawing.Point(8, 40);
            this.labelProductionMessage.Name = "labelProductionMessage";
            this.labelProductionMessage.Size = new System.Drawing.Size(392, 40);
            this.labelProductionMessage.TabIndex = 1;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(167, 88);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // Progress
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(408, 120);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelProductionMessage);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Progress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Loading...";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The button's DialogResult of Cancel also closes the dialog. This handler records the
        /// cancellation and stops the worker.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            _canceled = true;
            this.StartBackgroundThread(null);
        }
    }
}
