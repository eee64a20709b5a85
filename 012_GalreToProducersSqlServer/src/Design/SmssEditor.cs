/*
 * Tries launch targets in turn and stops at the first one that succeeds, then returns the base
 * editor's result.
 */
namespace GalreTo.Producers.SqlServer.Design
{
    using System;
    using System.ComponentModel;

    using GalreTo.Model.Design;

    public class SmssEditor : ToolEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Falls back to the third target only when neither of the first two reports success.
            if (!LanchApplication("sqlwb.sql.9.0") && !LanchApplication("ssms.exe"))
            {
                LanchApplication("sqlwb.exe");
            }

            return base.EditValue(context, provider, value);
        }
    }
}
