/*
 * Rewrites generated classes so that their static load methods read from and fill a runtime cache
 * before building a result. Produce walks every generated type that carries a model base type and
 * picks each static method whose kind and settings allow caching. It renames that method with
 * CachePrefix, makes it private and gives it a leading useCache flag. A public wrapper with the
 * original signature calls it with true, and an optional NoCache-prefixed twin calls it with
 * false. ModifyLoadMethod injects the cache lookup and store. Each distinct cache type name maps
 * to a generated CacheManagerN class, which ProduceRuntime emits later; Initialize must run before
 * either.
 */
namespace GalreTo.Producers.Cache
{
    using System;
    using System.Xml;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.CodeDom;
    using System.Collections.ObjectModel;
    using System.Reflection;

    using GalreTo.Runtime;
    using GalreTo.Producers;
    using GalreTo.Model;
    using GalreTo.Runtime.Caching;
    using GalreTo.Producers.CodeDom;
    using GalreTo.Model.Design;
	using Resources;
    using Persistence = GalreTo.Model.Persistence;
    using Code = GalreTo.Model.Code;
    using Runtime.Design;
    using Model.Common.Design;
    using Runtime.Utilities;
    using SubProducer = GalreTo.Producers.CodeDom.SubProducer;

    /// <summary>
    /// The namespace URI and prefix given here are the same pair that every descriptor in
    /// BuildDescriptors uses for its attributes.
    /// </summary>
    [ProducerAttribute("http://schemas.producer.example/codefluent/producers.cache/2005/1", "cfpc")]
    [Category("Business Layer Producers")]
    [DisplayName("Cache")]
    public class CacheProducer : ICodeDomSubProducer, IDescribable, IDisplayable, IProjectNode, IConfigurable, IXmlElementOwner, Model.IHelpProvider, Model.Common.INodeInfo, IXmlLineInfo
    {
        /// <summary>
        /// Appended to the project's default namespace by GetCachingNamespace; for a default
        /// namespace "Shop" the manager classes land in "Shop.Caching".
        /// </summary>
        public const string CachingNamespace = "Caching";
        /// <summary>
        /// Joined with a running counter, so the first distinct cache type name becomes
        /// CacheManager0, the next CacheManager1, and so on.
        /// </summary>
        public const string CacheManagerClassPrefix = "CacheManager";
        /// <summary>
        /// Name of the static property on each generated manager class; every generated Get, Add
        /// and Clear call reaches the cache through it.
        /// </summary>
        public const string ManagerProperty = "Manager";

        /// <summary>
        /// Only the collections are created here; the producer references stay null until
        /// Initialize, so Element and GetCachingNamespace cannot be used before then.
        /// </summary>
        public CacheProducer()
        {
            // Keyed by configured cache type name, valued by generated manager class name; entries
            // accumulate across Produce calls and are never removed.
            this._cacheManagers = new Dictionary<string, string>();
            // Built with an ordinal case-insensitive comparer over assembly paths.
            this._cacheAssemblies = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);
            this._descriptors = new List<Descriptor>();
        }

        /// <summary>
        /// Appends four attribute descriptors, categorised under the sub producer's display name,
        /// so it needs _subProducer set; Initialize calls it right after storing it. "enabled"
        /// applies to entities and methods, "setEnabled" to entities only, and "typeName" and
        /// "buildCacheKeyMethod" also to the project.
        /// </summary>
        protected virtual void BuildDescriptors()
        {
            string category = this._subProducer.ModelSubProducer.DisplayName;
            this._descriptors.Add(BaseProducer.BuildDescriptor(this, category, "http://schemas.producer.example/codefluent/producers.cache/2005/1", "cfpc", "enabled", "GalreTo.Model.Code.Nullable, GalreTo.Model", "default", "Is Enabled", "Determines if the target concept is cached.", NodeType.Entity, NodeType.Method));
            this._descriptors.Add(BaseProducer.BuildDescriptor(this, category, "http://schemas.producer.example/codefluent/producers.cache/2005/1", "cfpc", "setEnabled", "GalreTo.Model.Code.Nullable, GalreTo.Model", "default", "Is Collection Enabled", "Determines if the entity collection is cached.", NodeType.Entity));
            this._descriptors.Add(BaseProducer.BuildDescriptor(this, category, "http://schemas.producer.example/codefluent/producers.cache/2005/1", "cfpc", "typeName", "string", "GalreTo.Runtime.Caching.SimpleCacheManager, GalreTo.Runtime", "Runtime Cache Type Name", "Defines the runtime full type name of the class that implements the cache. This class must implement the ICacheManager interface.", NodeType.Entity, NodeType.Method, NodeType.Project));
            this._descriptors.Add(BaseProducer.BuildDescriptor(this, category, "http://schemas.producer.example/codefluent/producers.cache/2005/1", "cfpc", "buildCacheKeyMethod", "string", "GalreTo.Runtime.Caching.SimpleCacheManager.BuildCacheKey", "Build Cache Key Method Name", "Defines the method used to compute the cache key.", NodeType.Entity, NodeType.Method, NodeType.Project));
        }

        [Browsable(false)]
        public virtual string DisplayName
        {
            get
            {
                // Falls back to the assembly-level display name of the concrete type, or its bare
                // type name.
                string name = AssemblyUtilities.GetDisplayName(this.GetType(), this.GetType().Name);

                // Element throws while _subProducer is null, so this check keeps DisplayName
                // usable before Initialize.
                if (this._subProducer == null)
                    return name;

                return XmlUtilities.GetAttribute<string>(this.Element, "name", name);
            }
        }

        /// <summary>
        /// Prefix of the optional cache-bypassing method. A wrapper named LoadById gets a twin
        /// named NoCacheLoadById.
        /// </summary>
        public virtual string NoCachePrefix
        {
            get { return XmlUtilities.GetAttribute(this.Element, "noCachePrefix", "NoCache"); }
        }

        /// <summary>
        /// When true, which is the default for a missing attribute, Produce emits the NoCache twin
        /// next to every public wrapper.
        /// </summary>
        public virtual bool ProducesWithoutCacheMethods
        {
            get { return XmlUtilities.GetAttribute(this.Element, "producesWithoutCacheMethods", true); }
        }

