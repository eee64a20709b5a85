/*
 * Generates CodeDOM members for service proxy collections and their item types: Add, Insert and
 * Remove overrides that keep relation parent state in step, relation-backed fields with
 * constructors that set them, a lazily created binary-large-object property, and the choices of
 * which model nodes, attributes and default values are emitted. CreateRelationsProperties tags
 * each relation field's private field with its relation through UserData.SetRelation.
 * SetupRelations and CreateRelationsEnforce later find those fields by scanning proxyType.Members
 * for that tag, so the fields must already be on the type when those methods run. In each list
 * override, UpdateRelationParentState output comes before the base call, and CodeDomSet relate
 * statements come after it.
 */
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using System.Collections.Generic;
using System.ServiceModel;
using System.CodeDom;
using System.ServiceModel.Channels;
using GalreTo.Runtime.Utilities;
using System.CodeDom.Compiler;
using GalreTo.Model.Common;
using GalreTo.Producers;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Model.Rules;

namespace GalreTo.Producers.ServiceModel
{
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Adds three public override overloads to the collection proxy: Add(item), Insert(index,
        /// item) and Remove(item) returning bool. Each emits parent-state statements, then the base
        /// call, then relate statements. Remove passes remove=true to both helpers, so relations
        /// are cleared instead of set.
        /// </summary>
        protected virtual void CreateListOverrides(CodeTypeDeclaration proxyType, Set set)
        {
            MemberAttributes ma = MemberAttributes.Public;
            // This attributes value is shared by all three generated methods.
            ma |= MemberAttributes.Override | MemberAttributes.Overloaded;

            CodeMemberMethod method = new CodeMemberMethod();
            proxyType.Members.Add(method);
            method.Name = "Add";
            method.Attributes = ma;
            method.Parameters.Add(new CodeParameterDeclarationExpression(set.ItemEntity.ProxyClrFullTypeName, "item"));

            // Emitted ahead of base.Add, so in the generated method the one-to-one links on the
            // item are assigned before the item enters the list.
            UpdateRelationParentState(proxyType, set, method.Statements, "item", false);

            method.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), method.Name, new CodeArgumentReferenceExpression("item")));

            // Placed after the base call, so the relate statements run only once base.Add returns
            // without throwing.
            CodeDomSet.AddRelateStatement(this.ParentProducer, set, method.Statements, new CodeArgumentReferenceExpression("item"), false);

            method = new CodeMemberMethod();
            proxyType.Members.Add(method);
            method.Name = "Insert";
            method.Attributes = ma;
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            method.Parameters.Add(new CodeParameterDeclarationExpression(set.ItemEntity.ProxyClrFullTypeName, "item"));

            UpdateRelationParentState(proxyType, set, method.Statements, "item", false);
            method.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), method.Name, new CodeArgumentReferenceExpression("index"), new CodeArgumentReferenceExpression("item")));

            CodeDomSet.AddRelateStatement(this.ParentProducer, set, method.Statements, new CodeArgumentReferenceExpression("item"), false);

            method = new CodeMemberMethod();
            proxyType.Members.Add(method);
            method.Name = "Remove";
            method.Attributes = ma;
            method.ReturnType = new CodeTypeReference(typeof(bool));
            method.Parameters.Add(new CodeParameterDeclarationExpression(set.ItemEntity.ProxyClrFullTypeName, "item"));

            UpdateRelationParentState(proxyType, set, method.Statements, "item", true);

            // The base result is held in ret so the relate statements can sit between the base
            // call and the return of that value.
            CodeVariableDeclarationStatement variable = new CodeVariableDeclarationStatement(typeof(bool), "ret");
            variable.InitExpression = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), method.Name, new CodeArgumentReferenceExpression("item"));
            method.Statements.Add(variable);

            CodeDomSet.AddRelateStatement(this.ParentProducer, set, method.Statements, new CodeArgumentReferenceExpression("item"), true);

            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(variable.Name)));
        }

        /// <summary>
        /// For a CodeDOM method tagged with a model Method, emits one assignment per
        /// relation-tagged member of proxyType. The field whose relation is equivalent to the
        /// method's relation is set from the load parameter named by Helpers.GetLoadParameterName,
        /// and every other relation field is set to null. For example, with two tagged fields where
        /// only the first matches, it yields one argument assignment and one null assignment.
        /// Nothing is emitted when the method has no model Method.
        /// </summary>
        private static void SetupRelations(CodeTypeDeclaration proxyType, CodeMemberMethod method)
        {
            Method methodDefinition = UserData.GetMethod(method);

            if (methodDefinition == null)
                return;

            foreach (CodeTypeMember member in proxyType.Members)
            {
                Relation relation = UserData.GetRelation(member);
                if (relation != null)
                {
                    CodeAssignStatement cas = new CodeAssignStatement();
                    cas.Left = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member.Name);

                    // When no member is equivalent, every relation field is cleared to null.
                    bool isLoadThis = relation.IsEquivalent(methodDefinition.Relation);
                    if (isLoadThis)
                        cas.Right = new CodeArgumentReferenceExpression(Helpers.GetLoadParameterName(relation));
                    else
                        cas.Right = CodeDomUtilities.CreateCodePrimitiveExpression( null);

                    method.Statements.Add(cas);
                }
            }
        }

        /// <summary>
        /// Handles every many-to-one or one-to-one relation of the item entity whose related
        /// property is specified. For each one it emits a block that runs only when this proxy's
        /// relation field is not null. For many-to-one, the block marks the referenced object's
        /// EntityState as Modified. For one-to-one, it fills the block from CreateRelationsEnforce.
        /// Other relation types add nothing, so an entity without such relations leaves statements
        /// unchanged.
        /// </summary>
        private void UpdateRelationParentState(CodeTypeDeclaration proxyType, Set set, CodeStatementCollection statements, string parameterName, bool remove)
        {
            foreach (Relation relation in set.ItemEntity.Relations)
            {
                switch (relation.RelationType)
                {
                    case RelationType.ManyToOne:
                    case RelationType.OneToOne:
                        if (relation.RelatedProperty.IsUnspecified == false)
                        {
                            CodeFieldReferenceExpression relationField = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), Helpers.GetRelationPropertyPrivateMemberName(relation));

                            // The guard is needed because the relation field stays null when the
                            // proxy is built with the parameterless constructor.
                            CodeConditionStatement cond = new CodeConditionStatement(new CodeBinaryOperatorExpression(relationField, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)), new CodeStatement [0]);

                            // A relation has a single type, so exactly one of these two branches
                            // fills the block.
                            if (relation.RelationType == RelationType.ManyToOne)
                                cond.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(relationField, "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), GalreToEntityState.Modified.ToString())));

                            if (relation.RelationType == RelationType.OneToOne)
                                CreateRelationsEnforce(proxyType, cond.TrueStatements, parameterName, remove, relation);

                            statements.Add(cond);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// For each relation-tagged member of proxyType equivalent to relation, or for every tagged
        /// member when relation is null, emits an assignment on the named argument. When adding, it
        /// emits parameterName.&lt;relation property&gt; = this.&lt;member&gt;; when removing, it
        /// emits = null. For example, adding item with tagged field f whose relation property is P
        /// gives item.P = this.f, and removing gives item.P = null.
        /// </summary>
        private static void CreateRelationsEnforce(CodeTypeDeclaration proxyType, CodeStatementCollection statements, string parameterName, bool remove, Relation relation)
        {
            foreach (CodeTypeMember member in proxyType.Members)
            {
                Relation parentRelation = UserData.GetRelation(member);
                if (parentRelation != null)
                {
                    if (relation == null || relation.IsEquivalent(parentRelation))
                    {
                        CodeAssignStatement cas = new CodeAssignStatement();
                        cas.Left = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameterName), parentRelation.Property.Name);

                        if (remove == false)
                            cas.Right = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member.Name);
                        else
                            cas.Right = new CodePrimitiveExpression( null);

                        statements.Add(cas);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only relations whose origin is Child or Current and whose type is ManyToOne or
        /// OneToOne. For each kept relation, it adds a property typed as the related entity's proxy
        /// type and tags its private field with the relation. It then always adds a public
        /// parameterless constructor. If at least one field was created, it also adds a constructor
        /// with one camel-cased parameter per field, in relation order, that assigns each field.
        /// </summary>
        private void CreateRelationsProperties(CodeTypeDeclaration proxyType, Set set)
        {
            List<PropertyDefinition> relationFields = new List<PropertyDefinition>();

            foreach (Relation relation in set.ItemEntity.Relations)
            {
                switch (relation.RelationOrigin)
                {
                    case RelationOrigin.Child:
                    case RelationOrigin.Current:
                        break;

                    default:
                        continue;
                }

                switch (relation.RelationType)
                {
                    case RelationType.ManyToOne:
                    case RelationType.OneToOne:
                        break;

                    default:
                        continue;
                }

                // A many-to-one relation with an unspecified related property is skipped, while a
                // one-to-one relation gets a field even then, although UpdateRelationParentState
                // ignores it.
                if (relation.RelationType == RelationType.ManyToOne && relation.RelatedProperty.IsUnspecified)
                    continue;

                PropertyDefinition pd = Helpers.AddProperty(this.ParentProducer, proxyType, Helpers.GetRelationPropertyName(relation), ResolveType(null, Helpers.GetType(this.ParentProducer, relation.RelatedEntity), TypeConversion.ProjectTypesToProxyTypes), true, false, false, null);
                // The explicit null initializer remains only when no field-setting constructor is
                // generated; otherwise it is removed further down.
                pd.PrivateField.InitExpression = new CodePrimitiveExpression(null);
                pd.Relation = relation;
                relationFields.Add(pd);
                UserData.SetRelation(pd.PrivateField, relation);
            }

            // create the always-present constructor
            CodeConstructor constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public;
            proxyType.Members.Add(constructor);

            if (relationFields.Count > 0)
            {
                constructor = new CodeConstructor();
                constructor.Attributes = MemberAttributes.Public;
                proxyType.Members.Add(constructor);

                foreach (PropertyDefinition relationField in relationFields)
                {
                    CodeParameterDeclarationExpression parameter = new CodeParameterDeclarationExpression(relationField.PrivateField.Type, ConvertUtilities.Camel(Helpers.GetRelationPropertyName(relationField.Relation)));
                    constructor.Parameters.Add(parameter);
                    constructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), relationField.PrivateField.Name), new CodeArgumentReferenceExpression(parameter.Name)));
                    // Once the second constructor assigns this field, the field initializer is
                    // dropped.
                    relationField.PrivateField.InitExpression = null;
                }
            }
        }

        /// <summary>
        /// Adds a non-serialized field named after the model property's private member, plus a
        /// statement-free clone of property retyped to ServiceBinaryLargeObjectTypeName. The getter
        /// creates the object on first access, passing the proxy context, this, the property name,
        /// the metadata enum and the binary channel type, and then returns the field. It finishes
        /// by raising SetProxyTypeMemberProduced for the new property.
        /// </summary>
        private void AddBlobTypeMember(CodeTypeDeclaration entityType, CodeTypeDeclaration proxyType, CodeMemberProperty property, Entity entity, Property modelProperty)
        {
            CodeMemberField field = new CodeMemberField(ServiceBinaryLargeObjectTypeName, modelProperty.PrivateMemberName);
            // The attribute keeps the field out of serialized state. The getter's null check
            // creates the object whenever it is missing.
            CodeDomUtilities.AddNonSerializedAttribute(this.LanguageCode, field);

            proxyType.Members.Add(field);

            CodeMemberProperty blobProperty = (CodeMemberProperty)CodeDomUtilities.Clone(this.ParentProducer.LanguageCode, property, CodeDomUtilities.CodeCloneMode.CloneWithoutStatements);

            blobProperty.Type = new CodeTypeReference(ServiceBinaryLargeObjectTypeName);
            proxyType.Members.Add(blobProperty);            

            CodeConditionStatement condThen = new CodeConditionStatement();
            condThen.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            blobProperty.GetStatements.Add(condThen);
            condThen.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name),
                new CodeObjectCreateExpression(ServiceBinaryLargeObjectTypeName, Helpers.GetProxyContext(this.Project, entity), new CodeThisReferenceExpression(), new CodePrimitiveExpression(modelProperty.Name), CodeDomUtilities.GetEnumValueExpression(typeof(GalreTo.Runtime.BinaryServices.BinaryLargeObjectMetaDatas), modelProperty.BinaryLargeObjectMetaDatas.ToString()), GetBinaryChannelTypeRef(entity))));
            
            bool hasEvent = false;

            // One enabled Get property-event rule is enough to attach the handler.
            foreach(Rule rule in modelProperty.AllRules.GetPropertyEvents(Model.Rules.PropertyEventType.Get))
            {
                if(base.IsEnabled(rule)) {
                    hasEvent = true;
                    break;
                }
            }

            // Set rules are checked only when no enabled Get rule was found.
            if(hasEvent == false)
                foreach(Rule rule in modelProperty.AllRules.GetPropertyEvents(Model.Rules.PropertyEventType.Set))
                {
                    if(base.IsEnabled(rule)) {
                        hasEvent = true;
                        break;
                    }
                }

            if(hasEvent)
            {
                // The attach sits inside the creation branch, so the handler is attached once per
                // created object and not on every get.
                CodeAttachEventStatement actionEvent = new CodeAttachEventStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), "Action", new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), this.ParentProducer.BinaryLargeObjectsOnEventMethodName));
                condThen.TrueStatements.Add(actionEvent);                
            }

            blobProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));

            RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.SetProxyTypeMemberProduced, blobProperty, false));
        }

        /// <summary>
        /// Returns true for a null property, for bool properties, and for project enumerations
        /// whose default differs from the CLR default. Otherwise it reads the property's
        /// emitDefaultValue attribute in the producer namespace, falling back to the project-level
        /// attribute and then to false. For example, a project value of true with no property value
        /// gives true, and a property value of false gives false.
        /// </summary>
        protected virtual bool MustEmitDefaultValue(Property property)
        {
            if(property == null)
                return true;

            if(property.ClrFullTypeName == typeof(bool).FullName)
                return true;

            if(property.ProjectEnumeration != null && !property.ProjectEnumeration.IsSameClrDefaultValue)
                return true;

            bool def = XmlUtilities.GetAttribute(property.Project.Element,
                "emitDefaultValue", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", false);

            return XmlUtilities.GetAttribute(property.Element, "emitDefaultValue", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", def);
        }

        /// <summary>
        /// Load, Relate, Unrelate and LoadScalar methods default to DefaultEnableAllSnippets.
        /// Custom methods named SaveAll or SaveByRef follow the entity's well-known Save method,
        /// and DeleteByKey follows Delete, ignoring def. Rules default to DefaultEnableAllRules,
        /// and protected properties are always disabled. All other cases go to the base class with
        /// def, which may have been replaced.
        /// </summary>
        public override bool IsEnabled(Node node, bool def)
        {
            if (node is Method)
            {
                Method method = (Method)node;

                if (method.MethodType == MethodType.Load ||
                    method.MethodType == MethodType.Relate ||
                    method.MethodType == MethodType.Unrelate ||
                    method.MethodType == MethodType.LoadScalar)
                    def = this.DefaultEnableAllSnippets;
                else
                    if (method.MethodType == MethodType.Custom)
                    {
                        // The names are matched exactly and case-sensitively, and custom methods
                        // with other names keep the caller's def.
                        if (method.Name == "SaveAll" || method.Name == "SaveByRef")
                            return base.IsEnabled(method.Entity.GetWellKnownMethod("Save"));
                        else if (method.Name == "DeleteByKey")
                            return base.IsEnabled(method.Entity.GetWellKnownMethod("Delete"));
                    }
            }
            else if (node is Rule)
                def = this.DefaultEnableAllRules;
            else if (node is Property)
            {
                Property prop = (Property)node;
                if (prop.IsProtected)
                    return false;
            }

            return base.IsEnabled(node, def);
        }

        /// <summary>
        /// Removes from member each attribute whose declaration on sourceMember is tied through
        /// UserData to a model attribute with a disabled element. It then adds the custom
        /// attributes for parentNode in the default context. Declarations with no model attribute
        /// are kept.
        /// </summary>
        protected virtual void UpdateCustomAttributes(CodeTypeMember member, CodeTypeMember sourceMember, Node parentNode)
        {
            // The removals are collected first so the loop stays valid when member and
            // sourceMember are the same object; removing inside it would change the collection
            // being enumerated.
            List<CodeAttributeDeclaration> toRemove = new List<CodeAttributeDeclaration>();

            foreach (CodeAttributeDeclaration declaration in sourceMember.CustomAttributes)
            {
                Model.Attribute modelAttribute = UserData.GetAttribute(sourceMember, declaration);
                if (modelAttribute != null)
                    if (base.IsEnabled(modelAttribute.Element) == false)
                        toRemove.Add(declaration);
            }

            foreach (CodeAttributeDeclaration declaration in toRemove)
                CodeDomUtilities.RemoveAttribute(member, declaration.AttributeType);

            Helpers.AddCustomAttributes(this, member, parentNode, AttributeContext.Default);
        }
    }
}
