using System.Windows.Forms;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Automation
{
    /// <summary>
    /// The model property grid as UI automation sees it: a table named after its accessible name
    /// whose value is the object it shows.
    /// </summary>
    public class AdvancedPropertyGridAutomation : AdvancedPropertyGrid
    {
        protected override AccessibleObject CreateAccessibilityInstance()
        {
            return new PropertyGridAccessibleObject(this);
        }

        private sealed class PropertyGridAccessibleObject : ControlAccessibleObject
        {
            private readonly AdvancedPropertyGridAutomation _grid;

            public PropertyGridAccessibleObject(AdvancedPropertyGridAutomation grid)
                : base(grid)
            {
                _grid = grid;
            }

            public override AccessibleRole Role
            {
                get { return AccessibleRole.Table; }
            }

            public override string Value
            {
                get { return _grid.SelectedObject == null ? null : _grid.SelectedObject.ToString(); }
                set { }
            }
        }
    }
}
