/*
 * Marker Window subtype that Window.IsMaster and ContentWindow's master lookup recognize by type.
 */
namespace GalreTo.Model.UI.ControlDefinitions
{
    using GalreTo.Runtime.Utilities;
    using System.Xml;

    public class MasterWindow : Window
    {
        protected MasterWindow(Application application, int index, XmlElement element)
            : base(application, index, element)
        {
        }

    }
}
