/*
 * Dialog that asks for the file name of a new part in a project's package. Each text change runs
 * NormalizePartName, which appends the project's model extension unless the name already has an
 * accepted one; OK is enabled only for a non-null name without invalid path characters. When the
 * dialog closes with OK, OnFormClosing joins the target folder or the package directory with the
 * name. It refuses a path that an existing package part already uses and asks for confirmation
 * when the file already exists on disk. Callers read the result from PartName.
 */
using System;
using System.Windows.Forms;
using System.IO;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Common;
using System.Reflection;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Allows to type a file path to a part.
	/// </summary>
	public partial class NewPartForm : Form
	{
		/// <summary>
		/// Null when built with the parameterless constructor; OnFormClosing then skips every
		/// check.
		/// </summary>
		readonly Project _project;
        /// <summary>
        /// When null, the package directory is used instead.
        /// </summary>
        readonly string _targetFolder;
		/// <summary>
		/// Extension appended by NormalizePartName, set once in the constructor.
		/// </summary>
		readonly string _extension;
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="NewPartForm"/> class.
		/// </summary>
		public NewPartForm()
			: this(null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NewPartForm"/> class.
		/// </summary>
        /// <param name="project">The project.</param>
        /// <param name="targetFolder">The target folder.</param>
        public NewPartForm(Project project, string targetFolder)
		{
			InitializeComponent();
            buttonOK.Enabled = false;
			_project = project;
            _targetFolder = targetFolder;
			// Each link is checked, so a project without a package or root part falls back to the
			// default.
			if (_project != null && _project.Package != null && _project.Package.RootModelPart != null)
			{
				// Path.GetExtension keeps the leading dot, so a root part at "Main.abc" gives
				// ".abc".
				_extension = Path.GetExtension(_project.Package.RootModelPart.FilePath);
			}

			if (_extension == null)
			{
				_extension = SytaRa.License.Handler.GetValue<string>(2440, Assembly.GetExecutingAssembly());
			}

			// LOGO
			Icon = ImageLibrary.CodeFluentIcon;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Null while the text box yields no name, which keeps OK disabled.
		/// </summary>
		private string _partName;

		/// <summary>
		/// Gets the part name computed from the name entered by the user.
		/// </summary>
		/// <value>The part name computed from the name entered by the user.</value>
		public string PartName
		{
			get
			{
				return _partName;
			}
			private set
			{
				_partName = value;
			}
		}
		#endregion

        #region Methods

        /// <summary>
        /// Normalizes the part name.
        /// </summary>
        /// <param name="partName">Name of the part.</param>
        /// <param name="extension">The extension to append.</param>
        /// <returns>The normalized part name.</returns>
        public static string NormalizePartName(string partName, string extension)
        {
            if (extension == null)
            {
                extension = SytaRa.License.Handler.GetValue<string>(2440, Assembly.GetExecutingAssembly());
            }
            // A null result is returned as is.
            partName = ConvertUtilities.Nullify(partName, true);
            if (partName != null)
            {
                string partExtension = null;
                // Path.GetExtension can throw on invalid path characters; partExtension then stays
                // null and the extension is appended.
                try
                {
                    partExtension = Path.GetExtension(partName);
                }
                catch { }

                // Case-sensitive match against two fixed extensions and the given one; with
                // extension ".abc", "Orders" becomes "Orders.abc" while "Orders.abc" is kept.
                if (partExtension != SytaRa.License.Handler.GetValue<string>(2440, Assembly.GetExecutingAssembly()) && partExtension != SytaRa.License.Handler.GetValue<string>(1931, Assembly.GetExecutingAssembly()) && partExtension != extension)
                {
                    partName = partName + extension;
                }                
            }
            return partName;
        }
		#endregion

		#region Events

		private void OnValueChanged(object sender, EventArgs e)
		{
		    PartName = NormalizePartName(textBoxPartName.Text, _extension);
			// Also rejects names containing characters Path.GetInvalidPathChars lists.
			buttonOK.Enabled = PartName != null && PartName.IndexOfAny(Path.GetInvalidPathChars()) < 0;
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// Checks run only for user-initiated or unspecified closes.
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				if (DialogResult == DialogResult.OK && _project != null)
				{
				    // This branch reads _project.Package directly.
				    string folder = _targetFolder ?? _project.Package.DirectoryPath;
				    // If PartName is rooted, Path.Combine returns it unchanged and the folder is
				    // ignored.
				    string path = Path.Combine(folder, PartName);

					foreach (Part part in _project.Package.Parts)
					{
                        if (IOUtilities.PathIsEqual(part.AbsoluteFilePath, path))
                        {
                            MessageBox.Show(this, SytaRa.License.Handler.GetValue<string>(433, Assembly.GetExecutingAssembly()) + path + SytaRa.License.Handler.GetValue<string>(148, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(1952, Assembly.GetExecutingAssembly()));
                            // Cancelling the close keeps the dialog open so the name can be
                            // edited.
                            e.Cancel = true;
                            return;
                        }
					}

                    if (IOUtilities.FileExists(path))
                    {
                        // Choosing OK accepts the existing file; Cancel keeps the dialog open.
                        if (MessageBox.Show(this, SytaRa.License.Handler.GetValue<string>(1296, Assembly.GetExecutingAssembly()) + path + SytaRa.License.Handler.GetValue<string>(2958, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(1952, Assembly.GetExecutingAssembly()), MessageBoxButtons.OKCancel, (MessageBoxIcon)SytaRa.License.Handler.GetValue<int>(775, Assembly.GetExecutingAssembly())) == DialogResult.Cancel)
                        {
                            e.Cancel = true;
                        }
                    }
                }
			}
		}

		#endregion

	}
}
