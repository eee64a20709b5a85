/*
 * Defines the editor's syntax language by passing the dynamic language base this assembly and a
 * key made of the assembly's simple name plus a suffix fetched through Handler.
 */
using System.Reflection;
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using SytaRa.License;
namespace GalreTo.Model.CodeEditor
{
    internal class CodeSyntaxLanguage : DynamicSyntaxLanguage
    {
        public CodeSyntaxLanguage()
            : base(Assembly.GetExecutingAssembly(), 
            Assembly.GetExecutingAssembly().GetName().Name
            + Handler.GetValue<string>(3326, Assembly.GetExecutingAssembly()), 0)
        {
        }
    }
}
