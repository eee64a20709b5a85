// Jobs of issue 14: model explorer (022), its headless export, portable modeler (005), modeler dialogs (002).
// Without a licence file every model load ends at the licence gate: that is the expected result here.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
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

        // Opens `file` in `form` through its own Reload (as File > Open does after the file dialog), answers OK to the
        // first dialog of type `dialog` and returns its text; Application.Run returns only if the program exits.
        private static string LoadAndAnswerError(Form form, string file, Func<Form, bool> isErrorDialog)
        {
            string text = null;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            form.GetType().GetField("_firstTime", flags).SetValue(form, false);
            form.GetType().GetField("_fileName", flags).SetValue(form, file);
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (text == null && isErrorDialog(open))
                    {
                        foreach (Control c in open.Controls)
                            text += c.Text + "\n";
                        open.DialogResult = DialogResult.OK;
                        break;
                    }
                }
                if (text != null && !(form is GalreTo.View.ViewForm))
                    form.Close();
            };
            timer.Start();
            form.Shown += (s, e) => form.BeginInvoke(new Action(() => form.GetType().GetMethod("Reload", flags).Invoke(form, null)));
            Application.Run(form);
            timer.Dispose();
            return text;
        }

        [Fact]
        public void ModelExplorerLoadEndsInTheLicenceErrorDialogAndExits()
        {
            string text = null;
            RunSta(() => text = LoadAndAnswerError(new GalreTo.View.ViewForm(), WriteModel(), f => f is GalreTo.View.Error));
            Assert.Contains("LicenseException", text);
        }

        [Fact]
        public void HeadlessExportEndsAtTheLicenceGateWithoutWindowOrImage()
        {
            string model = WriteModel();
            string image = Path.ChangeExtension(model, ".png");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalreTo.View.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + model + "\" imgPath=\"" + image + "\"") { UseShellExecute = false };
            start.EnvironmentVariables.Remove("DISPLAY"); // no window can open: the export must not need one
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000), "the export must end by itself");
                Assert.Equal(0, process.ExitCode);
            }
            Assert.False(File.Exists(image));
        }

        [Fact]
        public void PortableModelerOpensAndAModelLoadEndsInItsErrorBox()
        {
            string text = null;
            RunSta(() => text = LoadAndAnswerError(new GalreTo.Modeler.Portable.Main(), WriteModel(), f => f.Text.EndsWith(" Error")));
            Assert.NotNull(text);
        }

        [Fact]
        public void ModelerDialogsOpenAndClose()
        {
            RunSta(() =>
            {
                ShowAndClose(new GalreTo.Modeler.Design.OptionsForm());
                ShowAndClose(new GalreTo.Modeler.Design.FontsAndColorsOptionsForm());
                ShowAndClose(new GalreTo.Modeler.Design.NewProject());
                ShowAndClose(new GalreTo.Modeler.Portable.AboutBox());
                ShowAndClose(new GalreTo.View.About());
            });
        }
    }
}
