using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Model.Design;
using FolderNameEditor = GalreTo.Model.Design.FolderNameEditor;
using Xunit;

namespace GalreTo.Tests.Design
{
    // Design-time half of GalreTo.Model: its forms and type editors. Windows run under Xvfb; no licence file exists here.
    public class DesignJobsTests
    {
        [Fact]
        public void ErrorFormShowsAnExceptionAndCloses()
        {
            ErrorForm form = new ErrorForm();
            form.ErrorLabel.Text = new InvalidOperationException("The model file was not found.").Message;
            form.Show();
            Application.DoEvents();
            Assert.True(form.Visible);
            Assert.NotNull(form.Icon);
            Assert.Equal("The model file was not found.", form.ErrorLabel.Text);
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void FormsWhoseLayoutReadsGatedConstantsEndInTheLicenceException()
        {
            Assert.IsType<LicenseException>(Unwrap(Record.Exception(() => new NewPackageForm())));
            Assert.IsType<LicenseException>(Unwrap(Record.Exception(() => new NewPartForm())));
            // the argument check comes before the gate
            Assert.Throws<ArgumentNullException>(() => new ChoosePersistenceLanguage(null));
        }

        [Fact]
        public void CodeEditorShowsTextAndGivesBackEditedText()
        {
            using (Form host = new Form())
            {
                CfqlEditorControl editor = new CfqlEditorControl(true);
                int changes = 0;
                editor.TextChanged += delegate { changes++; };
                host.Controls.Add(editor);
                host.Show();
                editor.Text = "load(string name) where Name = @name";
                TextBox box = Find<TextBox>(editor);
                Assert.True(editor.IsActiProInstalled);
                Assert.Equal("load(string name) where Name = @name", box.Text);

                box.Text = "load where Name = 'Joe'";
                Assert.Equal("load where Name = 'Joe'", editor.Text);
                Assert.Equal(2, changes);

                // without the syntax editor a plain text box does the same work
                LanguageEditorControl plain = new LanguageEditorControl(false, null);
                plain.Text = "select 1";
                Assert.False(plain.IsActiProInstalled);
                Assert.Equal("select 1", Find<TextBox>(plain).Text);
            }
        }

        [Fact]
        public void FolderNameEditorReturnsTheFolderTheDialogChose()
        {
            EditorService service = new EditorService { Answer = DialogResult.OK, Chosen = "/srv/models/out" };
            Assert.Equal("/srv/models/out", new FolderNameEditor().EditValue(null, service, "/srv/models"));
            Assert.Equal("/srv/models", service.Dialog.StartPath);
            Assert.True(service.Dialog.ShowNewFolderButton);

            service = new EditorService { Answer = DialogResult.Cancel, Chosen = "/elsewhere" };
            Assert.Equal("/srv/models", new FolderNameEditor().EditValue(null, service, "/srv/models"));
            Assert.Equal("/srv/models", new FolderNameEditor().EditValue(null, null, "/srv/models"));
        }

        [Fact]
        public void FilePathEditorReturnsThePortablePathOfTheFileTheDialogChose()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "model.xml");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "<model />");
            Environment.SetEnvironmentVariable("CF_TEMPLATES_PATH", folder);
            try
            {
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null)
                        return;
                    timer.Stop();
                    Find<ComboBox>(dialog, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    Find<Button>(dialog, b => b.Text.Replace("&", "") == "Open").PerformClick();
                };
                timer.Start();
                object value = new XmlFilePathEditor().EditValue(null, new EditorService(), null);
                timer.Dispose();
                // a file under a templates folder variable is stored through the variable
                Assert.Equal(Path.Combine("%CF_TEMPLATES_PATH%", "model.xml"), value);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CF_TEMPLATES_PATH", null);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SqlCeConnectionStringEditorGivesBackAConnectionStringForAConnectionString()
        {
            SqlCeEditor editor = new SqlCeEditor();
            Assert.Equal("/srv/data/shop.sdf", editor.From("Data Source=/srv/data/shop.sdf"));
            Assert.Equal("Data Source=/srv/data/other.sdf", editor.To("/srv/data/other.sdf"));

            // a plain path stays a plain path
            editor = new SqlCeEditor();
            Assert.Equal("/srv/data/shop.sdf", editor.From("/srv/data/shop.sdf"));
            Assert.Equal("/srv/data/other.sdf", editor.To("/srv/data/other.sdf"));
        }

