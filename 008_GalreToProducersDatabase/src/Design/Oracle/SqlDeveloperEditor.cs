using System;
using System.ComponentModel;
using GalreTo.Model.Design;

namespace GalreTo.Producers.Database.Design.Oracle
{
    /// <summary>
    /// Launches Oracle SQL Developer from the producer's property grid.
    /// </summary>
    public class SqlDeveloperEditor : ToolEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The launcher script is tried first, then the executable.
            if (!LanchApplication("sqldeveloper.exe"))
            {
                LanchApplication("sqldeveloper");
            }

            return base.EditValue(context, provider, value);
        }
    }
}
