/*
 * Builds members of the service proxy classes that the ServiceProducer generates for model
 * entities, using CodeDom. It adds throwing Save and Delete stubs when the server-side method is
 * absent or disabled, and Save(ref) wrappers that call through the entity's channel. It also wires
 * Validate into a local and remote dispatcher, adds the DataObjectMethod static wrappers, and
 * copies get/set snippet bodies from the model. It can swap a field for a SILVERLIGHT conditional
 * text block. Every method appends to a proxy CodeTypeDeclaration passed in by the caller, so the
 * order of calls decides member order in the output.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.CodeDom;
using System.Security;
using System.Security.Authentication;

using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Common;
using CF = GalreTo.Model;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Code;
using Entity = GalreTo.Model.Entity;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using System.Security.Principal;
using System.ServiceModel;


#endregion

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// Produces a Service Object Model from a CodeFluent Entities model.
    /// </summary>
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Replaces a field with a raw snippet holding two versions of it under a SILVERLIGHT
        /// conditional. The first version is a public copy hidden from IntelliSense by
        /// EditorBrowsable(Never); the second is the field exactly as declared. Nothing happens if
        /// the field is null or not a member of the type.
        /// </summary>
        protected virtual void PatchFieldForSilverlight(CodeTypeDeclaration type, CodeMemberField field)
        {
            if (field == null)
                return;

            int index = type.Members.IndexOf(field);
            if (index < 0)
                return;

            // The clone keeps name, type and attributes. The initializer and visibility are then
            // set by hand on the next two lines, so the Silverlight copy keeps the same starting
            // value but becomes public.
            CodeMemberField silverlight = (CodeMemberField)CodeDomUtilities.Clone(ParentProducer.LanguageCode, field, CodeDomUtilities.CodeCloneMode.DontClonePrivateImplementationType);
            silverlight.InitExpression = field.InitExpression;
            silverlight.Attributes = MemberAttributes.Public;

            CodeAttributeDeclaration attributeDeclaration = new CodeAttributeDeclaration(new CodeTypeReference(typeof(EditorBrowsableAttribute)));
            attributeDeclaration.Arguments.Add(new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(EditorBrowsableState.Never)));
            silverlight.CustomAttributes.Add(attributeDeclaration);

            // Both versions are rendered to source text now, because once they are inside a
            // CodeSnippetTypeMember, CodeDom can no longer translate them.
            string text = GetSilverlightConditionalText(Helpers.GenerateCode(ParentProducer, silverlight), Helpers.GenerateCode(ParentProducer, field));

            // Inserting after the field and then removing it leaves the snippet at the field's old
            // index. For example, a field at index 3 gets the snippet at 4, and after removal the
            // snippet sits at 3, so member order is kept.
            type.Members.Insert(index + 1, new CodeSnippetTypeMember(text));
            type.Members.Remove(field);
        }

        /// <summary>
        /// Wraps two source fragments in preprocessor directives for the parent producer's
        /// language. Visual Basic uses "#If ... Then / #Else / #End If"; every other language gets
        /// the C# form. The fragments are appended as given, with no separators added, so any line
        /// breaks must come from the generated text itself.
        /// </summary>
        protected virtual string GetSilverlightConditionalText(string silverlight, string notSilverlight)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (ParentProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                stringBuilder.Append("#If SILVERLIGHT Then");
                stringBuilder.Append(silverlight);
                stringBuilder.Append("#Else");
                stringBuilder.Append(notSilverlight);
                stringBuilder.Append("#End If");
            }
            else
            {
                stringBuilder.Append("#if SILVERLIGHT");
                stringBuilder.Append(silverlight);
                stringBuilder.Append("#else");
                stringBuilder.Append(notSilverlight);
                stringBuilder.Append("#endif");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adds stub Save and Delete members to the proxy of a non-lightweight entity when the
        /// model declares the method but the server side will not serve it. The stub is added when
        /// the method is disabled for this producer, or when no CodeDom implementation exists. Each
        /// stub returns bool and only throws NotSupportedException, so client code still compiles
        /// against the expected signature.
        /// </summary>
        private void EnsureRequiredMethods(Entity entity, CodeTypeDeclaration entityType, CodeTypeDeclaration proxyType)
        {
            CF.Code.Method save = entity.GetWellKnownMethod("Save");
            if (save != null)
            {
                if (!entity.IsLightWeight)
                {
                    if (!this.IsEnabled(save) || CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Save") == null)
                    {
                        CodeMemberMethod method = new CodeMemberMethod();
                        method.Name = "Save";
                        method.Attributes = MemberAttributes.Public;
                        // On a derived entity, the stub must override the base proxy's Save
                        // instead of hiding it.
                        if (entity.IsProjectDerived)
                            method.Attributes |= MemberAttributes.Overloaded | MemberAttributes.Override;
                        method.ReturnType = new CodeTypeReference(typeof(bool));
                        method.Statements.Add(new CodeCommentStatement("Server side 'Save' method is disabled by design"));
                        method.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(NotSupportedException))));
                        // The stub becomes an explicit IGalreToEntity implementation only when the
                        // proxy lists that interface (or the generic collection interface) and
                        // there is no real Save. Otherwise a public Save that throws would sit on
                        // the class surface.
                        if (HasICodeFluentEntityType(proxyType.BaseTypes) && CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Save") == null)
                            method.PrivateImplementationType = new CodeTypeReference(typeof(GalreTo.Runtime.ServiceModel.IGalreToEntity));
                        proxyType.Members.Add(method);

                        // The by-value Save stub shares the first stub's attributes and return
                        // type. It is added only when a CodeDom Save exists, which in this branch
                        // means Save exists but is disabled for this producer.
                        CodeMemberMethod method2 = new CodeMemberMethod();
                        method2.Name = SaveByValueMethodName;
                        method2.Attributes = method.Attributes;
                        method2.ReturnType = method.ReturnType;
                        method2.Statements.Add(new CodeCommentStatement("Server side 'Save' method is disabled by design"));
                        method2.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(NotSupportedException))));
                        if (CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Save") != null)
                            proxyType.Members.Add(method2);
                    }
                }
            }

            // Delete follows the same rules as Save, but it has no by-value companion.
            CF.Code.Method delete = entity.GetWellKnownMethod("Delete");
            if (delete != null)
            {
                if (!entity.IsLightWeight)
                {
                    if (!this.IsEnabled(delete) || CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Delete") == null)
                    {
                        CodeMemberMethod method = new CodeMemberMethod();
                        method.Name = "Delete";
                        method.Attributes = MemberAttributes.Public;
                        if (entity.IsProjectDerived)
                            method.Attributes |= MemberAttributes.Overloaded | MemberAttributes.Override;
                        method.ReturnType = new CodeTypeReference(typeof(bool));
                        method.Statements.Add(new CodeCommentStatement("Server side 'Delete' method is disabled by design"));
                        method.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(NotSupportedException))));
                        if (HasICodeFluentEntityType(proxyType.BaseTypes) && CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Delete") == null)
                            method.PrivateImplementationType = new CodeTypeReference(typeof(GalreTo.Runtime.ServiceModel.IGalreToEntity));
                        proxyType.Members.Add(method);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any base type is IGalreToEntity, or is the open generic
        /// IGalreToCollectionEntity&lt;&gt;. The generic case is matched by comparing BaseType with
        /// the type's FullName (the name with its `1 arity suffix), so a closed generic reference
        /// still matches.
        /// </summary>
        static bool HasICodeFluentEntityType(CodeTypeReferenceCollection types)
        {
            foreach (CodeTypeReference type in types)
            {
                if (CodeDomUtilities.IsSame(type, typeof(GalreTo.Runtime.ServiceModel.IGalreToEntity)))
                    return true;
                if (type.BaseType == typeof(GalreTo.Runtime.ServiceModel.IGalreToCollectionEntity<>).FullName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Exposes IsEnabled as an overridable method so it can be passed as a delegate to the
        /// CodeDomEntity helpers, as in CreateValidationMethods and AddPrincipalPermissions.
        /// </summary>
        protected virtual bool Enable(Node node)
        {
            return this.IsEnabled(node);
        }

        /// <summary>
        /// A "typeName" attribute on the object's XML element, read in this producer's own
        /// namespace, overrides the CLR type name. If the attribute is absent, the name comes from
        /// CodeDomEntity's standard translation.
        /// </summary>
        protected virtual string TranslateClrFullTypeName(BaseProducer producer, ITypedObject obj)
        {
            string typeName = XmlUtilities.GetAttribute<string>(obj.Element, "typeName", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", null, null);
            if (typeName == null)
                return CodeDomEntity.TranslateClrFullTypeName(producer, obj);
            return typeName;
        }

        /// <summary>
        /// Turns the validation methods built for the entity into proxy members, with their types
        /// remapped from project types to proxy types. On a derived entity it adds only the second
        /// method, renamed, and returns null. Otherwise it adds up to four methods plus two
        /// Validate dispatchers, and returns the two-argument dispatcher.
        /// </summary>
        protected virtual CodeMemberMethod AddValidateMethods(Entity entity, CodeTypeDeclaration proxyType, CodeMemberMethod method)
        {
            CodeMemberMethod[] methods = this.ResolveTypes(CodeDomEntity.CreateValidationMethods(ParentProducer, entity, this.Enable, true), ServiceProducer.TypeConversion.ProjectTypesToProxyTypes);

            // This branch reads methods[1] without a length check, so for a derived entity the
            // helper is expected to return at least two methods.
            if (entity.IsProjectDerived)
            {
                methods[1].Name = "ValidateLocal";
                methods[1].ImplementationTypes.Clear();

                // add as members
                proxyType.Members.Add(methods[1]);

                // Calls named "Validate" inside the renamed method are redirected to
                // "ValidateLocal", so it calls its own overload set and not the public dispatcher.
                foreach (CodeStatement statement in methods[1].Statements)
                {
                    CodeExpressionStatement st = statement as CodeExpressionStatement;
                    if (st != null)
                    {
                        CodeMethodInvokeExpression mi = st.Expression as CodeMethodInvokeExpression;
                        if (mi != null && mi.Method.MethodName == "Validate")
                            mi.Method.MethodName = methods[1].Name;
                    }
                }

                return null;
            }

            // In the non-derived case the first method becomes a protected ValidateLocal with no
            // interface mapping. The second, if present, is also renamed ValidateLocal, so the two
            // become overloads.
            methods[0].Name = "ValidateLocal";
            methods[0].ImplementationTypes.Clear();
            methods[0].Attributes = MemberAttributes.Family;

            // add as members            
            proxyType.Members.Add(methods[0]);

            if (methods.Length > 1)
            {
                methods[1].Name = "ValidateLocal";
                methods[1].ImplementationTypes.Clear();

                // add as members            
                proxyType.Members.Add(methods[1]);
            }

            // Any third and fourth methods are added with their names and interface mappings
            // unchanged.
            if (methods.Length > 2)
                proxyType.Members.Add(methods[2]);

            if (methods.Length > 3)
                proxyType.Members.Add(methods[3]);

            CodeMemberMethod invoke = null;

            #region CoreVal

            // This condition always holds here, because derived entities have already returned
            // above.
            if (!entity.IsProjectDerived)
            {
                // Builds Validate(culture, invokeFlags). The Local flag is tested first, so when
                // both Local and Remote are set, only ValidateLocal runs. With neither flag set,
                // the method returns null.
                invoke = new CodeMemberMethod();
                invoke.Attributes = MemberAttributes.Public;
                invoke.ReturnType = new CodeTypeReference(typeof(string));
                invoke.Name = "Validate";
                invoke.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
                invoke.Parameters.Add(new CodeParameterDeclarationExpression(typeof(BindingFlags), "invokeFlags"));

                proxyType.Members.Add(invoke);

                CodeConditionStatement test = new CodeConditionStatement();
                invoke.Statements.Add(test);

                test.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("invokeFlags"), typeof(BindingFlags), BindingFlags.Local.ToString(), true);
                test.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ValidateLocal", new CodeArgumentReferenceExpression("culture"))));

                test = new CodeConditionStatement();
                invoke.Statements.Add(test);

                test.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("invokeFlags"), typeof(BindingFlags), BindingFlags.Remote.ToString(), true);
                test.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ValidateRemote", new CodeArgumentReferenceExpression("culture"))));

                invoke.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));

                // The one-argument Validate is final and forwards to the dispatcher with
                // BindingFlags.Local. A plain Validate(culture) on the proxy therefore never
                // reaches ValidateRemote.
                CodeMemberMethod proxyInvoke = new CodeMemberMethod();
                proxyInvoke.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                proxyInvoke.ReturnType = new CodeTypeReference(typeof(string));
                proxyInvoke.Name = "Validate";
                proxyInvoke.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));

                proxyType.Members.Add(proxyInvoke);

                proxyInvoke.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Validate", new CodeArgumentReferenceExpression("culture"), CodeDomUtilities.GetEnumValueExpression(typeof(BindingFlags), BindingFlags.Local.ToString()))));
            }

            #endregion

            return invoke;
        }

        /// <summary>
        /// Builds a public static proxy method that saves an entity passed by ref through the
        /// channel. Its name and return type come from the server-side method recorded in
        /// ServiceModelUserData for entityType. If no such method was recorded, nothing is added.
        /// </summary>
        protected virtual void AddSaveByRef(Entity entity, CodeTypeDeclaration entityType, CodeTypeDeclaration proxyType)
        {
            CodeMemberMethod method = ServiceModelUserData.GetSaveByRef(entityType);
            if (method == null)
                return;

            CodeMemberMethod proxyMethod = new CodeMemberMethod();

            proxyType.Members.Add(proxyMethod);
            proxyMethod.Name = method.Name;
            proxyMethod.Attributes = MemberAttributes.Public | MemberAttributes.Static;

            // The parameter is declared ref so that the server's updated copy of the entity, such
            // as new keys or state, replaces the caller's instance.
            CodeParameterDeclarationExpression parameter = new CodeParameterDeclarationExpression(entity.ProxyClrFullTypeName, entity.ParameterName);
            parameter.Direction = FieldDirection.Ref;
            proxyMethod.Parameters.Add(parameter);

            proxyMethod.ReturnType = method.ReturnType;

            if (entity.IsProjectDerived)
                proxyMethod.Attributes |= MemberAttributes.Overloaded;

            // A null entity returns false without calling the service.
            CodeConditionStatement ifNullStatement = new CodeConditionStatement();
            proxyMethod.Statements.Add(ifNullStatement);
            ifNullStatement.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(entity.ParameterName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifNullStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

            // An entity whose EntityState is Unchanged also returns false, which avoids a round
            // trip when there is nothing to save.
            CodeConditionStatement ifNotModifiedStatement = new CodeConditionStatement();
            proxyMethod.Statements.Add(ifNotModifiedStatement);
            ifNotModifiedStatement.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(entity.ParameterName), "EntityState"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), GalreToEntityState.Unchanged.ToString()));
            ifNotModifiedStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

            CodeVariableDeclarationStatement variable = new CodeVariableDeclarationStatement(typeof(bool), "ret");
            proxyMethod.Statements.Add(variable);

            CodeDirectionExpression passParameterExpression = new CodeDirectionExpression(System.CodeDom.FieldDirection.Ref, new CodeArgumentReferenceExpression(entity.ParameterName));
            // The call goes to the channel type returned by GetChannelTypeRef, using the server
            // method's name and passing the entity by ref.
            variable.InitExpression = new CodeMethodInvokeExpression(GetChannelTypeRef(entity), method.Name, passParameterExpression);

            // When the entity keeps a model history (shadow values), the commit shadow
            // method is called after the save returns, so the entity no longer reports itself as
            // modified.
            if ((entity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory)
                proxyMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(entity.ParameterName), string.Format(ParentProducer.ShadowMethodFormat, "Commit")));
            proxyMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(variable.Name)));

            // The model's Save rules, if any, supply principal-permission attributes for the
            // wrapper, filtered by Enable.
            CF.Code.Method saveMethod = entity.GetWellKnownMethod("Save");
            if (saveMethod != null)
                CodeDomEntity.AddPrincipalPermissions(this.ParentProducer, saveMethod.Rules.GetPrincipalPermissions(), proxyMethod, this.Enable);
        }

        /// <summary>
        /// Copies code snippet bodies from the entity's enabled model methods into the proxy. With
        /// set true it takes BeforeSetControl methods; otherwise it takes AfterGetControl methods.
        /// Methods not produced for this producer's namespace, or without a body for the current
        /// language, are skipped.
        /// </summary>
        protected virtual void AddSnippets(Entity entity, CodeTypeDeclaration proxyType, bool set)
        {
            foreach (CF.Code.Method method in entity.Methods)
            {
                if (this.IsEnabled(method))
                {
                    if (!this.MustProduce(method, this.NamespaceUri))
                        continue;

                    if (set)
                    {
                        if (method.MethodType == MethodType.BeforeSetControl)
                        {
                            CF.Code.Body body = method.GetBody(this.ParentProducer.LanguageCode.ToString());

                            if (body != null)
                            {
                                // The body text is formatted through ProxyImplementationFormat,
                                // with the project's default namespace supplied for both
                                // placeholders.
                                string text = body.GetText(string.Format(CultureInfo.CurrentCulture, ProxyImplementationFormat, Project.DefaultNamespace, Project.DefaultNamespace));

                                CodeSnippetTypeMember snippet = new CodeSnippetTypeMember(text);
                                snippet.Comments.Add(new CodeCommentStatement("SetSnippet method '" + method.Name + "'"));
                                proxyType.Members.Add(snippet);
                            }
                        }
                    }
                    else
                    {
                        if (method.MethodType == MethodType.AfterGetControl)
                        {
                            CF.Code.Body body = method.GetBody(this.ParentProducer.LanguageCode.ToString());

                            if (body != null)
                            {
                                string text = body.GetText(string.Format(CultureInfo.CurrentCulture, ProxyImplementationFormat, Project.DefaultNamespace, Project.DefaultNamespace));

                                CodeSnippetTypeMember snippet = new CodeSnippetTypeMember(text);
                                // The snippet is added before its comment is attached. Because the
                                // collection holds the same object, the comment still appears in
                                // the output.
                                proxyType.Members.Add(snippet);
                                snippet.Comments.Add(new CodeCommentStatement("Snippet method '" + method.Name + "'"));
                            }
                        }
                    }
                }
            }
        }

        private void AddDataObjectMethods(CodeTypeDeclaration proxyType, Entity entity)
        {
            proxyType.Members.AddRange(CreateDataObjectMethods(entity));
        }

        /// <summary>
        /// A set uses the data-object methods of its item entity, so set and entity proxies get the
        /// same static wrappers.
        /// </summary>
        private void AddDataObjectMethods(CodeTypeDeclaration proxyType, Set set)
        {
            proxyType.Members.AddRange(CreateDataObjectMethods(set.ItemEntity));
        }

        /// <summary>
        /// Creates static DataObjectMethod wrappers (Save, Delete, and the insert method) for
        /// data-source binding. Each returns false on a null argument and otherwise calls the
        /// instance Save or Delete. All three are built, but only those backed by a real CodeDom
        /// method are returned, in the order Save, Delete, insert. For example, an entity with Save
        /// but no Delete yields [Save, insert]. Lightweight entities yield an empty array.
        /// </summary>
        protected virtual CodeMemberMethod[] CreateDataObjectMethods(Entity entity)
        {
            List<CodeMemberMethod> methods = new List<CodeMemberMethod>();

            if (entity.IsLightWeight)
                return methods.ToArray();

            CodeMemberMethod update = new CodeMemberMethod();
            if (CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Save") != null)
                methods.Add(update);

            // The attribute marks this method as the default Update method, through its second
            // argument true.
            update.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName, new CodeAttributeArgument[]{new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(DataObjectMethodType), "Update")), new CodeAttributeArgument(new CodePrimitiveExpression(true))}));
            update.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            update.ReturnType = new CodeTypeReference(typeof(bool));
            update.Name = "Save";
            update.Parameters.Add(new CodeParameterDeclarationExpression(entity.ProxyClrFullTypeName, entity.ParameterName));

            CodeConditionStatement ifNull = new CodeConditionStatement();
            ifNull.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(entity.ParameterName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifNull.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            update.Statements.Add(ifNull);

            update.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(entity.ParameterName), "Save")));

            CodeMemberMethod delete = new CodeMemberMethod();
            if (CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Delete") != null)
                methods.Add(delete);
            delete.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName, new CodeAttributeArgument[] { new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(DataObjectMethodType), "Delete")), new CodeAttributeArgument(new CodePrimitiveExpression(true)) }));
            delete.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            delete.ReturnType = new CodeTypeReference(typeof(bool));
            delete.Name = "Delete";
            delete.Parameters.Add(new CodeParameterDeclarationExpression(entity.ProxyClrFullTypeName, entity.ParameterName));

            // Delete and insert get Overloaded on derived entities; the Save wrapper does not.
            if (entity.IsProjectDerived)
                delete.Attributes |= MemberAttributes.Overloaded;

            CodeConditionStatement ifNull2 = new CodeConditionStatement();
            ifNull2.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(entity.ParameterName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifNull2.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            delete.Statements.Add(ifNull2);

            delete.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(entity.ParameterName), "Delete")));

            CodeMemberMethod insert = new CodeMemberMethod();
            if (CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Save") != null)
                methods.Add(insert);
            insert.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName, new CodeAttributeArgument[] { new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(DataObjectMethodType), "Insert")), new CodeAttributeArgument(new CodePrimitiveExpression(true)) }));
            insert.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            insert.ReturnType = new CodeTypeReference(typeof(bool));
            // The insert wrapper takes its name from the parent producer but calls the instance
            // Save, which handles both new and existing entities.
            insert.Name = ParentProducer.InsertMethodName;
            insert.Parameters.Add(new CodeParameterDeclarationExpression(entity.ProxyClrFullTypeName, entity.ParameterName));

            if (entity.IsProjectDerived)
                insert.Attributes |= MemberAttributes.Overloaded;

            CodeConditionStatement ifNull3 = new CodeConditionStatement();
            ifNull3.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(entity.ParameterName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifNull3.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            insert.Statements.Add(ifNull3);

            insert.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(entity.ParameterName), "Save")));

            return methods.ToArray();
        }
    }
}
