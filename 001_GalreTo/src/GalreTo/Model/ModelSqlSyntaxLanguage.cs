/*
 * Defines a dynamic syntax language loaded from this assembly, keyed by the assembly name joined
 * with a suffix fetched from Handler by id 3322.
 */
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using System;
using System.Reflection;
using SytaRa.License;

namespace GalreTo.Model
{
    internal class ModelSqlSyntaxLanguage : DynamicSyntaxLanguage
    {
        public ModelSqlSyntaxLanguage()
            : base(Assembly.GetExecutingAssembly(), String.Concat(Assembly.GetExecutingAssembly().GetName().Name, Handler.GetValue<string>(3322, Assembly.GetExecutingAssembly())), 0)
        {
        }
    }
}