        [ModelLevel(ModelLevel.Global)]
        [DefaultValue(false)]
        [Category("Configuration")]
        [DisplayName("Is Default Enabled")]
        [Description("Determines if the cache is enabled by default.")]
        public virtual bool IsDefaultEnabled
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultEnabled", false);
            }

            set
            {
                // Stored as lowercase "true" or "false" so the attribute reads back through
                // GetAttribute in the same form it is written.
                XmlUtilities.SetAttribute(this.Element, "defaultEnabled", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Prefix of the private implementation after rewriting; LoadById becomes CacheLoadById. It
        /// is also used to redirect calls to the page method.
        /// </summary>
        public virtual string CachePrefix
        {
            get { return XmlUtilities.GetAttribute(this.Element, "cachePrefix", "Cache"); }
        }

        [Category("Configuration")]
        [DisplayName("ClearCache Method Name")]
        [DefaultValue("ClearCache")]
        [ModelLevel(ModelLevel.Entity)]
        [Description("Defines the ClearCache method name.")]
        public virtual string ClearCacheMethodName
        {
            get
            {
                // A missing attribute gives null here, so the name "ClearCache" applies; the
                // setter runs values through the same Nullify call before storing.
                string clearCacheMethodName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "clearCacheMethodName", null), true);
                if (clearCacheMethodName == null)
                    return "ClearCache";

                return clearCacheMethodName;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "clearCacheMethodName", ConvertUtilities.Nullify(value, true));
            }
        }

        /// <summary>
        /// Must be called once before Produce: it stores both producers and builds the descriptors.
        /// The context argument is not read.
        /// </summary>
        public virtual void Initialize(CodeDomBaseProducer baseProducer, SubProducer subProducer, IDictionary context)
        {
            if (baseProducer == null)
                throw new ArgumentNullException("baseProducer");

            if (subProducer == null)
                throw new ArgumentNullException("subProducer");

            this._baseProducer = baseProducer;
            this._subProducer = subProducer;

            this.BuildDescriptors();
        }

        /// <summary>
        /// First asks SimpleCacheConfiguration for the node. Otherwise it resolves an entity,
        /// directly or as a set's item entity, and builds a CacheConfiguration from that entity's
        /// cache element, with the project's element passed as the second argument. Any node that
        /// is neither entity nor set returns null when the simple lookup fails. Produce relies on
        /// that null to skip methods.
        /// </summary>
        public virtual ICacheConfiguration GetConfiguration(Node node, bool defaultEnabled)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            var result = SimpleCacheConfiguration.Get(node, defaultEnabled);
            if (result != null)
                return result;

            Entity entity = node as Entity;
            if (entity == null)
            {
                Set set = node as Set;
                if (set == null)
                    return null;

                entity = set.ItemEntity;
            }

            if (entity == null)
                return null;

            // The inner call looks up the project-level cache element, and the outer call receives
            // it as the second argument when looking up the entity's own element.
            return new CacheConfiguration(CacheConfiguration.GetCacheElement(entity, CacheConfiguration.GetCacheElement(entity.Project, null)), entity, defaultEnabled);
        }

        /// <summary>
        /// Holds nothing to release; all state lives in the collections and is kept for the
        /// instance's lifetime.
        /// </summary>
        public virtual void Terminate(IDictionary context)
        {
        }

        /// <summary>
        /// Rewrites every qualifying static method in the unit, then adds ClearCache and the save
        /// and delete hooks to each changed type. It finally registers the assemblies of every
        /// cache type seen so far. When the context names CodeDomLocal as its "Type", it only emits
        /// the manager classes.
        /// </summary>
        public virtual void Produce(IDictionary context, CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");

            // Stored for ProduceRuntime, which adds the Caching namespace to this unit.
            this._unit = unit;

            Type codeType = null;
            if (context != null)
            {
                // A null context skips this check, so rewriting always runs when no context is
                // given.
                codeType = context["Type"] as Type;
                if (codeType == typeof(CodeDomLocal))
                {
                    // Only emits manager classes for cache types recorded by earlier Produce
                    // calls; a manager first recorded after this point is never emitted.
                    this.ProduceRuntime();
                    return;
                }
            }

            foreach (CodeNamespace nameSpace in unit.Namespaces)
            {
                foreach (CodeTypeDeclaration type in nameSpace.Types)
                {
                    BaseType baseType = UserData.GetBaseType(type);
                    // Generated types without a model base type, such as helper classes, are left
                    // alone.
                    if (baseType == null)
                        continue;

                    Entity entity = baseType as Entity;
                    // Struct entities are never cached.
                    if (entity != null && CodeDomEntity.IsStruct(entity))
                        continue;

                    ICacheConfiguration configuration = this.GetConfiguration(baseType, this.IsDefaultEnabled);
                    // A null configuration, for example when the model type is neither entity nor
                    // set and the simple lookup found nothing, skips the whole type.
                    if (configuration == null)
                        continue;

                    // Under the legacy check a set type with set caching off is skipped as a
                    // whole, before any of its methods is examined.
                    if (configuration.IsLegacySetEnabledCheck && baseType is Set && !configuration.IsSetEnabled)
                        continue;

                    // New members are gathered here and added after the member loop, because
                    // adding to type.Members while enumerating it would break the enumeration.
                    List<CodeMemberMethod> newMethods = new List<CodeMemberMethod>();
                    foreach (CodeTypeMember member in type.Members)
                    {
                        CodeMemberMethod member2 = member as CodeMemberMethod;
                        if (member2 == null)
                            continue;

                        Code.Method modelMethod = UserData.GetMethod(member2);
                        if (modelMethod == null)
                            continue;

                        // Only static methods are cached; instance methods keep their bodies.
                        if (!CodeDomUtilities.IsStatic(member.Attributes))
                            continue;

                        // The method's kind must appear in AllowedMethodTypes. The same match flag
                        // is reused below for the array-parameter check.
                        bool match = false;
                        foreach (Code.MethodType modelMethodType in configuration.AllowedMethodTypes)
                        {
                            if (modelMethodType == modelMethod.MethodType)
                            {
                                match = true;
                                break;
                            }
                        }
                        if (!match)
                            continue;

                        bool isEnabled;

                        // The type-level enabled state becomes the default that the method-level
                        // configuration starts from: set state for set types, entity state
                        // otherwise.
                        if (baseType is Set)
                            isEnabled = configuration.IsSetEnabled;
                        else
                            isEnabled = configuration.IsEnabled;

                        ICacheConfiguration methodConfiguration;
                        CacheConfiguration cacheConfiguration = configuration as CacheConfiguration;
                        if (cacheConfiguration != null)
                        {
                            // A CacheConfiguration resolves per-method settings itself. Any other
                            // configuration falls back to GetConfiguration on the method node,
                            // which returns null unless the simple lookup knows the method.
                            methodConfiguration = cacheConfiguration.GetMethodConfiguration(modelMethod, isEnabled);
                        }
                        else
                        {
                            methodConfiguration = this.GetConfiguration(modelMethod, isEnabled);
                        }

                        if (methodConfiguration == null)
                            continue;

                        if (baseType is Set)
                        {
                            if (!methodConfiguration.IsSetEnabled)
                                continue;
                        }
                        else
                        {
                            if (!methodConfiguration.IsEnabled)
                                continue;
                        }

                        // The method must contain a recognisable creation of its result object,
                        // which is the statement ModifyLoadMethod rewrites; otherwise it is left
                        // untouched.
                        if (!this.CanModifyMethod(member2, modelMethod))
                            continue;

                        // Without a custom key method, any array parameter on any of the method's
                        // procedures clears match and skips the method. The break leaves only the
                        // inner loop, but match stays false.
                        if (string.IsNullOrEmpty(methodConfiguration.BuildCacheKeyMethod))
                        {
                            foreach (Persistence.Procedure procedure in modelMethod.Procedures)
                            {
                                foreach (Persistence.Parameter parameter in procedure.Parameters)
                                {
                                    if (parameter.IsArray)
                                    {
                                        match = false;
                                        break;
                                    }
                                }
                            }

                            if (!match)
                                continue;
                        }

                        string cacheManagerTypeName;
                        // Only the first sighting of a cache type name allocates a manager class
                        // and records its assembly path; later methods with the same type name
                        // share that manager.
                        if (!this._cacheManagers.TryGetValue(configuration.TypeName, out cacheManagerTypeName))
                        {
                            cacheManagerTypeName = CacheManagerClassPrefix + this._cacheManagerIndex++;
                            this._cacheManagers.Add(configuration.TypeName, cacheManagerTypeName);

                            if (configuration.AssemblyPath != null)
                                this._cacheAssemblies.Add(configuration.AssemblyPath);
                        }

                        // The generated private method carries a comment naming the manager class
                        // it uses.
                        member.Comments.Add(new CodeCommentStatement(cacheManagerTypeName));

                        // The signature is copied before the rename below, so the public wrapper
                        // keeps the original name, parameters and return type.
                        CodeMemberMethod newMethod = CodeDomUtilities.CopySignature(this._baseProducer.LanguageCode, member2);

                        // The UserData entries for load-by-key, load-by and the model method are
                        // moved from the original to the wrapper, so later lookups find the public
                        // method.
                        if (UserData.GetLoadByKey(type) == member2)
                            UserData.SetLoadByKey(type, newMethod);

                        UserData.SetLoadBy(type, newMethod);
                        UserData.RemoveLoadBy(type, member2);
                        UserData.SetMethod(type, newMethod, modelMethod);

                        // The wrapper takes the original's access and modifiers before lines below
                        // strip them from the original.
                        newMethod.Attributes = member.Attributes;
                        if (UserData.GetPageMethod(type, modelMethod) == member2)
                            UserData.SetPageMethod(type, newMethod, modelMethod);

                        // The implementation becomes private and loses New, since only the wrapper
                        // keeps the public surface.
                        member.Attributes &= ~MemberAttributes.Public;
                        member.Attributes &= ~MemberAttributes.New;
                        member.Attributes |= MemberAttributes.Private;

                        member.Name = this.CachePrefix + member.Name;

                        // The flag is inserted at position 0, so each later index-based loop
                        // treats slot 0 as useCache and slots 1..n as the original arguments.
                        CodeParameterDeclarationExpression useCache = CodeDomUtilities.GetUniqueParameter(member2, typeof(bool), "useCache");
                        member2.Parameters.Insert(0, useCache);

                        this.ModifyLoadMethod(type, member2, modelMethod, methodConfiguration, useCache, cacheManagerTypeName);

                        // Inside the now private method, calls to the page method under its
                        // original name are renamed to the cache-prefixed form, and the caller's
                        // useCache is passed as their first argument.
                        CodeMemberMethod pageMethod = UserData.GetPageMethod(type, modelMethod);
                        if (pageMethod != null)
                        {
                            string originalPageMethodName = pageMethod.Name;

                            List<CodeMethodInvokeExpression> invokeStatements = new List<CodeMethodInvokeExpression>();
                            this.FindInvokeStatements(invokeStatements, 0, member, originalPageMethodName);

                            foreach (CodeMethodInvokeExpression invokeStatement in invokeStatements)
                            {
                                invokeStatement.Method.MethodName = this.CachePrefix + pageMethod.Name;
                                invokeStatement.Parameters.Insert(0, new CodeArgumentReferenceExpression(useCache.Name));
                            }
                        }

                        // Forwarding arguments for the wrapper: true first, then each original
                        // parameter by name. For an original LoadById(int id), the wrapper body
                        // becomes CacheLoadById(true, id).
                        CodeExpression[] callNoCacheParameters = new CodeExpression[member2.Parameters.Count];
                        callNoCacheParameters[0] = CodeDomUtilities.CreateCodePrimitiveExpression(true);
                        for (int i = 1; i < callNoCacheParameters.Length; i++)
                            callNoCacheParameters[i] = new CodeArgumentReferenceExpression(member2.Parameters[i].Name);

                        CodeMethodInvokeExpression callNoCacheCallExpr = new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(type.Name),
                            member2.Name,
                            callNoCacheParameters
                            );

                        // A void method gets a bare call; any other gets its result returned.
                        if (!CodeDomUtilities.IsVoidType(member2.ReturnType))
                            newMethod.Statements.Add(new CodeMethodReturnStatement(callNoCacheCallExpr));
                        else
                            newMethod.Statements.Add(callNoCacheCallExpr);

                        UserData.SetTrace(newMethod, false);

                        newMethods.Add(newMethod);

                        if (this.ProducesWithoutCacheMethods)
                        {
                            // Copies the wrapper's signature, so the NoCache twin has the original
                            // parameter list without the flag.
                            CodeMemberMethod newMethod2 = CodeDomUtilities.CopySignature(this._baseProducer.LanguageCode, newMethod);

                            newMethod2.Name = this.NoCachePrefix + newMethod2.Name;
                            newMethod2.Attributes = newMethod.Attributes;

                            // New is cleared for a Load when the base configuration has entity
                            // caching off, and for a LoadByCollection when base set caching is
                            // off. Every other case keeps the attributes copied from the wrapper.
                            if (((modelMethod.MethodType == Code.MethodType.Load) && !configuration.IsBaseEnabled) ||
                                ((modelMethod.MethodType == Code.MethodType.LoadByCollection) && !configuration.IsBaseSetEnabled)
                            )
                            {
                                newMethod2.Attributes &= ~MemberAttributes.New;
                            }

                            // Same arguments as the wrapper call except slot 0, which is false;
                            // for LoadById(int id) the twin calls CacheLoadById(false, id).
                            CodeExpression[] callCacheParameters = new CodeExpression[callNoCacheParameters.Length];
                            callCacheParameters[0] = CodeDomUtilities.CreateCodePrimitiveExpression(false);
                            for (int i = 1; i < callCacheParameters.Length; i++)
                                callCacheParameters[i] = callNoCacheParameters[i];

                            CodeMethodInvokeExpression callCacheExpr = new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression(type.Name),
                                member2.Name,
                                callCacheParameters
                                );

                            if (!CodeDomUtilities.IsVoidType(member2.ReturnType))
                                newMethod2.Statements.Add(new CodeMethodReturnStatement(callCacheExpr));
                            else
                                newMethod2.Statements.Add(callCacheExpr);

                            UserData.SetTrace(newMethod2, false);

                            newMethods.Add(newMethod2);
                        }
                    }

                    foreach (CodeTypeMember member in newMethods)
                        type.Members.Add(member);

                    // ClearCache and the save and delete hooks are only added to types that gained
                    // at least one cached method.
                    if (newMethods.Count > 0)
                    {
                        this.ProduceClearCache(baseType, type, configuration);
                        this.ModifyBaseSaveMethod(baseType, UserData.GetBaseSave(type));
                        this.ModifyDeleteMethod(baseType, UserData.GetDelete(type));
                    }
                }
            }

            // Every Produce call registers every assembly path collected so far, including those
            // from earlier calls.
            foreach (string assemblyPath in this._cacheAssemblies)
                this._baseProducer.AddReferencedAssembly(assemblyPath);
        }

        /// <summary>
        /// Adds a public static ClearCache to entity types only; set types return early. The body
        /// calls Clear with the entity's full type name on every manager known at this moment. With
        /// two managers recorded it holds two Clear calls, including managers first registered for
        /// other entities.
        /// </summary>
        private void ProduceClearCache(BaseType baseType, CodeTypeDeclaration type, ICacheConfiguration configuration)
        {
            Entity entity = baseType as Entity;
            if (entity == null)
                return;
                        
            CodeMemberMethod method = new CodeMemberMethod();
            method.Attributes = MemberAttributes.Public | MemberAttributes.Final | MemberAttributes.Static;
            
            // A project-derived entity gets New when its base has either kind of caching on, since
            // the base then has a ClearCache of the same name to hide.
            if (entity.IsProjectDerived)
            {
                if (configuration.IsBaseEnabled || configuration.IsBaseSetEnabled)
                    method.Attributes |= MemberAttributes.New;
            }

            method.Name = this.ClearCacheMethodName;

            type.Members.Add(method);

            foreach (string cacheManagerTypeName in this._cacheManagers.Values)
            {
                method.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(this.GetCachingNamespace() + "." + cacheManagerTypeName), ManagerProperty),
                    "Clear",
                    CodeDomUtilities.CreateCodePrimitiveExpression(entity.ClrFullTypeName))));
            }
        }

        /// <summary>
        /// Inserts a call to the entity's ClearCache as the first statement of its delete method. A
        /// type without a delete method, or one that is not an entity, is left as is.
        /// </summary>
        private void ModifyDeleteMethod(BaseType baseType, CodeMemberMethod method)
        {
            if (method == null)
                return;

            Entity entity = baseType as Entity;
            if (entity == null)
                return;

            method.Statements.Insert(0, new CodeExpressionStatement(new CodeMethodInvokeExpression(
                new CodeTypeReferenceExpression(entity.ClrFullTypeName),
                this.ClearCacheMethodName
                )));
        }

        /// <summary>
        /// Inserts the same ClearCache call at the top of the base save method, so each save clears
        /// the entity's cache before its original statements run.
        /// </summary>
        private void ModifyBaseSaveMethod(BaseType baseType, CodeMemberMethod method)
        {
            if (method == null)
                return;

            Entity entity = baseType as Entity;
            if (entity == null)
                return;

            method.Statements.Insert(0, new CodeExpressionStatement(new CodeMethodInvokeExpression(
                new CodeTypeReferenceExpression(entity.ClrFullTypeName),
                this.ClearCacheMethodName
                )));
        }

        /// <summary>
        /// Decides whether ModifyLoadMethod can rewrite the method by searching it for the
        /// statement that creates the result object. The result type is the entity type for Load,
        /// and the lightweight collection or set type for every other method type. It must stay in
        /// step with the same derivation inside ModifyLoadMethod.
        /// </summary>
        private bool CanModifyMethod(CodeMemberMethod method, Code.Method modelMethod)
        {
            string clrFulltypeName;

            if (modelMethod.MethodType == Code.MethodType.Load)
                clrFulltypeName = modelMethod.Entity.ClrFullTypeName;
            else
            {
                if (modelMethod.Entity.IsLightWeight)
                    clrFulltypeName = modelMethod.Entity.LightWeightCollectionFullTypeName;
                else
                    clrFulltypeName = modelMethod.Entity.Set.ClrFullTypeName;
            }

            // The name is normalised for the target language so it compares equal to the type
            // names stored in the generated statements.
            clrFulltypeName = Helpers.NormalizeTypeName(this._baseProducer.LanguageCode, clrFulltypeName);

            CodeVariableDeclarationStatementDef declarationDef = this.FindCreateNewStatement(method.Statements, 0, method, clrFulltypeName);
            if (declarationDef == null)
                return false;

            return true;
        }

        /// <summary>
        /// With no key method configured the key comes from SimpleCacheManager.BuildCacheKey. A
        /// dotted name splits at its last dot, so "My.Keys.Build" calls Build on type My.Keys. A
        /// name without a dot, or with its only dot at position 0, is called as a static method of
        /// the generated type itself.
        /// </summary>
        private static CodeMethodReferenceExpression CreateCacheBuildKeyMethodReference(CodeTypeDeclaration codeType, ICacheConfiguration configuration)
        {
            if (string.IsNullOrEmpty(configuration.BuildCacheKeyMethod))
                return new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(SimpleCacheManager)), "BuildCacheKey");

            int lastDot = configuration.BuildCacheKeyMethod.LastIndexOf(".");
            if (lastDot > 0)
                return new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(configuration.BuildCacheKeyMethod.Substring(0, lastDot)), configuration.BuildCacheKeyMethod.Substring(lastDot + 1));

            return new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(codeType.Name), configuration.BuildCacheKeyMethod);
        }

        /// <summary>
        /// Turns "T r = new T(); ... return r;" into a cached form. The declaration starts at null,
        /// and when useCache is true a key is built, the manager's Get result is assigned to r, and
        /// a non-null r is returned at once. Then comes the original "r = new T();", and before
        /// later returns of r an Add stores r under the key when useCache is true.
        /// </summary>
        private void ModifyLoadMethod(CodeTypeDeclaration codeType, CodeMemberMethod method, Code.Method modelMethod, ICacheConfiguration configuration, CodeParameterDeclarationExpression useCache, string cacheManagerTypeName)
        {
            string clrFulltypeName;

            if (modelMethod.MethodType == Code.MethodType.Load)
                clrFulltypeName = modelMethod.Entity.ClrFullTypeName;
            else
            {
                if (modelMethod.Entity.IsLightWeight)
                    clrFulltypeName = modelMethod.Entity.LightWeightCollectionFullTypeName;
                else
                    clrFulltypeName = modelMethod.Entity.Set.ClrFullTypeName;
            }

            clrFulltypeName = Helpers.NormalizeTypeName(this._baseProducer.LanguageCode, clrFulltypeName);

            CodeVariableDeclarationStatementDef declarationDef = this.FindCreateNewStatement(method.Statements, 0, method, clrFulltypeName);
            // CanModifyMethod has already run the same search, so a null here only occurs if the
            // two type derivations drift apart.
            if (declarationDef == null)
                return;

            // The key arguments are sized to the parameter count: slot 0 holds the model method's
            // permanent id as 32 hex digits, and slots 1.. hold the arguments after useCache. For
            // (useCache, id, name) the call is Build(idHex, id, name).
            CodeExpression[] callBuildParameters = new CodeExpression[method.Parameters.Count - 1 + 1];
            callBuildParameters[0] = CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.PermanentModelId.ToString("N"));
            for (int i = 1; i < method.Parameters.Count; i++)
                callBuildParameters[i] = new CodeArgumentReferenceExpression(method.Parameters[i].Name);
            
            CodeMethodInvokeExpression callBuildMethodExpr = new CodeMethodInvokeExpression(
                CreateCacheBuildKeyMethodReference(codeType, configuration),
                callBuildParameters);

            // The key variable starts at null and is only assigned inside the useCache branch,
            // which is also the only place Add uses it.
            CodeVariableDeclarationStatement cacheKeyDecl = CodeDomUtilities.GetUniqueVariable(method, typeof(string), "cacheKey", CodeDomUtilities.CreateCodePrimitiveExpression(null));
            // The original initializer moves into a separate assignment, and the declaration now
            // starts at null, so a cache hit returns before the object is constructed.
            var originalDeclaration = new CodeAssignStatement(new CodeVariableReferenceExpression(declarationDef.Declaration.Name), declarationDef.Declaration.InitExpression);
            declarationDef.Declaration.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);

            // Assigns the manager's Get result, looked up by entity full type name and cache key,
            // to the result variable as the result type.
            CodeStatement createAsStatement = Helpers.CreateAsStatement(
                this._baseProducer,
                method,
                method.Parameters,
                new CodeVariableReferenceExpression(declarationDef.Declaration.Name),
                new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(GetCachingNamespace() + "." + cacheManagerTypeName), ManagerProperty),
                    "Get",
                    CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.Entity.ClrFullTypeName),
                    new CodeVariableReferenceExpression(cacheKeyDecl.Name)),
                new CodeTypeReference(clrFulltypeName));

            CodeConditionStatement ifReturnReadForStatement = new CodeConditionStatement();
            ifReturnReadForStatement.Condition = new CodeBinaryOperatorExpression(
                new CodeVariableReferenceExpression(declarationDef.Declaration.Name),
                CodeBinaryOperatorType.IdentityInequality,
                CodeDomUtilities.CreateCodePrimitiveExpression(null));

            ifReturnReadForStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(declarationDef.Declaration.Name)));

            CodeConditionStatement ifUseCacheStatement = new CodeConditionStatement();
            ifUseCacheStatement.Condition = new CodeBinaryOperatorExpression(
                new CodeArgumentReferenceExpression(useCache.Name),
                CodeBinaryOperatorType.ValueEquality,
                CodeDomUtilities.CreateCodePrimitiveExpression(true));
            ifUseCacheStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(cacheKeyDecl.Name), callBuildMethodExpr));
            ifUseCacheStatement.TrueStatements.Add(createAsStatement);
            ifUseCacheStatement.TrueStatements.Add(ifReturnReadForStatement);

            // The three inserts use consecutive offsets from the declaration's index in its own
            // collection, so they must run in this order: key declaration, cache branch, then the
            // original assignment.
            declarationDef.Statements.Insert(declarationDef.Index + 1, cacheKeyDecl);
            declarationDef.Statements.Insert(declarationDef.Index + 2, ifUseCacheStatement);

            declarationDef.Statements.Insert(declarationDef.Index + 3, originalDeclaration);

            List<CodeMethodReturnStatementDef> returnStatementDefs = new List<CodeMethodReturnStatementDef>();
            // Returns are searched after the inserts, so their recorded indexes already account
            // for the statements added above.
            this.FindReturnStatements(returnStatementDefs, method.Statements, 0, method, declarationDef.Declaration.Name);

            int returnStatementIndex = 0;
            foreach (CodeMethodReturnStatementDef returnStatementDef in returnStatementDefs)
            {
                // The first match is skipped. The cache-hit return added above refers to the same
                // variable and is met first whenever no earlier return of it precedes the
                // declaration.
                if (returnStatementIndex == 0)
                {
                    returnStatementIndex++;
                    continue;
                }

                CodeConditionStatement ifSetCacheStatement = new CodeConditionStatement();
                ifSetCacheStatement.Condition = new CodeBinaryOperatorExpression(
                    new CodeVariableReferenceExpression(useCache.Name),
                    CodeBinaryOperatorType.ValueEquality,
                    CodeDomUtilities.CreateCodePrimitiveExpression(true));

                // Add receives the entity full type name, the key, the result and null as its last
                // argument.
                ifSetCacheStatement.TrueStatements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(GetCachingNamespace() + "." + cacheManagerTypeName), ManagerProperty),
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.Entity.ClrFullTypeName),
                    new CodeVariableReferenceExpression(cacheKeyDecl.Name),
                    new CodeVariableReferenceExpression(declarationDef.Declaration.Name),
                    CodeDomUtilities.CreateCodePrimitiveExpression(null)
                    )));

                // Inserting at the return's own index places the store directly before that return
                // in the same block.
                returnStatementDef.Statements.Insert(returnStatementDef.Index, ifSetCacheStatement);
            }
        }

        /// <summary>
        /// Collects invocations whose method name equals methodName. It examines variable
        /// initializers, assignment right sides, and the bodies of methods, properties, conditions
        /// and try blocks. An invocation nested inside another expression, or standing as a
        /// statement of its own, is not examined.
        /// </summary>
        private void FindInvokeStatements(List<CodeMethodInvokeExpression> invokeStatementDefs, int index, CodeObject obj, string methodName)
        {
            CodeMethodInvokeExpression invokeStatement = obj as CodeMethodInvokeExpression;
            if (invokeStatement != null)
            {
                if (invokeStatement.Method.MethodName == methodName)
                    invokeStatementDefs.Add(invokeStatement);
                // A matching invocation ends the descent, so its own arguments are not searched.
                return;
            }

            int ndx = 0;

            CodeVariableDeclarationStatement varDecl = obj as CodeVariableDeclarationStatement;
            if (varDecl != null && varDecl.InitExpression != null)
            {
                FindInvokeStatements(invokeStatementDefs, ndx, varDecl.InitExpression, methodName);
                ndx++;
                return;
            }

            CodeAssignStatement assignStatement = obj as CodeAssignStatement;
            if (assignStatement != null && assignStatement.Right != null)
            {
                FindInvokeStatements(invokeStatementDefs, ndx, assignStatement.Right, methodName);
                ndx++;
                return;
            }

            CodeMemberMethod method = obj as CodeMemberMethod;
            if (method != null)
            {
                foreach (CodeStatement statement in method.Statements)
                {
                    FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                    ndx++;
                }
                return;
            }

            CodeMemberProperty property = obj as CodeMemberProperty;
            if (property != null)
            {
                ndx = 0;
                if (property.HasGet)
                {
                    foreach (CodeStatement statement in property.GetStatements)
                    {
                        FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                        ndx++;
                    }
                }

                ndx = 0;
                if (property.HasSet)
                {
                    foreach (CodeStatement statement in property.SetStatements)
                    {
                        FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                        ndx++;
                    }
                }
                return;
            }

            CodeConditionStatement conditionStatement = obj as CodeConditionStatement;
            if (conditionStatement != null)
            {
                ndx = 0;
                foreach (CodeStatement statement in conditionStatement.TrueStatements)
                {
                    FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                    ndx++;
                }

                ndx = 0;
                foreach (CodeStatement statement in conditionStatement.FalseStatements)
                {
                    FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                    ndx++;
                }
                return;
            }

            CodeTryCatchFinallyStatement tryCatchFinallyStatement = obj as CodeTryCatchFinallyStatement;
            if (tryCatchFinallyStatement != null)
            {
                ndx = 0;
                foreach (CodeStatement statement in tryCatchFinallyStatement.TryStatements)
                {
                    FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                    ndx++;
                }

                ndx = 0;
                foreach (CodeCatchClause catchClause in tryCatchFinallyStatement.CatchClauses)
                {
                    foreach (CodeStatement statement in catchClause.Statements)
                    {
                        FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                        ndx++;
                    }
                }

                ndx = 0;
                foreach (CodeStatement statement in tryCatchFinallyStatement.FinallyStatements)
                {
                    FindInvokeStatements(invokeStatementDefs, ndx, statement, methodName);
                    ndx++;
                }
            }
        }

        /// <summary>
        /// Collects each return statement whose expression is exactly the named variable, with the
        /// collection holding it and its index there, so callers can insert statements right before
        /// it. It descends through methods, properties, conditions and try, catch and finally
        /// blocks.
        /// </summary>
        private void FindReturnStatements(List<CodeMethodReturnStatementDef> returnStatementDefs, CodeStatementCollection statements, int index, CodeObject obj, string variableName)
        {
            CodeMethodReturnStatement returnStatement = obj as CodeMethodReturnStatement;
            if (returnStatement != null)
            {
                if (returnStatement.Expression != null)
                {
                    CodeVariableReferenceExpression varName = returnStatement.Expression as CodeVariableReferenceExpression;
                    if (varName != null && varName.VariableName == variableName)
                        returnStatementDefs.Add(new CodeMethodReturnStatementDef(returnStatement, statements, index));
                }
                return;
            }


            int ndx = 0;

            CodeMemberMethod method = obj as CodeMemberMethod;
            if (method != null)
            {
                foreach (CodeStatement statement in method.Statements)
                {
                    FindReturnStatements(returnStatementDefs, method.Statements, ndx, statement, variableName);
                    ndx++;
                }
                return;
            }

            CodeMemberProperty property = obj as CodeMemberProperty;
            if (property != null)
            {
                ndx = 0;
                if (property.HasGet)
                {
                    foreach (CodeStatement statement in property.GetStatements)
                    {
                        FindReturnStatements(returnStatementDefs, property.GetStatements, ndx, statement, variableName);
                        ndx++;
                    }
                }
                ndx = 0;
                if (property.HasSet)
                {
                    foreach (CodeStatement statement in property.SetStatements)
                    {
                        FindReturnStatements(returnStatementDefs, property.SetStatements, ndx, statement, variableName);
                        ndx++;
                    }
                }

                return;
            }

            CodeConditionStatement conditionStatement = obj as CodeConditionStatement;
            if (conditionStatement != null)
            {
                ndx = 0;
                foreach (CodeStatement statement in conditionStatement.TrueStatements)
                {
                    FindReturnStatements(returnStatementDefs, conditionStatement.TrueStatements, ndx, statement, variableName);
                    ndx++;
                }

                ndx = 0;
                foreach (CodeStatement statement in conditionStatement.FalseStatements)
                {
                    FindReturnStatements(returnStatementDefs, conditionStatement.FalseStatements, ndx, statement, variableName);
                    ndx++;
                }

                return;
            }

            CodeTryCatchFinallyStatement tryCatchFinallyStatement = obj as CodeTryCatchFinallyStatement;
            if (tryCatchFinallyStatement != null)
            {
                ndx = 0;
                foreach (CodeStatement statement in tryCatchFinallyStatement.TryStatements)
                {
                    FindReturnStatements(returnStatementDefs, tryCatchFinallyStatement.TryStatements, ndx, statement, variableName);
                    ndx++;
                }

                ndx = 0;
                foreach (CodeCatchClause catchClause in tryCatchFinallyStatement.CatchClauses)
                {
                    foreach (CodeStatement statement in catchClause.Statements)
                    {
                        FindReturnStatements(returnStatementDefs, catchClause.Statements, ndx, statement, variableName);
                        ndx++;
                    }
                }

                ndx = 0;
                foreach (CodeStatement statement in tryCatchFinallyStatement.FinallyStatements)
                {
                    FindReturnStatements(returnStatementDefs, tryCatchFinallyStatement.FinallyStatements, ndx, statement, variableName);
                    ndx++;
                }

                return;
            }
        }

        /// <summary>
        /// Depth-first search for the first declaration initialised either with "new T()" of
        /// exactly clrFullTypeName, or with a one-argument call to the base producer's create-type
        /// method on a type reference to that type. The match is returned with its collection and
        /// index so ModifyLoadMethod can insert around it.
        /// </summary>
        private CodeVariableDeclarationStatementDef FindCreateNewStatement(CodeStatementCollection statements, int index, CodeObject obj, string clrFullTypeName)
        {
            CodeVariableDeclarationStatementDef statement2search;

            CodeVariableDeclarationStatement variableDeclarationStatement = obj as CodeVariableDeclarationStatement;
            if (variableDeclarationStatement != null)
            {
                if (variableDeclarationStatement.InitExpression != null)
                {
                    CodeObjectCreateExpression objectCreateExpression = variableDeclarationStatement.InitExpression as CodeObjectCreateExpression;
                    if (objectCreateExpression != null)
                    {
                        // The create type's BaseType must equal the normalised name exactly; the
                        // factory branch below uses IsSame instead.
                        if (objectCreateExpression.CreateType.BaseType == clrFullTypeName)
                            return new CodeVariableDeclarationStatementDef(variableDeclarationStatement, statements, index);
                    }
                    else
                    {
                        CodeMethodInvokeExpression methodInvokeExpression = variableDeclarationStatement.InitExpression as CodeMethodInvokeExpression;
                        if (methodInvokeExpression != null)
                        {
                            if (methodInvokeExpression.Method != null && methodInvokeExpression.Method.MethodName == this._baseProducer.CreateTypeMethodName)
                            {
                                if (methodInvokeExpression.Parameters.Count == 1)
                                {
                                    if (methodInvokeExpression.Method.TargetObject is CodeTypeReferenceExpression)
                                    {
                                        CodeTypeReferenceExpression targetType = (CodeTypeReferenceExpression)methodInvokeExpression.Method.TargetObject;
                                        if (CodeDomUtilities.IsSame(targetType.Type, clrFullTypeName))
                                            return new CodeVariableDeclarationStatementDef(variableDeclarationStatement, statements, index);
                                    }
                                }
                            }
                        }
                    }

                    // Any declaration with an initializer ends its own branch here; the caller's
                    // loop then moves on to the next statement.
                    return null;
                }
            }

            int ndx = 0;

            CodeMemberMethod method = obj as CodeMemberMethod;
            if (method != null)
            {
                foreach (CodeStatement statement in method.Statements)
                {
                    statement2search = this.FindCreateNewStatement(method.Statements, ndx, statement, clrFullTypeName);
                    if (statement2search != null)
                        return statement2search;
                    ndx++;
                }
                return null;
            }

            CodeMemberProperty property = obj as CodeMemberProperty;
            if (property != null)
            {
                ndx = 0;
                if (property.HasGet)
                {
                    foreach (CodeStatement statement in property.GetStatements)
                    {
                        statement2search = this.FindCreateNewStatement(property.GetStatements, ndx, statement, clrFullTypeName);
                        if (statement2search != null)
                            return statement2search;
                        ndx++;
                    }
                }

                ndx = 0;
                if (property.HasSet)
                {
                    foreach (CodeStatement statement in property.SetStatements)
                    {
                        statement2search = this.FindCreateNewStatement(property.SetStatements, ndx, statement, clrFullTypeName);
                        if (statement2search != null)
                            return statement2search;
                        ndx++;
                    }
                }
                return null;
            }

            CodeConditionStatement conditionStatement = obj as CodeConditionStatement;
            if (conditionStatement != null)
            {
                ndx = 0;
                foreach (CodeStatement statement in conditionStatement.TrueStatements)
                {
                    statement2search = this.FindCreateNewStatement(conditionStatement.TrueStatements, ndx, statement, clrFullTypeName);
                    if (statement2search != null)
                        return statement2search;
                    ndx++;
                }

                ndx = 0;
                foreach (CodeStatement statement in conditionStatement.FalseStatements)
                {
                    statement2search = this.FindCreateNewStatement(conditionStatement.FalseStatements, ndx, statement, clrFullTypeName);
                    if (statement2search != null)
                        return statement2search;
                    ndx++;
                }
                return null;
            }

            CodeTryCatchFinallyStatement tryCatchFinallyStatement = obj as CodeTryCatchFinallyStatement;
            if (tryCatchFinallyStatement != null)
            {
                ndx = 0;
                foreach (CodeStatement statement in tryCatchFinallyStatement.TryStatements)
                {
                    statement2search = this.FindCreateNewStatement(tryCatchFinallyStatement.TryStatements, ndx, statement, clrFullTypeName);
                    if (statement2search != null)
                        return statement2search;
                    ndx++;
                }

                foreach (CodeCatchClause catchClause in tryCatchFinallyStatement.CatchClauses)
                {
                    ndx = 0;
                    foreach (CodeStatement statement in catchClause.Statements)
                    {
                        statement2search = this.FindCreateNewStatement(catchClause.Statements, ndx, statement, clrFullTypeName);
                        if (statement2search != null)
                            return statement2search;
                        ndx++;
                    }
                }

                ndx = 0;
                foreach (CodeStatement statement in tryCatchFinallyStatement.FinallyStatements)
                {
                    statement2search = this.FindCreateNewStatement(tryCatchFinallyStatement.FinallyStatements, ndx, statement, clrFullTypeName);
                    if (statement2search != null)
                        return statement2search;
                    ndx++;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Yields the project's default namespace plus ".Caching"; it reads _baseProducer, so it
        /// needs Initialize first.
        /// </summary>
        public virtual string GetCachingNamespace()
        {
            return this._baseProducer.Project.DefaultNamespace + "." + CachingNamespace;
        }

        /// <summary>
        /// Adds the Caching namespace and one class per recorded cache type. Each class is a public
        /// sealed partial class with a private constructor and a static field of the configured
        /// type, created once by a static constructor. A public static Manager property returns
        /// that field.
        /// </summary>
        private void ProduceRuntime()
        {
            CodeNamespace nameSpace = this._baseProducer.AddNamespace(GetCachingNamespace());
            this._unit.Namespaces.Add(nameSpace);

            foreach (KeyValuePair<string, string> pair in this._cacheManagers)
            {
                string configurationTypeName = pair.Key;
                string cacheManagerTypeName = pair.Value;

                // The configured type name is converted with GetFullName before being used as the
                // field type and in the construction expression.
                string configurationFullTypeName = AssemblyUtilities.GetFullName(configurationTypeName);

                CodeTypeDeclaration declaration = new CodeTypeDeclaration(cacheManagerTypeName);
                Helpers.AddGeneratedCodeAttribute(declaration, _baseProducer.ProductionFlags);
                // Partial, so the generated manager classes can be extended in other source files.
                declaration.IsPartial = true;
                nameSpace.Types.Add(declaration);
                declaration.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;

                CodeConstructor constructor = new CodeConstructor();
                constructor.Attributes = MemberAttributes.Private;
                declaration.Members.Add(constructor);

                CodeMemberField field = new CodeMemberField(configurationFullTypeName, "_manager");
                field.Attributes = MemberAttributes.Static;
                declaration.Members.Add(field);

                CodeTypeConstructor typeConstructor = new CodeTypeConstructor();
                declaration.Members.Add(typeConstructor);

                typeConstructor.Statements.Add(new CodeAssignStatement(
                    new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(declaration.Name), field.Name),
                    new CodeObjectCreateExpression(configurationFullTypeName)));

                CodeMemberProperty property = new CodeMemberProperty();
                property.Name = ManagerProperty;
                property.HasGet = true;
                property.Attributes = MemberAttributes.Public | MemberAttributes.Final | MemberAttributes.Static;
                // Callers see only ICacheManager through this property, so the configured type
                // must implement it for the generated return to compile.
                property.Type = new CodeTypeReference(typeof(ICacheManager));
                property.HasSet = false;

                property.GetStatements.Add(new CodeMethodReturnStatement(
                    new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(declaration.Name), field.Name)));

                declaration.Members.Add(property);
            }
        }

        #region IProducer Members

        /// <summary>
        /// Empty until Initialize has run BuildDescriptors.
        /// </summary>
        public IEnumerable<Descriptor> Descriptors
        {
            get { return this._descriptors; }
        }

        #endregion
        #region IProjectNode Members

        /// <summary>
        /// Prefers the sub producer's producer project, then the base producer's project, and
        /// returns null before Initialize when neither is available.
        /// </summary>
        public Project Project
        {
            get
            {
                if (this._subProducer != null && this._subProducer.Producer != null && this._subProducer.Producer.Project != null)
                    return this._subProducer.Producer.Project;

                if (this._baseProducer != null && this._baseProducer.Project != null)
                    return this._baseProducer.Project;

                return null;
            }
        }

        #endregion
        #region IXmlElementOwner Members

        /// <summary>
        /// Reading before Initialize throws; the setter ignores any value, so the element always
        /// comes from the sub producer.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                if (this._subProducer == null)
                    throw new GalreToCacheProducerException(SR.GetString("uninitializedSubProducer", this.GetType().FullName));

                return this._subProducer.Element;
            }
            set
            {
                // always empty
            }
        }

        /// <summary>
        /// Yields the single element, or null when the sub producer has none.
        /// </summary>
        XmlElement[] IXmlElementOwner.Elements
        {
            get
            {
                if (this.Element == null)
                    return null;
                return new XmlElement[] { this.Element };
            }
        }

        #endregion
        #region IDescribable Members

        /// <summary>
        /// Supplies no renderer descriptors.
        /// </summary>
        IEnumerable<RendererDescriptor> IDescribable.RendererDescriptors
        {
            get
            {
                yield break;
            }
        }

        #endregion
        #region IHelpProvider Members

        /// <summary>
        /// Returns one fixed help page for every node.
        /// </summary>
        string Model.IHelpProvider.GetHelpUrl(object node)
        {
            return "StandardProducers_ObjectModelCache.html";
        }

        #endregion
        #region INodeInfo Members

        Guid Model.Common.INodeInfo.Id
        {
            // Delegates to the base producer, giving Guid.Empty before Initialize.
            get { return this._baseProducer == null ? Guid.Empty : ((Model.Common.INodeInfo)this._baseProducer).Id; }
        }

        string Model.Common.INodeInfo.FilePath
        {
            get { return this._baseProducer == null ? null : ((Model.Common.INodeInfo)this._baseProducer).FilePath; }
        }

        #endregion
        #region IXmlLineInfo Members

        /// <summary>
        /// Line info comes from Node.GetNodeInfo for this producer; LineNumber and LinePosition
        /// below give 0 when it has none.
        /// </summary>
        public bool HasLineInfo()
        {
            Model.Common.INodeInfo info = Node.GetNodeInfo(this);
            return info != null && info.HasLineInfo();
        }

        public int LineNumber
        {
            get
            {
                Model.Common.INodeInfo info = Node.GetNodeInfo(this);
                return info == null || !info.HasLineInfo() ? 0 : info.LineNumber;
            }
        }

        public int LinePosition
        {
            get
            {
                Model.Common.INodeInfo info = Node.GetNodeInfo(this);
                return info == null || !info.HasLineInfo() ? 0 : info.LinePosition;
            }
        }

        #endregion

        /// <summary>
        /// Set by Initialize and read by Produce, GetCachingNamespace and ProduceRuntime.
        /// </summary>
        private CodeDomBaseProducer _baseProducer;
        /// <summary>
        /// Replaced on every Produce call; ProduceRuntime adds its namespace to the most recent
        /// unit.
        /// </summary>
        private CodeCompileUnit _unit;
        private SubProducer _subProducer;
        private readonly Dictionary<string, string> _cacheManagers;
        private readonly DistinctDictionary<string> _cacheAssemblies;
        private readonly List<Descriptor> _descriptors;

        /// <summary>
        /// Starts at 0 and only grows, so each manager class name stays unique for the producer's
        /// lifetime.
        /// </summary>
        private int _cacheManagerIndex;
    }
}
