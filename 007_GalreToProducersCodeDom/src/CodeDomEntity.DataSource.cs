/*
 * Generates CodeDOM members that let a model entity take part in data binding and persistence:
 * static Save, Insert and Delete wrappers tagged with DataObjectMethodAttribute, a LoadContent
 * method with an explicit IGalreToGraph forwarder, and transaction wrapping for generated method
 * bodies. Model data (entity flags, property lists, rule lists and well-known method settings)
 * decides which members are emitted and which modifiers they get. Each emitted CodeMemberMethod is
 * attached to the target CodeTypeDeclaration and filled with statements, and only the resulting
 * CodeDOM graph is turned into source.
 */
using System;
using System.CodeDom;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Persistence;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using System.Linq;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Core class used to generate an Entity.
    /// </summary>
    public sealed partial class CodeDomEntity
    {
        #region internal methods

	    /// <summary>
	    /// Emits three static wrappers whose bodies forward to the entity itself. Save(obj) calls
	    /// obj.Save(), Insert(obj) calls the static Save(obj), and Delete(obj) calls obj.Delete().
	    /// Each wrapper returns the bool result, and Save and Delete return false for a null
	    /// argument.
	    /// </summary>
	    internal static void CreateDataSourceMethods(CodeDomProducer codeDomProducer, System.CodeDom.CodeTypeDeclaration codeType, GalreTo.Model.Entity entity)
        {
            // Lightweight entities get no data-source wrappers at all.
            if (entity.IsLightWeight)
            {
                return;
            }

            #region Save(Class obj)

            CodeMemberMethod saveMethod = new CodeMemberMethod();
            saveMethod.Name = "Save";
            // A configured well-known "Save" method supplies the access modifier; Static is always
            // added because the wrapper takes the instance as a parameter.
            MemberAttributes? saveMethodMemberAttributes = GetWellKnownMethodMemberAttributes(entity, "Save");
            if (saveMethodMemberAttributes.HasValue)
            {
                saveMethod.Attributes = saveMethodMemberAttributes.Value | MemberAttributes.Static;
            }
            else
            {
                saveMethod.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            }
            saveMethod.ReturnType = new CodeTypeReference(typeof(bool));
            saveMethod.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));

            // Methods are added to the type before their statements and attributes are filled in.
            // This works because the collection holds the same object that is modified afterwards.
            if (GetWellKnownMethod(codeDomProducer, entity, "Save") != null)
            {
                codeType.Members.Add(saveMethod);
            }

            // The Update/true attribute marks this as the default update method for
            // ObjectDataSource-style designers.
            saveMethod.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName, new CodeAttributeArgument[]
            {
                new CodeAttributeArgument(
                        CodeDomUtilities.GetEnumValueExpression(
                                typeof(System.ComponentModel.DataObjectMethodType),
                                    nameof(DataObjectMethodType.Update))),
                        new CodeAttributeArgument(new CodePrimitiveExpression(true))}));


            CodeConditionStatement emptyRefValidation = new CodeConditionStatement();
            // A CodePrimitiveExpression with no value stands for null, so the generated test is
            // "parameter is null", and then the method returns false.
            emptyRefValidation.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(saveMethod.Parameters[0].Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression());
            emptyRefValidation.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            saveMethod.Statements.Add(emptyRefValidation);

            // The call target is the parameter variable, not the type, so the generated static
            // Save invokes the instance Save of the same name on the object passed in.
            CodeVariableDeclarationStatement saveLocalRet = new CodeVariableDeclarationStatement(typeof(bool), "ret", new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(entity.ParameterName), saveMethod.Name));
            saveMethod.Statements.Add(saveLocalRet);

            saveMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(saveLocalRet.Name)));

            #endregion

            #region Insert(Class obj)

            CodeMemberMethod insertMethod = new CodeMemberMethod();
            insertMethod.Name = codeDomProducer.InsertMethodName;
            // Insert copies the modifiers already computed for Save, including Static.
            insertMethod.Attributes = saveMethod.Attributes;
            // Under Visual Basic, a derived entity's wrapper is marked Overloaded because the base
            // entity's type carries a method with the same name.
            if (codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                if (entity.IsProjectDerived)
                {
                    insertMethod.Attributes |= MemberAttributes.Overloaded;
                }
            }
            insertMethod.ReturnType = new CodeTypeReference(typeof(bool));
            insertMethod.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));

            if (GetWellKnownMethod(codeDomProducer, entity, "Save") != null)
            {
                codeType.Members.Add(insertMethod);
            }

            // Insert is emitted through the type name as a static call to Save(obj), so inserting
            // and saving share one generated code path.
            CodeVariableDeclarationStatement insertLocalRet = new CodeVariableDeclarationStatement(typeof(bool), "ret", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ClrFullTypeName), saveMethod.Name, new CodeArgumentReferenceExpression(entity.ParameterName)));
            insertMethod.Statements.Add(insertLocalRet);

            insertMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(insertLocalRet.Name)));

            insertMethod.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName, new CodeAttributeArgument[]
            {
                new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(System.ComponentModel.DataObjectMethodType), "Insert")),
                new CodeAttributeArgument(new CodePrimitiveExpression(true))
            }));

            #endregion

            #region Delete(Class obj)

            CodeMemberMethod deleteMethod = new CodeMemberMethod();
            deleteMethod.Name = "Delete";
            // The nullable is reused to hold the well-known "Delete" settings and follows the same
            // rule as Save: configured access plus Static, otherwise public static.
            saveMethodMemberAttributes = GetWellKnownMethodMemberAttributes(entity, "Delete");
            if (saveMethodMemberAttributes.HasValue)
            {
                deleteMethod.Attributes = saveMethodMemberAttributes.Value | MemberAttributes.Static;
            }
            else
            {
                deleteMethod.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            }
            if (codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                if (entity.IsProjectDerived)
                {
                    deleteMethod.Attributes |= MemberAttributes.Overloaded;
                }
            }
            deleteMethod.ReturnType = new CodeTypeReference(typeof(bool));
            deleteMethod.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));

            if (GetWellKnownMethod(codeDomProducer, entity, "Delete") != null)
            {
                codeType.Members.Add(deleteMethod);
            }

            // The Delete/true attribute marks this as the default delete method for data-source
            // designers.
            deleteMethod.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName, new CodeAttributeArgument[]
            {
                new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(System.ComponentModel.DataObjectMethodType), "Delete")),
                new CodeAttributeArgument(new CodePrimitiveExpression(true))
            }));

            // Guards the same way Save does: a null argument returns false before the instance
            // Delete is reached.
            CodeConditionStatement deleteEmptyRefValidation = new CodeConditionStatement();
            deleteEmptyRefValidation.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(deleteMethod.Parameters[0].Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression());
            deleteEmptyRefValidation.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            deleteMethod.Statements.Add(deleteEmptyRefValidation);

            // The local is named "ret" like the Insert local, so the return statement below refers
            // to this variable by that name.
            CodeVariableDeclarationStatement deleteLocalRet = new CodeVariableDeclarationStatement(typeof(bool), "ret", new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(entity.ParameterName), deleteMethod.Name));
            deleteMethod.Statements.Add(deleteLocalRet);

            deleteMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(insertLocalRet.Name)));
            #endregion
        }

        /// <summary>
        /// Selects the properties whose related content must be loaded. A property qualifies when
        /// it is part of the model, is included in serialization, and points to a project entity or
        /// project set. A non-persistent entity yields an empty list, which makes callers skip
        /// LoadContent entirely.
        /// </summary>
        private static List<GalreTo.Model.Property> GetLoadContentProperties(GalreTo.Model.Entity entity)
        {
            List<GalreTo.Model.Property> loadContentProperties = new List<GalreTo.Model.Property>();
            if (!entity.IsPersistent)
            {
                return loadContentProperties;
            }
            foreach (GalreTo.Model.Property property in entity.Properties)
            {
                if (property.IsModel && property.IsIncludedInSerialization)
                {
                    if (property.ProjectEntity != null || property.ProjectSet != null)
                    {
                        loadContentProperties.Add(property);
                    }
                }
            }
            return loadContentProperties;
        }

        private void CreateLoadContent(CodeMemberMethod saveMethod)
        {
            List<GalreTo.Model.Property> loadContentProperties = GetLoadContentProperties(_entity);

            // With no qualifying property, neither LoadContent nor its interface forwarder is
            // emitted.
            if (loadContentProperties.Count == 0)
            {
                return;
            }

            CodeMemberMethod relEntityMethod = new CodeMemberMethod();
            relEntityMethod.Name = "LoadContent";
            // When the base entity also has qualifying properties, the base type already declares
            // LoadContent, so this one becomes a protected override. Otherwise it is a new
            // protected method.
            if (_entity.IsProjectDerived && GetLoadContentProperties(_entity.BaseEntity).Count > 0)
            {
                relEntityMethod.Attributes = MemberAttributes.Overloaded | MemberAttributes.Family | MemberAttributes.Override;
            }
            else
            {
                relEntityMethod.Attributes = MemberAttributes.Family;
            }

            _codeType.Members.Add(relEntityMethod);

            // Calling base.LoadContent() first keeps the inherited relations loaded before this
            // level's own properties. The condition matches the override choice above, so the base
            // call only appears when a base method exists.
            if (_entity.IsProjectDerived && GetLoadContentProperties(_entity.BaseEntity).Count > 0)
            {
                relEntityMethod.Statements.Add(
                    new CodeMethodInvokeExpression(
                        new CodeBaseReferenceExpression(),
                        relEntityMethod.Name
                    )
                );
            }

            // Each qualifying property gets one persistence call, LoadContent(this.Property), in
            // the order the model lists the properties.
            foreach (GalreTo.Model.Property property in loadContentProperties)
            {
                relEntityMethod.Statements.Add(
                    new CodeMethodInvokeExpression(
                        Helpers.GetPersistenceReferenceExpression(),
                        "LoadContent",
                        new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name)
                    )
                );
            }

            // Explicit IGalreToGraph implementation that forwards to the protected method, so the
            // interface call reaches overrides too.
            CodeMemberMethod graph = new CodeMemberMethod();
            graph.Name = relEntityMethod.Name;
            // Setting PrivateImplementationType makes CodeDOM emit an explicit interface member
            // with no access modifier of its own.
            graph.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToGraph));
            _codeType.Members.Add(graph);

            graph.Statements.Add(
                new CodeMethodInvokeExpression(
                        new CodeThisReferenceExpression(),
                        relEntityMethod.Name
                 )
            );
        }
        #region transactions

        /// <summary>
        /// Wraps the statements of method in a transaction chosen from transaction rules and
        /// returns whether any wrapping was applied. Rules come from the model method. When it has
        /// none and useParentNodes is true, they come from the entity, and when that is also empty,
        /// from the project.
        /// </summary>
        public static bool WrapTransactionScope(CodeDomProducer codeDomProducer, GalreTo.Model.Code.Method modelMethod, CodeMemberMethod method, bool useParentNodes)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException(nameof(codeDomProducer));
            }

            if (modelMethod == null)
            {
                throw new ArgumentNullException(nameof(modelMethod));
            }

            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            // The fallback only happens when the method's list is empty. A method whose rules are
            // all disabled still yields no wrapping and does not look at its parents.
            Rule[] transactionRules = modelMethod.Rules.GetTransactions();
            if (transactionRules.Length == 0)
            {
                if (useParentNodes)
                {
                    transactionRules = modelMethod.Entity.Rules.GetTransactions();
                    if (transactionRules.Length == 0)
                    {
                        transactionRules = modelMethod.Project.Rules.GetTransactions();
                    }
                }
            }
            foreach (Rule rule in transactionRules)
            {
                // Rules disabled for this producer are passed over, so the next rule in the list
                // gets its chance.
                if (codeDomProducer.IsEnabled(rule.Element))
                {
                    // The rule instance is cast straight to TransactionRule; any other instance
                    // type makes the cast throw InvalidCastException.
                    GalreTo.Model.Rules.TransactionRule transactionRule = (GalreTo.Model.Rules.TransactionRule)rule.Instance;
                    // An Automatic rule adds nothing and does not end the search. For example,
                    // with entity rules [Automatic, TransactionScope] both enabled, the first is
                    // skipped, the second wraps the body, and the method returns true.
                    if (transactionRule.TransactionType == GalreTo.Model.Rules.TransactionType.Automatic)
                    {
                        continue;
                    }
                    else if (transactionRule.TransactionType == GalreTo.Model.Rules.TransactionType.TransactionScope)
                    {
                        CodeDomUtilities.CreateWrappingTransactionScope(method, method.Statements, transactionRule.ScopeOption, transactionRule.Timeout, transactionRule.TransactionScopeIsolationLevel);
                    }
                    else
                    {
                        // Any type other than Automatic or TransactionScope falls through to an
                        // ADO.NET transaction using the rule's ADO isolation level.
                        Helpers.CreateWrappingAdoTransaction(codeDomProducer, modelMethod.Entity, method, method.Statements, transactionRule.AdoIsolationLevel);
                    }

                    // Only the first enabled non-automatic rule is applied, so a body is never
                    // wrapped twice.
                    return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Gathers the methods built for the table's SaveUnique procedures, skipping any that come
        /// back null. It returns null, not an empty array, for a lightweight entity or an entity
        /// without a table, so callers must check for null.
        /// </summary>
        private CodeMemberMethod[] CreateSaveByUniqueMethods()
        {
            if (_entity.IsLightWeight)
            {
                return null;
            }

            if (_entity.Table == null)
            {
                return null;
            }

            List<CodeMemberMethod> saveByUniqueMethods = new List<CodeMemberMethod>();

            // Procedures of any other type are ignored; only SaveUnique procedures lead to a
            // method.
            foreach (GalreTo.Model.Persistence.Procedure procedure in _entity.Table.Procedures)
            {
                if (procedure.ProcedureType == GalreTo.Model.Persistence.ProcedureType.SaveUnique)
                {
                    CodeMemberMethod method = CreateSaveByUniqueMethod(procedure);
                    if (method != null)
                    {
                        saveByUniqueMethods.Add(method);
                    }
                }
            }

            return saveByUniqueMethods.ToArray();
        }

        private static CodeMemberMethod CreateSaveByUniqueMethod(GalreTo.Model.Persistence.Procedure procedure)
        {
            return null;
        }
        #endregion //#region internal methods
    }
}
