/*
 * Generates, through CodeDom, a control type whose base class is the Repeater web control or
 * whatever a mapping substitutes for it. ProduceType first declares the paging, sorting,
 * parent-entity and expression properties. It then adds lifecycle overrides and data-binding
 * members, passing private fields returned by earlier steps (the source-subscribed counter, the
 * parent entity, the set and entity fields) to the later generators that need them. The editing
 * members (save, delete, new, set, load set, key copy) are added only when a Save method is found
 * on the entity type or on its root entity type.
 */
#region using directives

using System;
using System.CodeDom;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Web.UI;
using System.Web;

using GalreTo.Model;
using GalreTo.Model.UI;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Web;

using GalreTo.Producers.CodeDom.Resources;

#endregion

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public class RepeaterProducer : GridProducer
    {
        #region Constructors

        /// <summary>
        /// WebControlProducerConfiguration creates instances by reflection and looks for this
        /// public constructor taking the configuration.
        /// </summary>
        public RepeaterProducer(WebControlProducerConfiguration configuration) : base(configuration) { }

        #endregion

        #region Methods

        #region Protected

        #region ProduceType
        protected override void ProduceType()
        {
            // The base class name goes through GetMapping, so a mapping element whose old value is
            // System.Web.UI.WebControls.Repeater substitutes another base type; with no such
            // mapping the Repeater full name is used as is.
            CodeType.BaseTypes.Add(Configuration.GetMapping(typeof(System.Web.UI.WebControls.Repeater).FullName));

            // SourceIdList
            AddSourceIdList(true);

            // SortExpression + SortColumnIndex + SortDirection
            AddSortingProperties();

            // ParentEntity
            PropertyDefinition parentEntityPropertyDefinition = AddPropertyDefinition(Configuration.GetMapping("ParentEntity"), typeof(IGalreToEntity), false);
            // Browsable(false) together with hidden designer serialization keeps this property out
            // of the property grid and out of persisted markup; SourceSubscribed and
            // CurrentPageIndex get the same pair below.
            CodeDomUtilities.AddBrowsableAttribute(parentEntityPropertyDefinition.PropertyGet, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(parentEntityPropertyDefinition.PropertyGet, DesignerSerializationVisibility.Hidden);
            // The backing field, not the property, is passed later to the expression data-binding
            // generator.
            CodeMemberField _parentEntityMemberField = parentEntityPropertyDefinition.PrivateField;

            // SourceSubscribed
            PropertyDefinition sourceSubscribedPropertyDefinition = AddPropertyDefinition(Configuration.GetMapping("SourceSubscribed"), typeof(int), false, false);
            // This backing field is handed to the OnLoad override and to the expression
            // data-binding generator further down.
            CodeMemberField sourceSubscribedField = sourceSubscribedPropertyDefinition.PrivateField;
            CodeDomUtilities.AddBrowsableAttribute(sourceSubscribedPropertyDefinition.PropertyGet, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(sourceSubscribedPropertyDefinition.PropertyGet, DesignerSerializationVisibility.Hidden);

            // PageSize
            PropertyDefinition pageSizePropertyDefinition = AddPropertyDefinition(Configuration.GetMapping("PageSize"), typeof(Int32), false);
            // The declared default is Int32.MaxValue, alongside AllowPaging whose declared default
            // below is false.
            CodeDomUtilities.AddDefaultValueAttribute(pageSizePropertyDefinition.PropertyGet, Int32.MaxValue);
            CodeDomUtilities.AddCategoryAttribute(pageSizePropertyDefinition.PropertyGet, CategoryName);
            CodeDomUtilities.AddDescriptionAttribute(pageSizePropertyDefinition.PropertyGet, SR.GetString("attributeDescriptionPageSize"));

            // AllowPaging
            PropertyDefinition allowPagingPropertyDefinition = AddPropertyDefinition(Configuration.GetMapping("AllowPaging"), typeof(Boolean), false);
            CodeDomUtilities.AddDefaultValueAttribute(allowPagingPropertyDefinition.PropertyGet, false);
            CodeDomUtilities.AddCategoryAttribute(allowPagingPropertyDefinition.PropertyGet, CategoryName);
            CodeDomUtilities.AddDescriptionAttribute(allowPagingPropertyDefinition.PropertyGet, SR.GetString("attributeDescriptionAllowPaging"));

            // CurrentPageIndex
            PropertyDefinition currentPageIndexPropertyDefinition = AddPropertyDefinition(Configuration.GetMapping("CurrentPageIndex"), typeof(Int32), false);
            CodeDomUtilities.AddBrowsableAttribute(currentPageIndexPropertyDefinition.PropertyGet, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(currentPageIndexPropertyDefinition.PropertyGet, DesignerSerializationVisibility.Hidden);

            // Expression
            PropertyDefinition expressionPropertyDefinition = AddPropertyDefinition(Configuration.GetMapping("Expression"), typeof(String), false);
            CodeDomUtilities.AddCategoryAttribute(expressionPropertyDefinition.PropertyGet, CategoryName);
            CodeDomUtilities.AddDefaultValueAttribute(expressionPropertyDefinition.PropertyGet, "");
            CodeDomUtilities.AddDescriptionAttribute(expressionPropertyDefinition.PropertyGet, SR.GetString("attributeDescriptionExpression"));

            // These references to this.CurrentPageIndex, this.PageSize and this.PageOptions are
            // built once and shared by the OnInit, command data-binding and expression
            // data-binding generators, so the generated code reads the properties by these literal
            // names.
            CodeExpression currentPageIndexExpression = new CodePropertyReferenceExpression(
                new CodeThisReferenceExpression(), "CurrentPageIndex");

            CodeExpression pageSizeExpression = new CodePropertyReferenceExpression(
                new CodeThisReferenceExpression(), "PageSize");

            CodeExpression pageOptionsExpression = new CodePropertyReferenceExpression(
                new CodeThisReferenceExpression(), "PageOptions");

            // OnInit
            AddOverrideOnInit(
                false,
                currentPageIndexExpression,
                pageSizeExpression,
                pageOptionsExpression,
                false);

            // OnSourceCommand
            AddOnSourceCommand();

            // ICommandControl.Click
            ImplementICommandControl();

            // CreateChildControls
            AddOverrideCreateChildControls();

            // The returned entity field is kept for AddSetEntity, which is reached only when a
            // Save method exists.
            CodeMemberField entityMemberField = ImplementICodeFluentEntitySource();

            // LoadEntity
            AddLoadEntity(false, false);

            // OnLoad
            AddOverrideOnLoad(sourceSubscribedField);

            // The set field returned here feeds the private DataBind generator on the next line.
            CodeMemberField setMemberField = ImplementICodeFluentSetSource();

            AddPrivateDataBind(setMemberField, false);

            AddCommandDataBind(
                currentPageIndexExpression,
                pageSizeExpression,
                pageOptionsExpression);

            AddExpressionDataBind(
                sourceSubscribedField,
                _parentEntityMemberField,
                currentPageIndexExpression,
                pageSizeExpression,
                pageOptionsExpression);

            // The Save method is looked up first on the entity's generated type and then on the
            // root entity's type; if neither yields one, the method returns here and none of the
            // editing members below are generated.
            CodeMemberMethod saveMethod = null;
            if (EntityCodeType != null)
                saveMethod = UserData.GetSave(EntityCodeType);
            if (saveMethod == null)
            {
                if (RootEntityCodeType != null)
                    saveMethod = UserData.GetSave(RootEntityCodeType);
                if (saveMethod == null)
                    return;
            }

            // Save
            AddSave(saveMethod);

            // SaveEntity
            AddSaveEntity(false, true);

            // DeleteEntity
            AddDeleteEntity(false, true);

            // NewEntity
            AddNewEntity(false, true);

            // SetEntity
            AddSetEntity(entityMemberField);

            // LoadSet
            AddLoadSet(false, false, null, false);

            // CopyKeyValues
            AddCopyKeyValues(false);
        }
        #endregion

        #endregion

        #endregion
    }
}
