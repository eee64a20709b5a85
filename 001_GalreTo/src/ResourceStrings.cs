using System.CodeDom.Compiler;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using SytaRa.License;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class ResourceStrings
{
    
    private static System.Resources.ResourceManager resourceManager;
    
    private static System.Globalization.CultureInfo resourceCulture;
    
    internal ResourceStrings()
    {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Resources.ResourceManager Resources
    {
        get
        {
			if ((object.ReferenceEquals(resourceManager, null)))
            {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager(SytaRa.License.Handler.GetValue<string>(2620, System.Reflection.Assembly.GetExecutingAssembly()), typeof(ResourceStrings).Assembly);
                resourceManager = temp;
            }
            return resourceManager;
        }
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Globalization.CultureInfo ResourceCulture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }
}
