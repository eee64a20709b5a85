// Model explorer (022), its headless export, portable modeler (005), modeler dialogs (002), started as users start them.
// Without a licence file every model load ends at the licence gate: that is the expected result here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GalreTo.Tests.Modeler
{
    public class ModelerJobsTests
    {
        // any model file: the load stops at the licence gate before the content matters
        private static string WriteModel()
        {
            string path = Path.Combine(Path.GetTempPath(), "modeler-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<project defaultNamespace=\"Sample\"><entity name=\"Customer\" /></project>");
            return path;
        }

        private static void RunSta(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(120000), "the UI thread did not end");
            if (error != null)
                throw new Exception("UI thread failed", error);
        }

        private static void ShowAndClose(Form form)
        {
            form.Show();
            Application.DoEvents();
            Assert.True(form.Visible);
            form.Close();
            form.Dispose();
        }

        // Opens `file` in `form` through its own Reload (as File > Open does after the file dialog), errors going to the
        // program's own thread-exception handler; answers the first error dialog with `answer` and returns its text.
        // Application.Run returns once the program exits.
        private static string LoadAndAnswerError(Form form, string file, Func<Form, bool> isErrorDialog, DialogResult answer)
        {
            string text = null;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            form.GetType().GetField("_firstTime", flags).SetValue(form, false);
            form.GetType().GetField("_fileName", flags).SetValue(form, file);
            MethodInfo handler = form.GetType().GetMethod("Application_ThreadException", flags);
            var reload = (Action)Delegate.CreateDelegate(typeof(Action), form, form.GetType().GetMethod("Reload", flags));
            var answerer = new System.Windows.Forms.Timer { Interval = 300 };
            answerer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (text == null && isErrorDialog(open))
                    {
                        foreach (Control c in open.Controls)
                            text += c.Text + "\n";
                        open.DialogResult = answer;
                        return;
                    }
                }
            };
            answerer.Start();
            // started from a message as a menu click is; its exception routed as the .NET message loop routes it
            // (Mono's lets a timer's exception escape). A timer tick does not re-enter, hence the second timer.
            var starter = new System.Windows.Forms.Timer { Interval = 300 };
            starter.Tick += (s, e) =>
            {
                starter.Stop();
                try { reload(); }
                catch (Exception ex) { handler.Invoke(form, new object[] { form, new ThreadExceptionEventArgs(ex) }); }
            };
            starter.Start();
            Application.Run(form);
            answerer.Dispose();
            starter.Dispose();
            return text;
        }

        // The licence exception reaches ShowError inside the TypeInitializationException of Project's static
        // constructor, so only Cancel ends the program here (ShowError exits on a bare licence exception whatever the answer).
        [Fact]
        public void ModelExplorerLoadEndsInTheLicenceErrorDialogAndExits()
        {
            string text = null;
            RunSta(() => text = LoadAndAnswerError(new GalreTo.View.ViewForm(), WriteModel(), f => f is GalreTo.View.Error, DialogResult.Cancel));
            Assert.Contains("LicenseException", text);
        }

        // Tools > Icon Cache Tools and the templates cache clearing need no project and no licence. The clearing is run on
        // a folder of its own (the menu clears the shared default templates cache): its dialog must close by itself, also
        // when the folder is missing.
        [Fact]
        public void ModelExplorerCacheToolsRunWithoutProject()
        {
            RunSta(() =>
            {
                string cache = Path.Combine(Path.GetTempPath(), "modeler-cache-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(cache, "sub"));
                File.WriteAllText(Path.Combine(cache, "a.cs"), "");
                File.WriteAllText(Path.Combine(cache, "sub", "b.cs"), "");
                new GalreTo.View.Progress().ShowDeleteCacheDialog(null, cache);
                Assert.Empty(Directory.GetFileSystemEntries(cache));
                Directory.Delete(cache);
                new GalreTo.View.Progress().ShowDeleteCacheDialog(null, cache);

                var form = new GalreTo.View.ViewForm();
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                form.GetType().GetField("_firstTime", flags).SetValue(form, false); // the runner's arguments are no model
                form.Show();
                bool enabled = false;
                var answerer = new System.Windows.Forms.Timer { Interval = 300 };
                answerer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open is GalreTo.View.IconCache)
                        {
                            open.Controls["textBoxExtension"].Text = ".txt";
                            enabled = open.Controls["buttonSaveAs"].Enabled && ((PictureBox)open.Controls["pictureBox1"]).Image != null;
                            open.Close();
                            return;
                        }
                    }
                };
                answerer.Start();
                ((MenuItem)form.GetType().GetField("menuIconCache", flags).GetValue(form)).PerformClick();
                answerer.Dispose();
                form.Close();
                Assert.True(enabled);
            });
        }

        [Fact]
        public void HeadlessExportEndsAtTheLicenceGateWithoutWindowOrImage()
        {
            string model = WriteModel();
            string image = Path.ChangeExtension(model, ".png");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalreTo.View.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + model + "\" /imgPath:\"" + image + "\"") { UseShellExecute = false };
            start.EnvironmentVariables.Remove("DISPLAY"); // no window can open: the export must not need one
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000), "the export must end by itself");
                Assert.Equal(0, process.ExitCode);
            }
            Assert.False(File.Exists(image));
        }

        // File > Open ends in Reload's error box with this exception; the load itself names no WPF type, so Mono runs it.
        [Fact]
        public void PortableModelerOpensItsWindowAndItsLoadReachesTheLicenceGate()
        {
            RunSta(() =>
            {
                var form = new GalreTo.Modeler.Portable.Main();
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                form.GetType().GetField("_firstTime", flags).SetValue(form, false); // the runner's arguments are no model
                form.Show();
                form.GetType().GetField("_fileName", flags).SetValue(form, WriteModel());
                var e = Assert.Throws<TargetInvocationException>(() => form.GetType().GetMethod("SafeReload", flags).Invoke(form, null));
                Assert.IsType<GalreTo.Runtime.GalreToLicenseException>(e.InnerException.InnerException);
                form.Close();
            });
        }

        [DllImport("libX11")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11")] private static extern int XFree(IntPtr data);
        [DllImport("libX11")] private static extern int XCloseDisplay(IntPtr display);

        // titles of the top-level windows on the display, whichever process shows them
        private static List<string> WindowTitles()
        {
            var titles = new List<string>();
            IntPtr display = XOpenDisplay(null);
            XQueryTree(display, XDefaultRootWindow(display), out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            for (int i = 0; i < count; i++)
            {
                if (XFetchName(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), out IntPtr name) != 0 && name != IntPtr.Zero)
                {
                    titles.Add(Marshal.PtrToStringAnsi(name));
                    XFree(name);
                }
            }
            if (children != IntPtr.Zero)
                XFree(children);
            XCloseDisplay(display);
            return titles;
        }

        // `GalreTo.Modeler.Portable.exe model` loads the model once its window shows (the form is covered by its panels, so
        // it gets no paint of its own): the load ends in one licence error box.
        [Fact]
        public void PortableModelerStartedWithAModelShowsOneLoadError()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalreTo.Modeler.Portable.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + WriteModel() + "\"") { UseShellExecute = false }))
            {
                try
                {
                    Func<int> errorBoxes = () => WindowTitles().FindAll(t => t.EndsWith(" - Portable Modeler Error")).Count;
                    for (int i = 0; i < 120 && errorBoxes() == 0 && !process.HasExited; i++)
                        Thread.Sleep(500);
                    Thread.Sleep(2000);
                    Assert.Equal(1, errorBoxes());
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }
        }

        // The code editor's text box fills the editor, so a method's query shows on several lines.
        [Fact]
        public void CodeEditorTextBoxFillsTheEditor()
        {
            RunSta(() =>
            {
                using (Form host = new Form())
                {
                    var editor = new GalreTo.Model.Design.CfqlEditorControl(true) { Dock = DockStyle.Fill };
                    host.Controls.Add(editor);
                    host.Show();
                    Application.DoEvents();
                    Control box = editor;
                    while (!(box is TextBox))
                        box = box.Controls[0];
                    Assert.Equal(editor.ClientSize.Height, box.Height);
                }
            });
        }

        [Fact]
        public void ModelerDialogsOpenAndClose()
        {
            RunSta(() =>
            {
                // the options grid's level tab reads its image through the licence handler: gated without a licence
                Assert.IsType<System.ComponentModel.LicenseException>(Record.Exception(() => new GalreTo.Modeler.Design.OptionsForm()));
                Assert.IsType<System.ComponentModel.LicenseException>(Record.Exception(() => new GalreTo.Modeler.Design.FontsAndColorsOptionsForm()));
                ShowAndClose(new GalreTo.Modeler.Design.NewProject());
                ShowAndClose(new GalreTo.Modeler.Portable.AboutBox());
                ShowAndClose(new GalreTo.View.About());
            });
        }

        // A list sorted by tags puts untagged rows last, whichever side of the comparison they are on.
        [Fact]
        public void ListViewComparerPutsUntaggedItemsLast()
        {
            var comparer = new GalreTo.Modeler.Design.ListViewComparer<int>();
            var tagged = new ListViewItem("Customer") { Tag = 1 };
            var untagged = new ListViewItem("Order");
            Assert.Equal(-1, comparer.Compare(tagged, untagged));
            Assert.Equal(1, comparer.Compare(untagged, tagged));
        }

        // A tree list scrolled sideways, then widened past its columns, lays its tree out at its own width again.
        [Fact]
        public void TreeViewListFitsItsWidthOnceTheScrollbarHides()
        {
            RunSta(() =>
            {
                using (Form host = new Form { ClientSize = new System.Drawing.Size(700, 300) })
                {
                    var list = new GalreTo.Modeler.Design.TreeViewList { Height = 200 };
                    list.Columns.Add("Name", 150);
                    list.Columns.Add("Value", 150);
                    host.Controls.Add(list);
                    host.Show();
                    list.Width = 200;
                    Application.DoEvents();
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                    var scrollBar = (HScrollBar)list.GetType().GetField("_hs", flags).GetValue(list);
                    var tree = (Control)list.GetType().GetField("_treeView", flags).GetValue(list);
                    Assert.True(scrollBar.Visible);
                    scrollBar.Value = 50;
                    list.Width = 600;
                    Application.DoEvents();
                    Assert.False(scrollBar.Visible);
                    Assert.Equal(list.Width - list.Padding.Horizontal, tree.Width);
                }
            });
        }

        // A format parsed without a target type keeps its IF condition, read from the target it is evaluated on.
        [Fact]
        public void UntypedFormatConditionIsReadFromTheTarget()
        {
            var condition = Assert.Single(GalreTo.Modeler.Utilities.FormatEvaluator.Parse("a<IF condition=Length==3>b</IF>c", false).Conditions);
            Assert.True(condition.Evaluate("Bob"));
            Assert.False(condition.Evaluate("Al"));
        }

        // A quoted condition attribute of a format's IF tag is read without its quotes.
        [Fact]
        public void QuotedFormatConditionIsReadWithoutItsQuotes()
        {
            var condition = Assert.Single(GalreTo.Modeler.Utilities.FormatEvaluator.Parse("a<IF condition=\"Length == 3\">b</IF>c", false).Conditions);
            Assert.True(condition.Evaluate("Bob"));
        }

        // A condition that can't be evaluated gives its default value when errors aren't thrown, and a format with a trailing colon is parsed.
        [Fact]
        public void FormatErrorsGiveTheDefaults()
        {
            var condition = Assert.Single(GalreTo.Modeler.Utilities.FormatEvaluator.Parse("a<IF condition=\"Length&gt;'x'\" defaultValue=\"true\">b</IF>c", false).Conditions);
            Assert.True(condition.Evaluate("Bob"));
            Assert.NotNull(GalreTo.Modeler.Utilities.FormatEvaluator.Parse("x{Length:}y", true));
        }
    }
}
