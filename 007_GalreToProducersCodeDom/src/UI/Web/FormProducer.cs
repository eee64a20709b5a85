/*
 * Generates a web form control class for an entity, deriving from the runtime FormControl. It
 * follows the same steps as the data source producer: an optional default command, then load-set
 * and new-entity members, then save, delete, load and key-copy members once a save method is
 * found.
 */
using System.CodeDom;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public class FormProducer : WebControlProducer
    {
        public FormProducer(WebControlProducerConfiguration configuration) : 
            base(configuration)
        {
        }

        /// <summary>
        /// Casts BaseType, so a producer configured for anything but an entity throws
        /// InvalidCastException when this is read.
        /// </summary>
        public Entity Entity
        {
            get
            {
                return (Entity)BaseType;
            }
        }

        protected override void ProduceType()
        {
            CodeType.BaseTypes.Add(typeof(GalreTo.Runtime.Web.UI.WebControls.FormControl).FullName);

        	// With a load-all method present, the constructor assigns its unique readable name to
        	// the mapped CommandName property as the control's default command.
        	if (Entity.LoadAllMethod != null)
            {
                Constructor.Statements.Add(
                    new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandName")),
                    CodeDomUtilities.CreateCodePrimitiveExpression(Entity.LoadAllMethod.UniqueReadableName)
                    ));
            }

            AddLoadSet(true, false, Configuration.GetMapping("CommandName"), false, true);
            AddNewEntity(true, false, false);

            CodeMemberMethod save = EntityCodeType != null ?
                UserData.GetSave(EntityCodeType) :
                null;

            // The root entity's save method is the fallback. With neither found, the method
            // returns early and the save, delete, load and key-copy members are not added.
            if (save == null)
            {
                save = RootEntityCodeType != null ?
                    UserData.GetSave(RootEntityCodeType) :
                    null;

                if (save == null)
                    return;
            }

            AddSave(save);
            AddSaveEntity(true, false, false);
            AddDeleteEntity(true, false, false);
            AddLoadEntity(true, false, false);
            AddCopyKeyValues(true);
        }
    }
}
