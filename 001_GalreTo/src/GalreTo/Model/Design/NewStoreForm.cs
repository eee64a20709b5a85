/*
 * Collects a new store name in a modal dialog. Typing updates StoreName and enables OK only while
 * the name is non-null. On an OK close, the closing handler rejects names already used by a store
 * in the project, ignoring case.
 */
using System;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

using SytaRa.License;
using System.Reflection;
namespace GalreTo.Model.Design
{
    public partial class NewStoreForm : Form
    {
        private readonly Project m_project;

        public NewStoreForm()
            : this(null)
        {
        }

        public NewStoreForm(Project project)
        {
            InitializeComponent();
            // OK starts disabled because the box is empty until TextChanged first fires.
            m_buttonOK.Enabled = false;
            m_project = project;
            Icon = ImageLibrary.GalreToIcon;
        }
        
        private string m_name;
        public string StoreName
        {
            get { return m_name; }
            private set { m_name = value; }
        }

        private void OnTextBoxStoreNameTextChanged(object sender, EventArgs e)
        {
            StoreName = ConvertUtilities.Nullify(m_textBoxStoreName.Text, true);
            m_buttonOK.Enabled = StoreName != null;
        }

        private void NewStoreFormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-initiated or unspecified closes are checked, so closes such as application
            // shutdown skip validation.
            if (e.CloseReason != CloseReason.UserClosing && e.CloseReason != CloseReason.None)
                return;

            if (DialogResult != DialogResult.OK)
                return;

            // validate the name is unique (case-insensitive)
            if (m_project != null)
            {
                // Without a project, as with the parameterless constructor, any name is accepted.
                // Otherwise "Main" is rejected if a store "MAIN" exists.
                foreach (Store store in m_project.Stores)
                {
                    if (String.Compare(store.Name, this.StoreName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        MessageBox.Show(this, DesignConstants.ErrorStoreNameAlreadyExists + StoreName + DesignConstants.ErrorDot,SytaRa.License.Handler.GetValue<string>(1952, Assembly.GetExecutingAssembly()));
                        // Cancelling keeps the dialog open so the name can be edited, and break
                        // stops after the first match.
                        e.Cancel = true;
                        break;
                    }
                }
            }
        }
    }
}
