/*
 * Generates, through CodeDOM, the entity-class members that write pending relation changes and
 * that read a record back after a save. For a persistent to-many relation, it emits a method that
 * walks the relation set's pending-change entries. That method calls a save procedure for newly
 * added links and a delete procedure for the rest, then clears the pending changes. For a to-one
 * relation, it emits a method that runs the delete procedure when the backing field is null and
 * the save procedure otherwise. A separate generator emits ReadRecordOnSave, which runs rule
 * hooks, reads row data, and raises the loaded action; root entities also get an explicit
 * interface implementation that forwards to it. Every generator adds members to the shared
 * _codeType and reads settings from _entity and _codeDomProducer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using System.CodeDom;
using System.Runtime.CompilerServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Design;
using GalreTo.Producers;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents an entity.
    /// </summary>
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Emits the save method for one to-many relation. The generated loop reads
        /// ((IGalreToSet)field).&lt;RelationsPropertyName&gt; as DictionaryEntry items, where Key
        /// is the related entity and Value a GalreToRelationType. It runs one command per entry and
        /// clears that collection at the end, so the same changes are not written again on the next
        /// save.
        /// </summary>
        private void CreateSaveToManyRelation(Relation relation)
        {
            // Non-persistent relations get no generated method at all.
            if (!relation.IsPersistent)
                return;

            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = GetSaveRelationMethodName(_codeDomProducer, relation);
            method.Attributes = MemberAttributes.FamilyAndAssembly;
            _codeType.Members.Add(method);

            CodeConditionStatement ifNullIdStatement = new CodeConditionStatement();
            // A null backing field means the generated method returns before touching the
            // collection.
            ifNullIdStatement.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), relation.Property.PrivateMemberName), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            ifNullIdStatement.TrueStatements.Add(new CodeMethodReturnStatement());

            method.Statements.Add(ifNullIdStatement);
            // CodeDOM has no foreach statement, so the generated code drives an explicit
            // IEnumerator by hand, with b holding each MoveNext result.
            CodeVariableDeclarationStatement enumeratorStatement = CodeDomUtilities.GetUniqueVariable(method, typeof(IEnumerator), "enumerator"
                , new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeCastExpression(typeof(IGalreToSet), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), relation.Property.PrivateMemberName)), _codeDomProducer.RelationsPropertyName), "GetEnumerator"));
            method.Statements.Add(enumeratorStatement);

            CodeVariableDeclarationStatement bStatement = CodeDomUtilities.GetUniqueVariable(method, typeof(bool), "b");
            method.Statements.Add(bStatement);

            CodeIterationStatement forEach = new CodeIterationStatement();
            method.Statements.Add(forEach);

            forEach.InitStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(bStatement.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(enumeratorStatement.Name), "MoveNext"));
            forEach.TestExpression = new CodeVariableReferenceExpression(bStatement.Name);
            // Reusing the init assignment as the increment yields the shape for (b = e.MoveNext();
            // b; b = e.MoveNext()), which stops as soon as MoveNext returns false.
            forEach.IncrementStatement = forEach.InitStatement;

            // The generated casts require each enumerated item to be a DictionaryEntry whose Key
            // is of the related entity type and whose Value is a GalreToRelationType; any other
            // item fails at run time.
            CodeVariableDeclarationStatement entryStatement = CodeDomUtilities.GetUniqueVariable(method, typeof(DictionaryEntry), "entry", new CodeCastExpression(typeof(DictionaryEntry), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(enumeratorStatement.Name), "Current")));
            CodeVariableDeclarationStatement relatedStatement = CodeDomUtilities.GetUniqueVariable(method, relation.RelatedEntity.ClrFullTypeName, relation.RelatedEntity.ParameterName, new CodeCastExpression(relation.RelatedEntity.ClrFullTypeName, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entryStatement.Name), "Key")));
            CodeTypeReference parentType = new CodeTypeReference(typeof(GalreToRelationType));
            CodeVariableDeclarationStatement relationStatement = CodeDomUtilities.GetUniqueVariable(method, parentType, "relationType", new CodeCastExpression(parentType, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entryStatement.Name), "Value")));
            forEach.Statements.Add(entryStatement);
            forEach.Statements.Add(relatedStatement);
            forEach.Statements.Add(relationStatement);

            Procedure p;
            Procedure rp;
            bool symmetric = false;

            // Find procedures, add parameters and execute
            p = relation.SaveProcedure;
            // When the relation has no save procedure of its own, both procedures come from the
            // symmetric relation. The symmetric flag then swaps which side each key-parameter list
            // reads from.
            if (p == null)
            {
                p = relation.SymmetricRelation.SaveProcedure;
                rp = relation.SymmetricRelation.DeleteProcedure;
                symmetric = true;
            }
            else
            {
                rp = relation.DeleteProcedure;
            }

            // This branch is added to the loop body before the statement that resets ToBeUnlinked
            // to Unchanged. The condition therefore still sees ToBeUnlinked; moving the reset
            // above it would send unlinked entries down the save path.
            CodeConditionStatement whenAddOrRemove = new CodeConditionStatement();
            forEach.Statements.Add(whenAddOrRemove);

            // Always un-unlink
            forEach.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(relatedStatement.Name), "EntityState"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "ToBeUnlinked")),
                new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(relatedStatement.Name), "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged"))));
            // Example of which path runs: Added with related state Unchanged saves the link; Added
            // with state ToBeUnlinked deletes it; any other relation type value deletes it.
            whenAddOrRemove.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(relationStatement.Name), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(parentType, "Added")),
                CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(relatedStatement.Name), "EntityState"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "ToBeUnlinked")),
                        CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false)));

            // The save command is built only inside the true branch. The save procedure must
            // expose at least one relation key and one related key parameter, otherwise generation
            // stops with an internal exception.
            CodeVariableDeclarationStatement saveToCommand = Helpers.AddPrepareCommand(_codeDomProducer, method, whenAddOrRemove.TrueStatements, p, _entity.Store.Name, p.Table.Schema);
            if (p.RelationKeyParameters.Count < 1 ||
                p.RelationRelatedKeyParameters.Count < 1)
                throw new CodeFluentInternalException("Save procedure '" + p.Name + " does not have expected relation parameters.");

            // Without symmetry, relation key parameters take values from this entity and related
            // key parameters from the loop's related entity. With symmetry, the two roles are
            // exchanged.
            foreach (Parameter param in p.RelationKeyParameters)
            {
                AddSaveToManyKeyParameter(whenAddOrRemove.TrueStatements, saveToCommand, relatedStatement, param, symmetric);
            }
            foreach (Parameter param in p.RelationRelatedKeyParameters)
            {
                AddSaveToManyKeyParameter(whenAddOrRemove.TrueStatements, saveToCommand, relatedStatement, param, !symmetric);
            }
            // The save branch runs one non-query per qualifying entry.
            Helpers.AddExecuteNonQuery(saveToCommand, whenAddOrRemove.TrueStatements);

            // other

            CodeVariableDeclarationStatement removeFromCommand = Helpers.AddPrepareCommand(_codeDomProducer, method, whenAddOrRemove.FalseStatements, rp, _entity.Store.Name, rp.Table.Schema);

            // The delete command binds its parameters with the same role swap as the save command,
            // taking its key lists from rp.
            foreach (Parameter param in rp.RelationKeyParameters)
            {
                AddSaveToManyKeyParameter(whenAddOrRemove.FalseStatements, removeFromCommand, relatedStatement, param, symmetric);
            }
            foreach (Parameter param in rp.RelationRelatedKeyParameters)
            {
                AddSaveToManyKeyParameter(whenAddOrRemove.FalseStatements, removeFromCommand, relatedStatement, param, !symmetric);
            }
            // This ends the remove branch. The Clear call that follows runs once, after the loop
            // has processed every entry.
            Helpers.AddExecuteNonQuery(removeFromCommand, whenAddOrRemove.FalseStatements);

            // tell we saved 
            method.Statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeCastExpression(typeof(IGalreToSet), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), relation.Property.PrivateMemberName)), _codeDomProducer.RelationsPropertyName), "Clear"));
        }

        /// <summary>
        /// Binds one key parameter of a to-many command. The flag, named symmetric, only chooses
        /// where the value comes from. When false, GetPropertyExpression gets a null target; when
        /// true, it reads the column's property from the variable named by key. All other arguments
        /// passed to AddParameter are the same in both branches.
        /// </summary>
        private void AddSaveToManyKeyParameter(CodeStatementCollection statements, CodeVariableDeclarationStatement persistence, CodeVariableDeclarationStatement key, Parameter parameter, bool symmetric)
        {
            if (!symmetric)
            {
                CodeExpression indexerExpression;
                CodeExpression res = Helpers.GetPropertyExpression(_codeDomProducer, null, parameter.Column, out indexerExpression);

                Helpers.AddParameter(_codeDomProducer, persistence, statements, parameter.Name, parameter.DbType, res, parameter.Column.Property.ProjectEnumeration, parameter.Column.Property, indexerExpression, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
            }
            else
            {
                CodeExpression indexerExpression;
                CodeExpression res = Helpers.GetPropertyExpression(_codeDomProducer, new CodeVariableReferenceExpression(key.Name), parameter.Column, out indexerExpression);
                Helpers.AddParameter(_codeDomProducer, persistence, statements, parameter.Name, parameter.DbType, res, parameter.Column.Property.ProjectEnumeration, parameter.Column.Property, indexerExpression, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
            }
        }

        /// <summary>
        /// Emits the save method for a to-one relation, with no persistence check here, unlike the
        /// to-many case. Both procedures come from the related property's project relation, and the
        /// schema comes from _entity.Schema rather than from the procedure's table.
        /// </summary>
        private void CreateSaveToOneRelation(Relation relation)
        {
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = GetSaveRelationMethodName(_codeDomProducer, relation);
            method.Attributes = MemberAttributes.FamilyAndAssembly;
            _codeType.Members.Add(method);

            // Unlike the to-many method, this condition does not return early. Its two branches
            // hold the delete and the save call, so each generated call runs exactly one of them.
            CodeConditionStatement ifNullIdStatement = new CodeConditionStatement();
            ifNullIdStatement.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), relation.Property.PrivateMemberName), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            method.Statements.Add(ifNullIdStatement);

            Procedure saveProcedure = relation.RelatedProperty.ProjectRelation.SaveProcedure;
            Procedure deleteProcedure = relation.RelatedProperty.ProjectRelation.DeleteProcedure;

            // Each command is prepared inside its own branch, so only the chosen procedure's
            // command is built at run time.
            CodeVariableDeclarationStatement removeFromCommand = Helpers.AddPrepareCommand(_codeDomProducer, method, ifNullIdStatement.TrueStatements, deleteProcedure, _entity.Store.Name, _entity.Schema);
            CodeVariableDeclarationStatement saveToCommand = Helpers.AddPrepareCommand(_codeDomProducer, method, ifNullIdStatement.FalseStatements, saveProcedure, _entity.Store.Name, _entity.Schema);

            // Passing false binds only the related key parameters, which is all the delete call
            // receives.
            CreateSaveToOneRelation(removeFromCommand, ifNullIdStatement.TrueStatements, deleteProcedure, relation, false);
            CreateSaveToOneRelation(saveToCommand, ifNullIdStatement.FalseStatements, saveProcedure, relation, true);
        }

        /// <summary>
        /// Binds parameters and executes one command. When save is true, each relation key
        /// parameter reads this.&lt;field&gt;.&lt;column property&gt;, that is, the key of the
        /// referenced entity. Related key parameters are always bound from this.&lt;column
        /// property&gt;, the current entity's own values. The non-query runs after all parameters
        /// are added.
        /// </summary>
        private void CreateSaveToOneRelation(CodeVariableDeclarationStatement persistence, CodeStatementCollection statements, Procedure procedure, Relation relation, bool save)
        {
            if (save)
            {
                foreach (GalreTo.Model.Persistence.Parameter prm in procedure.RelationKeyParameters)
                {
                    Helpers.AddParameter(_codeDomProducer, persistence, statements, prm.Name, prm.DbType, new CodePropertyReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), relation.Property.PrivateMemberName), prm.Column.Property.Name), prm.Column.Property.ProjectEnumeration, prm.Column.Property, prm.MustUsePersistenceDefaultValue, prm.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), prm, _codeDomProducer.MustUseLegacyStringArrayMode), prm.MethodParameter);
                }
            }

            foreach (GalreTo.Model.Persistence.Parameter prm in procedure.RelationRelatedKeyParameters)
            {
                Helpers.AddParameter(_codeDomProducer, persistence, statements, prm.Name, prm.DbType, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), prm.Column.Property.Name), prm.Column.Property.ProjectEnumeration, prm.Column.Property, prm.MustUsePersistenceDefaultValue, prm.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), prm, _codeDomProducer.MustUseLegacyStringArrayMode), prm.MethodParameter);
            }

            Helpers.AddExecuteNonQuery(persistence, statements);
        }

        /// <summary>
        /// Emits ReadRecordOnSave(IDataReader reader). Lightweight entities get neither this method
        /// nor the interface forwarder.
        /// </summary>
        private void CreateReadRecordOnSaveMethods()
        {
            if (_entity.IsLightWeight)
                return;

            CodeMemberMethod readMethod = new CodeMemberMethod();
            _codeType.Members.Add(readMethod);

            readMethod.Name = "ReadRecordOnSave";
            readMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDataReader), "reader"));
            // The generated method rejects a null reader before any rule hook or read runs.
            readMethod.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("reader"));

            // AfterReadOnSave rules are invoked only when external code is allowed and the rule's
            // element is enabled. They run first, ahead of the base call and the entity's own
            // column reads.
            if (_codeDomProducer.MustAllowExternalCode)
            {
                foreach (GalreTo.Model.Rule eentry in _entity.Rules.GetEntityEvents(EntityEventType.AfterReadOnSave))
                {
                    if (_codeDomProducer.IsEnabled(eentry.Element))
                        readMethod.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)eentry.Instance, _entity, new CodeArgumentReferenceExpression("reader")));
                }
            }

            // Derived entities override the method and call the base version first, so the base
            // class finishes its reads before this class's reads.
            if (_entity.IsProjectDerived)
            {
                readMethod.Attributes = MemberAttributes.Family | MemberAttributes.Override | MemberAttributes.Overloaded;
                readMethod.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), readMethod.Name, new CodeArgumentReferenceExpression("reader"))));
            }
            else
            {
                // Root entities declare the method as protected only; derived entities override
                // it, as the Override attribute above shows.
                readMethod.Attributes = MemberAttributes.Family;
            }

            // The local starts null and is passed by ref to both AddReadOnSave and
            // AddReaderGetValue, so both calls can share it.
            CodeVariableDeclarationStatement localVariable = null;

            // overridable
            AddReadOnSave(readMethod.Statements, ref localVariable);

            // Only root entities read the row version and declare the interface method; derived
            // entities reach both through the base call.
            if (!_entity.IsProjectDerived)
            {
                // rowversion

                if (_entity.ConcurrencyMode == ConcurrencyMode.RowVersion && _entity.IsPersistent)
                {
                    // The row-version column is read as byte[] into the private RowVersion member,
                    // with null as the default value.
                    AddReaderGetValue(readMethod.Statements, ConvertUtilities.PrivateMemberCamel("RowVersion"), Table.RowVersionColumn.Name, typeof(byte[]).FullName, CodeDomUtilities.CreateCodePrimitiveExpression(null), false, PersistenceSerializationMode.Default, null, null, ref localVariable);
                }

                // The explicit interface implementation only forwards to this.ReadRecordOnSave.
                // Its statements go into method, not readMethod, so the statements added next
                // still land in the protected method.
                CodeMemberMethod method = new CodeMemberMethod();
                _codeType.Members.Add(method);

                method.Name = "ReadRecordOnSave";
                method.PrivateImplementationType = Helpers.GetReadRecordInterfaceType(_entity, null);
                method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDataReader), "reader"));
                method.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), readMethod.Name, new CodeArgumentReferenceExpression("reader")));
            }

            // The loaded action is raised after all columns are read. The enabled AfterLoad rules,
            // invoked with the same reader, run last.
            Helpers.AddRaiseAction(_codeDomProducer, _entity, readMethod.Statements, GalreToEntityAction.RaiseLoaded, false);

            if (_codeDomProducer.MustAllowExternalCode)
            {
                foreach (GalreTo.Model.Rule eentry in _entity.Rules.GetEntityEvents(EntityEventType.AfterLoad))
                {
                    if (_codeDomProducer.IsEnabled(eentry.Element))
                        readMethod.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)eentry.Instance, _entity, new CodeArgumentReferenceExpression("reader")));
                }
            }
        }
    }
}
