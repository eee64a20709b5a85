/*
 * Generates, through CodeDom, the Save methods of an entity class: a public Save that runs the
 * caller-facing steps and a protected base method that does the persistence work. Save runs the
 * Saving rules, then cascades to related objects marked to save before their parent, then calls
 * the base method and keeps its result. After that it cascades to the objects marked to save after
 * their parent, runs the Saved rules and returns the kept result. The base method checks the
 * entity's state, validates it, fills and runs the save command, reads the stored values back,
 * saves one-to-one relations, raises Saved and marks the entity Unchanged. Both methods are
 * registered through UserData so that other generation steps can find them, and the cascade step
 * reads per-property metadata that must already be attached to the generated properties.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Builds both Save members for the current entity and adds them to _codeType. Light-weight
        /// entities get neither method.
        /// </summary>
        private void CreateSaveMethods()
        {
            if (_entity.IsLightWeight) return;

            var saveMethod = GetWellKnownMethod(_codeDomProducer, _entity, "Save");
            var saveProcedure = _entity.SaveProcedure;

            // The base method is created and registered even when the model has no Save method,
            // but it is added to the type only when one exists.
            var baseSave = new CodeMemberMethod();
            UserData.SetBaseSave(_codeType, baseSave);

            if (saveMethod != null)
            {
                _codeType.Members.Add(baseSave);
            }

            // The name is the producer's prefix followed by "Save". The force argument lets a
            // caller save an entity whose state is Unchanged.
            baseSave.Name = _codeDomProducer.BaseMethodPrefix + "Save";
            baseSave.Attributes = MemberAttributes.Family;

            baseSave.ReturnType = new CodeTypeReference(typeof(bool));
            baseSave.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "force"));

            var save = new CodeMemberMethod();

            // Permission checks and custom attributes come from the model's Save method, so they
            // are applied only when that method exists.
            if (saveMethod != null)
            {
                AddPrincipalPermissions(_codeDomProducer, saveMethod.Rules.GetPrincipalPermissions(), save, new EnableNodeCallback(this.Enable));

                UserData.SetMethod(save, saveMethod);
                Helpers.AddCustomAttributes(_codeDomProducer, save, saveMethod, AttributeContext.Save);
            }

            UserData.SetSave(_codeType, save);
            _codeType.Members.Add(save);

            save.Name = "Save";
            save.Attributes = MemberAttributes.Public;

            // A model-level override of the member attributes replaces Public. The derived-entity
            // flags below are ORed on top of whichever value was chosen.
            var wellKnownAttributes = GetWellKnownMethodMemberAttributes(_entity, "Save");
            if (wellKnownAttributes.HasValue)
            {
                save.Attributes = wellKnownAttributes.Value;
            }

            if (_entity.IsProjectDerived)
            {
                save.Attributes |= MemberAttributes.Override | MemberAttributes.Overloaded;
            }

            save.ReturnType = new CodeTypeReference(typeof(bool));

            // With no Save method in the model, Save becomes an explicit IGalreToEntity
            // implementation that always returns true. It gets no events, cascades or persistence,
            // so the interface is still satisfied.
            if (saveMethod == null)
            {
                save.PrivateImplementationType = new System.CodeDom.CodeTypeReference(typeof(Runtime.IGalreToEntity));
                save.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));
                return;
            }

            if (_codeDomProducer.MustAllowExternalCode)
            {
                // Each enabled Saving rule becomes a call at the top of Save, so it runs before
                // any cascade or persistence step.
                var rules = _entity.Rules.GetEntityEvents(EntityEventType.Saving);

                foreach (var rule in rules)
                {
                    if (_codeDomProducer.IsEnabled(rule.Element))
                    {
                        // externalSaving(this);
                        save.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, _entity));
                    }
                }
            }

            // Related objects marked BeforeParents are saved before the entity itself. This
            // ordering is what puts them ahead of the base call below.
            AddCascadeSaves(save, CascadeType.BeforeParents);

            CodeVariableDeclarationStatement result;
            // A derived entity chains to the parent class's public Save, which leads to its own
            // overridden base method. A root entity calls its own base method with force = false,
            // so an unchanged root entity is not written.
            if (_entity.IsProjectDerived)
            {
                result = CodeDomUtilities.GetUniqueVariable(save, save.ReturnType, "localSave",
                    new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), save.Name));
            }
            else
            {
                result = CodeDomUtilities.GetUniqueVariable(save, save.ReturnType, "localSave",
                    new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), baseSave.Name, CodeDomUtilities.CreateCodePrimitiveExpression(false)));
            }

            save.Statements.Add(result);

            // Objects marked AfterParents are saved only after the entity's own row has been
            // written.
            AddCascadeSaves(save, CascadeType.AfterParents);

            if (_codeDomProducer.MustAllowExternalCode)
            {
                var rules = _entity.Rules.GetEntityEvents(EntityEventType.Saved);

                foreach (var rule in rules)
                {
                    if (_codeDomProducer.IsEnabled(rule.Element))
                    {
                        var e = GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, _entity);
                        // With checkReturn set, the Saved rule is wrapped in "if (localSave ==
                        // true)". It then runs only when the base method reported a write. Without
                        // the attribute it runs even when nothing was saved.
                        if (XmlUtilities.GetAttribute(rule.Element, "checkReturn", false))
                        {
                            var c = new CodeConditionStatement();
                            c.Condition = new CodeBinaryOperatorExpression(
                                new CodeVariableReferenceExpression(result.Name),
                                        CodeBinaryOperatorType.ValueEquality,
                                        new CodePrimitiveExpression(true));
                            c.TrueStatements.Add(e);

                            save.Statements.Add(c);
                        }
                        else
                        {
                            save.Statements.Add(e);
                        }
                    }
                }
            }

            save.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(result.Name)));

            // In a derived entity the base method overrides the parent's. Only a root entity
            // declares that Save implements the entity interface.
            if (_entity.IsProjectDerived)
            {
                baseSave.Attributes |= MemberAttributes.Override | MemberAttributes.Overloaded;
            }
            else
            {
                save.ImplementationTypes.Add(typeof(Runtime.IGalreToEntity));
            }

            // Without a save procedure the base method only returns true, so Save still runs its
            // rules and cascades. Save is wrapped in a transaction scope in both branches.
            if (saveProcedure == null)
            {
                baseSave.Statements.Add(new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(true)));
                WrapTransactionScope(_codeDomProducer, saveMethod, save, true);
            }
            else
            {
                // Generates "if (EntityState == ToBeDeleted) { Delete...; return false; }", so an
                // entity flagged for deletion is deleted rather than saved.
                var deleteTest = new CodeConditionStatement();
                deleteTest.Condition = new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeBinaryOperatorType.ValueEquality,
                    CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), GalreToEntityState.ToBeDeleted.ToString()));

                // For C# output the delete is emitted as a call to the static Delete on the
                // entity's type, with this as the argument. Other languages call the instance
                // Delete.
                if (_codeDomProducer.LanguageCode == LanguageCode.CSharp)
                {
                    deleteTest.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(_entity.ClrFullTypeName), "Delete", new CodeThisReferenceExpression()));
                }
                else
                {
                    deleteTest.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Delete"));
                }
                deleteTest.TrueStatements.Add(new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(false)));

                // The delete test is added only when the model also has a Delete method, because
                // the generated code calls it.
                if (GetWellKnownMethod(_codeDomProducer, _entity, "Delete") != null)
                {
                    baseSave.Statements.Add(deleteTest);
                }

                CodeVariableDeclarationStatement canceled;
                // Raises a cancelable Saving action. The generated code returns false when a
                // handler cancels it, so nothing after this point runs.
                Helpers.AddCancelableRaiseAction(_codeDomProducer, baseSave, baseSave.Statements, GalreToEntityAction.Saving, null, CodeDomUtilities.CreateCodePrimitiveExpression(false), null, out canceled);

                // This check comes after the Saving action, so a handler runs before the deleted
                // check can throw.
                baseSave.Statements.Add(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "ThrowIfDeleted", new CodeThisReferenceExpression()));

#pragma warning disable 618
                // Validation is skipped only when NoValidation is set. It runs before the
                // unchanged check, so a forced save is validated too.
                if ((_entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation)
#pragma warning restore 618
                {
                    baseSave.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Validate"));
                }

                // if (!force && this.EntityState == GalreToEntityState.Unchanged) { return false; }
                baseSave.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("force"),
                    CodeBinaryOperatorType.ValueEquality,
                    CodeDomUtilities.CreateCodePrimitiveExpression(false)),
                    CodeBinaryOperatorType.BooleanAnd,
                    new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"),
                    CodeBinaryOperatorType.ValueEquality,
                    CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), GalreToEntityState.Unchanged.ToString()))),
                    new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(false))));

                // Content loading is emitted after the unchanged check, so an unchanged, unforced
                // entity returns before any loading.
                CreateLoadContent(baseSave);

                CodeVariableDeclarationStatement persistence;
                if (_entity.IsPersistent)
                {
                    // Prepares the command for the save procedure in the entity's store and
                    // schema. The declared variable is the handle that every parameter below is
                    // added to.
                    persistence = Helpers.AddPrepareCommand(_codeDomProducer, baseSave, baseSave.Statements, saveProcedure, _entity.Store.Name, _entity.Schema);

                    // Maps each light-weight property to the null check already emitted for it, so
                    // all parameters from one such property share a single if block.
                    var localConditions = new Dictionary<Property, CodeConditionStatement>();

                    foreach (Parameter parameter in saveProcedure.Parameters)
                    {
                        // Ambient parameters are never taken from a column. One is bound only when
                        // its method parameter is marked UseInSave, and its value is the
                        // parameter's FunctionName emitted verbatim as a code snippet.
                        if (parameter.IsAmbient)
                        {
                            if (parameter.MethodParameter != null)
                            {
                                if ((parameter.MethodParameter.Options & MethodParameterOptions.UseInSave) == MethodParameterOptions.UseInSave)
                                {
                                    Helpers.AddParameter(_codeDomProducer, persistence, baseSave.Statements, parameter.Name, parameter.DbType, new CodeSnippetExpression(parameter.FunctionName), null, null, Helpers.GetDefaultValue(_codeDomProducer, parameter.MethodParameter), parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
                                }
                            }

                            continue;
                        }

                        if (parameter.Column != null)
                        {
                            Property property = parameter.Column.Property;

                            // A column that belongs to a light-weight entity's property is read
                            // through the owning field instead of directly from this entity.
                            if ((property != null) && property.Entity.IsLightWeight)
                            {
                                AddLightWeightParameter(parameter, baseSave.Statements, localConditions, persistence);
                                continue;
                            }

                            // The row-version parameter takes this.RowVersion only under
                            // RowVersion concurrency on the root entity. In other modes it falls
                            // through to the ordinary property handling below.
                            if (parameter.IsRowVersion && (_entity.RootEntity.ConcurrencyMode == Model.ConcurrencyMode.RowVersion))
                            {
                                Helpers.AddParameter(_codeDomProducer, persistence, baseSave.Statements, parameter.Name, parameter.DbType, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(),
                                    "RowVersion"), null, property, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
                                continue;
                            }

                            // The last-write-user parameter is filled with the current user's name
                            // when the root entity tracks users. Otherwise it falls through like
                            // any other column.
                            if (parameter.IsTrackLastWriteUser && ((_entity.RootEntity.TrackingModes & EntityTrackingModes.User) == EntityTrackingModes.User))
                            {
                                var expr = Helpers.GetCurrentUserNameExpression(_codeDomProducer, persistence);

                                Helpers.AddParameter(_codeDomProducer, persistence, baseSave.Statements, parameter.Name,
                                    parameter.DbType, expr, null, property,
                                    parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
                                continue;
                            }

                            if (parameter.IsTypeName)
                            {
                                Helpers.AddParameter(_codeDomProducer, persistence, baseSave.Statements, parameter.Name,
                                    parameter.DbType, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "TypeName"), null, property,
                                    parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
                                continue;
                            }

                            // Any remaining column is bound from its model property, but only when
                            // that property must be saved. Non-model properties and properties
                            // that skip saving add no parameter.
                            if ((property != null) && property.IsModel)
                            {
                                if (property.MustSave)
                                {
                                    CodeExpression owner;
                                    CodeExpression value = Helpers.GetPropertyExpression(_codeDomProducer, null, parameter.Column, out owner);
                                    Helpers.AddParameter(_codeDomProducer, persistence, baseSave.Statements, parameter.Name, parameter.DbType, value, property.ProjectEnumeration, property, owner, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
                                }
                            }
                        }
                    }

                    // For each binary large object property that must be saved, the generated code
                    // stores its metadata through the command's Context. The field's null check
                    // skips blobs that were never loaded or set.
                    foreach (Property property in _entity.AllProperties)
                    {
                        if (property.IsModel)
                        {
                            if (property.IsBinaryLargeObject && property.MustSave)
                            {
                                var fieldExpr = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName);

                                var blobSaveTest = new CodeConditionStatement();
                                blobSaveTest.Condition = new CodeBinaryOperatorExpression(fieldExpr,
                                    CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

                                blobSaveTest.TrueStatements.Add(new CodeMethodInvokeExpression(fieldExpr, "SaveMetaData", new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(persistence.Name), "Context")));

                                baseSave.Statements.Add(blobSaveTest);
                            }
                        }
                    }

                    if (_codeDomProducer.MustAllowExternalCode)
                    {
                        var rules = _entity.Rules.GetEntityEvents(EntityEventType.ExecutingCommand);

                        // Each enabled ExecutingCommand rule runs after every parameter is bound
                        // and before the command executes, so it can inspect or alter the prepared
                        // command.
                        foreach (var rule in rules)
                        {
                            if (_codeDomProducer.IsEnabled(rule.Element))
                            {
                                // ExternalCommand(this, persistence);
                                baseSave.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, _entity, new CodeVariableReferenceExpression("persistence")));
                            }
                        }
                    }

                    // The command runs as a reader, and the first returned row is read back into
                    // the entity.
                    if ((saveProcedure.RowVersionParameter != null) && _entity.RootEntity.ConcurrencyMode == ConcurrencyMode.RowVersion)
                    {
                        // using (var reader = persistence.ExecuteReader()) { ... }
                        AddReadOnSave(baseSave, persistence, null);
                    }
                    else
                    {
                        // using (var reader = persistence.ExecuteReader()) { ... }
                        AddReadOnSave(baseSave, persistence, null);
                    }

                    // The table compares names case-insensitively, so relations whose save methods
                    // differ only in letter case produce a single call.
                    var relations = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                    foreach (Relation relation in _entity.AllRelations)
                    {
                        // Only persistent one-to-one relations with a specified property get a
                        // save call here. Other relation types are handled by the cascades in
                        // Save.
                        if (relation.RelationType == RelationType.OneToOne)
                        {
                            if (!relation.Property.IsUnspecified && relation.IsPersistent)
                            {
                                string methodName = GetSaveRelationMethodName(_codeDomProducer, relation);
                                if (!relations.ContainsKey(methodName))
                                {
                                    baseSave.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), methodName));
                                    relations.Add(methodName, null);
                                }
                            }
                        }
                    }
                }

                // Saved is raised after the command and relation saves and before the state is
                // reset, so a handler still sees the pre-save state.
                Helpers.AddRaiseAction(_codeDomProducer, _entity, baseSave.Statements, GalreToEntityAction.Saved, false);

                // Resetting to Unchanged means a later unforced save of the same instance returns
                // false until something changes again.
                baseSave.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), GalreToEntityState.Unchanged.ToString())));

                // With model-history tracking, the generated code calls the shadow "Commit" method
                // named through ShadowMethodFormat, after the state reset.
                if ((_entity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory)
                {
                    baseSave.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(_codeDomProducer.ShadowMethodFormat, "Commit")));
                }

                baseSave.Statements.Add(new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(true)));

                WrapTransactionScope(_codeDomProducer, saveMethod, save, true);
            }
        }

        /// <summary>
        /// Binds one column parameter that belongs to a light-weight entity's property, reading the
        /// value through this entity's field for that property. Columns whose property is not a
        /// model property, or must not be saved, add nothing.
        /// </summary>
        private void AddLightWeightParameter(Parameter parameter, CodeStatementCollection baseSaveStatements, Dictionary<Property, CodeConditionStatement> conditions, CodeVariableDeclarationStatement persistence)
        {
            Property property = parameter.Column.Property;

            if (!property.IsModel)
            {
                return;
            }

            if (!property.MustSave)
            {
                return;
            }

            // check for not null
            Entity entity = property.Entity;
            CodeStatementCollection s;
            // A field of a class type can be null, so its parameters go inside "if (this.Field !=
            // null)". A struct field cannot be null, so its parameters are added straight to the
            // method body. For example, two columns from the same class-typed light-weight
            // property share one condition. The first column creates the condition and stores it
            // in conditions, and the second reuses it, so both parameters are bound inside one if
            // block.
            if (!IsStruct(entity))
            {
                CodeConditionStatement condition;
                if (!conditions.TryGetValue(parameter.Column.LightWeightProperty, out condition))
                {
                    condition = new CodeConditionStatement();
                    baseSaveStatements.Add(condition);

                    condition.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), parameter.Column.LightWeightProperty.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                    conditions.Add(parameter.Column.LightWeightProperty, condition);

                }
                s = condition.TrueStatements;
            }
            else
            {
                s = baseSaveStatements;
            }

            CodeExpression owner;
            // The field reference is passed as the owner expression, so the property value is read
            // from the light-weight instance rather than from this.
            CodeExpression value = Helpers.GetPropertyExpression(_codeDomProducer, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), parameter.Column.LightWeightProperty.Name), parameter.Column, out owner);
            Helpers.AddParameter(_codeDomProducer, persistence, s, parameter.Name, parameter.DbType, value, property.ProjectEnumeration, property, owner, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
        }

        /// <summary>
        /// Emits "IDataReader reader = null" followed by a using block that executes the command,
        /// calls ReadRecordOnSave when Read() returns true and then calls NextResults. Only the
        /// first row is passed to ReadRecordOnSave. Completing the command is placed in the finally
        /// block, so it runs even when reading throws.
        /// </summary>
        private void AddReadOnSave(CodeMemberMethod method, CodeVariableDeclarationStatement persistence, CodeExpression readerExpression)
        {
            CodeVariableDeclarationStatement reader = CodeDomUtilities.GetUniqueVariable(method, typeof(System.Data.IDataReader), "reader", CodeDomUtilities.CreateCodePrimitiveExpression(null));
            method.Statements.Add(reader);

            CodeTryCatchFinallyStatement using1 = CodeDomUtilities.CreateUsing(reader.Name);
            // With a command handle the reader comes from executing it. Otherwise readerExpression
            // is assigned to the reader as given.
            if (persistence != null)
            {
                Helpers.AddExecuteReader(persistence, using1.TryStatements, reader.Name);
            }
            else
            {
                using1.TryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(reader.Name), readerExpression));
            }
            var readTest = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(reader.Name), "Read"),
                CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true)));

            readTest.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ReadRecordOnSave", new CodeVariableReferenceExpression(reader.Name)));
            using1.TryStatements.Add(readTest);

            using1.TryStatements.Add(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "NextResults", new CodeVariableReferenceExpression(reader.Name)));

            method.Statements.Add(using1);

            Helpers.AddCompleteCommand(_codeDomProducer, using1.FinallyStatements, persistence);
        }


        /// <summary>
        /// Emits reads of every model property marked MustReadOnSave into its private field. Each
        /// property needs exactly one column name to read from.
        /// </summary>
        private void AddReadOnSave(CodeStatementCollection statements, ref CodeVariableDeclarationStatement persistence)
        {
            foreach (var property in _entity.Properties)
            {
                if (property.IsModel && property.MustReadOnSave)
                {
                    string name;
                    // A persistent property mapped to zero or several columns cannot be read back,
                    // so generation stops with an error. A non-persistent one falls back to its
                    // PersistenceName.
                    if (property.Columns.Count != 1)
                    {
                        if (property.IsPersistent)
                        {
                            throw new CodeFluentException(GalreTo.Producers.CodeDom.Resources.SR.GetString("cannotFindOneColumn2", property.Name, property.Entity.ClrFullTypeName));
                        }
                        else
                        {
                            name = property.PersistenceName;
                        }
                    }
                    else
                    {
                        name = property.Columns[0].Name;
                    }

                    // A nullable property passes its type so the read value can be converted. A
                    // non-nullable one passes null for the type, and the default value is supplied
                    // in every case.
                    AddReaderGetValue(statements, property.PrivateMemberName, name, property.ClrFullTypeName, Helpers.GetDefaultValue(_codeDomProducer, property), property.ProjectEnumeration != null, property.PersistenceSerializationMode, property.IsModelNullable ? Helpers.GetType(_codeDomProducer, property, false) : null, property, ref persistence);
                    // After a key property is read back, the generated code calls the blob reset
                    // method when the entity has its own or inherited blob properties.
                    if (property.IsKey)
                    {
                        if (_entity.HasInheritedBinaryLargeObjectProperties || _entity.HasBinaryLargeObjectProperties)
                        {
                            CodeMethodInvokeExpression resetCall = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), _codeDomProducer.BinaryLargeObjectsResetMethodName);
                            // When none of the blob properties is public, the reset call is marked
                            // not cloneable through UserData.
                            if (!(_entity.HasPublicBinaryLargeObjectProperties || _entity.HasInheritedPublicBinaryLargeObjectProperties))
                            {
                                UserData.SetCloneableMode(resetCall, UserData.ClonableMode.NotCloneable);
                            }
                            statements.Add(resetCall);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the members already generated on _codeType and emits a save call for each property
        /// whose attached getter metadata names this cascade type and has a relation. Properties
        /// generated later, or those without metadata, are skipped.
        /// </summary>
        private void AddCascadeSaves(CodeMemberMethod save, CascadeType cascadeType)
        {
            foreach (CodeTypeMember member in _codeType.Members)
            {
                var property = member as CodeMemberProperty;
                if (property == null) continue;

                var propertyValue = UserData.GetPropertyGet(property);

                if (propertyValue != null && propertyValue.CascadeSave == cascadeType && propertyValue.ProjectRelation != null)
                {
                    bool oneToOneOrManyToOne;
                    if ((propertyValue.ProjectRelation.RelationType == RelationType.OneToOne) || propertyValue.ProjectRelation.RelationType == RelationType.ManyToOne)
                    {
                        oneToOneOrManyToOne = true;
                    }
                    else
                    {
                        oneToOneOrManyToOne = false;
                    }

                    // A collection-side relation is guarded by reading the public property and
                    // saved with SaveAll. A single reference is guarded on its private field, so a
                    // related object that was never loaded is not fetched just to be saved, and is
                    // then saved with Save through the property.
                    if (!oneToOneOrManyToOne)
                    {
                        var testIfNull = new CodeConditionStatement();
                        testIfNull.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                        var statements = testIfNull.TrueStatements;
                        save.Statements.Add(testIfNull);

                        var methodName = "SaveAll";
                        statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name), methodName));
                    }
                    else
                    {
                        var testIfNull = new CodeConditionStatement();
                        testIfNull.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), propertyValue.PrivateMemberName), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                        var statements = testIfNull.TrueStatements;
                        save.Statements.Add(testIfNull);

                        var methodName = "Save";
                        statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name), methodName));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the name of the generated relation-save method. For example, a relation property
        /// named Address with a RelationsPropertyName of "Relations" gives "SaveAddressRelations".
        /// </summary>
        private static string GetSaveRelationMethodName(CodeDomBaseProducer codeDomProducer, Relation relation)
        {
            return "Save" + relation.Property.Name + codeDomProducer.RelationsPropertyName;
        }
    }
}
