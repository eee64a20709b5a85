/*
 * Type name editor whose control lists only enumeration types, through the ClrTypesOnlyEnums and
 * OnlyEnums options.
 */
using System;
using System.ComponentModel;

namespace GalreTo.Model.Design
{
    public class EnumTypeNameEditor : TypeNameEditor
    {
        public EnumTypeNameEditor()
        {
        }

        /// <summary>
        /// Create the TypeNameControl.
        /// </summary>
        protected override TypeNameControl CreateControl(Project project, IPartTypedObject obj, ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Passes the context's instance, or null when there is no context.
            return new TypeNameControl(project, (context != null) ? context.Instance : null, TypeNameControlOptions.ClrTypesOnlyEnums | TypeNameControlOptions.OnlyEnums);
        }
    }
}