        [Fact]
        public void EnumComboBoxSelectsByNameTextOrValue()
        {
            EnumComboBox<DayOfWeek> combo = new EnumComboBox<DayOfWeek>();
            Assert.Equal(7, combo.Items.Count);
            combo.SelectedValue = DayOfWeek.Friday;
            Assert.Equal(DayOfWeek.Friday, combo.SelectedValue);
            ((EnumComboBox)combo).SelectedValue = "monday";
            Assert.Equal(DayOfWeek.Monday, combo.SelectedValue);
            ((EnumComboBox)combo).SelectedValue = "no such day";
            Assert.Equal(DayOfWeek.Monday, combo.SelectedValue);
            Assert.Throws<ArgumentException>(() => new EnumComboBox(typeof(AttributeTargets)));
        }

        [Fact]
        public void NewRuleDescriptorsKeepWhatTheUserChooses()
        {
            // a new transaction rule starts as a TransactionScope one and takes the type chosen in the grid
            GalreTo.Model.Design.Rules.TransactionRuleDescriptor transaction = new GalreTo.Model.Design.Rules.TransactionRuleDescriptor();
            Assert.Equal(GalreTo.Model.Rules.TransactionType.TransactionScope, transaction.TransactionType);
            transaction.TransactionType = GalreTo.Model.Rules.TransactionType.Ado;
            Assert.Equal(GalreTo.Model.Rules.TransactionType.Ado, transaction.TransactionType);

            // a lookup given as values only lists each value under its own text
            Levels levels = new Levels();
            object chosen = new LookupEditor().EditValue(new Context(levels, "Level"), new EditorService(), 2);
            Assert.Equal("2", chosen);
        }

        private sealed class Levels
        {
            [LookupValues(typeof(int), 1, 2, 4)]
            public int Level { get; set; }
        }

        private sealed class Context : ITypeDescriptorContext
        {
            public Context(object instance, string property)
            {
                Instance = instance;
                PropertyDescriptor = TypeDescriptor.GetProperties(instance)[property];
            }

            public IContainer Container { get { return null; } }
            public object Instance { get; private set; }
            public PropertyDescriptor PropertyDescriptor { get; private set; }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            public object GetService(Type serviceType) { return null; }
        }

        private static Exception Unwrap(Exception e)
        {
            while ((e is TypeInitializationException || e is System.Reflection.TargetInvocationException) && e.InnerException != null)
                e = e.InnerException;
            return e;
        }

        private static T Find<T>(Control control, Func<T, bool> match = null) where T : Control
        {
            T t = control as T;
            if (t != null && (match == null || match(t)))
                return t;
            foreach (Control child in control.Controls)
            {
                T found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        private sealed class SqlCeEditor : SqlCeConnectionStringEditor
        {
            public string From(object value) { return ConvertFrom(value); }
            public object To(string path) { return ConvertTo(path); }
        }

        // the property grid's side: the editor service, which may also own the folder dialog
        private sealed class EditorService : Control, IServiceProvider, IWindowsFormsEditorService, FolderNameEditor.IFolderBrowserDialogOwner
        {
            public DialogResult Answer;
            public string Chosen;
            public FolderDialog Dialog;

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            }

            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
            public DialogResult ShowDialog(Form dialog) { return dialog.ShowDialog(); }

            public FolderNameEditor.IFolderBrowserDialog CreateFolderBrowserDialog(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                Dialog = new FolderDialog { Answer = Answer, Chosen = Chosen };
                return Dialog;
            }
        }

        private sealed class FolderDialog : FolderNameEditor.IFolderBrowserDialog
        {
            public DialogResult Answer;
            public string Chosen;
            public string StartPath;
            public event EventHandler HelpRequest { add { } remove { } }
            public bool ShowNewFolderButton { get; set; }
            public string SelectedPath { get; set; }
            public string Description { get; set; }
            public object Tag { get; set; }
            public Environment.SpecialFolder RootFolder { get; set; }
            public void Reset() { }

            public DialogResult ShowDialog(IWin32Window window)
            {
                StartPath = SelectedPath;
                if (Answer == DialogResult.OK)
                    SelectedPath = Chosen;
                return Answer;
            }
        }
    }
}
