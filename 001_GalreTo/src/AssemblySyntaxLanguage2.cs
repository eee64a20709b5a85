/*
 * Creates a dynamic syntax language from this assembly, named by the assembly's simple name plus a
 * configured suffix.
 */
using System.Reflection;

using ActiproSoftware.SyntaxEditor.Addons.Dynamic;

internal class AssemblySyntaxLanguage2 : DynamicSyntaxLanguage
{
    public AssemblySyntaxLanguage2()
        : base(Assembly.GetExecutingAssembly(), string.Concat(Assembly.GetExecutingAssembly().GetName().Name, SytaRa.License.Handler.GetValue<string>(1392, Assembly.GetExecutingAssembly())), 0)
    {
    }
}
