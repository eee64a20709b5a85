using System;
using System.CodeDom;
using System.ComponentModel;
using System.Web.UI.WebControls;
using GalreTo.Model;
using GalreTo.Runtime.Web.UI;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Base class of the producers of list controls (drop-down lists, check box lists) bound to the
    /// instances of an entity: the control loads the entity set, shows the entity's display
    /// property and keeps its key as the item value, and may offer a "no selection" item first.
    /// </summary>
    public abstract class ListControlProducer : WebControlProducer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListControlProducer"/> class.
        /// </summary>
        /// <param name="configuration">The <see cref="WebControlProducerConfiguration"/> that contains producer's configuration.</param>
        protected ListControlProducer(WebControlProducerConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Gets the entity the control lists.
        /// </summary>
        public Entity Entity
        {
            get
            {
                return BaseType as Entity;
            }
        }

        /// <summary>
        /// Gets the name of the control's base type.
        /// </summary>
        /// <returns>The name of the base type.</returns>
        protected abstract string GetBaseTypeName();

        /// <summary>
        /// Gets a value indicating whether a "No selection" item is put first in the list.
        /// </summary>
        protected virtual bool MustAddNoSelectionHandling
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Produces the type: its base type, then the members for the entity.
        /// </summary>
        protected override void ProduceType()
        {
            CodeType.BaseTypes.Add(GetBaseTypeName());
            if (Entity != null)
            {
                ProduceForEntity();
            }
        }

        /// <summary>
        /// Produces the members that bind the list to the entity: the text and value fields, the
        /// set loading and the "no selection" item.
        /// </summary>
        protected virtual void ProduceForEntity()
        {
            // The items show the display property and carry the entity key.
            string textField = Entity.DisplayProperty != null ? Entity.DisplayProperty.Name : "EntityDisplayName";
            Constructor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataTextField"),
                CodeDomUtilities.CreateCodePrimitiveExpression(textField)));
            Constructor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataValueField"),
                CodeDomUtilities.CreateCodePrimitiveExpression("EntityKey")));

            if (Entity.LoadAllMethod != null)
            {
                Constructor.Statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandName")),
                    CodeDomUtilities.CreateCodePrimitiveExpression(Entity.LoadAllMethod.UniqueReadableName)));
            }
            AddLoadSet(true, false, Configuration.GetMapping("CommandName"), false, false);

            if (MustAddNoSelectionHandling)
            {
                AddNoSelectionHandling();
            }
        }

        /// <summary>
        /// Adds the "NoSelectionText" property and the data bound handler that puts an item with
        /// that text and an empty value first.
        /// </summary>
        protected virtual void AddNoSelectionHandling()
        {
            PropertyDefinition text = AddViewStatePropertyDefinition("NoSelectionText", typeof(string), CodeDomUtilities.CreateCodePrimitiveExpression(null));
            CodeDomUtilities.AddCategoryAttribute(text.PropertyGet, CategoryName);
            CodeDomUtilities.AddDefaultValueAttribute(text.PropertyGet, null);

            // protected override void OnDataBound(EventArgs e)
            // {
            //     base.OnDataBound(e);
            //     if (NoSelectionText != null) Items.Insert(0, new ListItem(NoSelectionText, ""));
            // }
            CodeMemberMethod onDataBound = new CodeMemberMethod();
            onDataBound.Name = "OnDataBound";
            onDataBound.Attributes = MemberAttributes.Family | MemberAttributes.Override;
            onDataBound.Parameters.Add(new CodeParameterDeclarationExpression(typeof(EventArgs), "e"));
            onDataBound.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), onDataBound.Name, new CodeArgumentReferenceExpression("e")));

            CodeExpression textExpression = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), text.PropertyGet.Name);
            onDataBound.Statements.Add(new CodeConditionStatement(
                new CodeBinaryOperatorExpression(textExpression, CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null)),
                new CodeExpressionStatement(new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Items"), "Insert",
                    CodeDomUtilities.CreateCodePrimitiveExpression(0),
                    new CodeObjectCreateExpression(typeof(ListItem), textExpression, CodeDomUtilities.CreateCodePrimitiveExpression(string.Empty))))));
            CodeType.Members.Add(onDataBound);
        }

        /// <summary>
        /// Implements <see cref="IValueControl"/> over the selected value: the value is the key of
        /// the selected entity, and an empty selection gives null.
        /// </summary>
        protected void ImplementEntityIValueControl()
        {
            PropertyDefinition[] defs = ImplementIValueControl();

            // The value lives in the list's selection, not in the field the definition came with.
            CodeType.Members.Remove(defs[0].PrivateField);
            defs[0].PropertyGet.GetStatements.Clear();
            defs[0].PropertyGet.SetStatements.Clear();
            CodeExpression selectedValue = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "SelectedValue");

            // get { if (string.IsNullOrEmpty(SelectedValue)) return null; return SelectedValue; }
            defs[0].PropertyGet.GetStatements.Add(new CodeConditionStatement(
                new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), "IsNullOrEmpty", selectedValue),
                new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(null))));
            defs[0].PropertyGet.GetStatements.Add(new CodeMethodReturnStatement(selectedValue));

            // set { SelectedValue = value == null ? "" : value.ToString(); }
            CodeExpression value = new CodePropertySetValueReferenceExpression();
            defs[0].PropertyGet.SetStatements.Add(new CodeConditionStatement(
                new CodeBinaryOperatorExpression(value, CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null)),
                new CodeStatement[] { new CodeAssignStatement(selectedValue, CodeDomUtilities.CreateCodePrimitiveExpression(string.Empty)) },
                new CodeStatement[] { new CodeAssignStatement(selectedValue, new CodeMethodInvokeExpression(value, "ToString")) }));
        }
    }
}
