using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// The model's new store dialog; on OK the store is added to the project (as the store editor does).
    /// </summary>
    public class NewStore : NewStoreForm
    {
        private readonly Project _project;

        public NewStore(Project project)
            : base(project)
        {
            _project = project;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (DialogResult != DialogResult.OK || _project == null)
                return;

            Store store = new Store();
            store.Name = StoreName;
            _project.Stores.Add(store);
        }
    }
}
