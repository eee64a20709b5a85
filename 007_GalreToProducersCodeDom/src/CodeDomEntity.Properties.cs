/*
 * Builds the CodeDom property definitions for one entity's model properties. CreateProperties
 * walks the entity's properties and picks a path for each: a blob property, a plain property with
 * optional lazy initialization or computed-format helper methods, or a relation property. It then
 * patches the getters and setters of the resulting definitions with lazy null checks, Guid key
 * setter logic, blob reset calls and lazy load calls. CreateBlobProperty builds a getter that
 * creates the blob object on first access and fills its persistence options from the mapped
 * column, primary key and procedures. Key private fields are gathered into _keyMembers, which
 * CreateProperties recreates on each call, and each finished definition is announced through the
 * producer's CreatePropertyDefinition production event.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;


namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomEntity
    {

        #region Functions

        /// <summary>
        /// Builds a blob property whose getter creates the blob object on first access and
        /// configures it. When the getter runs, any enabled Compute rule calls come first, then the
        /// null check on the backing field, then the getter's original statements. Inside the null
        /// check the statements run in a fixed order: create the object, attach the event handler,
        /// set the persistence options, then add identifier values. The order matters because the
        /// later steps dereference the field that the first step assigns.
        /// </summary>
        private PropertyDefinition CreateBlobProperty(Property property)
        {
            PropertyDefinition pd = Helpers.AddProperty(_codeDomProducer, _codeType, property);
            // Family makes the backing field protected instead of private.
            pd.PrivateField.Attributes = MemberAttributes.Family;

            // In a CLS-compliant assembly the now non-private field is marked CLSCompliant(false),
            // so it is exempt from the assembly-wide compliance rule.
            if (_codeDomProducer.IsAssemblyClsCompliant)
            {
                pd.PrivateField.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.CLSCompliantAttribute)),
                    new CodeAttributeArgument(new CodePrimitiveExpression(false))));
            }

            // This single field reference is reused for the null test, the creation assignment,
            // the event attach and every option call below.
            CodeFieldReferenceExpression fieldexpr = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name);
            CodeConditionStatement condition = new CodeConditionStatement();
            condition.Condition = new CodeBinaryOperatorExpression(fieldexpr, CodeBinaryOperatorType.IdentityEquality,
                CodeDomUtilities.CreateCodePrimitiveExpression(null));

            // Inserting at index 0 puts the null check ahead of the getter's existing return, so
            // the field is filled before it is read.
            pd.PropertyGet.GetStatements.Insert(0, condition);

            // A converter named on the property's own element always wins. The hexadecimal blob
            // converter is added only when no converter is named, the target framework major
            // version is above 2, and the UI type is Hexadecimal.
            string converterName = GetTypeConverter(_codeDomProducer.Project, ((Node)property).Element, null);
            if (!string.IsNullOrEmpty(converterName))
            {
                CodeDomUtilities.AddTypeConverterAttribute(pd.PropertyGet, converterName);
            }
            else
            {
                if (_codeDomProducer.TargetFrameworkMajor > 2 && property.UIType == GalreTo.Runtime.UI.UIType.Hexadecimal)
                {
                    CodeDomUtilities.AddTypeConverterAttribute(pd.PropertyGet, typeof(BinaryLargeObjectTypeConverter2));
                }
            }

            // True if at least one enabled Create or Load rule exists. The Load rules are scanned
            // only when no enabled Create rule has been found, and each loop stops at the first
            // enabled rule.
            bool onEventMethodNeeded = false;

            foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.Create))
            {
                if (_codeDomProducer.IsEnabled(((Node)rule).Element))
                {
                    onEventMethodNeeded = true;
                    break;
                }                
            }

            if (!onEventMethodNeeded)
            {
                foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.Load))
                {
                    if (_codeDomProducer.IsEnabled(((Node)rule).Element))
                    {
                        onEventMethodNeeded = true;
                        break;                        
                    }
                }
            }

            // Compute rules are emitted only when external code is allowed. Each call is inserted
            // at index 0, which places it ahead of the null check. Because every insert goes to
            // the front, enabled rules A then B produce a getter that starts with B(), then A(),
            // then the check.
            if (_codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in 
                    property.AllRules.GetPropertyEvents(PropertyEventType.Compute))
                {
                    if (_codeDomProducer.IsEnabled(((Node)rule).Element))
                    {
                        CodeExpressionStatement invoke = new CodeExpressionStatement(
                            GetInstanceRuleInvokeExpression(property, (PropertyEventRule)rule.Instance));
                        // Tags the emitted statement with its source rule.
                        UserData.SetRule(invoke, rule);
                        pd.PropertyGet.GetStatements.Insert(0, invoke);
                    }
                }
            }

            // Creates the blob through the store context's
            // Configuration.BinaryServices.CreateObject, passing this entity as the argument. The
            // context expression is resolved from the entity's store name.
            condition.TrueStatements.Add(new CodeAssignStatement(fieldexpr, new CodeMethodInvokeExpression(
                new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(Helpers.GetContext(_codeDomProducer.Project,
                    property.Entity.Store.Name), "Configuration"), "BinaryServices"), "CreateObject",
                new CodeThisReferenceExpression())));

            if (onEventMethodNeeded)
            {
                // Subscribes the producer-named blob event method to the new object's Action
                // event. This happens only when an enabled Create or Load rule was found.
                CodeAttachEventStatement onEvent = new CodeAttachEventStatement(fieldexpr, "Action",
                        new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), _codeDomProducer.BinaryLargeObjectsOnEventMethodName)
                        );

                condition.TrueStatements.Add(onEvent);
            }

            // A blob property may map to at most one column, and more than one throws an internal
            // exception. With zero columns the whole persistence-options block is skipped, so the
            // getter only creates the object, optionally attaches the event, and adds identifier
            // values.
            TableColumnCollection tableColumns = _entity.Table.Columns.GetEntityColumns(property);
            if (tableColumns.Count > 1)
            {
                throw new CodeFluentInternalException("Two many columns for property '" + property.Name + "' of entity '" +
                                                      property.Entity.ClrFullTypeName + "'.");
            }
            if (tableColumns.Count > 0)
            {
                Column c = tableColumns[0];

                CodePropertyReferenceExpression options = new CodePropertyReferenceExpression(fieldexpr, "PersistenceOptions");

                // Registers every primary key column name of the entity's table, in the order the
                // key lists them.
                foreach (Column column in property.Entity.Table.PrimaryKey.Columns)
                {
                    condition.TrueStatements.Add(new CodeMethodInvokeExpression(options, "AddIdentifierColumnName",
                        CodeDomUtilities.CreateCodePrimitiveExpression(column.Name)));
                }

                // The metadata load parameters are the entity-primary-key parameters of the
                // load-by-key procedure. That procedure is fetched again further down for the
                // package and metadata settings.
                foreach (Parameter parameter in property.Entity.LoadByKeyMethod.GetProcedure(null, true).EntityPrimaryKeyParameters)
                {
                    condition.TrueStatements.Add(new CodeMethodInvokeExpression(options, "AddLoadMetaDataParameterName",
                        CodeDomUtilities.CreateCodePrimitiveExpression(parameter.Name)));
                }

                // The column's load procedure is optional, like in the null-guarded assignments
                // further down.
                if (property.Entity.Table.Columns.GetColumn(property).BinaryLargeObjectLoadProcedure != null)
                {
                    foreach (Parameter parameter in property.Entity.Table.Columns.GetColumn(property).BinaryLargeObjectLoadProcedure.Parameters)
                    {
                        condition.TrueStatements.Add(new CodeMethodInvokeExpression(options, "AddLoadParameterName",
                            CodeDomUtilities.CreateCodePrimitiveExpression(parameter.Name)));
                    }
                }

                // Save parameter names come from the primary-key parameters of the entity's save
                // procedure.
                foreach (Parameter parameter in property.Entity.SaveProcedure.EntityPrimaryKeyParameters)
                {
                    condition.TrueStatements.Add(new CodeMethodInvokeExpression(options, "AddSaveParameterName",
                        CodeDomUtilities.CreateCodePrimitiveExpression(parameter.Name)));
                }

                // DataColumnName is the single column that the check above allowed.
                condition.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(options, "DataColumnName"),
                                                                     CodeDomUtilities.CreateCodePrimitiveExpression(c.Name)));
                // The model's metadata value is turned into its name text with ToString, and that
                // text is emitted as a reference to the runtime BinaryLargeObjectMetaDatas enum.
                condition.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(options, "MetaDatasMask"),
                                                                     CodeDomUtilities.GetEnumValueExpression(
                                                                         typeof(BinaryLargeObjectMetaDatas),
                                                                         property.BinaryLargeObjectMetaDatas.ToString())));

                Procedure loadByKeyProcedure = property.Entity.LoadByKeyMethod.GetProcedure(null, true);

                // Package name and schema are taken from the load-by-key procedure's package, even
                // when the column has its own blob procedures.
                condition.TrueStatements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(options,
                                                        "PackageName"), CodeDomUtilities.CreateCodePrimitiveExpression(loadByKeyProcedure.Package.Name)));
                condition.TrueStatements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(options,
                                                        "Schema"), CodeDomUtilities.CreateCodePrimitiveExpression(loadByKeyProcedure.Package.Schema)));

                // The metadata load procedure is set only when some metadata is requested; None
                // skips both its short name and its full name.
                if (!(property.BinaryLargeObjectMetaDatas == BinaryLargeObjectMetaDatas.None))
                {
                    condition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(options,
                                                            "LoadMetaDataProcedureName"), CodeDomUtilities.CreateCodePrimitiveExpression(loadByKeyProcedure.IntraPackageName)));

                    // The full-name expression is optional; when the helper returns null, only the
                    // intra-package name is emitted.
                    CodeExpression expression = Helpers.GetProcedureFullNameExpression(loadByKeyProcedure);
                    if (expression != null)
                    {
                        condition.TrueStatements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(options,
                                                                "LoadMetaDataProcedureFullName"), expression));
                    }
                }

                // Each of the four column procedures (load, load chunk, save, save chunk) is
                // optional. Each follows the same pattern: the intra-package name is always set,
                // and the full name is set only when an expression can be built.
                if (c.BinaryLargeObjectLoadProcedure != null)
                {
                    condition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(options,
                                                            "LoadProcedureName"), CodeDomUtilities.CreateCodePrimitiveExpression(c.BinaryLargeObjectLoadProcedure.IntraPackageName)));

                    CodeExpression expression = Helpers.GetProcedureFullNameExpression(c.BinaryLargeObjectLoadProcedure);
                    if (expression != null)
                    {
                        condition.TrueStatements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(options,
                                                                "LoadProcedureFullName"), expression));
                    }
                }

                if (c.BinaryLargeObjectLoadChunkProcedure != null)
                {
                    condition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(options,
                                                            "LoadChunkProcedureName"), CodeDomUtilities.CreateCodePrimitiveExpression(c.BinaryLargeObjectLoadChunkProcedure.IntraPackageName)));

                    CodeExpression expression = Helpers.GetProcedureFullNameExpression(c.BinaryLargeObjectLoadChunkProcedure);
                    if (expression != null)
                    {
                        condition.TrueStatements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(options,
                                                                "LoadChunkProcedureFullName"), expression));
                    }
                }

                if (c.BinaryLargeObjectSaveProcedure != null)
                {
                    condition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(options,
                                                            "SaveProcedureName"), CodeDomUtilities.CreateCodePrimitiveExpression(c.BinaryLargeObjectSaveProcedure.IntraPackageName)));

                    CodeExpression expression = Helpers.GetProcedureFullNameExpression(c.BinaryLargeObjectSaveProcedure);
                    if (expression != null)
                    {
                        condition.TrueStatements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(options,
                                                                "SaveProcedureFullName"), expression));
                    }
                }

                if (c.BinaryLargeObjectSaveChunkProcedure != null)
                {
                    condition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(options,
                                                            "SaveChunkProcedureName"), CodeDomUtilities.CreateCodePrimitiveExpression(c.BinaryLargeObjectSaveChunkProcedure.IntraPackageName)));

                    CodeExpression expression = Helpers.GetProcedureFullNameExpression(c.BinaryLargeObjectSaveChunkProcedure);
                    if (expression != null)
                    {
                        condition.TrueStatements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(options,
                                                                "SaveChunkProcedureFullName"), expression));
                    }
                }

                // Each metadata property gets an option named after its BaseName plus
                // "ColumnName". The value is the save procedure's parameter name for that column
                // when such a parameter exists, otherwise the column name. For example, a BaseName
                // of "Size" sets SizeColumnName.
                foreach (MetaDataProperty mdp in property.MetaDataProperties)
                {
                    Column column = _entity.Table.Columns.GetColumn(mdp);
                    string columnName = column.Name;

                    if (_entity.SaveProcedure != null)
                    {
                        Parameter parameter = _entity.SaveProcedure.Parameters.GetParameter(column);
                        if (parameter != null)
                        {
                            columnName = parameter.Name;
                        }
                    }

                    condition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(options,
                                                            mdp.BaseName + "ColumnName"), CodeDomUtilities.CreateCodePrimitiveExpression(columnName)));
                }
            }
            
            // Only the key field references are used here. One AddIdentifierValue call is added
            // per key field of the entity, in key order, after all options and whether or not a
            // column was mapped.
            CodeExpression[] idFieldReferenceExpressions, idPropertyReferenceExpressions, idMethodInvokeExpressions, idEqualsDefaultValueExpressions;
            Helpers.CreateKeyProperties(_codeDomProducer, out idFieldReferenceExpressions, out idPropertyReferenceExpressions, out idMethodInvokeExpressions, 
                out idEqualsDefaultValueExpressions,
                property.Entity, new CodeThisReferenceExpression(), null);

            for (int i = 0; i < idFieldReferenceExpressions.Length; i++)
            {
                CodeExpression expression = idFieldReferenceExpressions[i];
                condition.TrueStatements.Add(new CodeMethodInvokeExpression(
                    fieldexpr, "AddIdentifierValue", expression));
            }

            // Announces the finished definition so listeners can adjust it before it is returned.
            _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(
                                                        CodeDomProductionEventType.CreatePropertyDefinition, pd, false));

            return pd;
        }

        /// <summary>
        /// Emits a private method that fills a property's backing field from a format string. The
        /// method's name comes from formatting the rule's MethodName pattern with the property
        /// name; for example, a pattern of "Compute{0}" and a property "Total" give "ComputeTotal".
        /// The field is located by the camel-cased private member name derived from the property
        /// name, not through a PropertyDefinition, so the generated code compiles only if that name
        /// matches the real backing field.
        /// </summary>
        public static CodeMemberMethod CreateComputedFormatMethod(CodeDomProducer producer, Property property, Rule rule, string computedFormat)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            if (computedFormat == null)
            {
                throw new ArgumentNullException("computedFormat");
            }

            CodeMemberMethod method = new CodeMemberMethod();

            // The name pattern is formatted with the current culture and must contain a
            // placeholder for the property name to appear in the result.
            method.Name = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, property.Name);

            method.Attributes = MemberAttributes.Private;

            CodeFieldReferenceExpression fieldExpression = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),
                ConvertUtilities.PrivateMemberCamel(property.Name));

            CodeConditionStatement condition = new CodeConditionStatement();
            // The assignment runs only while the field still equals the property's default value,
            // so a value that is already set is never overwritten.
            condition.Condition = Helpers.CreateEqualsDefaultValueExpression(producer, fieldExpression, property);

            method.Statements.Add(condition);

            // The parsed expressions become the entire argument list of String.Format, evaluated
            // against this instance.
            CodeExpression[] es = Helpers.ParseComputedFormat(new CodeThisReferenceExpression(), computedFormat);

            condition.TrueStatements.Add(new CodeAssignStatement(fieldExpression,
                new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)),
                    "Format",
                    es)));

            return method;
        }

        #region CreateProperties

        /// <summary>
        /// Fills the type with property members for each model property that has production enabled
        /// for the producer's model namespace. _keyMembers is recreated here, so it holds only the
        /// key fields found in the current call. Only definitions that end up in pd (blob, plain,
        /// and relation properties that are not sets) receive the getter and setter post-processing
        /// further down; to-one and to-many relation helpers produce their members on their own.
        /// </summary>
        private void CreateProperties()
        {
            _keyMembers = new CodeTypeMemberCollection();

            foreach (Property model in _entity.Properties)
            {
                if (!model.IsModel)
                {
                    continue;
                }

                bool mustNotify = _codeDomProducer.MustProduce(model, "http://www.sytara.com/galreto/producers.model/2005/1");
                if (mustNotify)
                {
                    PropertyDefinition pd = null;

                    // Properties without a relation are either blobs, which get the dedicated
                    // builder, or plain properties, which may then gain lazy initialization and
                    // computed-format methods.
                    if (model.ProjectRelation == null)
                    {
                        if (model.IsBinaryLargeObject)
                        {
                            pd = CreateBlobProperty(model);
                        }
                        else
                        {
                            pd = Helpers.AddProperty(_codeDomProducer, _codeType, model);

                            if (model.ProjectEntity != null)
                            {
                                // For a referenced lightweight entity that is not a struct, the
                                // getter assigns CreateInitExpression's value when the field is
                                // null. Combined with the init-expression removal below, this
                                // defers creation until the first read.
                                if (model.ProjectEntity.IsLightWeight && !IsStruct(model.ProjectEntity))
                                {
                                    // add null reference init for lightweight fields

                                    CodeConditionStatement condition = new CodeConditionStatement();
                                    pd.PropertyGet.GetStatements.Insert(0, condition);

                                    condition.Condition = new CodeBinaryOperatorExpression(
                                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                        CodeBinaryOperatorType.IdentityEquality,
                                        new CodePrimitiveExpression(null));

                                    condition.TrueStatements.Add(
                                        new CodeAssignStatement(
                                            new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                            CreateInitExpression(_codeDomProducer, model)));
                                }
                            }

                            if (model.ProjectSet != null)
                            {
                                // When Struct is true and the property has no set, a null
                                // collection field is replaced with a new instance of the set type
                                // on first read.
                                if (Struct && !model.HasSet)
                                {
                                    // add null reference init for complex element (struct)

                                    CodeConditionStatement condition = new CodeConditionStatement();
                                    pd.PropertyGet.GetStatements.Insert(0, condition);

                                    condition.Condition = new CodeBinaryOperatorExpression(
                                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                        CodeBinaryOperatorType.IdentityEquality,
                                        new CodePrimitiveExpression(null));

                                    condition.TrueStatements.Add(
                                        new CodeAssignStatement(
                                            new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                            new CodeObjectCreateExpression(model.ProjectSet.ClrFullTypeName)));
                                }
                            }

                            // Adds one computed-format method per enabled Compute rule, but only
                            // when the property carries a non-empty computedFormat attribute. With
                            // two enabled rules, the same format is used for both methods, each
                            // named from its own rule's pattern.
                            if (model != null && !model.IsBinaryLargeObject && _codeDomProducer.MustAllowExternalCode)
                            {
                                foreach (Rule rule in model.AllRules.GetPropertyEvents(PropertyEventType.Compute))
                                {
                                    if (_codeDomProducer.IsEnabled(((Node)rule).Element))
                                    {
                                        string computedFormat = XmlUtilities.GetAttribute<string>((XmlNode)((Node)model).Element, "computedFormat", "http://www.sytara.com/galreto/producers.model/2005/1", null, null);
                                        if (!string.IsNullOrEmpty(computedFormat))
                                        {
                                            _codeType.Members.Add(
                                                CreateComputedFormatMethod(_codeDomProducer, model, rule, computedFormat));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // OneWay and Extension relations get a to-one property. OneToMany and
                        // ManyToMany relations get a to-many property when the property is a set,
                        // and a plain property otherwise. Only that plain-property case leaves pd
                        // non-null, and any other relation type leaves it null.
                        switch (model.ProjectRelation.RelationType)
                        {
                            case RelationType.OneWay:
                            case RelationType.Extension:
                                AddToOneRelationProperty(_codeDomProducer, _codeType, model);
                                break;

                            case RelationType.OneToMany:
                            case RelationType.ManyToMany:
                                if (model.IsSet)
                                {
                                    AddToManyRelationProperty(_codeDomProducer, _codeType, model);
                                }
                                else
                                {
                                    pd = Helpers.AddProperty(_codeDomProducer, _codeType, model);
                                }
                                break;
                        }

                        // A ManyToMany relation also gets a save method: the to-many variant for a
                        // set, the to-one variant otherwise.
                        if (model.ProjectRelation.RelationType == RelationType.ManyToMany)
                        {
                            if (model.IsSet)
                            {
                                CreateSaveToManyRelation(model.ProjectRelation);
                            }
                            else
                            {
                                CreateSaveToOneRelation(model.ProjectRelation);
                            }
                        }
                    }

                    if (pd != null)
                    {
                        if (pd.PrivateField != null)
                        {
                            if (pd.PrivateField.InitExpression != null)
                            {
                                // A struct, or a field typed as a lightweight entity, keeps no
                                // field initializer. Where lazy getters exist above, they take
                                // over the initialization.
                                if (Struct || (model.ProjectEntity != null && model.ProjectEntity.IsLightWeight))
                                {
                                    // don't initialize anything because we don't have a default constructor
                                    pd.PrivateField.InitExpression = null;
                                }
                            }
                        }

                        // Key fields are collected into _keyMembers for use elsewhere in this
                        // class.
                        if (model.IsKey)
                        {
                            _keyMembers.Add(pd.PrivateField);

                            // Rewrites a Guid key's setter around its private-field assignment.
                            // Assigning the default value marks a non-lightweight entity as
                            // Created and, when newGuidOnSet is true (its default), stores
                            // Guid.NewGuid(). Any other value is stored unchanged. With
                            // newGuidOnSet set to false, assigning the default leaves the field as
                            // it was.
                            if (model.ClrFullTypeName == typeof(Guid).FullName)
                            {
                                if (pd.SetStatements != null)
                                {
                                    CodeConditionStatement condition = new CodeConditionStatement();

                                    condition.Condition = Helpers.CreateEqualsDefaultValueExpression(_codeDomProducer,
                                        new CodePropertySetValueReferenceExpression(), model);

                                    if (!_entity.IsLightWeight)
                                    {
                                        condition.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(
                                                new CodeThisReferenceExpression(), "EntityState"),
                                                                         CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), Enum.GetName(typeof(GalreToEntityState), GalreToEntityState.Created))));
                                    }

                                    if (XmlUtilities.GetAttribute(((Node)model).Element, "newGuidOnSet", "http://www.sytara.com/galreto/producers.model/2005/1", true))
                                    {
                                        condition.TrueStatements.Add(
                                            new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                                new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(Guid)), "NewGuid")));
                                    }

                                    condition.FalseStatements.Add(
                                        new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                                                new CodePropertySetValueReferenceExpression()));

                                    // The original assignment was recorded by UserData when the
                                    // definition was built, and a missing record throws. It is
                                    // located by reference identity and replaced at the same index
                                    // so that statements around it keep their order. The condition
                                    // is then recorded as the new assignment for later lookups. If
                                    // the statement is not present in SetStatements, the setter
                                    // stays as it was.
                                    CodeStatement assign = UserData.GetPrivateFieldAssign(pd);
                                    if (assign == null)
                                    {
                                        throw new CodeFluentInternalException("Cannot find assign statement for property statement '" + pd.PropertyGet.Name + "'.");
                                    }

                                    int idx = -1;
                                    for (int i = 0; i < pd.SetStatements.Count; i++)
                                    {
                                        CodeStatement statement = pd.SetStatements[i];
                                        if (object.ReferenceEquals(statement, assign))
                                        {
                                            idx = i;
                                            break;
                                        }
                                    }

                                    if (idx >= 0)
                                    {
                                        pd.SetStatements.RemoveAt(idx);
                                        pd.SetStatements.Insert(idx, condition);
                                        UserData.SetPrivateFieldAssign(pd, condition);
                                    }
                                }
                            }

                            // When the entity has blob properties, every key setter ends with a
                            // call to the producer-named blob reset method, appended after all
                            // other statements. The call is marked not cloneable when none of the
                            // blob properties are public.
                            if (pd.SetStatements != null && _entity.HasBinaryLargeObjectProperties)
                            {
                                CodeMethodInvokeExpression invoke =
                                    new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), _codeDomProducer.BinaryLargeObjectsResetMethodName);

                                if (!_entity.HasPublicBinaryLargeObjectProperties)
                                {
                                    UserData.SetCloneableMode(invoke, UserData.ClonableMode.NotCloneable);
                                }

                                pd.SetStatements.Add(invoke);
                            }
                        }
                        else
                        {
                            // A non-key property with a load method gets a getter that calls that
                            // static method when the field is null. For an entity reference, the
                            // arguments are the key field references that CreateKeyProperties
                            // builds for the referenced entity against this. For a set, the only
                            // argument is this.
                            if (model.LoadMethod != null)
                            {
                                CodeConditionStatement condition = new CodeConditionStatement();
                                pd.PropertyGet.GetStatements.Insert(0, condition);

                                condition.Condition = new CodeBinaryOperatorExpression(
                                    new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                    CodeBinaryOperatorType.IdentityEquality,
                                    new CodePrimitiveExpression(null));

                                string typeName;
                                CodeExpression[] idMethodInvokeExpressions;

                                if (model.ProjectEntity != null)
                                {
                                    typeName = model.ProjectEntity.ClrFullTypeName;

                                    CodeExpression[] idFieldReferenceExpressions, idPropertyReferenceExpressions, idMethodReferenceExpressions, idEqualsDefaultValueExpressions;
                                    Helpers.CreateKeyProperties(_codeDomProducer, out idFieldReferenceExpressions,
                                        out idPropertyReferenceExpressions, out idMethodReferenceExpressions, out idEqualsDefaultValueExpressions,
                                        model.ProjectEntity, new CodeThisReferenceExpression(), null);
                                    idMethodInvokeExpressions = idFieldReferenceExpressions;
                                }
                                else
                                {
                                    typeName = model.ProjectSet.ClrFullTypeName;
                                    idMethodInvokeExpressions = new CodeExpression[] { new CodeThisReferenceExpression() };
                                }

                                condition.TrueStatements.Add(
                                    new CodeAssignStatement(
                                        new CodeFieldReferenceExpression(
                                            new CodeThisReferenceExpression(), pd.PrivateField.Name),
                                new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression(typeName),
                                model.LoadMethod.Name,
                                idMethodInvokeExpressions)));
                            }
                        }

                        // Raised for every non-null definition, including blob ones, whose builder
                        // already raised the same event.
                        _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(
                                                                    CodeDomProductionEventType.CreatePropertyDefinition, pd, false));
                    }
                }
            }
        }

        #endregion

        #region CreateCanBeLoadedCheckExpression

        /// <summary>
        /// Creates a check expression to see if the store can be loaded
        /// </summary>
        /// <param name="producer">The code document producer.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="propertyName">The entry point property name</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static CodeExpression CreateCanBeLoadedCheckExpression(CodeDomProducer producer, Entity entity, string propertyName, bool shadow)
        {
            // Only producer and entity are validated; propertyName and shadow go to the overload
            // unchecked. The result starts as null and is filled by the ref overload, so the
            // caller receives null if that overload never assigns it.
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CodeBinaryOperatorExpression res = null;
            CreateCanBeLoadedCheckExpression(producer, ref res, entity, propertyName, shadow);
            return res;
        }

        #endregion

        #endregion

    }

}
