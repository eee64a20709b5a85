/*
 * Defines the project's build property page, titled "Build". When licensed it shows a
 * ProjectBuildPropertyPageControl linked back to the page; otherwise it shows the not-activated
 * control.
 */
using System.Runtime.InteropServices;

using GalreTo.Modeler.Package.PropertyPages;

namespace GalreTo.Modeler.Package.PropertyPages
{
    [Guid("00000005-0008-0000-0000-000000c0def1")]
    [ComVisible(true)]
    public class ProjectBuildPropertyPage : BasePropertyPage
    {
        public ProjectBuildPropertyPage()
        {
            if (!GalreToPackage.IsLicensed)
            {
                // Assigned through base, so the typed Control getter returns null for this page.
                base.Control = new NotActivatedPropertyPageControl();
            }
            else
            {
                var control = new ProjectBuildPropertyPageControl();
                control.Page = this;
                this.Control = control;
            }
            Name = "Build";
        }

        public new ProjectBuildPropertyPageControl Control
        {
            get
            {
                return base.Control as ProjectBuildPropertyPageControl;
            }
            set
            {
                base.Control = value;
            }
        }

        /// <summary>
        /// Always succeeds, so Apply reports the page clean and returns S_OK.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
    }
}
