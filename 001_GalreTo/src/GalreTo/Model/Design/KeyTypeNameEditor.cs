/*
 * Supplies a type-name editor whose control lists only key types, built from the project and the
 * context's instance, which is null when there is no context.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using GalreTo.Model.Design;

namespace GalreTo.Model.Design
{
    public class KeyTypeNameEditor : TypeNameEditor
    {
        public KeyTypeNameEditor() : base()
        {
        }

        protected override TypeNameControl CreateControl(Project project, IPartTypedObject obj, ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return new TypeNameControl(project, context?.Instance, TypeNameControlOptions.KeyTypesOnly);
        }


    }
}
