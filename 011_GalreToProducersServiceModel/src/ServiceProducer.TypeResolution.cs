/*
 * Rewrites the type references inside generated CodeDom members in place, according to a
 * TypeConversion, and builds the WCF service-side pieces for an entity. The ResolveTypes overloads
 * form one recursive walker: members lead to statements, statements to expressions, and
 * expressions to type references. At the bottom, ResolveType maps a single reference, and the
 * original CodeTypeReference object is overwritten with the result.
 * CreateServiceInterfaceTypeDeclaration copies an entity type's public methods into a service
 * interface, adds save-by-reference and delete-by-key operations, and records the interface in
 * user data. The remaining helpers build binary-service Load/Save dispatchers, the static
 * WcfServer field, client channel expressions, and read binary-method options.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Code;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using WcfServer = GalreTo.Runtime.ServiceModel.WcfServer;
using Microsoft.CSharp;
using System.Runtime.Serialization.Json;

namespace GalreTo.Producers.ServiceModel
{
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Dispatches on the concrete expression kind and recurses into its child expressions and
        /// type references, returning after the first matching branch. A null expression is
        /// ignored. Kinds not listed, such as primitives, this references and argument references,
        /// contain no types and are left unchanged.
        /// </summary>
        private void ResolveTypes(CodeExpression expression, TypeConversion typeConversion)
        {
            if (expression == null)
                return;

            // For array creation, the expression itself is passed as the parent so ResolveType
            // sees the context of the reference, and then the element initializers and the size
            // expression are walked.
            CodeArrayCreateExpression ace = expression as CodeArrayCreateExpression;
            if (ace != null)
            {
                ResolveTypes(ace, ace.CreateType, typeConversion);
                ResolveTypes(ace.Initializers, typeConversion);
                ResolveTypes(ace.SizeExpression, typeConversion);
                return;
            }

            // Indices and target are both walked because either can contain casts, typeof or
            // object creations that carry types.
            CodeArrayIndexerExpression aie = expression as CodeArrayIndexerExpression;
            if (aie != null)
            {
                ResolveTypes(aie.Indices, typeConversion);
                ResolveTypes(aie.TargetObject, typeConversion);
                return;
            }

            CodeBinaryOperatorExpression boe = expression as CodeBinaryOperatorExpression;
            if (boe != null)
            {
                ResolveTypes(boe.Left, typeConversion);
                ResolveTypes(boe.Right, typeConversion);
                return;
            }

            // The inner expression is resolved before the cast's own target type; the two steps
            // are independent, so the order changes nothing in the result.
            CodeCastExpression ce = expression as CodeCastExpression;
            if (ce != null)
            {
                ResolveTypes(ce.Expression, typeConversion);
                ResolveTypes(ce, ce.TargetType, typeConversion);
                return;
            }

            CodeDefaultValueExpression dve = expression as CodeDefaultValueExpression;
            if (dve != null)
            {
                ResolveTypes(dve, dve.Type, typeConversion);
                return;
            }

            CodeDelegateCreateExpression dce = expression as CodeDelegateCreateExpression;
            if (dce != null)
            {
                ResolveTypes(dce, dce.DelegateType, typeConversion);
                ResolveTypes(dce.TargetObject, typeConversion);
                return;
            }

            CodeDelegateInvokeExpression die = expression as CodeDelegateInvokeExpression;
            if (die != null)
            {
                ResolveTypes(die.Parameters, typeConversion);
                ResolveTypes(die.TargetObject, typeConversion);
                return;
            }

            CodeDirectionExpression de = expression as CodeDirectionExpression;
            if (de != null)
            {
                ResolveTypes(de.Expression, typeConversion);
                return;
            }

            CodeEventReferenceExpression ere = expression as CodeEventReferenceExpression;
            if (ere != null)
            {
                ResolveTypes(ere.TargetObject, typeConversion);
                return;
            }

            // Field, event and property references carry no type of their own, so only the object
            // they are taken from is walked, for example a static reference through a
            // CodeTypeReferenceExpression.
            CodeFieldReferenceExpression fre = expression as CodeFieldReferenceExpression;
            if (fre != null)
            {
                ResolveTypes(fre.TargetObject, typeConversion);
                return;
            }

            CodeIndexerExpression ie = expression as CodeIndexerExpression;
            if (ie != null)
            {
                ResolveTypes(ie.Indices, typeConversion);
                ResolveTypes(ie.TargetObject, typeConversion);
                return;
            }

            // The Method of an invoke is a CodeMethodReferenceExpression, so this recursion lands
            // in the branch below, which handles the call target and any generic type arguments;
            // the call arguments are walked here.
            CodeMethodInvokeExpression mie = expression as CodeMethodInvokeExpression;
            if (mie != null)
            {
                ResolveTypes(mie.Method, typeConversion);
                ResolveTypes(mie.Parameters, typeConversion);
                return;
            }

            CodeMethodReferenceExpression mre = expression as CodeMethodReferenceExpression;
            if (mre != null)
            {
                ResolveTypes(mre.TargetObject, typeConversion);
                // Generic method arguments, such as the T in Foo<T>(), are resolved one by one
                // through the collection overload, with the method reference as parent.
                ResolveTypes(mre, mre.TypeArguments, typeConversion);
                return;
            }

            CodeObjectCreateExpression oce = expression as CodeObjectCreateExpression;
            if (oce != null)
            {
                ResolveTypes(oce, oce.CreateType, typeConversion);
                ResolveTypes(oce.Parameters, typeConversion);
                return;
            }

            CodeParameterDeclarationExpression pde = expression as CodeParameterDeclarationExpression;
            if (pde != null)
            {
                ResolveTypes(pde, pde.Type, typeConversion);
                return;
            }

            CodePropertyReferenceExpression pre = expression as CodePropertyReferenceExpression;
            if (pre != null)
            {
                ResolveTypes(pre.TargetObject, typeConversion);
                return;
            }

            CodeTypeOfExpression toe = expression as CodeTypeOfExpression;
            if (toe != null)
            {
                ResolveTypes(toe, toe.Type, typeConversion);
                return;
            }

            // A type reference expression is the static target in calls like Type.Member(), so
            // converting it redirects the static access to the converted type.
            CodeTypeReferenceExpression tre = expression as CodeTypeReferenceExpression;
            if (tre != null)
            {
                ResolveTypes(tre, tre.Type, typeConversion);
                return;
            }

            CodeSnippetExpression se = expression as CodeSnippetExpression;
            if (se != null)
            {
                // Snippet text cannot be walked, so the conversion is textual: every occurrence of
                // the project default namespace is replaced by ProxyImplementationFormat formatted
                // with that namespace as both arguments. With a hypothetical format "{0}.Proxy"
                // and namespace "Acme", "Acme.Customer" becomes "Acme.Proxy.Customer". This runs
                // whatever typeConversion is.
                se.Value = se.Value.Replace(this.Project.DefaultNamespace, string.Format(this.ProxyImplementationFormat, this.Project.DefaultNamespace, this.Project.DefaultNamespace));
            }
        }

        /// <summary>
        /// Applies the single-reference overload to each element with the same parent, so every
        /// entry is rewritten in place.
        /// </summary>
        private void ResolveTypes(CodeObject parent, CodeTypeReferenceCollection types, TypeConversion typeConversion)
        {
            foreach (CodeTypeReference type in types)
            {
                ResolveTypes(parent, type, typeConversion);
            }
        }

        /// <summary>
        /// Resolves one type reference and, when the result differs, copies it into the existing
        /// object instead of replacing it. A null reference, such as an absent
        /// PrivateImplementationType, is skipped.
        /// </summary>
        private void ResolveTypes(CodeObject parent, CodeTypeReference type, TypeConversion typeConversion)
        {
            if (type == null)
                return;

            CodeTypeReference resolved = ResolveType(parent, type, typeConversion);
            // When ResolveType reports the same type, nothing is touched, which also keeps
            // unchanged references from having their type arguments cleared and re-added.
            if (CodeDomUtilities.IsSame(resolved, type))
                return;

            // strange, we cannot change the type in a property because its value is readonly, but we can modify its content:
            type.ArrayElementType = resolved.ArrayElementType;
            // Overwriting the fields keeps every holder of this object (member, parameter,
            // collection entry) pointing at the converted type, since the holders cannot be
            // reassigned.
            type.BaseType = resolved.BaseType;
            type.ArrayRank = resolved.ArrayRank;
            type.Options = resolved.Options;
            // The old type arguments are cleared before copying, so a reference with fewer or no
            // generic arguments does not keep stale ones.
            type.TypeArguments.Clear();
            foreach (CodeTypeReference arg in resolved.TypeArguments)
            {
                type.TypeArguments.Add(arg);
            }
        }

        /// <summary>
        /// Converts the types of generated members and returns them.
        /// </summary>
        private T[] ResolveTypes<T>(T[] members, TypeConversion typeConversion) where T : CodeTypeMember
        {
            // Rewrites each member in place and returns the same array, so a call can be used
            // directly where the converted members are needed.
            foreach (T member in members)
            {
                ResolveTypes(member, typeConversion);
            }
            return members;
        }

        /// <summary>
        /// Converts the types of every expression of a collection.
        /// </summary>
        private void ResolveTypes(CodeExpressionCollection expressions, TypeConversion typeConversion)
        {
            foreach (CodeExpression expression in expressions)
            {
                ResolveTypes(expression, typeConversion);
            }
        }

        /// <summary>
        /// Converts the types of every statement of a collection.
        /// </summary>
        private void ResolveTypes(CodeStatementCollection statements, TypeConversion typeConversion)
        {
            foreach (CodeStatement statement in statements)
            {
                ResolveTypes(statement, typeConversion);
            }
        }

        /// <summary>
        /// Converts the types a member declares and uses: its type or return type, parameters,
        /// implemented interfaces, attributes, initializer and bodies.
        /// </summary>
        private void ResolveTypes(CodeTypeMember member, TypeConversion typeConversion)
        {
            // Custom attributes are handled first, for every member kind, before the kind-specific
            // branch. A member that matches no branch below, such as a nested type declaration,
            // only gets its attributes converted.
            if (member == null)
                return;

            foreach (CodeAttributeDeclaration attribute in member.CustomAttributes)
            {
                // The attribute type is resolved with the member as parent, and each argument
                // value goes through the expression walker, for example a typeof(...) argument.
                ResolveTypes(member, attribute.AttributeType, typeConversion);
                foreach (CodeAttributeArgument argument in attribute.Arguments)
                {
                    ResolveTypes(argument.Value, typeConversion);
                }
            }

            CodeMemberField field = member as CodeMemberField;
            if (field != null)
            {
                // A field contributes its declared type and its initializer expression.
                ResolveTypes(field, field.Type, typeConversion);
                ResolveTypes(field.InitExpression, typeConversion);
                return;
            }

            CodeMemberProperty property = member as CodeMemberProperty;
            if (property != null)
            {
                // A property contributes its type, its explicit implementation interface, the
                // interfaces it implements, its indexer parameters and both accessor bodies.
                ResolveTypes(property, property.Type, typeConversion);
                ResolveTypes(property, property.PrivateImplementationType, typeConversion);
                ResolveTypes(property, property.ImplementationTypes, typeConversion);
                foreach (CodeParameterDeclarationExpression parameter in property.Parameters)
                {
                    ResolveTypes(parameter, parameter.Type, typeConversion);
                }
                ResolveTypes(property.GetStatements, typeConversion);
                ResolveTypes(property.SetStatements, typeConversion);
                return;
            }

            CodeMemberEvent memberEvent = member as CodeMemberEvent;
            if (memberEvent != null)
            {
                // Events have no bodies in CodeDom, so only the event type and the implementation
                // types are converted.
                ResolveTypes(memberEvent, memberEvent.Type, typeConversion);
                ResolveTypes(memberEvent, memberEvent.PrivateImplementationType, typeConversion);
                ResolveTypes(memberEvent, memberEvent.ImplementationTypes, typeConversion);
                return;
            }

            // Constructors derive from CodeMemberMethod, so they reach this branch too and
            // additionally get their base and chained constructor arguments walked before the
            // body.
            CodeMemberMethod method = member as CodeMemberMethod;
            if (method != null)
            {
                ResolveTypes(method, method.ReturnType, typeConversion);
                ResolveTypes(method, method.PrivateImplementationType, typeConversion);
                ResolveTypes(method, method.ImplementationTypes, typeConversion);
                foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
                {
                    ResolveTypes(parameter, parameter.Type, typeConversion);
                }
                CodeConstructor constructor = method as CodeConstructor;
                if (constructor != null)
                {
                    ResolveTypes(constructor.BaseConstructorArgs, typeConversion);
                    ResolveTypes(constructor.ChainedConstructorArgs, typeConversion);
                }
                ResolveTypes(method.Statements, typeConversion);
            }
        }

        /// <summary>
        /// Mirrors the expression walker for statements. A null statement is ignored, and statement
        /// kinds not listed, such as comments, labels and gotos, are left as they are.
        /// </summary>
        private void ResolveTypes(CodeStatement statement, TypeConversion typeConversion)
        {
            if (statement == null)
                return;

            CodeAssignStatement ass = statement as CodeAssignStatement;
            if (ass != null)
            {
                ResolveTypes(ass.Left, typeConversion);
                ResolveTypes(ass.Right, typeConversion);
                return;
            }

            CodeAttachEventStatement ats = statement as CodeAttachEventStatement;
            if (ats != null)
            {
                ResolveTypes(ats.Event, typeConversion);
                ResolveTypes(ats.Listener, typeConversion);
                return;
            }

            CodeConditionStatement con = statement as CodeConditionStatement;
            if (con != null)
            {
                // The condition and both branches are walked; the order is immaterial because each
                // part is converted independently.
                ResolveTypes(con.Condition, typeConversion);
                ResolveTypes(con.FalseStatements, typeConversion);
                ResolveTypes(con.TrueStatements, typeConversion);
                return;
            }

            CodeExpressionStatement exp = statement as CodeExpressionStatement;
            if (exp != null)
            {
                ResolveTypes(exp.Expression, typeConversion);
                return;
            }

            // Loops contribute their init and increment statements, the test expression and the
            // body.
            CodeIterationStatement it = statement as CodeIterationStatement;
            if (it != null)
            {
                ResolveTypes(it.IncrementStatement, typeConversion);
                ResolveTypes(it.InitStatement, typeConversion);
                ResolveTypes(it.Statements, typeConversion);
                ResolveTypes(it.TestExpression, typeConversion);
                return;
            }

            CodeMethodReturnStatement re = statement as CodeMethodReturnStatement;
            if (re != null)
            {
                ResolveTypes(re.Expression, typeConversion);
                return;
            }

            CodeRemoveEventStatement res = statement as CodeRemoveEventStatement;
            if (res != null)
            {
                ResolveTypes(res.Event, typeConversion);
                ResolveTypes(res.Listener, typeConversion);
                return;
            }

            CodeTryCatchFinallyStatement tcs = statement as CodeTryCatchFinallyStatement;
            if (tcs != null)
            {
                // Every catch clause body is walked, and then the finally and try blocks.
                foreach (CodeCatchClause cc in tcs.CatchClauses)
                {
                    ResolveTypes(cc.Statements, typeConversion);
                }
                ResolveTypes(tcs.FinallyStatements, typeConversion);
                ResolveTypes(tcs.TryStatements, typeConversion);
                return;
            }

            CodeVariableDeclarationStatement ds = statement as CodeVariableDeclarationStatement;
            if (ds != null)
            {
                // A variable declaration has both an initializer and a declared type, and the two
                // are resolved separately, so a declaration like "Acme.Customer c = new
                // Acme.Customer()" gets both occurrences converted.
                ResolveTypes(ds.InitExpression, typeConversion);
                ResolveTypes(ds, ds.Type, typeConversion);
                return;
            }

            CodeSnippetStatement ss = statement as CodeSnippetStatement;
            if (ss != null)
            {
                // Only snippets that carry structured "as" data in user data can be converted; any
                // other snippet statement is opaque and returns untouched.
                UserData.AsSnippet snippet = UserData.GetAsSnippet(ss);
                if (snippet != null)
                {
                    // The left, right and target-type parts are cloned before resolving, so the
                    // originals stored in user data keep their unconverted types. The snippet text
                    // is then rebuilt from the converted clones.
                    CodeExpression leftExpr = CodeDomUtilities.Clone(this.ParentProducer.LanguageCode, snippet.Left);
                    ResolveTypes(leftExpr, typeConversion);
                    CodeExpression rightExpr = CodeDomUtilities.Clone(this.ParentProducer.LanguageCode, snippet.Right);
                    ResolveTypes(rightExpr, typeConversion);
                    CodeTypeReference typeRef = CodeDomUtilities.Clone(this.ParentProducer.LanguageCode, snippet.TargetType, CodeDomUtilities.CodeCloneMode.SameContext);
                    ResolveTypes(ss, typeRef, typeConversion);
                    ss.Value = Helpers.CreateAsSnippetValue(ParentProducer, leftExpr, rightExpr, typeRef);
                }
                return;
            }
        }

        /// <summary>
        /// Adds a by-reference copy of the entity's Save to the service interface. Each guard below
        /// returns early: a null method, a model Save that is disabled, no generated Save, JSON
        /// enabled, an entity that does not need it, or a method that is not the recorded Save.
        /// </summary>
        protected virtual void AddServiceSaveByRef(GalreTo.Model.Interface iface, Entity entity, CodeTypeDeclaration entityType, CodeTypeDeclaration interfaceType, CodeMemberMethod method, TypeConversion typeConversion)
        {
            if (method == null)
                return;

            // A model-level Save is optional; only when it exists and is disabled does it stop the
            // operation.
            Method classSave = entity.GetWellKnownMethod("Save");
            if (classSave != null)
            {
                if (!this.IsEnabled(classSave))
                    return;
            }
            if (CodeDomEntity.GetWellKnownMethod(this.ParentProducer, entity, "Save") == null)
                return;

            if ((this.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
                return;

            if (!this.MustSaveByRef(entity))
                return;

            // only save must be called ByRef:
            if (UserData.GetSave(entityType) != method)
                return;

            // copy the method:
            CodeMemberMethod m = CopySignature(ParentProducer.LanguageCode, method);
            interfaceType.Members.Add(m);
            AddCustomAttributes(m, entity, GetInterfaceAttributeName(iface));

            // With, for example, a suffix "ByRef", Save becomes SaveByRef.
            m.Name = method.Name + this.ByReferenceSuffix;

            // set the flag:
            ServiceModelUserData.SetSaveByRef(entityType, m);

            // add a ByRef parameter
            CodeParameterDeclarationExpression param = new CodeParameterDeclarationExpression(ResolveType(null, entity.ClrFullTypeName, typeConversion), entity.ParameterName);
            param.Direction = FieldDirection.Ref;
            m.Parameters.Add(param);

            // the method name is changed, the WS must be aware of the new name (because of Overloaded methods that the WS provider does not build a /By* version for each method):
            CodeDomUtilities.EnsureAttribute(m, CreateOperationContractAttribute(entity, (Node)null, m.Name), true);
        }

        /// <summary>
        /// Builds the WCF service (or proxy service) interface for an entity type. Each public
        /// method of the entity type is turned into an operation, and the interface is registered
        /// in the entity type's user data before it is returned.
        /// </summary>
        protected virtual CodeTypeDeclaration CreateServiceInterfaceTypeDeclaration(GalreTo.Model.Interface iface, CodeTypeDeclaration entityType)
        {
            if (iface == null)
                throw new ArgumentNullException("iface");
            if (entityType == null)
                throw new ArgumentNullException("entityType");

            // create the interface code:
            CodeTypeDeclaration interfaceType = new CodeTypeDeclaration(iface.Name);
            Helpers.AddGeneratedCodeAttribute(interfaceType, this.ProductionFlags);
            UserData.SetBaseType(interfaceType, iface.Entity);
            interfaceType.IsInterface = true;
            // Visual Basic gets a non-partial interface; other languages get a partial one.
            if (this.ParentProducer.LanguageCode != LanguageCode.VisualBasic)
                interfaceType.IsPartial = true;
            interfaceType.Attributes = MemberAttributes.Public;

            CodeTypeDeclaration baseTypeImpl = null;
            // Inheritance is set up only without JSON and only for entities derived from another
            // project entity. The interface then extends the base entity's proxy-service or
            // service interface, and baseTypeImpl is used below to skip operations the base
            // already declares.
            if ((this.JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson &&
                iface.Entity.IsProjectDerived)
            {
                baseTypeImpl = ResolveTypeDeclaration(iface.Entity.BaseEntity.ServiceInterface);
                if (iface.IsProxyService)
                {
                    CodeTypeReference bt = new CodeTypeReference(iface.Entity.BaseEntity.ProxyServiceInterface.ClrFullTypeName);
                    interfaceType.BaseTypes.Add(bt);
                }
                else
                {
                    CodeTypeReference bt = new CodeTypeReference(iface.Entity.BaseEntity.ServiceInterface.ClrFullTypeName);
                    interfaceType.BaseTypes.Add(bt);
                }
            }

            // The DataContract attribute on the entity type takes its XML namespace from the
            // entity.
            CodeDomUtilities.EnsureAttribute(entityType, new CodeAttributeDeclaration(
                new CodeTypeReference(typeof(DataContractAttribute)),
                new CodeAttributeArgument("Namespace", new CodePrimitiveExpression(iface.Entity.NamespaceUrl))), true);

            Entity entity = (Entity)UserData.GetBaseType(entityType);

            // Only public members are considered; GetServiceInterfaceMethod receives null for
            // non-method members and can return null to skip an operation.
            foreach (CodeTypeMember typeMember in entityType.Members)
            {
                if (CodeDomUtilities.IsPublic(typeMember.Attributes))
                {
                    CodeMemberMethod method = GetServiceInterfaceMethod(iface, iface.Entity, interfaceType, typeMember as CodeMemberMethod, iface.IsProxyService ? TypeConversion.ServiceToProxy : TypeConversion.EntityToService);
                    if (method != null)
                    {
                        if ((this.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
                        {
                            // The New modifier is removed under JSON because no base interface is
                            // added in that mode (see the check above), so there is nothing to
                            // hide.
                            method.Attributes &= ~MemberAttributes.New;
                        }

                        ServiceModelUserData.SetEntityMethod(method);
                        if (!CodeDomUtilities.IsStatic(method.Attributes))
                        {
                            // An instance method becomes an operation that receives the entity as
                            // its first argument, since the service has no instance to call it on.
                            // For example, Save() becomes Save(Customer customer); the flag set
                            // next records this.
                            method.Parameters.Insert(0, CodeDomUtilities.GetUniqueParameter(method, ResolveType(null, entity.ClrFullTypeName, iface.IsProxyService ? TypeConversion.ServiceToProxy : TypeConversion.EntityToService), entity.ParameterName));
                            ServiceModelUserData.SetFirstParamInstance(method);
                        }

                        if (baseTypeImpl != null)
                        {
                            // do not add methods that are overloads from base interface (server WS):
                            if (this.ParentProducer.LanguageCode == LanguageCode.VisualBasic)
                            {
                                if (CodeDomUtilities.HasSameMemberName(baseTypeImpl, method.Name))
                                    method.Attributes |= MemberAttributes.Overloaded;
                            }
                            // A method with the same signature as a base-interface member is
                            // dropped; continue also skips the save-by-ref step for that member.
                            if (CodeDomUtilities.GetSameMember(baseTypeImpl, method, true) != null)
                                continue;
                        }

                        interfaceType.Members.Add(method);
                        // Interface members cannot carry implementation types, so any inherited
                        // from the entity method are cleared.
                        method.ImplementationTypes.Clear();
                    }

                    // This runs for every public member, including those that produced no
                    // operation; AddServiceSaveByRef returns by itself for null and non-Save
                    // methods.
                    AddServiceSaveByRef(iface, entity, entityType, interfaceType, typeMember as CodeMemberMethod, iface.IsProxyService ? TypeConversion.ServiceToProxy : TypeConversion.EntityToService);
                }
            }


            // DeleteByKey is added only for root, persistent entities whose generated type has a
            // Delete method. It returns Boolean.
            if (MustDeleteByKey)
            {
                if (!iface.Entity.IsProjectDerived)
                {
        			if (iface.Entity.IsPersistent)
			        {
            			if (CodeDomEntity.GetWellKnownMethod(this.ParentProducer, iface.Entity, "Delete") != null)
			            {
                            CodeMemberMethod deleteByKeyMethod = new CodeMemberMethod();
                            ServiceModelUserData.SetEntityMethod(deleteByKeyMethod);
                            ServiceModelUserData.SetDeleteByKey(entityType, deleteByKeyMethod);
                            deleteByKeyMethod.Name = "Delete" + this.ByKeySuffix;
                            deleteByKeyMethod.ReturnType = new CodeTypeReference(typeof(Boolean));

                            CodeMemberMethod loadByKeyMethod = UserData.GetLoadByKey(entityType);

                            // When a generated LoadByKey exists, its parameters are cloned so the
                            // key signature matches it exactly. For proxy services, the clones are
                            // converted with TypeConversion.All.
                            if (loadByKeyMethod != null)
                            {
                                foreach (CodeParameterDeclarationExpression p in loadByKeyMethod.Parameters)
                                {
                                    CodeParameterDeclarationExpression p2 = CodeDomUtilities.Clone(this.ParentProducer.LanguageCode, p);

                                    if (iface.IsProxyService)
                                    {
                                        ResolveTypes(p2, TypeConversion.All);
                                    }

                                    deleteByKeyMethod.Parameters.Add(p2);
                                }
                            }
                            else
                            {
                                // Without a generated LoadByKey, parameters come from the model's
                                // LoadByKey, and Out parameters are skipped. Parameters typed as
                                // project entities go through AddParameterDeclaration; the others
                                // get a declaration plus a null-check statement added to the
                                // method body.
                                foreach (MethodParameter p in iface.Entity.LoadByKeyMethod.Parameters)
                                {
                                    if ((p.Options & MethodParameterOptions.Out) != MethodParameterOptions.Out)
                                    {
                                        if (p.ProjectEntity != null)
                                        {
                                            CodeDomEntity.AddParameterDeclaration(this.ParentProducer, deleteByKeyMethod, p, p.ParameterName, iface.Entity, CodeDomEntity.GetEntityReturnExpression(this.ParentProducer, entity));
                                        }
                                        else
                                        {
                                            CodeParameterDeclarationExpression p2 = new CodeParameterDeclarationExpression(p.ClrFullTypeName, p.ParameterName);
                                            deleteByKeyMethod.Parameters.Add(p2);
                                            UserData.SetParameter(p2, p);
                                            CodeDomEntity.AddIfNull(this.ParentProducer, deleteByKeyMethod.Statements, p.Nullable == GalreTo.Model.Code.Nullable.Enabled, p, p2, CodeDomEntity.GetEntityReturnExpression(this.ParentProducer, entity));
                                        }
                                    }
                                }
                            }

                            // The operation contract carries the method name, which is the base
                            // name plus ByKeySuffix. Under JSON, a WebInvoke attribute is also
                            // added.
                            deleteByKeyMethod.CustomAttributes.Add(CreateOperationContractAttribute(iface.Entity, (Node)null, deleteByKeyMethod.Name));

                            if ((this.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
                            {
                                AddWebInvokeAttribute(deleteByKeyMethod, deleteByKeyMethod.Name);
                            }


                            interfaceType.Members.Add(deleteByKeyMethod);
                            AddCustomAttributes(deleteByKeyMethod, iface.Entity, GetInterfaceAttributeName(iface));
                        }
                    }
                }
            }

            // AddSignature runs after all members have been added, so it sees the complete
            // interface.
            AddSignature(interfaceType);

            // The interface is stored in the proxy slot or the service slot of the entity type's
            // user data, so later steps can find it by entity type.
            if (iface.IsProxyService)
            {
                ServiceModelUserData.SetProxyServiceInterfaceType(entityType, interfaceType);
            }
            else
            {
                ServiceModelUserData.SetServiceInterfaceType(entityType, interfaceType);
            }

            return interfaceType;
        }

        /// <summary>
        /// Options are layered. The producer default is used first, an entity-level attribute
        /// replaces it, and a property-level attribute replaces that. For example, with no default,
        /// an entity attribute of StreamedLoad and no property attribute, the result is
        /// StreamedLoad.
        /// </summary>
        private BinaryLargeObjectMethodsOptions GetBinaryMethodOptions(Property property)
        {
            BinaryLargeObjectMethodsOptions options = this.BinaryLargeObjectMethodsOptions;
            string s = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(property.Entity.Element, "binaryLargeObjectMethodsOptions", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", (string)null), true);
            if (s != null)
            {
                // The current options are passed as the fallback, so a value that cannot be
                // converted leaves the producer default in place.
                options = ConvertUtilities.ToEnum<BinaryLargeObjectMethodsOptions>(s, options);
            }
            return (BinaryLargeObjectMethodsOptions)XmlUtilities.GetAttribute(property.Element, "binaryLargeObjectMethodsOptions", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", options);
        }

        private string GetWcfServerFieldName()
        {
            // The runtime prefix keeps the field name apart from other generated members.
            return this.ParentProducer.RuntimePrefix + "_wcfServer";
        }

        private static string GetServiceFieldName()
        {
            return "Current";
        }

        private static string GetClientClassName()
        {
            return "WcfClient";
        }

        private static string GetBinaryClientClassName()
        {
            return "WcfBinaryClient";
        }

        private CodeExpression GetChannelTypeRef(Entity entity)
        {
            // Builds the expression <proxy type>.WcfClient.Current.Channel, which gives the client
            // channel for the entity.
            return new CodePropertyReferenceExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(entity.ProxyClrFullTypeName + "." + GetClientClassName()), GetServiceFieldName()), "Channel");
        }

        private CodeExpression GetBinaryChannelTypeRef(Entity entity)
        {
            // Same shape as GetChannelTypeRef, but through the WcfBinaryClient class.
            return new CodePropertyReferenceExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(entity.ProxyClrFullTypeName + "." + GetBinaryClientClassName()), GetServiceFieldName()), "Channel");
        }

        private void AddWcfServer(CodeTypeDeclaration serviceType)
        {
            // add private static WcfServer wcfServer = new WcfServer("Xxx");
            CodeMemberField cmf = new CodeMemberField(typeof(WcfServer), GetWcfServerFieldName());
            // The field is private and static, so one WcfServer is shared by all instances of the
            // service type; it is constructed with the service type's name.
            cmf.Attributes = MemberAttributes.Static | MemberAttributes.Private;
            cmf.InitExpression = new CodeObjectCreateExpression(typeof(WcfServer), new CodePrimitiveExpression(serviceType.Name));
            serviceType.Members.Add(cmf);
        }

        /// <summary>
        /// Generates explicit IGalreToBinaryService Load and Save methods. Each one first checks
        /// that request is not null, then dispatches on request.PropertyName to the generated
        /// Load&lt;Name&gt; or Save&lt;Name&gt; method, and throws NotSupportedException when no
        /// property matches. For example, a "Photo" property with StreamedLoad only gets a Load
        /// branch calling this.LoadPhoto(request), while Save for "Photo" reaches the throw.
        /// </summary>
        private void CreateIBinaryServiceInterfaceImplementationMethods(Entity entity, CodeTypeDeclaration serviceType)
        {
            // Load

            CodeMemberMethod loadService = new CodeMemberMethod();
            serviceType.Members.Add(loadService);
            loadService.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToBinaryService));
            loadService.Name = "Load";
            loadService.Parameters.Add(new CodeParameterDeclarationExpression(typeof(BinaryLargeObjectMessage), "request"));
            loadService.ReturnType = new CodeTypeReference(typeof(BinaryLargeObjectMessage));
            loadService.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("request"));

            // Save

            CodeMemberMethod saveService = new CodeMemberMethod();
            serviceType.Members.Add(saveService);
            saveService.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToBinaryService));
            saveService.Name = "Save";
            saveService.Parameters.Add(new CodeParameterDeclarationExpression(typeof(BinaryLargeObjectMessage), "request"));
            saveService.ReturnType = new CodeTypeReference(typeof(BinaryLargeObjectMessage));
            saveService.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("request"));

            foreach (Property property in entity.Properties)
            {
                // Only model properties that are binary large objects get branches; every other
                // property name falls through to the throw.
                if (property.IsBinaryLargeObject && property.IsModel)
                {
                    BinaryLargeObjectMethodsOptions options = GetBinaryMethodOptions(property);

                    CodeConditionStatement loadM = new CodeConditionStatement();
                    loadM.Condition = new CodeBinaryOperatorExpression(
                        new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("request"), "PropertyName"),
                        CodeBinaryOperatorType.ValueEquality,
                        new CodePrimitiveExpression(property.Name));

                    // The condition is always built, but the Load branch is added only when the
                    // StreamedLoad flag is set.
                    if ((options & BinaryLargeObjectMethodsOptions.StreamedLoad) == BinaryLargeObjectMethodsOptions.StreamedLoad)
                    {
                        loadService.Statements.Add(loadM);
                        loadM.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Load" + property.Name, new CodeArgumentReferenceExpression("request"))));
                    }

                    if ((options & BinaryLargeObjectMethodsOptions.StreamedSave) == BinaryLargeObjectMethodsOptions.StreamedSave)
                    {
                        CodeConditionStatement saveM = new CodeConditionStatement();

                        // The Save branch reuses the same condition object, so both statements
                        // share one expression node in the tree.
                        saveM.Condition = loadM.Condition;

                        saveService.Statements.Add(saveM);
                        saveM.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Save" + property.Name, new CodeArgumentReferenceExpression("request"))));
                    }
                }
            }

            // The throws are appended after the loop, so they follow every property branch and run
            // only when none returned.
            loadService.Statements.Add(CodeDomUtilities.CreateThrow(typeof(NotSupportedException)));
            saveService.Statements.Add(CodeDomUtilities.CreateThrow(typeof(NotSupportedException)));
        }

        /// <summary>
        /// Returns the enabled views of the entity, in the entity's order; the list is empty when
        /// none are enabled.
        /// </summary>
        private List<View> GetViews(Entity entity)
        {
            List<View> list = new List<View>();

            foreach (View view in entity.Views)
            {
                if (this.IsEnabled(view))
                {
                    list.Add(view);
                }
            }
            return list;
        }
    }
}
