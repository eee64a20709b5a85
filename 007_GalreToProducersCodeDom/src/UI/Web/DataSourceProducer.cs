/*
 * Generates a web data source control class for an entity. The type derives from the runtime
 * DataSourceControl, and its constructor and members are filled in by the WebControlProducer
 * helpers. Save, delete, load and key-copy members are emitted only when a generated save method
 * is found on the entity's code type or on its root entity's code type.
 */
using System.CodeDom;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public class DataSourceProducer : WebControlProducer
    {
        public DataSourceProducer(WebControlProducerConfiguration configuration) : 
            base(configuration)
        {
        }

        /// <summary>
        /// Casts BaseType, so the producer must be configured for an entity; any other base type
        /// throws InvalidCastException here.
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
            CodeType.BaseTypes.Add(typeof(GalreTo.Runtime.Web.UI.WebControls.DataSourceControl));

        	// When the entity has a load-all method, the constructor assigns that method's unique
        	// readable name to the property that CommandName maps to, giving the control a default
        	// command.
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

            // Falls back to the root entity's save method. If neither exists, the type keeps only
            // the load-set and new-entity members.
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
