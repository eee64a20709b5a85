/*
 * Builds the CodeDOM type declaration for one model entity and raises an EntityCreated production
 * event once it is complete. The constructor stores the producer and entity and then runs
 * CreateType. CreateType picks class or struct through the cached Struct property. It adds base
 * types and interfaces based on the entity's derivation, set type, light-weight flag, and
 * validation, tracking and identity modes, adds attributes, and then calls the member builders in
 * a fixed order. CreateRaw emits a static method that runs a stored procedure and maps the
 * reader's output to a return value according to attributes on the method's XML element.
 * AddPrincipalPermissions, AddMethodEvents and FinishStructType are static and take everything
 * they need as arguments.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
    using System.Data;
    using System.Globalization;
    using System.Reflection;
    using System.Security.Permissions;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using GalreTo.Model;
    using GalreTo.Model.Code;
    using GalreTo.Model.Persistence;
    using GalreTo.Model.Rules;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;
    using Rule = GalreTo.Model.Rule;

    public sealed partial class CodeDomEntity
    {
        #region Ctor
        /// <summary>
        /// The model entity being rendered; every builder reads its flags and collections.
        /// </summary>
        private readonly Entity _entity;
        /// <summary>
        /// Source of language, production flags and options, and the target of the production
        /// event.
        /// </summary>
        private readonly CodeDomProducer _codeDomProducer;

        /// <summary>
        /// The declaration under construction; created first in CreateType, and every builder
        /// appends its members to it.
        /// </summary>
        private CodeTypeDeclaration _codeType;
        private CodeTypeMemberCollection _keyMembers;
        private CodeMemberField _entityStateField;
        private CodeMemberField _rowVersionField;
        /// <summary>
        /// Exposed through the Constructor property.
        /// </summary>
        private CodeConstructor _ctor;
        /// <summary>
        /// Cache for IsStruct; it stays null until the Struct getter is first read for an entity
        /// that is neither derived nor project-derived.
        /// </summary>
        private bool? _struct;

        public CodeDomEntity(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (entity == null)
                throw new ArgumentNullException("entity");

            _codeDomProducer = codeDomProducer;
            _entity = entity;

            // Both fields must be assigned before this call, because CreateType and every builder
            // it runs read them.
            CreateType();
            UserData.SetBaseType(_codeType, entity);
            // Raised only after CreateType has finished, so handlers receive the fully populated
            // declaration.
            _codeDomProducer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityCreated, _codeType));
        }
    
        public CodeConstructor Constructor
        {
            get
            {
                return _ctor;
            }
        }

        /// <summary>
        /// Looked up in the project's database tables by entity on every read; the result is not
        /// cached.
        /// </summary>
        public Table Table
        {
            get
            {
                return _entity.Project.Database.Tables[_entity];
            }
        }

        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }

        public CodeDomProducer CodeDomProducer
        {
            get
            {
                return _codeDomProducer;
            }
        }

        /// <summary>
        /// A derived or project-derived entity returns false before the cache is consulted, because
        /// a value type cannot have a base type. For example, an entity marked as a struct that
        /// derives from another entity is still generated as a class.
        /// </summary>
        public bool Struct
        {
            get
            {
                if (_entity.IsDerived || _entity.IsProjectDerived)
                    return false;

                if (!_struct.HasValue)
                    _struct = IsStruct(_entity);
                return _struct.Value;
            }
        }

        /// <summary>
        /// For an existing entity, the answer comes from its CLR type. Otherwise it comes from the
        /// "struct" attribute on the entity element, which defaults to false. An entity with
        /// descendants is never a struct, because value types cannot be inherited from: struct set
        /// to true with two descendants gives false.
        /// </summary>
        public static bool IsStruct(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (entity.IsExisting)
                return entity.ExistingType.IsValueType;

            const string xml = "http://www.sytara.com/codefluent/producers.model/2005/1";
            bool isStruct = XmlUtilities.GetAttribute(entity.Element, "struct", xml, false);
            if (isStruct && entity.Descendants.Count > 0)
                return false;

            return isStruct;
        }
        #endregion

        #region Create Entity
        /// <summary>
        /// Order matters here: base types and attributes are set first, then members are built, and
        /// post-processing passes run last over the finished member list.
        /// </summary>
        private void CreateType()
        {
            // The entity name is turned into a valid identifier, so a name that isn't a legal
            // identifier still yields a compilable type name.
            _codeType = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier(_entity.Name));
            Helpers.AddGeneratedCodeAttribute(_codeType, _codeDomProducer.ProductionFlags);

            if (_entity.IsPartial)
                _codeType.IsPartial = true;

            // Safe to read here, because Struct depends only on _entity and not on _codeType.
            _codeType.IsStruct = Struct;

            if (_entity.IsAbstract)
                _codeType.TypeAttributes |= TypeAttributes.Abstract;

            // At most one base class is added: an external type by assembly-qualified name, or the
            // base project entity's CLR type.
            if (_entity.IsDerived)
            {
                _codeType.BaseTypes.Add(AssemblyUtilities.GetFullName(_entity.BaseTypeName));
            }
            else if (_entity.IsProjectDerived)
            {
                _codeType.BaseTypes.Add(_entity.BaseEntity.ClrFullTypeName);
            }

            // Interfaces come from three sources: the entity's own list, its implements rules, and
            // the project-wide implements rules. Duplicates across these sources are not filtered
            // here.
            foreach (string s in _entity.ImplementsInterfaces)
            {
                CodeTypeReference ctr = new CodeTypeReference(s);
                CodeDomUtilities.SetInterface(ctr);
                _codeType.BaseTypes.Add(ctr);
            }

            foreach (Rule rule in _entity.Rules.GetImplements())
            {
                CodeTypeReference ctr = new CodeTypeReference(((ImplementsRule)rule.Instance).InterfaceClrFullTypeName);
                CodeDomUtilities.SetInterface(ctr);
                _codeType.BaseTypes.Add(ctr);
            }

            foreach (Rule rule in _entity.Project.Rules.GetImplements())
            {
                CodeTypeReference ctr = new CodeTypeReference(((ImplementsRule)rule.Instance).InterfaceClrFullTypeName);
                CodeDomUtilities.SetInterface(ctr);
                _codeType.BaseTypes.Add(ctr);
            }

            // Skipped for project-derived entities, whose base type is another generated project
            // entity.
            if (!_entity.IsProjectDerived)
            {
                if (_entity.CloneMode == EntityCloneMode.AllowClone)
                    _codeType.BaseTypes.Add(typeof(ICloneable));

                if (_entity.ComparerProperty != null)
                {
                    _codeType.BaseTypes.Add(typeof(IComparable));
                    // Both the non-generic IComparable and IComparable<T> over the entity's own
                    // type are added when a comparer property exists.
                    _codeType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IComparable<>), _entity.ClrFullTypeName));
                }

                // Precedence: a Lazy or Full set type wins and adds the collection-entity
                // interface, made generic over the collection key property's type. Otherwise a
                // light-weight entity gets IGalreToLightEntity, and any other entity gets
                // IGalreToEntity.
                if (_entity.SetType == SetType.Lazy || _entity.SetType == SetType.Full)
                {
                    _codeType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IGalreToCollectionEntity<>), _entity.CollectionKeyProperty.ClrFullTypeName));
                }
                else if (_entity.IsLightWeight)
                {
                    _codeType.BaseTypes.Add(typeof(IGalreToLightEntity));
                }
                else
                {
                    _codeType.BaseTypes.Add(typeof(IGalreToEntity));
                }
            }

            // The validation interfaces are added unless the entity has NoValidation.
            if ((_entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation)
            {
                _codeType.BaseTypes.Add(typeof(IDataErrorInfo));
                _codeType.BaseTypes.Add(typeof(IGalreToMemberValidator));
                _codeType.BaseTypes.Add(typeof(IGalreToSummaryValidator));
            }

            // Light-weight entities with validation enabled also get IGalreToValidator, on top of
            // the three validation interfaces above.
            if (_entity.IsLightWeight && ((_entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation))
            {
                _codeType.BaseTypes.Add(typeof(IGalreToValidator));
            }

            // ITraceable and INotifyPropertyChanged are added as base types here only for
            // light-weight entities.
            if (_entity.IsLightWeight)
            {
                if (_entity.MustTrace)
                {
                    _codeType.BaseTypes.Add(typeof(ITraceable));
                }
                if ((_entity.TrackingModes & EntityTrackingModes.NoPropertyChanged) != EntityTrackingModes.NoPropertyChanged)
                {
                    _codeType.BaseTypes.Add(typeof(INotifyPropertyChanged));
                }
            }

            // IEquatable is added only for non-light-weight entities with the Equatable identity
            // mode.
            if (!_entity.IsLightWeight && (_entity.IdentityModes & IdentityModes.Equatable) == IdentityModes.Equatable)
            {
                _codeType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IEquatable<>), _entity.ClrFullTypeName));
            }

            // IGalreToGraph is added only when the entity has at least one load-content property.
            if (GetLoadContentProperties(_entity).Count > 0)
            {
                _codeType.BaseTypes.Add(typeof(IGalreToGraph));
            }

            if (_entity.IsSealed)
            {
                _codeType.TypeAttributes |= TypeAttributes.Sealed;
            }

            Helpers.AddCodeDoc(_codeDomProducer, Entity, _codeType);

            // Each principal-permission rule is passed through the Enable callback, and only
            // enabled rules become attributes.
            AddPrincipalPermissions(_codeDomProducer, Entity.Rules.GetPrincipalPermissions(), _codeType, new EnableNodeCallback(Enable));

            if (_entity.IsSerializable)
                _codeType.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(SerializableAttribute))));

            // One XmlInclude attribute is added per descendant, so XmlSerializer knows the derived
            // types when serializing through this type.
            foreach (Entity entity in _entity.Descendants)
            {
                _codeType.CustomAttributes.Add(
                        new CodeAttributeDeclaration(
                            typeof(XmlIncludeAttribute).FullName,
                            new CodeAttributeArgument(
                                new CodeTypeOfExpression(entity.ClrFullTypeName))));
            }

            // DataObjectAttribute is applied to classes only.
            if (!Struct)
                _codeType.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectAttribute).FullName));

            Helpers.AddCustomAttributes(_codeDomProducer, _codeType, _entity, AttributeContext.TypeDeclaration);

            // The builders run in a fixed order: events, runtime properties, object overrides and
            // constructor first, then properties and methods.
            CreateEvents();
            CreateRuntimeProperties();
            CreateObjectOverrides();
            CreateConstructor();

            CreateProperties();
            CreateMethods();
            
            // FinishConstructor runs only after properties and methods have been added.
            FinishConstructor();
            ReorderProperties();
            // FinishStructType runs last, so it rewrites every member added above, including the
            // constructor.
            if (Struct)
                FinishStructType(_codeDomProducer.LanguageCode, _codeType);
        }

        /// <summary>
        /// Adapts an already built member list to value-type rules. Instance field initializers are
        /// removed, while static ones are kept. Private fields are then left alone. Every other
        /// member loses Overloaded and Override, has Family or FamilyOrAssembly access replaced by
        /// Public, and is marked Final.
        /// </summary>
        public static void FinishStructType(LanguageCode language, CodeTypeDeclaration codeType)
        {
            if (codeType == null)
                throw new ArgumentNullException("codeType");

            foreach (CodeTypeMember member in codeType.Members)
            {
                CodeMemberField field = member as CodeMemberField;
                if (field != null)
                {
                    if (field.InitExpression != null && (member.Attributes & MemberAttributes.Static) != MemberAttributes.Static)
                        field.InitExpression = null;
                    // Private fields need no access or inheritance changes, so the loop moves on
                    // once their initializer is handled.
                    if ((field.Attributes & MemberAttributes.Private) == MemberAttributes.Private)
                        continue;
                }

                member.Attributes &= ~MemberAttributes.Overloaded;
                member.Attributes &= ~MemberAttributes.Override;
                if ((member.Attributes & MemberAttributes.Family) == MemberAttributes.Family)
                {
                    member.Attributes &= ~MemberAttributes.Family;
                    member.Attributes |= MemberAttributes.Public;
                }
                if ((member.Attributes & MemberAttributes.FamilyOrAssembly) == MemberAttributes.FamilyOrAssembly)
                {
                    member.Attributes &= ~MemberAttributes.FamilyOrAssembly;
                    member.Attributes |= MemberAttributes.Public;
                }
                member.Attributes |= MemberAttributes.Final; // no inheritance in struct
            }
        }

        /// <summary>
        /// For each rule the callback enables, builds one PrincipalPermissionAttribute with the
        /// action as its positional argument. Named arguments are added only when they differ from
        /// the attribute's defaults: Unrestricted only when true, Authenticated only when false,
        /// and Role and Name only when non-empty. A rule whose Instance is not a
        /// PrincipalPermissionRule throws InvalidCastException at the cast.
        /// </summary>
        public static void AddPrincipalPermissions(CodeDomProducer codeDomProducer, Rule[] rules, CodeTypeMember member, EnableNodeCallback enable)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (rules == null)
                throw new ArgumentNullException("rules");
            if (member == null)
                throw new ArgumentNullException("member");
            if (enable == null)
                throw new ArgumentNullException("enable");

            foreach (Rule rule in rules)
            {
                if (enable(rule))
                {
                    PrincipalPermissionRule permissionRule = (PrincipalPermissionRule)rule.Instance;
                    CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(PrincipalPermissionAttribute)));
                    attribute.Arguments.Add(new CodeAttributeArgument(CodeDomUtilities.CreateCodePrimitiveExpression(permissionRule.Action)));
                    if (permissionRule.Unrestricted)
                        attribute.Arguments.Add(new CodeAttributeArgument("Unrestricted", CodeDomUtilities.CreateCodePrimitiveExpression(permissionRule.Unrestricted)));
                    if (!permissionRule.Authenticated)
                        attribute.Arguments.Add(new CodeAttributeArgument("Authenticated", CodeDomUtilities.CreateCodePrimitiveExpression(permissionRule.Authenticated)));
                    if (!string.IsNullOrEmpty(permissionRule.Role))
                        attribute.Arguments.Add(new CodeAttributeArgument("Role", CodeDomUtilities.CreateCodePrimitiveExpression(permissionRule.Role)));
                    if (!string.IsNullOrEmpty(permissionRule.Name))
                        attribute.Arguments.Add(new CodeAttributeArgument("Name", CodeDomUtilities.CreateCodePrimitiveExpression(permissionRule.Name)));

                    // The attribute goes through EnsureAttribute rather than being added to
                    // CustomAttributes directly.
                    CodeDomUtilities.EnsureAttribute(member, attribute, false);
                }
            }
        }

        /// <summary>
        /// Returns null, and adds nothing to the type, when the method has no procedure. Otherwise
        /// it emits a static method in this order: Pre events, a ret variable for non-void returns,
        /// command preparation and parameters, a reader inside a try/finally, result mapping,
        /// out/ref handling in the finally block, and Post events.
        /// </summary>
        private CodeMemberMethod CreateRaw(Method method)
        {
            Procedure proc = method.GetProcedure(null, true);
            if (proc == null)
                return null;

            CodeMemberMethod codeMethod = new CodeMemberMethod();
            AddPrincipalPermissions(_codeDomProducer, method.Rules.GetPrincipalPermissions(), codeMethod, new EnableNodeCallback(Enable));

            Helpers.AddCodeDoc(_codeDomProducer, method, codeMethod);
            _codeType.Members.Add(codeMethod);
            codeMethod.Name = method.Name;

            // Raw methods are always static. When the model method has a base method, New is added
            // so the generated method hides the inherited one.
            if (method.BaseMethod == null)
                codeMethod.Attributes = method.MemberAttributes | MemberAttributes.Static;
            else
                codeMethod.Attributes = method.MemberAttributes | MemberAttributes.Static | MemberAttributes.New;

            codeMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName));

            UserData.SetMethod(codeMethod, method);

            CodeDomSet.DeclareParameters(_codeDomProducer, codeMethod, method);
            AddMethodEvents(_codeDomProducer, MethodEventType.Pre, method, codeMethod, _entity.ClrFullTypeName);

            const string xml = "http://www.sytara.com/codefluent/producers.model/2005/1";
            CodeVariableDeclarationStatement retcvd = null;
            string returnTypeName;

            // ret is declared only for a non-void return type. It starts at that type's default
            // value, so it is returned unchanged when the reader yields no row.
            if (!AssemblyUtilities.IsVoidType(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName)))
            {
                returnTypeName = Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName);

                retcvd = CodeDomUtilities.GetUniqueVariable(codeMethod,
                                                returnTypeName, "ret",
                                                Helpers.GetDefaultValue(_codeDomProducer, returnTypeName));
                codeMethod.Statements.Add(retcvd);
            }

            // A returnOrdinal of -1, the default, means no column index was given.
            int returnOrdinal = XmlUtilities.GetAttribute<int>(((Node)method).Element, "returnOrdinal", xml, -1, null);

            CodeVariableDeclarationStatement cvd = Helpers.AddPrepareCommand(_codeDomProducer, codeMethod, codeMethod.Statements, proc, _entity.Store.Name, _entity.Schema);
            AddParameters(_codeDomProducer, proc, method, codeMethod, cvd, false, null, true);

            // Only ambient procedure parameters whose method parameter carries the Ambient option
            // are bound. Their value is a code snippet made from the parameter's function name.
            foreach (Parameter p in proc.AmbientParameters)
            {
                if (p.MethodParameter != null && ((p.MethodParameter.Options & MethodParameterOptions.Ambient) == MethodParameterOptions.Ambient))
                    Helpers.AddParameter(_codeDomProducer, 
                        cvd,
                        codeMethod.Statements,
                        p.Name,
                        p.DbType,
                        new CodeSnippetExpression(p.FunctionName),
                        null, null,
                        Helpers.GetDefaultValue(_codeDomProducer, p.MethodParameter),
                        p.MustUsePersistenceDefaultValue,
                        p.IsModelNullable,
                        Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), p, _codeDomProducer.MustUseLegacyStringArrayMode),
                        p.MethodParameter);
            }

            // The reader starts as null and is declared before the try/finally built for it.
            CodeVariableDeclarationStatement reader = CodeDomUtilities.GetUniqueVariable(
                    codeMethod, typeof(IDataReader), "reader", CodeDomUtilities.CreateCodePrimitiveExpression(null));
            
            codeMethod.Statements.Add(reader);
            // With methodOnlyReader set, a custom reading method receives only the reader.
            // Otherwise it receives the reader followed by every method parameter in order. For
            // example, parameters a and b give the arguments reader, a, b.
            bool onlyMethod = XmlUtilities.GetAttribute(((Node)method).Element, "methodOnlyReader", xml, false);

            CodeExpression[] param;
            if (onlyMethod)
                param = new CodeExpression[1];
            else
                param = new CodeExpression[codeMethod.Parameters.Count + 1]; // method parameters, +1 the IDataReader

            param[0] = new CodeVariableReferenceExpression(reader.Name);

            if (!onlyMethod)
            {
                for (int i = 0; i < codeMethod.Parameters.Count; i++)
                {
                    param[i + 1] = new CodeArgumentReferenceExpression(codeMethod.Parameters[i].Name);
                }
            }

            CodeTryCatchFinallyStatement ctcf = CodeDomUtilities.CreateUsing(reader.Name);
            codeMethod.Statements.Add(ctcf);

            // The attribute value is a format string whose {0} becomes the method name. For
            // example, "Read{0}" for a method named Load gives "ReadLoad".
            string methodName = XmlUtilities.GetAttribute<string>(((Node)method).Element, "methodName", xml, null, null);
            if (methodName != null)
                methodName = string.Format(CultureInfo.CurrentCulture, methodName, method.Name);

            // For non-void returns, the reader is executed and ret is assigned only when Read()
            // returns true. The mapping is chosen in this order: returnOrdinal, custom methodName,
            // DataSet return type, light-weight list, and otherwise column 0.
            if (retcvd != null)
            {
                Helpers.AddExecuteReader(cvd, ctcf.TryStatements, reader.Name);

                CodeConditionStatement ccs = new CodeConditionStatement();
                ctcf.TryStatements.Add(ccs);
                ccs.Condition = new CodeBinaryOperatorExpression(
                    new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(reader.Name), "Read"),
                    CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));

                // For example, a returnOrdinal of 2 reads reader.GetValue(2), converts it through
                // CreateChangeType to the return type, and casts it.
                if (returnOrdinal >= 0)
                {
                    ccs.TrueStatements.Add(new CodeAssignStatement(
                                                new CodeVariableReferenceExpression(retcvd.Name),
                                                new CodeCastExpression(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName),
                                                    Helpers.CreateChangeType(_codeDomProducer,
                                                                Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName),
                                                                new CodeMethodInvokeExpression(
                                                                            new CodeVariableReferenceExpression(reader.Name), "GetValue", new CodePrimitiveExpression(returnOrdinal)),
                                                                new CodePrimitiveExpression(null)))));
                }
                else if (!string.IsNullOrEmpty(methodName))
                {
                    ccs.TrueStatements.Add(new CodeAssignStatement(
                                                new CodeVariableReferenceExpression(retcvd.Name),
                                                new CodeMethodInvokeExpression(
                                                    new CodeTypeReferenceExpression(_entity.ClrFullTypeName),
                                                        methodName, param)));
                }
                else if (method.ReturnTypeName == typeof(DataSet).FullName)
                {
                    ccs.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retcvd.Name),
                                                            new CodeMethodInvokeExpression(
                                                                new CodeTypeReferenceExpression(typeof(GalreToPersistence)), "LoadDataSet", new CodeVariableReferenceExpression(reader.Name))));
                }
                else if (method.ReturnsLightWeightList)
                {
                    string returnsLightWeightTypeName = method.ReturnsLightWeightTypeName;

                    List<CodeExpression> ces = new List<CodeExpression>();
                    ces.Add(new CodeVariableReferenceExpression(reader.Name));
                    ces.Add(new CodeVariableReferenceExpression(retcvd.Name));
                    ces.Add(new CodeTypeOfExpression(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, returnsLightWeightTypeName)));

                    Entity entity = method.ReturnsLightWeightEntity;

                    // For an existing light-weight entity, each persistent property adds a pair of
                    // its name and its persistence name to the ReadList arguments.
                    if (entity != null && entity.IsExisting)
                    {
                        foreach (Property property in entity.Properties)
                        {
                            if (property.IsPersistent)
                            {
                                CodeTypeReference ctr = CodeDomUtilities.GetGenericType(typeof(Pair<,>), typeof(string), typeof(string));
                                ces.Add(new CodeObjectCreateExpression(ctr, new CodePrimitiveExpression(property.Name), new CodePrimitiveExpression(property.PersistenceName)));
                            }
                        }
                    }

                    // ret is assigned a new instance of the return type and is then passed,
                    // together with the reader and the element type, to ReadList.
                    ccs.TrueStatements.Add(new CodeAssignStatement(
                                                new CodeVariableReferenceExpression(retcvd.Name),
                                                new CodeObjectCreateExpression(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName))));
                    ccs.TrueStatements.Add(new CodeMethodInvokeExpression(
                                                new CodeTypeReferenceExpression(typeof(GalreToLightWeightPersistence)), "ReadList",
                                                ces.ToArray()));
                }
                else
                {
                    // The fallback reads the first column, index 0, of the first row, converted
                    // and cast to the return type.
                    ccs.TrueStatements.Add(new CodeAssignStatement(
                                                new CodeVariableReferenceExpression(retcvd.Name), 
                                                new CodeCastExpression(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName),
                                                    Helpers.CreateChangeType(_codeDomProducer,
                                                                Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName),
                                                                new CodeMethodInvokeExpression(
                                                                            new CodeVariableReferenceExpression(reader.Name), "GetValue", new CodePrimitiveExpression(0)),
                                                                new CodePrimitiveExpression(null)))));
                }

                // The return statement is added at method level, after the whole try/finally.
                codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retcvd.Name)));
            }
            else if (!string.IsNullOrEmpty(methodName))
            {
                Helpers.AddExecuteReader(cvd, ctcf.TryStatements, reader.Name);
                ctcf.TryStatements.Add(new CodeMethodInvokeExpression(
                    new CodeTypeReferenceExpression(_entity.ClrFullTypeName), methodName, param));
            }
            else
            {
                // A void method without a custom reader method runs the command as a non-query.
                Helpers.AddExecuteNonQuery(cvd, ctcf.TryStatements);
            }

            // Out and ref values and command completion are emitted into the finally block, so
            // they run whether or not the reading code throws.
            AddGetOutAndRefParametersValuesAndCompleteCommand(_codeDomProducer, codeMethod, ctcf.FinallyStatements, cvd);
            AddMethodEvents(_codeDomProducer, MethodEventType.Post, method, codeMethod, _entity.ClrFullTypeName);

            return codeMethod;
        }

        /// <summary>
        /// Does nothing unless the producer allows external code. For each enabled event rule of
        /// the given type, appends a static call on typeName. The call's name is the rule's
        /// MethodName formatted with the method name, and its arguments are all of the generated
        /// method's parameters in declaration order.
        /// </summary>
        internal static void AddMethodEvents(CodeDomProducer codeDomProducer, MethodEventType type, Method method, CodeMemberMethod codeMethod, string typeName)
        {
            if (!codeDomProducer.MustAllowExternalCode)
                return;

            foreach (Rule rule in method.Rules.GetMethodEvents(type))
            {
                if (codeDomProducer.IsEnabled(rule.Element))
                {
                    CodeExpression[] param = new CodeExpression[codeMethod.Parameters.Count];
                    for (int i = 0; i < codeMethod.Parameters.Count; i++)
                    {
                        param[i] = new CodeArgumentReferenceExpression(codeMethod.Parameters[i].Name);
                    }

                    CodeMethodInvokeExpression cmie = new CodeMethodInvokeExpression(
                                            new CodeTypeReferenceExpression(typeName),
                                            string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)rule.Instance).MethodName, method.Name),
                                            param);

                    // force no clone
                    UserData.SetCloneableMode(cmie, UserData.ClonableMode.NotCloneable);
                    // The call expression is tagged with its rule, and marked not cloneable just
                    // above.
                    UserData.SetRule(cmie, rule);

                    codeMethod.Statements.Add(cmie);
                }
            }
        }

        /// <summary>
        /// Project-derived entities get no events from here. PropertyChanged is emitted unless
        /// tracking has NoPropertyChanged. EntityAction is emitted for every entity that is not
        /// light-weight. Both events carry a non-serialized attribute, and each one triggers its
        /// own helper members.
        /// </summary>
        private void CreateEvents()
        {
            if (_entity.IsProjectDerived)
                return;

            if ((_entity.TrackingModes & EntityTrackingModes.NoPropertyChanged) != EntityTrackingModes.NoPropertyChanged)
            {
                CodeMemberEvent entityAction = new CodeMemberEvent();
                CodeDomUtilities.AddNonSerializedAttribute(_codeDomProducer.LanguageCode, entityAction);
                entityAction.Name = "PropertyChanged";
                entityAction.ImplementationTypes.Add(new CodeTypeReference(typeof(INotifyPropertyChanged)));
                entityAction.Type = new CodeTypeReference(typeof(PropertyChangedEventHandler));
                entityAction.Attributes = MemberAttributes.Public;
                _codeType.Members.Add(entityAction);
                CreateOnPropertyChangedMembers(entityAction);
            }

            if (!_entity.IsLightWeight)
            {
                CodeMemberEvent entityAction = new CodeMemberEvent();
                CodeDomUtilities.AddNonSerializedAttribute(_codeDomProducer.LanguageCode, entityAction);
                entityAction.Name = "EntityAction";
                entityAction.ImplementationTypes.Add(new CodeTypeReference(typeof(IGalreToEntity)));
                entityAction.Type = new CodeTypeReference(typeof(GalreToEntityActionEventHandler));
                entityAction.Attributes = MemberAttributes.Public;
                _codeType.Members.Add(entityAction);
                CreateOnEntityChangeMethod(entityAction);
            }
        }

        /// <summary>
        /// Delegates to the static overload and appends all the members it returns to the type.
        /// </summary>
        private void CreateOnPropertyChangedMembers(CodeMemberEvent evt)
        {
            _codeType.Members.AddRange(CreateOnPropertyChangedMembers(_codeDomProducer, _entity, evt));
        }
        #endregion
    }
}
