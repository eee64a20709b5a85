/*
 * Generates the JSON and binary-object parts of a WCF service for an entity and registers its view
 * descriptors. CreateViews adds statements to the service type's static constructor that build one
 * descriptor per view and per enabled view property. The JSON methods forward to static
 * ProjectDescriptor methods of the same name, after setting EntityType on the invoke options. The
 * binary methods load the entity by key and then read or write one property's stream. Each JSON
 * service method gets a signature copy on the interface, with an operation contract and WebInvoke
 * attribute, but only if no method of that name is there yet.
 */
using System;
using System.CodeDom;
using GalreTo.Producers.CodeDom;
using GalreTo.Model;
using GalreTo.Model.Design;
using System.ComponentModel;
using GalreTo.Runtime.Model;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.BinaryServices;
using System.Collections.Generic;

namespace GalreTo.Producers.ServiceModel
{
    [Producer("http://www.sytara.com/codefluent/producers.servicemodel/2007/1", "cfsm")]
    [DisplayName("Service Object Model (SCOM, SLOM)")]
    [Category("Business Layer Producers")]
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Emits code that builds a ViewDescriptor for each view and a ViewPropertyDescriptor for
        /// each enabled property. Each ViewPropertyDescriptor is built from the current
        /// viewDescriptor, so property statements always follow the assignment of their own view.
        /// </summary>
        private void CreateViews(CodeTypeDeclaration serviceType, Entity entity)
        {
            List<View> views = GetViews(entity);
            // With no views, the static constructor is neither looked up nor created.
            if (views.Count == 0)
                return;
            // A type can have only one static constructor, so an existing one is reused and these
            // statements are appended to it.
            CodeTypeConstructor ctor = CodeDomUtilities.GetTypeConstructor(serviceType);
            if (ctor == null)
            {
                ctor = new CodeTypeConstructor();
                serviceType.Members.Add(ctor);
            }
            CodeVariableDeclarationStatement vdEntity = new CodeVariableDeclarationStatement(typeof(EntityDescriptor), "entityDescriptor");
            // The emitted line is ProjectDescriptor.Current.GetEntityDescriptor(typeof(<entity
            // type>), true).
            vdEntity.InitExpression = new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(ProjectDescriptor)), "Current"), "GetEntityDescriptor", new CodeTypeOfExpression(entity.ClrFullTypeName), new CodePrimitiveExpression(true));
            ctor.Statements.Add(vdEntity);
            // Both locals are declared once, with no initializer, and are reassigned inside the
            // loops. Declaring them per view would put the same name twice in one constructor
            // body, and the emitted code would not compile.
            CodeVariableDeclarationStatement vdView = new CodeVariableDeclarationStatement(typeof(ViewDescriptor), "viewDescriptor");
            ctor.Statements.Add(vdView);
            CodeVariableDeclarationStatement vdViewProperty = new CodeVariableDeclarationStatement(typeof(ViewPropertyDescriptor), "propertyDescriptor");
            ctor.Statements.Add(vdViewProperty);
            foreach (View view in views)
            {
                ctor.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(vdView.Name), new CodeObjectCreateExpression(typeof(ViewDescriptor), new CodeVariableReferenceExpression(vdEntity.Name), new CodePrimitiveExpression(view.Name), CodeDomUtilities.GetEnumValueExpression(typeof(ViewDescriptorOptions), ViewDescriptorOptions.None.ToString()))));
                foreach (ViewProperty property in view.Properties)
                {
                    // Disabled properties get no descriptor and no Expression or Format
                    // assignment.
                    if (!IsEnabled(property))
                        continue;
                    // Flags are combined with OR. For example, a key property that is also an
                    // entity yields Entity | Key, and a plain property stays None.
                    ViewPropertyDescriptorOptions propertyOptions = ViewPropertyDescriptorOptions.None;
                    if (property.IsEntity)
                        propertyOptions |= ViewPropertyDescriptorOptions.Entity;
                    if (property.IsSet)
                        propertyOptions |= ViewPropertyDescriptorOptions.Set;
                    if (property.IsKey)
                        propertyOptions |= ViewPropertyDescriptorOptions.Key;
                    // Both binary flags depend on ProjectProperty. A property whose UIType is
                    // BinaryLink but which has no ProjectProperty gets no BinaryLinks flag.
                    if (property.ProjectProperty != null)
                    {
                        if (property.ProjectProperty.IsBinaryLargeObject)
                            propertyOptions |= ViewPropertyDescriptorOptions.BinaryLargeObject;
                        if (property.UIType == UIType.BinaryLink)
                            propertyOptions |= ViewPropertyDescriptorOptions.BinaryLinks;
                    }
                    // The property's CLR type name is normalized for the producer's language code
                    // before it goes into the emitted typeof.
                    ctor.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(vdViewProperty.Name), new CodeObjectCreateExpression(typeof(ViewPropertyDescriptor), new CodeVariableReferenceExpression(vdView.Name), new CodePrimitiveExpression(property.Name), new CodeTypeOfExpression(Helpers.NormalizeTypeName(ParentProducer.LanguageCode, property.ClrFullTypeName)), CodeDomUtilities.GetEnumValueExpression(propertyOptions))));
                    // Expression is assigned only when it differs from the property name.
                    // Otherwise the descriptor keeps whatever its constructor set.
                    if (property.Expression != property.Name)
                        ctor.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdViewProperty.Name), "Expression"), new CodePrimitiveExpression(property.Expression)));
                    // Format is assigned only when it is non-empty, so null and "" both leave the
                    // descriptor's default.
                    if (!String.IsNullOrEmpty(property.Format))
                        ctor.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdViewProperty.Name), "Format"), new CodePrimitiveExpression(property.Format)));
                }
            }
        }

        /// <summary>
        /// Emits JsonGet(options) and JsonPost(data) on the service type, both returning a Stream
        /// and declared as implementing the interface. Each one then gets an interface copy unless
        /// the interface already has a method of that name.
        /// </summary>
        private void CreateJsonServiceMethods(CodeTypeDeclaration serviceType, CodeTypeDeclaration interfaceType, Entity entity)
        {
            CodeMemberMethod jsonGetMethod = new CodeMemberMethod();
            jsonGetMethod.Name = "JsonGet";
            jsonGetMethod.Attributes = MemberAttributes.Public;
            jsonGetMethod.ReturnType = new CodeTypeReference(typeof(System.IO.Stream));
            jsonGetMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ProjectInvokeOptions), "options"));
            jsonGetMethod.ImplementationTypes.Add(CodeDomUtilities.ReferenceFromDeclaration(interfaceType));
            serviceType.Members.Add(jsonGetMethod);

            CodeVariableReferenceExpression jsonOptionsExpression = new CodeVariableReferenceExpression("options");
            CodeConditionStatement jsonGetNullConditionStatement = new CodeConditionStatement();
            // In the emitted JsonGet, a null options argument is replaced by a new
            // ProjectInvokeOptions. This lets the next statement set EntityType without a null
            // dereference.
            jsonGetNullConditionStatement.Condition = new CodeBinaryOperatorExpression(jsonOptionsExpression, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            jsonGetNullConditionStatement.TrueStatements.Add(new CodeAssignStatement(jsonOptionsExpression, new CodeObjectCreateExpression(typeof(ProjectInvokeOptions))));
            jsonGetMethod.Statements.Add(jsonGetNullConditionStatement);
            // Setting EntityType is what tells the shared ProjectDescriptor call which entity the
            // request is for.
            jsonGetMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(jsonOptionsExpression, "EntityType"), new CodeTypeOfExpression(entity.ClrFullTypeName)));
            // The call target is ProjectDescriptor.<method name>, built from jsonGetMethod.Name.
            // Renaming the method therefore also renames the static method it calls.
            jsonGetMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ProjectDescriptor)), jsonGetMethod.Name, jsonOptionsExpression)));

            // clone json method in interface
            CodeMemberMethod jsonGetInterfaceMethod = CopySignature(ParentProducer.LanguageCode, jsonGetMethod);
            // ExistsMethod matches by name only. A same-named method with another signature
            // therefore also stops the copy and its attributes from being added.
            if (!ExistsMethod(interfaceType, jsonGetInterfaceMethod.Name))
            {
                interfaceType.Members.Add(jsonGetInterfaceMethod);
                CodeDomUtilities.EnsureAttribute(jsonGetInterfaceMethod, CreateOperationContractAttribute(entity, entity, jsonGetMethod.Name), true);
                // Argument order is uriTemplate, responseFormat, requestFormat, bodyStyle,
                // httpMethod. This sets ResponseFormat = Json and Method = "GET" and leaves the
                // rest unset.
                AddWebInvokeAttribute(jsonGetInterfaceMethod, null, null, "Json", null, "GET");
            }

            CodeMemberMethod jsonPostMethod = new CodeMemberMethod();
            jsonPostMethod.Name = "JsonPost";
            jsonPostMethod.Attributes = MemberAttributes.Public;
            jsonPostMethod.ReturnType = new CodeTypeReference(typeof(System.IO.Stream));
            jsonPostMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.IO.Stream), "data"));
            jsonPostMethod.ImplementationTypes.Add(CodeDomUtilities.ReferenceFromDeclaration(interfaceType));
            serviceType.Members.Add(jsonPostMethod);

            // This refers to the local named "options" that the next statements declare inside the
            // emitted JsonPost. JsonPost has no options parameter.
            CodeVariableReferenceExpression jsonSaveOptionsExpression = new CodeVariableReferenceExpression("options");
            // JsonPost's only parameter is the body stream, so its options come from
            // ProjectInvokeOptions.GetFromRequestUri() instead.
            CodeExpression jsonPostCreateExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ProjectInvokeOptions)), "GetFromRequestUri");
            jsonPostMethod.Statements.Add(new CodeVariableDeclarationStatement(typeof(ProjectInvokeOptions), "options", jsonPostCreateExpression));
            jsonPostMethod.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(jsonSaveOptionsExpression, "EntityType"), new CodeTypeOfExpression(entity.ClrFullTypeName)));
            jsonPostMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ProjectDescriptor)), jsonPostMethod.Name, jsonSaveOptionsExpression, new CodeVariableReferenceExpression("data"))));

            CodeMemberMethod jsonPostInterfaceMethod = CopySignature(ParentProducer.LanguageCode, jsonPostMethod);
            if (!ExistsMethod(interfaceType, jsonPostInterfaceMethod.Name))
            {
                interfaceType.Members.Add(jsonPostInterfaceMethod);
                CodeDomUtilities.EnsureAttribute(jsonPostInterfaceMethod, CreateOperationContractAttribute(entity, entity, jsonPostMethod.Name), true);
                // Passing only nulls yields a WebInvoke attribute with no arguments. WCF's default
                // POST method therefore applies.
                AddWebInvokeAttribute(jsonPostInterfaceMethod, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Emits Load&lt;Property&gt;(entityKey), which returns the property's stream, and
        /// Save&lt;Property&gt;(entityKey, data), which writes the body into the property. Each is
        /// mirrored on the interface with a UriTemplate that carries the key in the path.
        /// </summary>
        private void CreateJsonBinaryServiceMethods(CodeTypeDeclaration serviceType, CodeTypeDeclaration interfaceType, Property property)
        {
            GetBinaryMethodOptions(property);
            
            CodeVariableDeclarationStatement vdEntity = new CodeVariableDeclarationStatement(property.Entity.ClrFullTypeName, property.Entity.ParameterName);
            vdEntity.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(property.Entity.ClrFullTypeName), ParentProducer.LoadByEntityKeyMethodName, new CodeArgumentReferenceExpression("entityKey"));

            CodeMemberMethod jsonLoadMethod = new CodeMemberMethod();
            jsonLoadMethod.Name = "Load" + property.Name;
            jsonLoadMethod.Attributes = MemberAttributes.Public;
            jsonLoadMethod.ImplementationTypes.Add(CodeDomUtilities.ReferenceFromDeclaration(interfaceType));
            serviceType.Members.Add(jsonLoadMethod);
            jsonLoadMethod.ReturnType = new CodeTypeReference(typeof(System.IO.Stream));
            jsonLoadMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "entityKey"));
            jsonLoadMethod.Statements.Add(vdEntity);
            // When no entity matches the key, the emitted Load method returns a null stream.
            CodeConditionStatement cs = new CodeConditionStatement();
            cs.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(vdEntity.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            cs.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
            jsonLoadMethod.Statements.Add(cs);
            // The web operation context header is set from the property value before the stream is
            // returned. This happens only on the path where the entity was found.
            jsonLoadMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ServiceModelUtilities)), "AddWebOperationContextHeader", new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name)));
            // The response body is the property's GetInputStream() result.
            jsonLoadMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name), "GetInputStream")));

            CodeMemberMethod jsonLoadInterfaceMethod = CopySignature(ParentProducer.LanguageCode, jsonLoadMethod);
            if (!ExistsMethod(interfaceType, jsonLoadInterfaceMethod.Name))
            {
                interfaceType.Members.Add(jsonLoadInterfaceMethod);
                CodeDomUtilities.EnsureAttribute(jsonLoadInterfaceMethod, CreateOperationContractAttribute(property.Entity, property, jsonLoadInterfaceMethod.Name), true);
                // The template binds the last path segment to the entityKey parameter. For a
                // property named Photo the template is "LoadPhoto/{entityKey}".
                AddWebInvokeAttribute(jsonLoadInterfaceMethod, jsonLoadInterfaceMethod.Name + "/{entityKey}", null, null, null, "GET");
            }

            // No return type is set, so the emitted Save method is void.
            CodeMemberMethod jsonSaveMethod = new CodeMemberMethod();
            jsonSaveMethod.Name = "Save" + property.Name;
            jsonSaveMethod.Attributes = MemberAttributes.Public;
            jsonSaveMethod.ImplementationTypes.Add(CodeDomUtilities.ReferenceFromDeclaration(interfaceType));
            serviceType.Members.Add(jsonSaveMethod);
            jsonSaveMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "entityKey"));
            jsonSaveMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.IO.Stream), "data"));
            jsonSaveMethod.Statements.Add(vdEntity);
            cs = new CodeConditionStatement();
            // The emitted condition is (entity == null || data == null || entity.<Property> ==
            // null). In generated C#, || short-circuits left to right, so the entity null test
            // must come before the property access.
            cs.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(vdEntity.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)), CodeBinaryOperatorType.BooleanOr, new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("data"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null))), CodeBinaryOperatorType.BooleanOr, new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));
            // A bare return: when the entity, the body or the property value is missing, nothing
            // is written and no error is raised.
            cs.TrueStatements.Add(new CodeMethodReturnStatement());
            jsonSaveMethod.Statements.Add(cs);
            // Metadata is taken from the property value before its output stream is opened.
            jsonSaveMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ServiceModelUtilities)), "AddWebOperationMetadata", new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name)));
            CodeVariableDeclarationStatement vdStream = new CodeVariableDeclarationStatement(typeof(System.IO.Stream), "stream");
            vdStream.InitExpression = new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name), "GetOutputStream");
            jsonSaveMethod.Statements.Add(vdStream);
            // The copy goes in the try block of the statement CreateUsing builds for the "stream"
            // local. The local is declared just before that statement so the statement can refer
            // to it.
            CodeTryCatchFinallyStatement bStream = CodeDomUtilities.CreateUsing("stream");
            jsonSaveMethod.Statements.Add(bStream);
            // The emitted call is BinaryServicesConfiguration.Copy(data, stream), reading from the
            // request body into the property's output stream.
            bStream.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(BinaryServicesConfiguration)), "Copy", new CodeArgumentReferenceExpression("data"), new CodeVariableReferenceExpression(vdStream.Name)));

            CodeMemberMethod jsonSaveInterfaceMethod = CopySignature(ParentProducer.LanguageCode, jsonSaveMethod);
            if (!ExistsMethod(interfaceType, jsonSaveInterfaceMethod.Name))
            {
                interfaceType.Members.Add(jsonSaveInterfaceMethod);
                CodeDomUtilities.EnsureAttribute(jsonSaveInterfaceMethod, CreateOperationContractAttribute(property.Entity, property, jsonSaveInterfaceMethod.Name), true);
                // No HTTP method is given, so WCF's default POST applies. The path is
                // "Save<Property>/{entityKey}", and the stream parameter takes the request body.
                AddWebInvokeAttribute(jsonSaveInterfaceMethod, jsonSaveInterfaceMethod.Name + "/{entityKey}", null, null, null, null);
            }
        }

        /// <summary>
        /// Shorthand for a method that uses JSON for both request and response, a wrapped body
        /// style, and no explicit HTTP method.
        /// </summary>
        protected CodeAttributeDeclaration AddWebInvokeAttribute(CodeMemberMethod method, string uriTemplate)
        {
            return AddWebInvokeAttribute(method, uriTemplate, "Json", "Json", "Wrapped", null);
        }

        /// <summary>
        /// Builds a WebInvoke attribute on the method and returns the declaration. Only arguments
        /// that are supplied become named arguments. uriTemplate is skipped when null or empty,
        /// while the other four are skipped only when null.
        /// </summary>
        protected virtual CodeAttributeDeclaration AddWebInvokeAttribute(CodeMemberMethod method, string uriTemplate, string responseFormat, string requestFormat, string bodyStyle, string httpMethod)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            // The attribute type is given by its full name as a string, so it is resolved when the
            // emitted code is compiled.
            CodeAttributeDeclaration d = new CodeAttributeDeclaration(new CodeTypeReference("System.ServiceModel.Web.WebInvokeAttribute"));
            if (!String.IsNullOrEmpty(uriTemplate))
                d.Arguments.Add(new CodeAttributeArgument("UriTemplate", new CodePrimitiveExpression(uriTemplate)));
            // Format and body-style strings become enum field references. For example, "Json"
            // emits WebMessageFormat.Json and "Wrapped" emits WebMessageBodyStyle.Wrapped. An
            // unknown name is emitted as is.
            if (responseFormat != null)
                d.Arguments.Add(new CodeAttributeArgument("ResponseFormat", new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("System.ServiceModel.Web.WebMessageFormat"), responseFormat)));
            if (requestFormat != null)
                d.Arguments.Add(new CodeAttributeArgument("RequestFormat", new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("System.ServiceModel.Web.WebMessageFormat"), requestFormat)));
            if (bodyStyle != null)
                d.Arguments.Add(new CodeAttributeArgument("BodyStyle", new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("System.ServiceModel.Web.WebMessageBodyStyle"), bodyStyle)));
            // The HTTP method goes in as a string literal such as "GET".
            if (httpMethod != null)
                d.Arguments.Add(new CodeAttributeArgument("Method", new CodePrimitiveExpression(httpMethod)));
            CodeDomUtilities.EnsureAttribute(method, d, true);
            return d;
        }

        /// <summary>
        /// Scans members for a method with exactly this name, using case-sensitive string
        /// comparison. Fields, properties or nested types with the same name do not count.
        /// </summary>
        private static bool ExistsMethod(CodeTypeDeclaration type, string name)
        {
            foreach (CodeTypeMember member in type.Members)
            {
                if ((member is CodeMemberMethod) && (member.Name == name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Emits streamed Load&lt;Property&gt; and Save&lt;Property&gt; methods that take and
        /// return a BinaryLargeObjectMessage, each only when its option flag is set. These methods
        /// get no interface copies and no ImplementationTypes here.
        /// </summary>
        private void CreateBinaryServiceInterfaceImplementationMethods(CodeTypeDeclaration serviceType, Property property)
        {
            BinaryLargeObjectMethodsOptions options = GetBinaryMethodOptions(property);
            // As in the JSON binary methods, one declaration is shared by both emitted methods.
            // Here the key comes from request.EntityKey.
            CodeVariableDeclarationStatement vdEntity = new CodeVariableDeclarationStatement(property.Entity.ClrFullTypeName, property.Entity.ParameterName);
            vdEntity.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(property.Entity.ClrFullTypeName), ParentProducer.LoadByEntityKeyMethodName, new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("request"), "EntityKey"));
            // The same condition object is also shared. When no entity is found, the emitted
            // method returns a new BinaryLargeObjectMessage built from the request instead of
            // delegating.
            CodeConditionStatement cs = new CodeConditionStatement();
            cs.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(vdEntity.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            cs.TrueStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(typeof(BinaryLargeObjectMessage), new CodeArgumentReferenceExpression("request"))));

            // The test needs every bit of StreamedLoad to be present in options, not just any one
            // of them.
            if ((options & BinaryLargeObjectMethodsOptions.StreamedLoad) == BinaryLargeObjectMethodsOptions.StreamedLoad)
            {
                CodeMemberMethod method = new CodeMemberMethod();
                method.Name = "Load" + property.Name;
                method.Attributes = MemberAttributes.Public;
                serviceType.Members.Add(method);
                method.ReturnType = new CodeTypeReference(typeof(BinaryLargeObjectMessage));
                method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(BinaryLargeObjectMessage), "request"));
                // The request is checked for null before request.EntityKey is read in the entity
                // lookup that follows.
                method.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("request"));
                method.Statements.Add(vdEntity);
                method.Statements.Add(cs);
                // Delegates to the Load method of a static field on the service type, addressed
                // through the type name, passing the property value and the request.
                // GetWcfServerFieldName supplies the field's name.
                method.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(serviceType.Name), GetWcfServerFieldName()), "Load", new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name), new CodeArgumentReferenceExpression("request"))));
            }

            // StreamedSave is tested independently, so a property can get a Load method, a Save
            // method, both or neither.
            if ((options & BinaryLargeObjectMethodsOptions.StreamedSave) == BinaryLargeObjectMethodsOptions.StreamedSave)
            {
                CodeMemberMethod method = new CodeMemberMethod();
                method.Name = "Save" + property.Name;
                method.Attributes = MemberAttributes.Public;
                method.ReturnType = new CodeTypeReference(typeof(BinaryLargeObjectMessage));
                serviceType.Members.Add(method);
                method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(BinaryLargeObjectMessage), "request"));
                method.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("request"));
                method.Statements.Add(vdEntity);
                method.Statements.Add(cs);
                // Mirrors the load path, but calls Save on the same static field with the same two
                // arguments.
                method.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(serviceType.Name), GetWcfServerFieldName()), "Save", new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(vdEntity.Name), property.Name), new CodeArgumentReferenceExpression("request"))));
            }
        }
    }
}
