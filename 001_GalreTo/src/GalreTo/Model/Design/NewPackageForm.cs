using System;
using System.Windows.Forms;
using System.Reflection;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Allows to type a file path to a new CodeFluent Model package.
    /// </summary>
    public partial class NewPackageForm : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewPackageForm"/> class.
        /// </summary>
        public NewPackageForm()
        {
            InitializeComponent();
            // OK stays disabled until the text box holds a value that OnValueChanged turns into a
            // non-null PackagePath.
            buttonOK.Enabled = false;

            // LOGO
            Icon = ImageLibrary.CodeFluentIcon;
        }

        private string _targetDirectory;

        /// <summary>
        /// Gets or sets the target directory.
        /// </summary>
        /// <value>The target directory.</value>
        public string TargetDirectory
        {
            get
            {
                return _targetDirectory;
            }
            set
            {
                _targetDirectory = value;
            }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            // PackagePath is what callers read after the dialog closes, and OK is enabled only
            // while it is non-null.
            PackagePath = ConvertUtilities.Nullify(textBoxFileName.Text, true);
            buttonOK.Enabled = PackagePath != null;
        }

        private string _packagePath;

        /// <summary>
        /// Gets the full path to the package.
        /// </summary>
        /// <value>The full path.</value>
        public string PackagePath
        {
            get
            {
                return _packagePath;
            }
            private set
            {
                _packagePath = value;
            }
        }

        private void OnBrowse(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.CheckPathExists = true;
            sfd.ValidateNames = true;
            // A null TargetDirectory leaves the dialog to pick its own starting folder.
            sfd.InitialDirectory = TargetDirectory;
            sfd.DefaultExt = SytaRa.License.Handler.GetValue<string>(1931, Assembly.GetExecutingAssembly());
            sfd.Filter = PackageFilePathEditor.PackageFilter;

            if (sfd.ShowDialog(this) == DialogResult.OK)
            {
                // Setting Text raises TextChanged, so PackagePath and the OK button are refreshed
                // through OnValueChanged, not here.
                textBoxFileName.Text = sfd.FileName;
            }
        }
    }
}
