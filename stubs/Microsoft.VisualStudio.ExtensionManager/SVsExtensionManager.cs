// Stand-in for Visual Studio's extension manager service type (SVsExtensionManager). The package only asks
// the host for the service by this type and reaches the service object by reflection.
namespace Microsoft.VisualStudio.ExtensionManager
{
    public interface SVsExtensionManager
    {
    }
}
