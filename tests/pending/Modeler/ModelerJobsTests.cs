// DRAFT for tests/GalreTo.Tests/Modeler/ (issue 14). Not in the test project yet: GalreTo.Modeler, GalreTo.View and
// GalreTo.Modeler.Portable do not compile until GalreTo.Model does. Needs ProjectReferences to 002, 005 and 022.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Runtime;
using Xunit;

namespace GalreTo.Tests.Modeler
{
    public class ModelerJobsTests
    {
        // any model file: without a licence file the load ends at the licence gate before the content matters
        private static string WriteModel()
        {
            string path = Path.Combine(Path.GetTempPath(), "modeler-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<project defaultNamespace=\"Sample\"><entity name=\"Customer\" /></project>");
            return path;
        }

        private static bool IsLicenceFailure(Exception e)
        {
            for (; e != null; e = e.InnerException)
            {
                if (e is GalreToLicenseException || e is LicenseException)
                    return true;
            }
            return false;
        }

        private static void RunSta(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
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

        [Fact]
        public void ModelExplorerOpensItsWindowAndAModelEndsAtTheLicenceGate()
        {
            RunSta(() => ShowAndClose(new GalreTo.View.ViewForm()));
            var e = Record.Exception(() => new Project().Load(WriteModel()));
            Assert.True(IsLicenceFailure(e), "expected the licence exception, got " + e);
        }

        [Fact]
        public void HeadlessExportExitsWithoutWindowOrImage()
        {
            string model = WriteModel();
            string image = Path.ChangeExtension(model, ".png");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalreTo.View.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + model + "\" imgPath=\"" + image + "\"") { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000), "the export must end by itself, no window waits");
                Assert.Equal(0, process.ExitCode);
            }
            Assert.False(File.Exists(image));
        }

        [Fact]
        public void PortableModelerOpensItsWindow()
        {
            RunSta(() => ShowAndClose(new GalreTo.Modeler.Portable.Main()));
        }

        [Fact]
        public void ModelerDialogsOpenAndClose()
        {
            RunSta(() =>
            {
                ShowAndClose(new GalreTo.Modeler.Design.OptionsForm());
                ShowAndClose(new GalreTo.Modeler.Design.FontsAndColorsOptionsForm());
                ShowAndClose(new GalreTo.Modeler.Portable.AboutBox());
                ShowAndClose(new GalreTo.Modeler.Design.NewProject());
            });
        }
    }
}
