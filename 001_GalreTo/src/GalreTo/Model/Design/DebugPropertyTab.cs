using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid tab shown when debug properties are on: every property of the selected object, whatever its
    /// model level.
    /// </summary>
    public class DebugPropertyTab : PropertyTab
    {
        private Bitmap _bitmap;

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, System.Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(component, attributes);
        }

        public override PropertyDescriptorCollection GetProperties(object component, System.Attribute[] attributes)
        {
            return GetProperties(null, component, attributes);
        }

        public override Bitmap Bitmap
        {
            get
            {
                if (_bitmap == null)
                    _bitmap = new Bitmap(16, 16);
                return _bitmap;
            }
        }

        public override string TabName
        {
            get { return "Debug"; }
        }
    }
}
