/*
 * Defines the project's general property page. When the package is licensed, it shows an advanced
 * property grid that fills the control and is bound to the Project being edited; otherwise it
 * shows the not-activated control. SetObject unwraps the incoming object to a Project, points the
 * grid at it and stores the object in the base array. Handler's interactive and license flags are
 * switched off during that work and set back to true afterwards.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.PropertyPages
{
    public class GeneralPropertyPageControl : BasePropertyPageControl
    {
        public GeneralPropertyPageControl()
        {
            InitializeComponent();
            // The grid is sized to the control and then docked, so it keeps filling the control
            // after resizes.
            Grid = new AdvancedPropertyGrid();
            Grid.Width = Width;
            Grid.Height = Height;
            Grid.Dock = DockStyle.Fill;
            Controls.Add(Grid);
        }

        public AdvancedPropertyGrid Grid
        {
            get;
            private set;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GeneralPropertyPageControl
            // 
            this.Name = "GeneralPropertyPageControl";
            this.Size = new System.Drawing.Size(569, 465);
            this.ResumeLayout(false);

        }
    }

    [Guid("00000005-0007-0000-0000-000000c0def1")]
    [ComVisible(true)]
    public class GeneralPropertyPage : BasePropertyPage
    {
        public GeneralPropertyPage()
        {
            if (!GalreToPackage.IsLicensed)
            {
                // Assigned through base because the typed Control property accepts only a
                // GeneralPropertyPageControl; its getter then returns null for this page.
                base.Control = new NotActivatedPropertyPageControl();
            }
            else
            {
                Control = new GeneralPropertyPageControl();
                // Linking the control back to the page subscribes it to ConfigurationChanged.
                Control.Page = this;
            }
            // Replaces the name that would be derived from the type.
            Name = "Project";
        }

        public new GeneralPropertyPageControl Control
        {
            get
            {
                return base.Control as GeneralPropertyPageControl;
            }
            set
            {
                base.Control = value;
            }
        }

        protected override void SetObject(int index, object obj)
        {
            Handler.IsInteractive = false;
            Handler.ThrowOnInvalidLicense = false;
            Handler.WarnOnInvalidLicense = false;

            try
            {
                var model = obj as Project;
                if (model == null)
                {
                    // An object that is not a Project may be a component wrapper; any other object
                    // leaves model null, which clears the grid.
                    IComponentWrapper wrapper = obj as IComponentWrapper;
                    if (wrapper != null)
                    {
                        model = wrapper.Component as Project;
                    }
                }

                // Control is null on the unlicensed path, where the control is not a
                // GeneralPropertyPageControl.
                if (Control != null)
                {
                    Control.Grid.SelectedObject = model;
                }
                base.SetObject(index, obj);
            }
            finally
            {
                // The finally block sets every flag to true whatever its value was before the
                // call.
                Handler.IsInteractive = true;
                Handler.ThrowOnInvalidLicense = true;
                Handler.WarnOnInvalidLicense = true;
            }
        }

        public override bool ApplyChanges()
        {
            // Always succeeds, so Apply reports the page clean and returns S_OK.
            return true;
        }
    }
}
