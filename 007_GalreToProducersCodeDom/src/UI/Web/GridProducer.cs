/*
 * Generates, through CodeDom, a web grid control type for one model entity, derived from the
 * mapped DataGrid type and implementing IDictionaryValuesControl. ProduceType drives the build: it
 * adds the sorting, key, command-list and expression properties, then the event-handler overrides,
 * then the entity-source and set-source members, and finally the save, delete, new and load
 * members when a save method can be found. All members go into the shared CodeType, and most
 * generated names come from Configuration.GetMapping. The generated KeyNameList property ties the
 * pieces together: the Values getter, OnInit and OnItemCommand all pass it to BoundColumn helpers
 * to find or read the key columns of a row.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.UI;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Model;
using BoundColumn = GalreTo.Runtime.Web.UI.WebControls.BoundColumn;

namespace GalreTo.Producers.CodeDom.UI.Web
{
	/// <summary>
	/// Builds the grid control for the entity held in BaseType; BaseType must be an Entity, because
	/// the Entity property and several of the generator methods cast it directly.
	/// </summary>
	public class GridProducer : WebControlProducer
	{
		public GridProducer(WebControlProducerConfiguration configuration)
			: base(configuration)
		{
		}

		#region Properties

		/// <summary>
		/// A direct cast, so reading it throws InvalidCastException when BaseType is not an Entity.
		/// </summary>
		public Entity Entity
		{
			get
			{
				return (Entity)BaseType;
			}
		}

		#endregion

		/// <summary>
		/// Returns the same fixed list whatever the entity is; the entity is only checked for null.
		/// The generated OnItemCommand hands these commands straight to the base grid.
		/// </summary>
		public static string GetLocalCommandList(Entity entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			return "Update,Cancel,Edit,Delete";
		}

		/// <summary>
		/// Flattens the entity's key into a comma-separated list of scalar key names. For example,
		/// an Order whose keys are Customer (an entity keyed by Id) and Line gives
		/// "CustomerId,Line". An entity with no key properties gives an empty string.
		/// </summary>
		public static string GetKeyNameList(Entity entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			StringBuilder sb = new StringBuilder();
			BuildKeyNameList(sb, entity, null);
			return sb.ToString();
		}

		/// <summary>
		/// The shared builder collects names across recursion levels. Each key property that points
		/// to another entity is expanded into that entity's keys, with the property names joined as
		/// a prefix and no separator: Customer → Country → Code yields "CustomerCountryCode".
		/// </summary>
		private static void BuildKeyNameList(StringBuilder sb, Entity entity, string propertyName)
		{
			foreach (Property property in entity.KeyProperties)
			{
				if (property.ProjectEntity != null)
				{
					if (propertyName != null)
						BuildKeyNameList(sb, property.ProjectEntity, propertyName + property.Name);
					else
						BuildKeyNameList(sb, property.ProjectEntity, property.Name);
				}
				else
				{
					// The builder is shared across levels, so a comma goes before every name
					// except the very first one, even when that name comes from a nested entity.
					if (sb.Length > 0)
						sb.Append(',');

					if (propertyName != null)
						sb.Append(propertyName + property.Name);
					else
						sb.Append(property.Name);
				}
			}
		}

		/// <summary>
		/// The order matters. The sorting properties and KeyNameList are added before the generated
		/// OnInit, the sort handler and the Values getter, all of which refer to them. The entity
		/// and set sources are added before the members that are given their fields.
		/// </summary>
		protected override void ProduceType()
		{
			// The base type goes through the mapping, so a configuration can substitute another
			// grid type for DataGrid.
			CodeType.BaseTypes.Add(Configuration.GetMapping(typeof(DataGrid).FullName));
			// Implemented by the explicit Values property added below.
			CodeType.BaseTypes.Add(typeof(IDictionaryValuesControl));

			this.AddSourceIdList(true);

			this.AddSortingProperties();

            // Hidden from the property grid and from designer serialization. Its backing field is
            // passed to AddExpressionDataBind further down.
            PropertyDefinition parentEntityProperty = this.AddPropertyDefinition(Configuration.GetMapping("ParentEntity"), typeof(IGalreToEntity), false);
			CodeDomUtilities.AddBrowsableAttribute(parentEntityProperty.PropertyGet, false);
			CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(parentEntityProperty.PropertyGet, DesignerSerializationVisibility.Hidden);
			CodeMemberField parentEntityVariable = parentEntityProperty.PrivateField;

			// Also hidden from the designer. Its backing field is shared by the generated OnLoad
			// and the expression data-bind member.
			PropertyDefinition sourceSubscribedProperty = this.AddPropertyDefinition(Configuration.GetMapping("SourceSubscribed"), typeof(int), false, false);
			CodeMemberField sourceSubscribedVariable = sourceSubscribedProperty.PrivateField;
			CodeDomUtilities.AddBrowsableAttribute(sourceSubscribedProperty.PropertyGet, false);
			CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(sourceSubscribedProperty.PropertyGet, DesignerSerializationVisibility.Hidden);

			PropertyDefinition keyNameListProperty = this.AddPropertyDefinition(Configuration.GetMapping("KeyNameList"), typeof(string), false);
			// The field initializer and the DefaultValue attribute use the same computed key list.
			// The designer treats an unchanged value as the default and does not persist it.
			keyNameListProperty.PrivateField.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(GetKeyNameList(this.Entity));
			CodeDomUtilities.AddDefaultValueAttribute(keyNameListProperty.PropertyGet, GetKeyNameList(this.Entity));
			CodeDomUtilities.AddCategoryAttribute(keyNameListProperty.PropertyGet, this.CategoryName);
			CodeDomUtilities.AddDescriptionAttribute(keyNameListProperty.PropertyGet, SR.GetString("attributeDescriptionKeyNameList"));

			// Same pattern as KeyNameList, using the fixed command list.
			PropertyDefinition localCommandListProperty = this.AddPropertyDefinition(Configuration.GetMapping("LocalCommandList"), typeof(string), false);
			localCommandListProperty.PrivateField.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(GetLocalCommandList(this.Entity));
			CodeDomUtilities.AddDefaultValueAttribute(localCommandListProperty.PropertyGet, GetLocalCommandList(this.Entity));
			CodeDomUtilities.AddCategoryAttribute(localCommandListProperty.PropertyGet, this.CategoryName);
			CodeDomUtilities.AddDescriptionAttribute(localCommandListProperty.PropertyGet, SR.GetString("attributeDescriptionLocalCommandList"));

			PropertyDefinition expressionProperty = this.AddPropertyDefinition(Configuration.GetMapping("Expression"), typeof(string), false);
			CodeDomUtilities.AddCategoryAttribute(expressionProperty.PropertyGet, this.CategoryName);
			CodeDomUtilities.AddDefaultValueAttribute(expressionProperty.PropertyGet, "");
			CodeDomUtilities.AddDescriptionAttribute(expressionProperty.PropertyGet, SR.GetString("attributeDescriptionExpression"));

			// Declared with the literal name "Values" rather than a mapped one. Through
			// PrivateImplementationType it becomes an explicit implementation, so generated code
			// can reach it only through IDictionaryValuesControl.
			PropertyDefinition valuesProperty = this.AddPropertyDefinition("Values", typeof(System.Collections.IDictionary), false, false);
			valuesProperty.PropertyGet.PrivateImplementationType = new CodeTypeReference(typeof(IDictionaryValuesControl));
			CodeDomUtilities.AddBrowsableAttribute(valuesProperty.PropertyGet, false);
			CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(valuesProperty.PropertyGet, DesignerSerializationVisibility.Hidden);
			// Turns the plain getter into a lazy loader that reads the edited row; see
			// AddLoadValues.
			this.AddLoadValues(valuesProperty);

			// These expression objects refer to the grid's CurrentPageIndex, PageSize and
			// PageOptions, and the same instances are passed to OnInit, CommandDataBind and
			// ExpressionDataBind.
			CodeExpression pageIndexExpression = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "CurrentPageIndex");
			CodeExpression pageSizeExpression = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "PageSize");
			CodeExpression pageOptionsExpression = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "PageOptions");
			// Passing true for addKeyColumns makes the generated OnInit register the key columns
			// named in KeyNameList.
			this.AddOverrideOnInit(false, pageIndexExpression, pageSizeExpression, pageOptionsExpression, true);

			this.AddOnSourceCommand();
			this.ImplementICommandControl();
			this.AddOverrideOnItemCommand();
			this.AddOverrideOnEditCommand();
			this.AddOverrideOnCancelCommand();
			this.AddOverrideOnUpdateCommand();
			this.AddOverrideOnDeleteCommand();
			this.AddOverrideOnSortCommand();
			this.AddOverrideOnPageIndexChanged();
			this.AddOverrideCreateChildControls();

			// IGalreToEntitySource: Entity
			CodeMemberField entityVariable = this.ImplementICodeFluentEntitySource();
			// The generated OnLoad receives the SourceSubscribed field created above.
			this.AddLoadEntity(false, false);
			this.AddOverrideOnLoad(sourceSubscribedVariable);

			// IGalreToSetSource: Set
			CodeMemberField setVariable = this.ImplementICodeFluentSetSource();
			// Passing true for virtualHandling allows the VirtualItemCount assignment that this
			// class's override inserts for paged entities.
			this.AddPrivateDataBind(setVariable, true);
			this.AddCommandDataBind(pageIndexExpression, pageSizeExpression, pageOptionsExpression);

			this.AddExpressionDataBind(sourceSubscribedVariable, parentEntityVariable, pageIndexExpression, pageSizeExpression, pageOptionsExpression);

			// The save method is looked up on the entity type first, then on the root entity type.
			// If neither has one, only the copy-key member is generated before the method returns,
			// and the save, delete, new, set and load-set members are not generated at all.
			CodeMemberMethod saveMethod = this.EntityCodeType == null ? null : UserData.GetSave(this.EntityCodeType);
			if (saveMethod == null)
			{
				saveMethod = this.RootEntityCodeType == null ? null : UserData.GetSave(this.RootEntityCodeType);
				if (saveMethod == null)
				{
					this.AddCopyKeyValues(false);
					return;
				}
			}

			// saveMethod now comes from whichever type had one, the entity type taking precedence.
			// All of the members below are generated only on this path.
			this.AddSave(saveMethod);
			this.AddSaveEntity(false, false);
			this.AddDeleteEntity(false, false);
			this.AddNewEntity(false, false);
			this.AddSetEntity(entityVariable);
			this.AddLoadSet(false, false, null, false);
			this.AddCopyKeyValues(false);
		}

		/// <summary>
		/// SortExpression and SortDirection are stored in view state, so they persist across
		/// postbacks. PageOptions is built from both on every read.
		/// </summary>
		protected virtual void AddSortingProperties()
		{
			PropertyDefinition sortExpressionProperty = this.AddViewStatePropertyDefinition(Configuration.GetMapping("SortExpression"), typeof(string), CodeDomUtilities.GetStringEmpty());
			CodeDomUtilities.AddCategoryAttribute(sortExpressionProperty.PropertyGet, this.CategoryName);
			CodeDomUtilities.AddDescriptionAttribute(sortExpressionProperty.PropertyGet, SR.GetString("attributeDescriptionSortExpression"));

			PropertyDefinition sortDirectionProperty = this.AddViewStatePropertyDefinition(Configuration.GetMapping("SortDirection"), typeof(ListSortDirection), CodeDomUtilities.GetEnumValueExpression(typeof(ListSortDirection), "Ascending"));
			// The DefaultValue attribute matches the Ascending initial value given just above.
			Helpers.AddDefaultValueAttribute(this.Configuration.WebControlsProducer.ModelProducer, sortDirectionProperty.PropertyGet, typeof(ListSortDirection), "Ascending");
			CodeDomUtilities.AddCategoryAttribute(sortDirectionProperty.PropertyGet, this.CategoryName);
			CodeDomUtilities.AddDescriptionAttribute(sortDirectionProperty.PropertyGet, SR.GetString("attributeDescriptionSortDirection"));

			// PageOptions is get-only and has no backing field. Each read creates a new
			// PageOptions from the current sort expression and direction.
			CodeMemberProperty pageOptionsPropertyDef = new CodeMemberProperty();
			pageOptionsPropertyDef.Name = Configuration.GetMapping("PageOptions");
			pageOptionsPropertyDef.Type = new CodeTypeReference(typeof(PageOptions));
			this.CodeType.Members.Add(pageOptionsPropertyDef);

			pageOptionsPropertyDef.HasSet = false;
			pageOptionsPropertyDef.GetStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(typeof(PageOptions), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), sortExpressionProperty.PropertyGet.Name), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), sortDirectionProperty.PropertyGet.Name))));
		}

		/// <summary>
		/// Extends the base data-bind method only for entities whose PagingMode is neither None nor
		/// Clustered; for those two modes the base method is returned unchanged.
		/// </summary>
		protected override CodeMemberMethod AddPrivateDataBind(CodeMemberField setField, bool virtualHandling)
		{
			CodeMemberMethod loadSetMethod = base.AddPrivateDataBind(setField, virtualHandling);

            if (this.Entity.PagingMode == Model.PagingMode.None || this.Entity.PagingMode == Model.PagingMode.Clustered)
                return loadSetMethod;

			if (virtualHandling)
			{
				// Adds VirtualItemCount = MaxCount − PageSize just before the base method's last
				// statement, so that statement still runs last; for example, MaxCount 100 and
				// PageSize 10 give 90. The base method needs at least one statement, otherwise the
				// insert index is −1 and Insert throws.
				loadSetMethod.Statements.Insert(loadSetMethod.Statements.Count - 1, new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "VirtualItemCount"), new CodeBinaryOperatorExpression(CodeDomUtilities.CreateCodePrimitiveExpression(((Entity)BaseType).MaxCount), CodeBinaryOperatorType.Subtract, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "PageSize"))));
			}

			return loadSetMethod;
		}

		/// <summary>
		/// Makes the Values getter lazy. While its field is null, the getter reads the column
		/// values of the row at EditItemIndex using the key list, then calls CopyKeyValues on the
		/// result. Later reads return the same dictionary.
		/// </summary>
		protected virtual void AddLoadValues(PropertyDefinition valuesProperty)
		{
			CodeConditionStatement condition = new CodeConditionStatement();
			condition.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), valuesProperty.PrivateField.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
			condition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), valuesProperty.PrivateField.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(BoundColumn)), "GetColumnValues", new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("KeyNameList")))));
			condition.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "CopyKeyValues", new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), valuesProperty.PrivateField.Name)));

			// Inserted at index 0, so the load runs before the getter's existing return statement.
			valuesProperty.PropertyGet.GetStatements.Insert(0, condition);
		}

		/// <summary>
		/// Calls the four-argument base overload and then appends statements, so these run after
		/// the base OnInit body.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnInit(bool loadSet, CodeExpression pageIndex, CodeExpression pageSize, CodeExpression pageOptions, bool addKeyColumns)
		{
			CodeMemberMethod overrideOnInitMethod = base.AddOverrideOnInit(loadSet, pageIndex, pageSize, pageOptions);

			CodeConditionStatement allowPagingTest = new CodeConditionStatement();
			allowPagingTest.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "AllowPaging"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false));
			overrideOnInitMethod.Statements.Add(allowPagingTest);

			// Paging is off, so PageSize is set to the entity's MaxCount. A MaxCount of 50 lets a
			// single page show up to 50 rows.
			allowPagingTest.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "PageSize"), CodeDomUtilities.CreateCodePrimitiveExpression(((Entity)BaseType).MaxCount)));

			if (addKeyColumns)
			{
				// Adds the columns named in KeyNameList at init time. GetKeys and GetColumnValues
				// later read key values from the rows through the same list.
				overrideOnInitMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(BoundColumn)), "AddKeyColumns", new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("KeyNameList"))));
			}

			return overrideOnInitMethod;
		}

		/// <summary>
		/// Generates OnItemCommand. Commands that IsLocalCommand matches against LocalCommandList
		/// go to the base grid only. For any other command, the row's entity is loaded first, when
		/// the entity is persistent, then the Command event is raised, and then the base method is
		/// called.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnItemCommand()
		{
			CodeMemberMethod onItemCommandMethod = new CodeMemberMethod();
			onItemCommandMethod.Name = "OnItemCommand";
			onItemCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridCommandEventArgs), "e"));
			onItemCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onItemCommandMethod);

			CodeConditionStatement isLocalCommand = new CodeConditionStatement();
			isLocalCommand.Condition = new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(BoundColumn)), "IsLocalCommand", new CodeEventReferenceExpression(new CodeThisReferenceExpression(), "Command"), new CodeArgumentReferenceExpression("e"), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("LocalCommandList"))), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));
			// The base method runs and the handler returns at once, so a local command neither
			// loads an entity nor raises Command.
			isLocalCommand.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), onItemCommandMethod.Name, new CodeArgumentReferenceExpression("e")));
			isLocalCommand.TrueStatements.Add(new CodeMethodReturnStatement());
			onItemCommandMethod.Statements.Add(isLocalCommand);

			// Reads the clicked row's key values through KeyNameList and loads that entity through
			// IGalreToEntitySource before any Command handler runs.
			if (((Entity)BaseType).IsPersistent)
				onItemCommandMethod.Statements.Add(this.BuildInvokeInterfaceCall(typeof(IGalreToEntitySource), new CodeThisReferenceExpression(), "LoadEntity", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(BoundColumn)), "GetKeys", new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e"), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("KeyNameList")))));

			// Raises Command with the grid as sender, once the entity for the row has been loaded.
			onItemCommandMethod.Statements.Add(new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), "Command"), new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e")));
			onItemCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), onItemCommandMethod.Name, new CodeArgumentReferenceExpression("e")));

			return onItemCommandMethod;
		}

		/// <summary>
		/// Generates OnPageIndexChanged. It moves to the new page, leaves edit mode (−1) and
		/// rebinds through the mapped CommandDataBind with null and the event args. It does not
		/// call the base method.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnPageIndexChanged()
		{
			CodeMemberMethod onSortCommandMethod = new CodeMemberMethod();
			onSortCommandMethod.Name = "OnPageIndexChanged";
			onSortCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridPageChangedEventArgs), "e"));
			onSortCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onSortCommandMethod);

			onSortCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "CurrentPageIndex"), new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "NewPageIndex")));
			onSortCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), CodeDomUtilities.CreateCodePrimitiveExpression(-1)));

			onSortCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("e")));

			return onSortCommandMethod;
		}

		/// <summary>
		/// Generates OnSortCommand. Clicking the current sort expression again flips the direction;
		/// a different expression keeps the current direction. Sorting by Name ascending and
		/// clicking Name gives descending, while clicking Date then sorts by Date descending.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnSortCommand()
		{
			CodeMemberMethod onSortCommandMethod = new CodeMemberMethod();
			onSortCommandMethod.Name = "OnSortCommand";
			onSortCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridSortCommandEventArgs), "e"));
			onSortCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onSortCommandMethod);

			CodeConditionStatement ifNewExpr = new CodeConditionStatement();
			onSortCommandMethod.Statements.Add(ifNewExpr);
			// The direction toggles only when the clicked expression equals the stored one;
			// otherwise the direction is left untouched.
			ifNewExpr.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SortExpression")), CodeBinaryOperatorType.ValueEquality, new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "SortExpression"));

			CodeConditionStatement additionalCondition = new CodeConditionStatement();
			ifNewExpr.TrueStatements.Add(additionalCondition);
			additionalCondition.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SortDirection")), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(ListSortDirection), "Ascending"));
			additionalCondition.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SortDirection")), CodeDomUtilities.GetEnumValueExpression(typeof(ListSortDirection), "Descending")));
			additionalCondition.FalseStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SortDirection")), CodeDomUtilities.GetEnumValueExpression(typeof(ListSortDirection), "Ascending")));

			// The expression is stored after the comparison above, so the comparison still sees
			// the previous value.
			onSortCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SortExpression")), new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "SortExpression")));
			// Sorting leaves edit mode, so no row stays in edit after the rows are rebound in a
			// new order.
			onSortCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), CodeDomUtilities.CreateCodePrimitiveExpression(-1)));

			onSortCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("e")));

			return onSortCommandMethod;
		}

		/// <summary>
		/// Generates OnCancelCommand, which only leaves edit mode and rebinds; nothing is saved.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnCancelCommand()
		{
			CodeMemberMethod onCancelCommandMethod = new CodeMemberMethod();
			onCancelCommandMethod.Name = "OnCancelCommand";
			onCancelCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridCommandEventArgs), "e"));
			onCancelCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onCancelCommandMethod);

			onCancelCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), CodeDomUtilities.CreateCodePrimitiveExpression(-1)));

			onCancelCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("e")));

			return onCancelCommandMethod;
		}

		/// <summary>
		/// Generates OnUpdateCommand. For persistent entities it calls FormControl.SaveEntity while
		/// EditItemIndex still points at the edited row, then leaves edit mode and rebinds.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnUpdateCommand()
		{
			CodeMemberMethod onUpdateCommandMethod = new CodeMemberMethod();
			onUpdateCommandMethod.Name = "OnUpdateCommand";
			onUpdateCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridCommandEventArgs), "e"));
			onUpdateCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onUpdateCommandMethod);

			if (((Entity)BaseType).IsPersistent)
				onUpdateCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "SaveEntity", new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Page"), new CodeThisReferenceExpression()));

			// Reset only after the save call, because the generated Values getter reads the row at
			// EditItemIndex.
			onUpdateCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), CodeDomUtilities.CreateCodePrimitiveExpression(-1)));

			onUpdateCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("e")));

			return onUpdateCommandMethod;
		}

		/// <summary>
		/// Generates OnDeleteCommand. It first points EditItemIndex at the clicked row, so
		/// row-based reads such as the Values getter target that row. For persistent entities it
		/// then calls FormControl.DeleteEntity, and finally it resets EditItemIndex to −1 and
		/// rebinds.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnDeleteCommand()
		{
			CodeMemberMethod onDeleteCommandMethod = new CodeMemberMethod();
			onDeleteCommandMethod.Name = "OnDeleteCommand";
			onDeleteCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridCommandEventArgs), "e"));
			onDeleteCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onDeleteCommandMethod);

			onDeleteCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "Item"), "ItemIndex")));

			if (((Entity)BaseType).IsPersistent)
				onDeleteCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "DeleteEntity", new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Page"), new CodeThisReferenceExpression()));

			onDeleteCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), CodeDomUtilities.CreateCodePrimitiveExpression(-1)));

			onDeleteCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("e")));

			return onDeleteCommandMethod;
		}

		/// <summary>
		/// Generates OnEditCommand, which puts the clicked row into edit mode and rebinds so the
		/// row renders with its edit template.
		/// </summary>
		protected virtual CodeMemberMethod AddOverrideOnEditCommand()
		{
			CodeMemberMethod onEditCommandMethod = new CodeMemberMethod();
			onEditCommandMethod.Name = "OnEditCommand";
			onEditCommandMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(DataGridCommandEventArgs), "e"));
			onEditCommandMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
			CodeType.Members.Add(onEditCommandMethod);

			onEditCommandMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EditItemIndex"), new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "Item"), "ItemIndex")));

			onEditCommandMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("e")));

			return onEditCommandMethod;
		}
	}
}
