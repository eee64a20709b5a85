/*
 * Defines an ActiproSoftware SyntaxEditor dynamic syntax language whose definition comes from the
 * executing assembly.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.CodeDom;
using System.CodeDom.Compiler;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using System.Reflection;

internal class AssemblySyntaxLanguage : DynamicSyntaxLanguage
{

    /// <summary>
    /// The second base argument is the assembly's simple name followed by the string the handler
    /// returns for 261.
    /// </summary>
    public AssemblySyntaxLanguage()
        : base(System.Reflection.Assembly.GetExecutingAssembly(), (System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + (SytaRa.License.Handler.GetValue<string>(261, System.Reflection.Assembly.GetExecutingAssembly()))), 0)
    {
    }
}
