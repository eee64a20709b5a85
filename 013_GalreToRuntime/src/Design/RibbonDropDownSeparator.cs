/*
 * A drop-down entry that the list shows as a menu separator line.
 */
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class RibbonDropDownSeparator : RibbonDropDownItem
    {
        public RibbonDropDownSeparator() { }
    }
}
