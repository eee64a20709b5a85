/*
 * Defines a dynamic syntax language loaded from this assembly, keyed by the assembly name joined
 * with a suffix fetched from Handler by id 5.
 */
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using System;
using System.Reflection;
using SytaRa.License;

namespace GalreTo.Model
{
    internal class DatabaseActionSyntaxLanguage : DynamicSyntaxLanguage
    {
        public DatabaseActionSyntaxLanguage()
            : base(Assembly.GetExecutingAssembly(), String.Concat(Assembly.GetExecutingAssembly().GetName().Name, Handler.GetValue<string>(5, Assembly.GetExecutingAssembly())), 0)
        {
        }
    }
}
