/*
 * Generates CodeDOM members for collection classes: an ICancelAddNew implementation backed by a
 * pending-position field, an optional AddRange method, and constructor code that creates a
 * binding-list manager. CreateICancelAddNewMethods returns a field plus CancelNew and EndNew, and
 * both methods act only when that field equals the index passed in. The instance methods add to
 * the type being generated, using the shared _set, _codeType and _codeDomProducer fields. Options
 * are read from XML attributes on the project, set or entity element, with a default for each.
 */
using System;
using System.Collections.Generic;

using System.CodeDom;
using System.CodeDom.Compiler;


using System.ComponentModel;


using GalreTo.Runtime;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Persistence;
using GalreTo.Runtime.Design;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomSet
    {
        /// <devdoc>
        /// Creates ICancelAddNew Methods for collection CodeDom generation.
        /// </devdoc>    
        public static CodeTypeMember[] CreateICancelAddNewMethods(CodeDomProducer codeDomProducer, Set set)
        {
            // Both arguments are required; the producer supplies the target language and the set
            // supplies the project settings.
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");

            List<CodeTypeMember> members = new List<CodeTypeMember>();

            // field
            CodeMemberField field = new CodeMemberField(typeof(int), "_addNewPos");
            // The value -1 means no item is pending, so the generated conditions check for a value
            // of at least 0 before comparing it with index.
            field.InitExpression = new CodePrimitiveExpression(-1);
            // The attribute is added in the producer's target language, so the pending position is
            // not saved with the collection.
            CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, field);
            members.Add(field);

            // member method 1
            CodeMemberMethod cancelNewMember = new CodeMemberMethod();
            // The method goes into the list before it is filled in, which is fine because later
            // changes apply to the same object; the returned order is field, CancelNew, EndNew.
            members.Add(cancelNewMember);

            cancelNewMember.Attributes = MemberAttributes.Public;
            cancelNewMember.Name = "CancelNew";
            cancelNewMember.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            // Marks the method as the implementation of the ICancelAddNew member with the same
            // name.
            cancelNewMember.ImplementationTypes.Add(typeof(ICancelAddNew));

            CodeConditionStatement cancelStatement = new CodeConditionStatement();
            // Produces this._addNewPos >= 0 && this._addNewPos == index; for example, if the
            // pending position is 3, CancelNew(3) takes effect and CancelNew(2) does nothing.
            cancelStatement.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), CodeBinaryOperatorType.GreaterThanOrEqual, new CodePrimitiveExpression(0)), CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), CodeBinaryOperatorType.ValueEquality, new CodeVariableReferenceExpression("index")));
            // The clone is made before any TrueStatements are added, so EndNew gets the same
            // condition with an empty body and its own statement tree.
            CodeConditionStatement endStatement = (CodeConditionStatement)CodeDomUtilities.Clone(codeDomProducer.LanguageCode, cancelStatement, CodeDomUtilities.CodeCloneMode.Statements);

            CodeVariableDeclarationStatement cancelNewField = null;
            // The project-level "rlce" attribute, false by default, decides whether list-change
            // notification is switched off while the new item is removed.
            bool raiseListChanged = XmlUtilities.GetAttribute(set.Project.Element, "rlce", "http://www.sytara.com/codefluent/producers.model/2005/1", false);
            if (raiseListChanged)
            {
                // Saves the current RaiseListChangedEvents in local b and then sets it to false,
                // so RemoveAt raises no change event.
                cancelNewField = new CodeVariableDeclarationStatement(typeof(bool), "b", new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RaiseListChangedEvents"));
                cancelStatement.TrueStatements.Add(cancelNewField);
                cancelStatement.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RaiseListChangedEvents"), new CodePrimitiveExpression(false)));
            }
            cancelStatement.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "RemoveAt", new CodeArgumentReferenceExpression("index")));
            // The variable is non-null only when the save was emitted, so the restore always
            // follows a matching save.
            if (cancelNewField != null)
            {
                cancelStatement.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RaiseListChangedEvents"), new CodeVariableReferenceExpression(cancelNewField.Name)));
            }
            // Resetting to -1 makes a second CancelNew or a later EndNew for the same index do
            // nothing.
            cancelStatement.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodePrimitiveExpression(-1)));

            cancelNewMember.Statements.Add(cancelStatement);

            // member method 2
            CodeMemberMethod endNewMember = new CodeMemberMethod();
            members.Add(endNewMember);
            
            endNewMember.Attributes = MemberAttributes.Public;
            endNewMember.Name = "EndNew";
            endNewMember.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            endNewMember.ImplementationTypes.Add(typeof(ICancelAddNew));

            // EndNew keeps the item and only clears the pending position.
            endStatement.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodePrimitiveExpression(-1)));

            endNewMember.Statements.Add(endStatement);

            return members.ToArray();
        }

        /// <summary>
        /// AddRange is generated unless the set element's "addRange" attribute turns it off; it is
        /// on by default.
        /// </summary>
        private void AddExtraCollectionMethods()
        {
            // AddRange method
            bool addRange = XmlUtilities.GetAttribute(_set.Element, "addRange", "http://www.sytara.com/codefluent/producers.model/2005/1", true);
            if (addRange)
            {
                CodeMemberMethod m = new CodeMemberMethod();
                _codeType.Members.Add(m);
                m.Name = "AddRange";
                m.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                m.Parameters.Add(new CodeParameterDeclarationExpression(CodeDomUtilities.GetGenericType(typeof(IEnumerable<>), _set.ItemEntity.ClrFullTypeName), "collection"));
                // The body forwards this and the IEnumerable of item-entity type to the static
                // ConvertUtilities.AddRange.
                m.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "AddRange", new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("collection")));
            }
        }

        private void AddStandardConstructorStatements(CodeConstructor ctor)
        {
            // Only binding-list sets get a manager; the constructor builds it with this and stores
            // it in the field named by GetBindingListManagerFieldName.
            if (IsBindingList(_set))
            {
                // binding list creation
                ctor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), GetBindingListManagerFieldName(_codeDomProducer, _set)), new CodeObjectCreateExpression(GetBindingListManagerType(_set.ItemEntity), new CodeThisReferenceExpression())));
            }
        }

        /// <summary>
        /// Returns the <see cref="BindingListManager{T}"/> field name.
        /// </summary>
        public static string GetBindingListManagerFieldName(CodeDomProducer codeDomProducer, Set set)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");

            // The name is "_blm" followed by the Crc32 of the set's full CLR type name, so it
            // depends on that name alone.
            return "_blm" + Crc32.Compute(set.ClrFullTypeName);
        }

        ///<summary>
        ///Returns the <see cref="BindingListManager{T}"/> type name.
        ///</summary>
        public static CodeTypeReference GetBindingListManagerType(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // An entity-level bindingListManagerTypeName overrides the project-level default; if
            // both are missing or empty, BindingListManager<> is used.
            string id = XmlUtilities.GetAttribute(entity.Project.Element, "defaultBindingListManagerTypeName", "http://www.sytara.com/codefluent/producers.model/2005/1", (string)null);
            string bindingListManagerTypeName = XmlUtilities.GetAttribute(entity.Element, "bindingListManagerTypeName", "http://www.sytara.com/codefluent/producers.model/2005/1", id);
            if (string.IsNullOrEmpty(bindingListManagerTypeName))
                bindingListManagerTypeName = typeof(BindingListManager<>).FullName;

            // The chosen type name is closed over the entity's CLR type, for example
            // BindingListManager<T> with T as the entity type.
            return CodeDomUtilities.GetGenericType(bindingListManagerTypeName, entity.ClrFullTypeName);
        }
    }
}
