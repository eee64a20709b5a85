using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web.UI.WebControls;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Web.UI;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;
using System.Web.UI;
using GalreTo.Model.Code;
using GalreTo.Model;
using GalreTo.Model.UI;
using System.Collections;
using GalreTo.Model.Common;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Abstract Web control producer class.
    /// </summary>
    public abstract class WebControlProducer
    {
        /// <summary>
        /// Gives access to the owning web controls producer through WebControlsProducer, from which
        /// this class reads the application, namespaces, target directory, encoding, production
        /// flags, language and model producer, and to GetMapping, which supplies member names used
        /// in the generated code such as SourceIds, ExpressionDataBind or SetEntity.
        /// </summary>
        private WebControlProducerConfiguration _configuration;

        /// <summary>
        /// Declaration of the control being generated; built on first read of CodeType and cleared
        /// by Produce(baseType), so each produced control starts from a fresh declaration.
        /// </summary>
        private CodeTypeDeclaration _codeType;
        /// <summary>
        /// Model entity or set the current control is generated for. Produce(baseType) sets it
        /// before anything else, because TypeName, FullPath, ControlDefinition and the code-type
        /// lookups all derive from it.
        /// </summary>
        private BaseType _baseType;
        /// <summary>
        /// Cached code type of the entity itself, or of a set's item entity; filled by
        /// EntityCodeType and cleared by Produce(baseType).
        /// </summary>
        private CodeTypeDeclaration _entityCodeType;
        /// <summary>
        /// Cached code type of the root entity; filled by RootEntityCodeType and cleared by
        /// Produce(baseType).
        /// </summary>
        private CodeTypeDeclaration _rootEntityCodeType;
        /// <summary>
        /// Cached code type of the set, or of an entity's set; filled by SetCodeType and cleared by
        /// Produce(baseType).
        /// </summary>
        private CodeTypeDeclaration _setCodeType;
        /// <summary>
        /// Lazily created control definition for the current base type; reset to null by
        /// Produce(baseType) so it is rebuilt for each control.
        /// </summary>
        private ControlDefinition _definition;
        /// <summary>
        /// Constructor of the generated type, created inside Produce(writer, safeRegionText) before
        /// ProduceType runs.
        /// </summary>
        private CodeConstructor _constructor;

        /// <summary>
        /// Web control producer constructor
        /// </summary>
        /// <param name="configuration">Web Control producer configuration</param>
        protected WebControlProducer(WebControlProducerConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Gets Initialize CodeConstructor
        /// </summary>
        public CodeConstructor Constructor
        {
            get
            {
                // Null until the writer overload of Produce creates the constructor. It is
                // assigned just before ProduceType, so subclasses can add initialisation
                // statements to it from there.
                return _constructor;
            }

        }

        /// <summary>
        /// Gets BaseType
        /// </summary>
        public BaseType BaseType
        {
            get
            {
                // Null until the first Produce(baseType) call; TypeName, FullPath and the
                // code-type getters all dereference it, so they must not be read before that call.
                return _baseType;
            }
        }

        /// <summary>
        /// Gets Web control producer configuration
        /// </summary>
        public WebControlProducerConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
        }

        /// <summary>
        /// Gets Type Name
        /// </summary>
        public virtual string TypeName
        {
            get
            {
                // Built from the base type's name followed by PostFix. Example: a base type named
                // Customer and a producer class named GridProducer give the type name
                // CustomerGrid.
                return _baseType.Name + PostFix;
            }
        }

        /// <summary>
        /// Gets Attribute Category Name
        /// </summary>
        public virtual string CategoryName
        {
            get
            {
                // Category under which the generated designer properties are shown; used by
                // AddSourceIdList, ImplementIValueControl and ImplementICommandControl.
                return SR.GetString("attributeCategoryCodeFluentBinding");
            }
        }

        /// <summary>
        /// Gets Post Fix string
        /// </summary>
        public virtual string PostFix
        {
            get
            {
                // Reads the runtime class of the subclass, not of WebControlProducer.
                // string.Replace removes every occurrence of "Producer", so GridProducer yields
                // Grid.
                return this.GetType().Name.Replace("Producer", "");
            }
        }

        /// <summary>
        /// Gets namespace
        /// </summary>
        public virtual string Namespace
        {
            get
            {
                // Virtual; both the namespace of the generated code and FullPath depend on it, so
                // an override changes where the file is written as well.
                return _configuration.WebControlsProducer.ControlsDefaultNamespace;
            }
        }

        /// <summary>
        /// Gets Assembly Name
        /// </summary>
        public string AssemblyName
        {
            get
            {
                return _configuration.WebControlsProducer.ControlsAssemblyName;
            }
        }

        /// <summary>
        /// Gets Control Definition
        /// </summary>
        public ControlDefinition ControlDefinition
        {
            get
            {
                // Created on first read from the application, base type, type name, namespace and
                // assembly name; reset in Produce(baseType), so a stale definition is not carried
                // over to the next control.
                if (_definition == null)
                {
                    _definition = ControlDefinition.CreateControlDefinition(_configuration.WebControlsProducer.Application, _baseType, TypeName, Namespace, AssemblyName);
                }

                return _definition;
            }
        }

        /// <summary>
        /// Gets Full Path file name for the current Web Control
        /// </summary>
        public virtual string FullPath
        {
            get
            {
                // Recomputed on each read from the target base namespace, type name, namespace and
                // full target directory, with the configured file extension appended; Produce
                // reads it several times, so its inputs must not change during one call.
                return BaseType.GetFilePath(_configuration.WebControlsProducer.TargetBaseNamespace, TypeName, Namespace, _configuration.WebControlsProducer.FullTargetDirectory, null) + _configuration.WebControlsProducer.FileExtension;
            }
        }

        /// <summary>
        /// Gets Set CodeTypeDeclaration
        /// </summary>
        public CodeTypeDeclaration SetCodeType
        {
            get
            {
                if (_setCodeType == null)
                {
                    // A set looks up its own code type; an entity looks up the code type of its
                    // set. Any other kind of base type leaves the result null.
                    if (_baseType is Set)
                    {
                        // Sets of lightweight entities return null. The null is not cached, so
                        // this check runs again on each read.
                        if (((Set)_baseType).ItemEntity.IsLightWeight)
                        {
                            // Not supported.
                            return null;
                        }

                        // The model producer's AllTypes is keyed by the model object. The model
                        // producer must already have produced the type for the lookup to return a
                        // declaration.
                        _setCodeType = (CodeTypeDeclaration)_configuration.WebControlsProducer.ModelProducer.AllTypes[_baseType];
                    }
                    else if (_baseType is Entity)
                    {
                        // A lightweight entity has no set code type here; null is returned without
                        // caching.
                        if (((Entity)_baseType).IsLightWeight)
                        {
                            // Not supported.
                            return null;
                        }

                        _setCodeType = (CodeTypeDeclaration)_configuration.WebControlsProducer.ModelProducer.AllTypes[((Entity)_baseType).Set];
                    }
                }

                return _setCodeType;
            }
        }

        /// <summary>
        /// Gets RootEntity CodeTypeDeclaration
        /// </summary>
        public CodeTypeDeclaration RootEntityCodeType
        {
            get
            {
                if (_rootEntityCodeType == null)
                {
                    // A set maps to the root entity of its item entity, and an entity to its own
                    // root entity. AddSave uses this as the second place to look for a row version
                    // property.
                    if (BaseType is Set)
                    {
                        if (((Set)_baseType).ItemEntity.IsLightWeight)
                        {
                            // Not supported.
                            return null;
                        }

                        _rootEntityCodeType = (CodeTypeDeclaration)_configuration.WebControlsProducer.ModelProducer.AllTypes[((Set)_baseType).ItemEntity.RootEntity];
                    }
                    else if (BaseType is Entity)
                    {
                        // An existing entity returns null here, and again in EntityCodeType,
                        // without caching the null.
                        if (((BaseType)BaseType).IsExisting)
                        {
                            // Not supported.
                            return null;
                        }
                        _rootEntityCodeType = (CodeTypeDeclaration)_configuration.WebControlsProducer.ModelProducer.AllTypes[((Entity)BaseType).RootEntity];
                    }
                }

                return _rootEntityCodeType;
            }
        }

        /// <summary>
        /// Gets Entity CodeTypeDeclaration
        /// </summary>
        public CodeTypeDeclaration EntityCodeType
        {
            get
            {
                if (_entityCodeType == null)
                {
                    // This is the code type that AddLoadEntity, AddLoadSet and AddSave search for
                    // LoadByKey, node methods and the row version property. For a set it is the
                    // item entity's type, and for an entity its own.
                    if (_baseType is Set)
                    {
                        if (((Set)_baseType).ItemEntity.IsLightWeight)
                        {
                            // A set of lightweight items has no entity code type; callers such as
                            // AddLoadEntity treat null as an error.
                            return null;
                        }

                        _entityCodeType = (CodeTypeDeclaration)_configuration.WebControlsProducer.ModelProducer.AllTypes[((Set)_baseType).ItemEntity];
                    }
                    else if (BaseType is Entity)
                    {
                        if (((BaseType)BaseType).IsExisting)
                        {
                            return null;
                        }

                        // An entity's own code type is looked up by the base type itself.
                        _entityCodeType = (CodeTypeDeclaration)_configuration.WebControlsProducer.ModelProducer.AllTypes[BaseType];
                    }
                }

                return _entityCodeType;
            }
        }

        /// <summary>
        /// Create CodeTypeDeclaration
        /// </summary>
        /// <returns>Return CodeTypeDeclaration</returns>
        protected virtual CodeTypeDeclaration CreateCodeType()
        {
            // Virtual so subclasses can shape the declaration further. It runs once per Produce
            // call, on the first read of CodeType.
            CodeTypeDeclaration decl = new CodeTypeDeclaration(TypeName);
            
            // Adds the generated-code attribute according to the model producer's production
            // flags.
            Helpers.AddGeneratedCodeAttribute(decl, _configuration.WebControlsProducer.ModelProducer.ProductionFlags);

            // With IsTypePartial the generated class is declared partial, so another partial
            // declaration of the same class can add members to it.
            if (Configuration.IsTypePartial)
            {
                decl.IsPartial = true;
            }
            
            return decl;
        }

        /// <summary>
        /// Gets CodeTypeDeclaration
        /// </summary>
        public CodeTypeDeclaration CodeType
        {
            get
            {
                // Lazily created, so helpers called from ProduceType all add members to the same
                // declaration until Produce(baseType) clears it.
                if (_codeType == null)
                {
                    _codeType = CreateCodeType();
                }

                return _codeType;
            }
        }

        /// <summary>
        /// Produce Web Control
        /// </summary>
        /// <param name="baseType">Entity Or Set BaseType</param>
        public virtual void Produce(BaseType baseType)
        {
            if (baseType == null)
            {
                // Every derived value depends on the base type, so a null one is rejected before
                // any state changes.
                throw new ArgumentNullException("baseType");
            }

            // Stored first because FullPath, TypeName, ControlDefinition and the code-type getters
            // below all read it.
            _baseType = baseType;
            // Clearing the caches makes one instance reusable across base types. Without this, a
            // second call would reuse the previous control's declaration, definition and model
            // code types.
            _setCodeType = null;
            _codeType = null;
            _entityCodeType = null;
            _definition = null;
            _rootEntityCodeType = null;

            // Output goes to a temporary file beside the target first and replaces the target only
            // once writing has succeeded. The finally clause deletes the temporary file in every
            // outcome, and File.Delete does not throw when the file is already gone.
            string tempPath = FullPath + ".tmp";

            try // finally delete tmpPath
            {
                {
                    // register the original file and/or preserved scope

                    string safeRegionText = null;

                    // When earlier output exists, its preserved region is carried into the new
                    // output. On first generation safeRegionText stays null and nothing is
                    // preserved.
                    if (File.Exists(FullPath))
                    {
                        string input; // better memory management that way

                        // Read with the same output encoding used for writing, so the preserved
                        // text is written back with the same encoding.
                        using (StreamReader reader = new StreamReader(FullPath, _configuration.WebControlsProducer.OutputEncoding))
                        {
                            input = reader.ReadToEnd();
                        }

                        int start, end;
                        bool foundPreservedNewLines;

                        // Only the first occurrence of each marker is used, and the region is
                        // taken only when both markers exist and the end marker lies after the
                        // start marker.
                        start = input.IndexOf("#region generator safe");
                        end = input.IndexOf("#endregion generator safe");

                        if (start >= 0 && end > start)
                        {
                            foundPreservedNewLines = false;

                            // Walks backwards from the start marker: first past the marker line's
                            // indentation to the nearest line break, then over that whole run of
                            // line breaks, and steps forward one on the first other character.
                            // Example: for text "{\n\n    #region generator safe", start moves
                            // past four spaces and two line breaks, reaches '{', and settles on
                            // the first '\n' after it, so the blank line and indentation are kept.
                            while (start >= 0)
                            {
                                start--;

                                if (!foundPreservedNewLines)
                                {
                                    if (input[start] == '\n' ||
                                        input[start] == '\r')
                                    {
                                        foundPreservedNewLines = true;
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (input[start] != '\n' &&
                                        input[start] != '\r')
                                    {
                                        start++;
                                        break;
                                    }
                                }
                            }

                            // The length runs from the captured line breaks through the last
                            // character of the end marker, so the whole marked block plus the
                            // blank lines before it is copied.
                            safeRegionText = input.Substring(
                                start, end - start + "#endregion generator safe".Length);
                        }
                    }

                    // Creates the directory of the temporary file, so the writer below can open it
                    // even when the target folder tree does not exist yet.
                    BaseProducer.CreateFileDirectory(tempPath, _configuration.WebControlsProducer);

                    // The write is wrapped in a callback so IOUtilities.WrapSharingViolations can
                    // run it under its sharing-violation handling. The writer is opened with
                    // append set to false, replacing any leftover temporary file.
                    IOUtilities.WrapSharingViolationsCallback callback = () =>
                    {
                        using (StreamWriter writer = new StreamWriter(tempPath, false, _configuration.WebControlsProducer.OutputEncoding))
                        {
                            IndentedTextWriter output;

                            // With the RemoveDiffs production flag the output goes through
                            // NoDiffIndentedTextWriter; otherwise a plain IndentedTextWriter is
                            // used.
                            if ((_configuration.WebControlsProducer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
                            {
                                output = new NoDiffIndentedTextWriter(writer);
                            }
                            else
                            {
                                output = new IndentedTextWriter(writer);
                            }

                            // Calls the virtual overload that builds the CodeDom tree and emits
                            // it, passing on the preserved region captured above.
                            Produce(output, safeRegionText);
                        }
                    };

                    try
                    {
                        IOUtilities.WrapSharingViolations(callback);
                    }
                    catch (Exception ex)
                    {
                        // A sharing failure on the temporary file is turned into a
                        // GalreToRuntimeException that names the path. Any other exception is
                        // rethrown with "throw;" so its original stack trace is kept.
                        GalreToRuntimeException ex2 = IOUtilities.GetSharingViolationException(tempPath, ex);

                        if (ex2 == null)
                        {
                            throw;
                        }

                        throw ex2;
                    }
                }

                // Raising the file-write event, overwriting the target and registering it as a
                // generated file all happen only when the temporary file exists.
                if (File.Exists(tempPath))
                {
                    _configuration.WebControlsProducer.RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(FullPath));
                    BaseProducer.FileOverwrite(tempPath, FullPath, _configuration.WebControlsProducer);
                    _configuration.WebControlsProducer.AddToGeneratedFiles(FullPath);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the exceptions rethrown above, is first reported as a
                // production exception event that names the concrete producer class, then rethrown
                // unchanged.
                _configuration.WebControlsProducer.RaiseProduction(this, ProductionEventArgs.CreateExceptionEvent(ex, "CodeProducerType", this.GetType().Name));
                throw;
            }
            finally
            {
                // Runs on success and on failure. After a successful overwrite the temporary file
                // may already be gone.
                File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Produce Type
        /// </summary>
        protected virtual void ProduceType()
        {
        }

        /// <summary>
        /// Procude Web Control
        /// </summary>
        /// <param name="writer">IndentedTextWriter</param>
        /// <param name="safeRegionText">String Safe Region Text</param>
        protected virtual void Produce(IndentedTextWriter writer, string safeRegionText)
        {
            // Builds the compile unit for one control and emits it to writer. The preserved
            // snippet and the constructor are added before ProduceType, so they come first among
            // the generated members.
            CodeCompileUnit unit = new CodeCompileUnit();

            // The namespace is obtained from the owning producer's AddNamespace rather than
            // created here, and the GalreTo.Runtime.Web.UI import is added to it.
            CodeNamespace ns = _configuration.WebControlsProducer.AddNamespace(Namespace);
            ns.Imports.Add(new CodeNamespaceImport("GalreTo.Runtime.Web.UI"));

            // Adds the producer's signature to the declaration before any members are added.
            _configuration.WebControlsProducer.AddSignature(CodeType);

            if (safeRegionText != null)
            {
                // The preserved region is inserted verbatim as a snippet member, with a trailing
                // newline so the next generated member starts on its own line.
                CodeType.Members.Add(new CodeSnippetTypeMember(safeRegionText + Environment.NewLine));
            }

            // public PersonForm()
            _constructor = new CodeConstructor();
            // Public and Final give a plain non-virtual public constructor; subclasses reach it
            // through the Constructor property.
            _constructor.Attributes = (MemberAttributes.Public | MemberAttributes.Final);
            CodeType.Members.Add(_constructor);

            // Hook for subclasses: everything specific to a control is added to CodeType here,
            // using the protected helpers below.
            ProduceType();

            ns.Types.Add(CodeType);
            // Records the chosen namespace in the declaration's user data, so code that holds only
            // the declaration can find its namespace through UserData.
            UserData.SetNamespace(CodeType, ns);

            // Registers the file, the type under its namespace-qualified name, and this producer
            // with the owning producer before the code is written out.
            _configuration.WebControlsProducer.AddFileName(FullPath);

            _configuration.WebControlsProducer.AddType(Namespace + "." + CodeType.Name, CodeType);
            _configuration.WebControlsProducer.WebControlProducers.Add(this);

            unit.Namespaces.Add(ns);
            // Emits the whole unit with the owning producer's CodeDom provider and generator
            // options into the writer set up by Produce(baseType).
            _configuration.WebControlsProducer.CodeDomProvider.GenerateCodeFromCompileUnit(unit, writer, _configuration.WebControlsProducer.CodeGeneratorOptions);
        }

        /// <summary>
        /// Add ViewState Property Definition
        /// </summary>
        /// <param name="name">String ViewState name</param>
        /// <param name="type">Type ViewState Type</param>
        /// <param name="defaultValueExpression">CodeExpression default value</param>
        /// <returns>Return PropertyDefinition</returns>
        protected PropertyDefinition AddViewStatePropertyDefinition(string name, Type type, CodeExpression defaultValueExpression)
        {
            // Generates a property stored in ViewState instead of a field. The getter returns the
            // stored value cast to type, or defaultValueExpression when nothing is stored; the
            // setter stores the value under the same key. PrivateField stays unset.
            PropertyDefinition def = new PropertyDefinition();
            def.PropertyGet = new CodeMemberProperty();
            def.PropertyGet.Name = name;
            def.PropertyGet.Attributes = MemberAttributes.Public;
            def.PropertyGet.Type = new CodeTypeReference(type);
            // Get and set are one CodeMemberProperty, so PropertyGet and PropertySet refer to the
            // same member, and it is added to the type once.
            def.PropertySet = def.PropertyGet;
            def.SetStatements = def.PropertyGet.SetStatements;
            CodeType.Members.Add(def.PropertySet);

            // One indexer expression, this.ViewState[name], is shared by the getter and the
            // setter, so both use the same key.
            CodeIndexerExpression indexer = new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "ViewState"), new CodeExpression[] { CodeDomUtilities.CreateCodePrimitiveExpression(name) });

            CodeVariableDeclarationStatement objVariableDeclaration = new CodeVariableDeclarationStatement(typeof(object), "obj", indexer);
            def.PropertyGet.GetStatements.Add(objVariableDeclaration);

            CodeConditionStatement objReturnCondition = new CodeConditionStatement();
            def.PropertyGet.GetStatements.Add(objReturnCondition);
            // Example: name PageSize, type int and default 10 generate object obj =
            // this.ViewState["PageSize"]; if (obj != null) return (int)obj; return 10; and the
            // setter this.ViewState["PageSize"] = value.
            objReturnCondition.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("obj"), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            objReturnCondition.TrueStatements.Add(new CodeMethodReturnStatement(new CodeCastExpression(type, new CodeVariableReferenceExpression("obj"))));

            def.PropertyGet.GetStatements.Add(new CodeMethodReturnStatement(defaultValueExpression));

            def.SetStatements.Add(new CodeAssignStatement(indexer, new CodePropertySetValueReferenceExpression()));

            return def;
        }
        
        /// <summary>
        /// Add Property Definition
        /// </summary>
        /// <param name="name">String Property name</param>
        /// <param name="type">Property Type</param>
        /// <param name="inherited">Boolean, true if inherited property</param>
        /// <returns>Return PropertyDefinition</returns>
        protected PropertyDefinition AddPropertyDefinition(string name, Type type, bool inherited)
        {
            // Same as the four-argument overload with hasSet true.
            return AddPropertyDefinition(name, type, inherited, true);
        }

        /// <summary>
        /// Add Property Definition
        /// </summary>
        /// <param name="name">String Property name</param>
        /// <param name="type">Property Type</param>
        /// <param name="inherited">Boolean, true if inherited property</param>
        /// <param name="hasSet">Boolean, true if the property has SET</param>
        /// <returns>Return PropertyDefinition</returns>
        protected PropertyDefinition AddPropertyDefinition(string name, Type type, bool inherited, bool hasSet)
        {
            // Forwards the type's full name to the string-based overload.
            return AddPropertyDefinition(name, type.FullName, inherited, hasSet);
        }

        /// <summary>
        /// Add Property Definition
        /// </summary>
        /// <param name="name">String Property name</param>
        /// <param name="typeName">String Type name</param>
        /// <param name="inherited">Boolean, true if inherited property</param>
        /// <returns>Return PropertyDefinition</returns>
        protected PropertyDefinition AddPropertyDefinition(string name, string typeName, bool inherited)
        {
            // Same as the four-argument overload with hasSet true.
            return AddPropertyDefinition(name, typeName, inherited, true);
        }

        /// <summary>
        /// Add Property Definition
        /// </summary>
        /// <param name="name">String Property name</param>
        /// <param name="typeName">String Type name</param>
        /// <param name="inherited">Boolean, true if inherited property</param>
        /// <param name="hasSet">Boolean, true if the property has SET</param>
        /// <returns>Return PropertyDefinition</returns>
        protected PropertyDefinition AddPropertyDefinition(string name, string typeName, bool inherited, bool hasSet)
        {
            // Generates a public property plus a private backing field named by
            // ConvertUtilities.PrivateMemberCamel. The returned definition exposes both, so
            // callers can attach attributes or append setter statements.
            PropertyDefinition def = new PropertyDefinition();
            def.PropertyGet = new CodeMemberProperty();
            def.PropertyGet.Name = name;
            def.PropertyGet.Attributes = MemberAttributes.Public;
            def.PropertyGet.Type = new CodeTypeReference(typeName);

            // A read-only property gets HasSet false and PropertySet null, and SetStatements is
            // left unset, so callers must not add setter code to it.
            if (!hasSet)
            {
                def.PropertyGet.HasSet = false;
                def.PropertySet = null;
            }
            else
            {
                def.PropertySet = def.PropertyGet;
                def.SetStatements = def.PropertyGet.SetStatements;
            }

            // The property is added before its field, so the field follows it in the generated
            // member order.
            CodeType.Members.Add(def.PropertyGet);

            def.PrivateField = new CodeMemberField(typeName, ConvertUtilities.PrivateMemberCamel(def.PropertyGet.Name));
            CodeType.Members.Add(def.PrivateField);

            // An inherited property falls back lazily. The first getter call that finds the field
            // null assigns it from WebUtilities.GetInheritedAttribute, passing this, the property
            // name and a null cast to the property type. Later reads return the field directly.
            if (inherited)
            {
                CodeConditionStatement ifFieldNull = new CodeConditionStatement();
                ifFieldNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), def.PrivateField.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                ifFieldNull.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), def.PrivateField.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(WebUtilities)), "GetInheritedAttribute", new CodeThisReferenceExpression(), CodeDomUtilities.CreateCodePrimitiveExpression(name), new CodeCastExpression(typeName, CodeDomUtilities.CreateCodePrimitiveExpression(null)))));
                def.PropertyGet.GetStatements.Add(ifFieldNull);
            }

            def.PropertyGet.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), def.PrivateField.Name)));
            // The setter writes the backing field directly. Callers such as AddSourceIdList append
            // further statements after this assignment, so those statements see the new value.
            if (hasSet)
            {
                def.PropertyGet.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), def.PrivateField.Name), new CodePropertySetValueReferenceExpression()));
            }

            return def;
        }

        /// <summary>
        /// Add SourceId list
        /// </summary>
        /// <param name="inherited">Boolean, true if inherited property</param>
        protected virtual void AddSourceIdList(bool inherited)
        {
            // SourceIds is a read-only IList, hidden from the property grid and from designer
            // serialization, and derived from the comma-separated SourceIdList string.
            PropertyDefinition d1 = AddPropertyDefinition(Configuration.GetMapping("SourceIds"), typeof(IList), false, false);
            CodeDomUtilities.AddBrowsableAttribute(d1.PropertyGet, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(d1.PropertyGet, DesignerSerializationVisibility.Hidden);

            // SourceIdList is the editable string form. With inherited set, an unset value is
            // taken from GetInheritedAttribute; its designer default is the empty string.
            PropertyDefinition d = AddPropertyDefinition(Configuration.GetMapping("SourceIdList"), typeof(string), inherited);
            CodeDomUtilities.AddDefaultValueAttribute(d.PropertyGet, "");
            CodeDomUtilities.AddDescriptionAttribute(d.PropertyGet, SR.GetString("attributeDescriptionSourceIdList"));
            CodeDomUtilities.AddCategoryAttribute(d.PropertyGet, CategoryName);

            // One assignment is built here: the list field =
            // ConvertUtilities.SplitToList(this.SourceIdList, ','). It is used twice: after the
            // setter's own field write, so the list follows each new value, and in the list
            // getter.
            CodeAssignStatement assign = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), d1.PrivateField.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "SplitToList", new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), d.PropertyGet.Name), CodeDomUtilities.CreateCodePrimitiveExpression(',')));
            d.SetStatements.Add(assign);

            CodeConditionStatement ifFieldNull = new CodeConditionStatement();
            ifFieldNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), d1.PrivateField.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

            ifFieldNull.TrueStatements.Add(assign);
            // Inserted at index 0 so the lazy fill runs before the getter's return. If
            // SourceIdList was never set, the first read of SourceIds builds the list through the
            // SourceIdList getter, which may pull an inherited value.
            d1.PropertyGet.GetStatements.Insert(0, ifFieldNull);
        }

        /// <summary>
        /// Add Override OnDataBinding
        /// </summary>
        /// <returns>Return OnDataBinding CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddOverrideOnDataBinding()
        {
            // Generates a protected override of OnDataBinding(EventArgs e). It first calls
            // ExpressionDataBind(false), so an expression-driven DataSource is fetched only when
            // none is set yet. It then runs base.OnDataBinding(e) inside a try whose catch of
            // ArgumentOutOfRangeException has no statements, so that exception does not leave the
            // method.
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = "OnDataBinding";
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(EventArgs), "e"));
            meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Family;
            CodeType.Members.Add(meth);

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("ExpressionDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(false)));

            CodeTryCatchFinallyStatement trycatch = new CodeTryCatchFinallyStatement();
            CodeCatchClause _catch = new CodeCatchClause();
            _catch.CatchExceptionType = new CodeTypeReference(typeof(ArgumentOutOfRangeException));
            trycatch.CatchClauses.Add(_catch);
            trycatch.TryStatements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name, new CodeArgumentReferenceExpression("e")));
            meth.Statements.Add(trycatch);

            // Languages that need a named catch variable get one, made unique against the method's
            // parameters and based on the name OnDataBindingEx.
            if (!Configuration.WebControlsProducer.DoesLanguageSupportParameterLessCatch)
            {
                _catch.LocalName = CodeDomUtilities.GetUniqueVariableName(meth, meth.Parameters, meth.Name + "Ex");
            }

            return meth;
        }

        /// <summary>
        /// Add Override OnLoad
        /// </summary>
        /// <param name="sourceSubscribedField">CodeMemberField</param>
        /// <returns>Return OnLoad CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddOverrideOnLoad(CodeMemberField sourceSubscribedField)
        {
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = "OnLoad";
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(EventArgs), "e"));
            meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Family;
            // The generated OnLoad calls base.OnLoad(e) first, before any subscription.
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name, new CodeArgumentReferenceExpression("e")));
            CodeType.Members.Add(meth);

            // With a field supplied, the generated OnLoad stores the result of
            // FormControl.SubscribeToCommandEvent(this, this.SourceIds, handler) in it.
            // AddExpressionDataBind later compares that field with 0.
            if (sourceSubscribedField != null)
            {
                string serverHandler = Configuration.GetMapping("OnSourceCommand");

                // CodeArgumentReferenceExpression prints the name exactly as given, so for Visual
                // Basic the text "AddressOf " is prefixed to form the delegate argument; C# takes
                // the bare method name.
                if (Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    serverHandler = "AddressOf " + serverHandler;
                }

                meth.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), sourceSubscribedField.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "SubscribeToCommandEvent", new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SourceIds")), new CodeObjectCreateExpression(typeof(CommandEventHandler), new CodeArgumentReferenceExpression(serverHandler)))));
            }

            return meth;
        }

        /// <summary>
        /// Add Copy Key Values
        /// </summary>
        /// <param name="override">Boolean</param>
        /// <returns>Return AddCopyKeyValues CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddCopyKeyValues(bool @override)
        {
            // Generates CopyKeyValues(IDictionary values). It calls FormControl.CopyKeyValues once
            // for the entity's own key under the name EntityKey, and once for each related entity
            // key found on properties or method parameters, under the name <member>.EntityKey.
            CodeMemberMethod meth = new CodeMemberMethod();

            meth.Name = "CopyKeyValues";
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "values"));

            // As an override the method is protected; otherwise it is public.
            if (@override)
            {
                meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Family;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }
            
            CodeType.Members.Add(meth);

            CodeExpression[] keyPropertyNames, keyPropertyMappings, keyPropertyTypes, keyValues;

            // CreateKeyProperties fills four parallel arrays for the key of BaseType, which must
            // be an Entity here. Only the mappings, types and values are passed on, as new
            // string[], Type[] and object[] arrays in the generated call.
            Helpers.CreateKeyProperties(Configuration.WebControlsProducer.ModelProducer, out keyPropertyNames, out keyPropertyMappings, out keyPropertyTypes, out keyValues, (Entity)BaseType, new CodeThisReferenceExpression(), null);
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "CopyKeyValues", new CodeArgumentReferenceExpression("values"), CodeDomUtilities.CreateCodePrimitiveExpression("EntityKey"), new CodeArrayCreateExpression(typeof(string), keyPropertyMappings), new CodeArrayCreateExpression(typeof(Type), keyPropertyTypes), new CodeArrayCreateExpression(typeof(object), keyValues)));

            // Tracks generated key names ignoring case under the current culture, so each related
            // key is copied once. Example: a property Customer and a method parameter customer
            // both map to Customer.EntityKey; only the property, seen first, produces a call.
            Hashtable added = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            // Properties are scanned first, then the parameters of each method in AllMethods. The
            // member name is passed as the prefix to CreateKeyProperties.
            foreach (Property prop in ((Entity)BaseType).AllProperties)
            {
                if (prop.ProjectEntity != null && !added.ContainsKey(prop.Name + ".EntityKey"))
                {
                    Helpers.CreateKeyProperties(Configuration.WebControlsProducer.ModelProducer, out keyPropertyNames, out keyPropertyMappings, out keyPropertyTypes, out keyValues, prop.ProjectEntity, new CodeThisReferenceExpression(), prop.Name);
                    meth.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "CopyKeyValues", new CodeArgumentReferenceExpression("values"), CodeDomUtilities.CreateCodePrimitiveExpression(prop.Name + ".EntityKey"), new CodeArrayCreateExpression(typeof(string), keyPropertyMappings), new CodeArrayCreateExpression(typeof(Type), keyPropertyTypes), new CodeArrayCreateExpression(typeof(object), keyValues)));
                    added.Add(prop.Name + ".EntityKey", null);
                }
            }

            foreach (Method method in ((Entity)BaseType).AllMethods)
            {
                foreach (MethodParameter parameter in method.Parameters)
                {
                    if (parameter.ProjectEntity != null && !added.ContainsKey(parameter.Name + ".EntityKey"))
                    {
                        Helpers.CreateKeyProperties(Configuration.WebControlsProducer.ModelProducer, out keyPropertyNames, out keyPropertyMappings, out keyPropertyTypes, out keyValues, parameter.ProjectEntity, new CodeThisReferenceExpression(), parameter.Name);
                        meth.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "CopyKeyValues", new CodeArgumentReferenceExpression("values"), CodeDomUtilities.CreateCodePrimitiveExpression(parameter.Name + ".EntityKey"), new CodeArrayCreateExpression(typeof(string), keyPropertyMappings), new CodeArrayCreateExpression(typeof(Type), keyPropertyTypes), new CodeArrayCreateExpression(typeof(object), keyValues)));
                        added.Add(parameter.Name + ".EntityKey", null);
                    }
                }
            }

            return meth;
        }

        /// <summary>
        /// Add Override CreateChildControls
        /// </summary>
        /// <returns>Return CreateChildControls CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddOverrideCreateChildControls()
        {
            // The generated CreateChildControls calls ExpressionDataBind(false) before
            // base.CreateChildControls(), so child controls are created after any
            // expression-driven DataSource has been assigned.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "CreateChildControls";
            method.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Family;
            CodeType.Members.Add(method);

            // apply expression

            method.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("ExpressionDataBind"), CodeDomUtilities.CreateCodePrimitiveExpression(false)));
            method.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), method.Name));

            return method;
        }

        /// <summary>
        /// Create IfDesignMode CodeConditionStatement
        /// </summary>
        /// <returns>Return IfDesignMode CodeConditionStatement</returns>
        protected CodeConditionStatement CreateIfDesignMode()
        {
            // Builds if (this.Site != null && this.Site.DesignMode == true), with the Site null
            // test as the left operand of the BooleanAnd. The caller fills TrueStatements.
            return new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Site"), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null)), CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Site"), "DesignMode"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true))));
        }

        /// <summary>
        /// Create IfNotDesignMode CodeConditionStatement
        /// </summary>
        /// <returns>Return IfNotDesignMode CodeConditionStatement</returns>
        protected CodeConditionStatement CreateIfNotDesignMode()
        {
            // The logical negation of CreateIfDesignMode: true when there is no site, or when the
            // site is not in design mode.
            return new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Site"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null)), CodeBinaryOperatorType.BooleanOr, new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Site"), "DesignMode"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false))));
        }

        /// <summary>
        /// Add Override OnInit
        /// </summary>
        /// <param name="loadSet">Boolean</param>
        /// <param name="pageIndex">CodeExpression pageIndex</param>
        /// <param name="pageSize">CodeExpression pageSize</param>
        /// <param name="pageOptions">CodeExpression pageOptions</param>
        /// <returns>Return OnInit CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddOverrideOnInit(bool loadSet, CodeExpression pageIndex, CodeExpression pageSize, CodeExpression pageOptions)
        {
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = "OnInit";
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(EventArgs), "e"));
            meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Family;
            // base.OnInit(e) is the first statement of the generated method.
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name, new CodeArgumentReferenceExpression("e")));
            CodeType.Members.Add(meth);

            // With loadSet, the generated OnInit loads and binds only when CommandName is not
            // null. It calls LoadSet through IGalreToSetSource with the control's own Values and
            // the paging expressions, then CommandDataBind(this, new CommandEventArgs(CommandName,
            // null)). Passing this as sender makes CommandDataBind take its non-null-sender
            // branch.
            if (loadSet)
            {
                CodeConditionStatement ifExpression = new CodeConditionStatement();
                ifExpression.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandName")), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                meth.Statements.Add(ifExpression);
                ifExpression.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeCastExpression(typeof(IGalreToSetSource), new CodeThisReferenceExpression()), "LoadSet", new CodePropertyReferenceExpression(new CodeCastExpression("IDictionaryValuesControl", new CodeThisReferenceExpression()), "Values"), pageIndex, pageSize, pageOptions));
                ifExpression.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), new CodeThisReferenceExpression(), new CodeObjectCreateExpression(typeof(CommandEventArgs), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandName")), CodeDomUtilities.CreateCodePrimitiveExpression(null))));
            }

            return meth;
        }

        /// <summary>
        /// Add OnSource Command
        /// </summary>
        /// <returns>Return OnSourceCommand CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddOnSourceCommand()
        {
            // Generates the protected handler whose name OnLoad subscribes. It rebinds through
            // CommandDataBind(sender, e), then raises this control's Command event if any handler
            // is attached, with this as sender and a CommandEventArgs whose name and argument are
            // both null.
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = _configuration.GetMapping("OnSourceCommand");
            meth.Attributes = MemberAttributes.Family;
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "sender"));
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CommandEventArgs), "e"));
            CodeType.Members.Add(meth);

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("CommandDataBind"), new CodeArgumentReferenceExpression("sender"), new CodeArgumentReferenceExpression("e")));

            CodeConditionStatement ifEventNotEmpty = new CodeConditionStatement();
            ifEventNotEmpty.Condition = new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), "Command"), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            meth.Statements.Add(ifEventNotEmpty);
            ifEventNotEmpty.TrueStatements.Add(new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), "Command"), new CodeThisReferenceExpression(), new CodeObjectCreateExpression(typeof(CommandEventArgs), CodeDomUtilities.CreateCodePrimitiveExpression(null), CodeDomUtilities.CreateCodePrimitiveExpression(null))));

            return meth;
        }

        /// <summary>
        /// Add CommandDataBind
        /// </summary>
        /// <param name="pageIndex">CodeExpression pageIndex</param>
        /// <param name="pageSize">CodeExpression pageSize</param>
        /// <param name="pageOptions">CodeExpression pageOptions</param>
        /// <returns>Return CommandDataBind CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddCommandDataBind(CodeExpression pageIndex, CodeExpression pageSize, CodeExpression pageOptions)
        {
            // Generates CommandDataBind(object sender, EventArgs e), which assigns DataSource and
            // then calls PrivateDataBind.
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = Configuration.GetMapping("CommandDataBind");
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "sender"));
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(EventArgs), "e"));
            meth.Attributes = MemberAttributes.Family;
            CodeType.Members.Add(meth);

            // With no sender, the set is fetched by FormControl.GetSet from this control's
            // SourceIds and Values; with a sender, GetSet receives the sender and event arguments
            // instead. Both calls pass the same pageIndex, pageSize and pageOptions expressions,
            // which the caller must make valid inside this method.
            CodeConditionStatement ifSenderNull = new CodeConditionStatement();
            ifSenderNull.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("sender"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            ifSenderNull.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSource"), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "GetSet", new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SourceIds")), new CodePropertyReferenceExpression(new CodeCastExpression("IDictionaryValuesControl", new CodeThisReferenceExpression()), "Values"), pageIndex, pageSize, pageOptions)));
            ifSenderNull.FalseStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSource"), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(FormControl)), "GetSet", new CodeArgumentReferenceExpression("sender"), new CodeArgumentReferenceExpression("e"), pageIndex, pageSize, pageOptions)));
            meth.Statements.Add(ifSenderNull);

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("PrivateDataBind")));

            return meth;
        }

        /// <summary>
        /// Add ExpressionDataBind
        /// </summary>
        /// <param name="sourceSubscribedField">CodeMemberField</param>
        /// <param name="parentEntityField">CodeMemberField</param>
        /// <param name="pageIndex">CodeExpression pageIndex</param>
        /// <param name="pageSize">CodeExpression pageSize</param>
        /// <param name="pageOptions">CodeExpression pageOptions</param>
        /// <returns>Return ExpressionDataBind CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddExpressionDataBind(CodeMemberField sourceSubscribedField, CodeMemberField parentEntityField, CodeExpression pageIndex, CodeExpression pageSize, CodeExpression pageOptions)
        {
            // Generates ExpressionDataBind(bool reload), which fills DataSource from the parent
            // grid item's entity and Expression, then binds.
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = Configuration.GetMapping("ExpressionDataBind");
            meth.Attributes = MemberAttributes.Family;
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "reload"));
            CodeType.Members.Add(meth);

            // Returns at once when no Expression is set.
            CodeConditionStatement ifExpressionNull = new CodeConditionStatement();
            ifExpressionNull.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("Expression")), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            ifExpressionNull.TrueStatements.Add(new CodeMethodReturnStatement());
            meth.Statements.Add(ifExpressionNull);

            // Without reload, an existing DataSource is kept. OnDataBinding and
            // CreateChildControls pass false, so repeated binding does not fetch the data again.
            CodeConditionStatement ifExpressionNull2 = new CodeConditionStatement();
            ifExpressionNull2.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("reload"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false)), CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSource"), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null)));
            ifExpressionNull2.TrueStatements.Add(new CodeMethodReturnStatement());
            meth.Statements.Add(ifExpressionNull2);

            // The parent entity is looked up from the enclosing grid item only while the control
            // has no source subscription (the subscribed field equals 0) and no parent cached;
            // once found, it stays in parentEntityField. Both fields are dereferenced by name
            // here, so callers must pass non-null fields.
            CodeConditionStatement ifParent0 = new CodeConditionStatement();
            ifParent0.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), sourceSubscribedField.Name), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(0)), CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), parentEntityField.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null)));
            ifParent0.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), parentEntityField.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreTo.Runtime.Web.UI.WebControls.BoundColumn)), "GetParentGridItemEntity", new CodeThisReferenceExpression())));
            meth.Statements.Add(ifParent0);

            // DataSource is then computed from the cached parent and Expression, with paging, and
            // bound through PrivateDataBind.
            meth.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSource"), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreTo.Runtime.Web.UI.WebControls.BoundColumn)), "GetDataSourceFromParentEntity", new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), parentEntityField.Name), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("Expression")), pageIndex, pageSize, pageOptions)));

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("PrivateDataBind")));

            return meth;
        }

        /// <summary>
        /// Add PrivateDataBind
        /// </summary>
        /// <param name="setField">CodeMemberField</param>
        /// <param name="virtualHandling">Boolean</param>
        /// <returns>Return DataBind CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddPrivateDataBind(CodeMemberField setField, bool virtualHandling)
        {
            // Generates the private method that the binding paths above end in. It returns when
            // DataSource is null; otherwise it stores DataSource in setField and calls DataBind().
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = Configuration.GetMapping("PrivateDataBind");
            meth.Attributes = MemberAttributes.Private;
            CodeType.Members.Add(meth);

            CodeConditionStatement ifDataSourceNull = new CodeConditionStatement();
            ifDataSourceNull.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSource"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            ifDataSourceNull.TrueStatements.Add(new CodeMethodReturnStatement());
            meth.Statements.Add(ifDataSourceNull);

            // DataSource is converted to IGalreToSet with an "as"-style conversion, so a source
            // of another kind leaves the set field null and data binding still goes ahead.
            meth.Statements.Add(Helpers.CreateAsStatement(Configuration.WebControlsProducer, meth, meth.Parameters, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), setField.Name), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSource"), new CodeTypeReference(typeof(IGalreToSet))));

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "DataBind"));

            return meth;
        }

        /// <summary>
        /// Implements IValueControl
        /// </summary>
        /// <returns>Return PropertyDefinition[]</returns>
        protected virtual PropertyDefinition[] ImplementIValueControl()
        {
            // Declares IValueControl on the type and adds its Value and Format properties as
            // explicit implementations with private backing fields. The definitions are returned
            // as Value at index 0 and Format at index 1, so callers can add setter logic.
            CodeType.BaseTypes.Add(typeof(IValueControl));
            PropertyDefinition[] defs = new PropertyDefinition[2];

            // Value
            defs[0] = AddPropertyDefinition("Value", typeof(object), false);
            // PrivateImplementationType makes Value an explicit interface member, so generated
            // code must reach it through an IValueControl cast. It is hidden from the property
            // grid and from designer serialization.
            defs[0].PropertyGet.PrivateImplementationType = new CodeTypeReference(typeof(IValueControl));
            CodeDomUtilities.AddBrowsableAttribute(defs[0].PropertyGet, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(defs[0].PropertyGet, DesignerSerializationVisibility.Hidden);

            // Format
            defs[1] = AddPropertyDefinition("Format", typeof(string), false);
            // Format is also explicit. In the designer it defaults to an empty string and is shown
            // under CategoryName.
            defs[1].PropertyGet.PrivateImplementationType = new CodeTypeReference(typeof(IValueControl));
            CodeDomUtilities.AddCategoryAttribute(defs[1].PropertyGet, CategoryName);
            CodeDomUtilities.AddDefaultValueAttribute(defs[1].PropertyGet, "");
            CodeDomUtilities.AddDescriptionAttribute(defs[1].PropertyGet, SR.GetString("attributeDescriptionFormat"));

            return defs;
        }

        /// <summary>
        /// Implements IGalreToEntitySource
        /// </summary>
        /// <returns>Return IGalreToEntitySource CodeFieldDef</returns>
        protected virtual CodeMemberField ImplementICodeFluentEntitySource()
        {
            // Adds IGalreToEntitySource and a read-only Entity property that returns a private
            // IGalreToEntity field initialised to null. The field is returned so it can be passed
            // to AddSetEntity, which generates the assignment to it.
            CodeType.BaseTypes.Add(typeof(IGalreToEntitySource));
            CodeMemberProperty prop = new CodeMemberProperty();
            prop.Attributes = MemberAttributes.Public;
            prop.Type = new CodeTypeReference(typeof(IGalreToEntity));
            prop.Name = "Entity";
            prop.Attributes = MemberAttributes.Public;

            // Only Visual Basic gets an explicit implementation; C# output exposes Entity as a
            // public member. BuildGetInterfaceProperty applies the matching cast for Visual Basic
            // when reading it.
            if (Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                prop.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntitySource));
            }

            CodeType.Members.Add(prop);

            CodeDomUtilities.AddBrowsableAttribute(prop, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(prop, DesignerSerializationVisibility.Hidden);

            CodeMemberField field = new CodeMemberField(typeof(IGalreToEntity), ConvertUtilities.PrivateMemberCamel(prop.Name));
            field.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);
            CodeType.Members.Add(field);

            // Only get statements are added, so the property is read-only and the field changes
            // only through generated methods such as SetEntity.
            prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));

            return field;
        }

        /// <summary>
        /// Implements IGalreToSetSource
        /// </summary>
        /// <returns>Return IGalreToSetSource CodeFieldDef</returns>
        protected virtual CodeMemberField ImplementICodeFluentSetSource()
        {
            // Same shape as the entity source: a read-only Set property over a private IGalreToSet
            // field initialised to null. The returned field can be passed as the field argument of
            // AddSetSet or AddPrivateDataBind, both of which generate assignments to it.
            CodeType.BaseTypes.Add(typeof(IGalreToSetSource));
            CodeMemberProperty prop = new CodeMemberProperty();
            prop.Attributes = MemberAttributes.Public;
            prop.Type = new CodeTypeReference(typeof(IGalreToSet));
            prop.Name = "Set";
            // Set is always an explicit implementation, in every language, so generated code must
            // reach it through an IGalreToSetSource cast.
            prop.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToSetSource));
            CodeType.Members.Add(prop);

            CodeDomUtilities.AddBrowsableAttribute(prop, false);
            CodeDomUtilities.AddDesignerSerializationVisibilityAttribute(prop, DesignerSerializationVisibility.Hidden);

            CodeMemberField field = new CodeMemberField(typeof(IGalreToSet), ConvertUtilities.PrivateMemberCamel(prop.Name));
            field.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);
            CodeType.Members.Add(field);

            prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));

            return field;
        }

        /// <summary>
        /// Implements ICommandControl
        /// </summary>
        protected void ImplementICommandControl()
        {
            // Implements :
            // public event CommandEventHandler Command;

            CodeType.BaseTypes.Add(typeof(ICommandControl));

            // Public and Final give a non-virtual event. The handler generated by
            // AddOnSourceCommand checks it for null and raises it.
            CodeMemberEvent evt = new CodeMemberEvent();
            evt.Name = "Command";
            evt.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            evt.Type = new CodeTypeReference(typeof(CommandEventHandler));
            CodeType.Members.Add(evt);

            CodeDomUtilities.AddDescriptionAttribute(evt, SR.GetString("attributeDescriptionCommand"));
            CodeDomUtilities.AddCategoryAttribute(evt, CategoryName);
        }

        /// <summary>
        /// Build Expression for Property Get Method Statement
        /// </summary>
        /// <param name="typeName">String typeName</param>
        /// <param name="targetObject">CodeExpression Target Object</param>
        /// <param name="propertyName">String property name</param>
        /// <returns>Return CodePropertyReferenceExpression</returns>
        protected virtual CodeExpression BuildGetInterfaceProperty(string typeName, CodeExpression targetObject, string propertyName)
        {
            // Defaults the cast to Visual Basic output, matching the Add* methods that give
            // members an explicit IGalreToEntitySource or IGalreToSetSource implementation only
            // for that language. Example: Entity is read as ((IGalreToEntitySource)this).Entity in
            // Visual Basic and as this.Entity in C#.
            return BuildGetInterfaceProperty(typeName, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic, targetObject, propertyName);
        }

        /// <summary>
        /// Build Expression for Property Get Method Statement
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="targetObject">CodeExpression Target Object</param>
        /// <param name="propertyName">String property name</param>
        /// <returns>Return CodePropertyReferenceExpression</returns>
        protected virtual CodeExpression BuildGetInterfaceProperty(Type type, CodeExpression targetObject, string propertyName)
        {
            // Type-based form of the same language default.
            return BuildGetInterfaceProperty(type, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic, targetObject, propertyName);
        }

        /// <summary>
        /// Build Get Interface Property
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="privateImplementation">true ofr Private implementation</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="propertyName">String property name</param>
        /// <returns>Return CodePropertyReferenceExpression</returns>
        protected virtual CodeExpression BuildGetInterfaceProperty(Type type, bool privateImplementation, CodeExpression targetObject, string propertyName)
        {
            // privateImplementation chooses between ((type)target).name and target.name.
            if (privateImplementation)
            {
                return new CodePropertyReferenceExpression(new CodeCastExpression(type, targetObject), propertyName);
            }

            return new CodePropertyReferenceExpression(targetObject, propertyName);
        }

        /// <summary>
        /// Build Get Interface Property
        /// </summary>
        /// <param name="typeName">String type name</param>
        /// <param name="privateImplementation">true ofr Private implementation</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="propertyName">String mthod name</param>
        /// <returns>Return CodePropertyReferenceExpression</returns>
        protected virtual CodeExpression BuildGetInterfaceProperty(string typeName, bool privateImplementation, CodeExpression targetObject, string propertyName)
        {
            // Same choice as the Type-based overload, naming the cast type by string.
            if (privateImplementation)
            {
                return new CodePropertyReferenceExpression(new CodeCastExpression(typeName, targetObject), propertyName);
            }

            return new CodePropertyReferenceExpression(targetObject, propertyName);
        }

        /// <summary>
        /// Build Invoke Interface Call
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="methodName">String mthod name</param>
        /// <param name="parameters">CodeExpression interface parameters</param>
        /// <returns>Return CodeExpression</returns>
        protected virtual CodeExpression BuildInvokeInterfaceCall(Type type, CodeExpression targetObject, string methodName, params CodeExpression[] parameters)
        {
            // Method-call counterpart: for Visual Basic it emits ((type)target).method(args),
            // otherwise target.method(args).
            return BuildInvokeInterfaceCall(type, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic, targetObject, methodName, parameters);
        }

        /// <summary>
        /// Build Invoke Interface Call
        /// </summary>
        /// <param name="typeName">String type name</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="methodName">String mthod name</param>
        /// <param name="parameters">CodeExpression interface parameters</param>
        /// <returns>Return CodeExpression</returns>
        protected virtual CodeExpression BuildInvokeInterfaceCall(string typeName, CodeExpression targetObject, string methodName, params CodeExpression[] parameters)
        {
            // String-named form of the same language default.
            return BuildInvokeInterfaceCall(typeName, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic, targetObject, methodName, parameters);
        }

        /// <summary>
        /// Build Invoke Interface Call
        /// </summary>
        /// <param name="typeName">String type name</param>
        /// <param name="privateImplementation">Private implementation</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="methodName">String mthod name</param>
        /// <param name="parameters">CodeExpression interface parameters</param>
        /// <returns>Return CodeExpression</returns>
        protected virtual CodeExpression BuildInvokeInterfaceCall(string typeName, bool privateImplementation, CodeExpression targetObject, string methodName, params CodeExpression[] parameters)
        {
            // The parameters array is passed through unchanged, so an empty array yields a call
            // with no arguments.
            if (privateImplementation)
            {
                return new CodeMethodInvokeExpression(new CodeCastExpression(typeName, targetObject), methodName, parameters);
            }

            return new CodeMethodInvokeExpression(targetObject, methodName, parameters);
        }

        /// <summary>
        /// Build Invoke Interface Call
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="privateImplementation">Private implementation</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="methodName">String mthod name</param>
        /// <param name="parameters">CodeExpression interface parameters</param>
        /// <returns>Return CodeExpression</returns>
        protected virtual CodeExpression BuildInvokeInterfaceCall(Type type, bool privateImplementation, CodeExpression targetObject, string methodName, params CodeExpression[] parameters)
        {
            // Type-based form of the same choice between a cast call and a direct call.
            if (privateImplementation)
            {
                return new CodeMethodInvokeExpression(new CodeCastExpression(type, targetObject), methodName, parameters);
            }

            return new CodeMethodInvokeExpression(targetObject, methodName, parameters);
        }

        /// <summary>
        /// Add Load Entity
        /// </summary>
        /// <param name="override">Override</param>
        /// <param name="empty">Empty</param>
        protected virtual void AddLoadEntity(bool @override, bool empty)
        {
            // Defaults privateImplementation to Visual Basic output, as for the other
            // entity-source members.
            AddLoadEntity(@override, empty, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic);
        }

        /// <summary>
        /// Add Load Entity CodeMemberMethod
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="empty">Boolean</param>
        /// <param name="privateImplementation">Boolean Private Implementation</param>
        protected virtual void AddLoadEntity(bool @override, bool empty, bool privateImplementation)
        {
            // Lightweight entities get no LoadEntity member at all.
            if (this.BaseType is Entity && ((Entity)this.BaseType).IsLightWeight)
            {
                // Not supported.
                return;
            }

            CodeMemberMethod meth = new CodeMemberMethod();
            // Added before the empty and missing-LoadByKey exits, so from here on the type
            // declares LoadEntity(IDictionary values), even when a return below leaves it without
            // statements.
            CodeType.Members.Add(meth);

            if (@override)
            {
                // Overrides here are public, unlike the protected lifecycle overrides above.
                meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }

            if (privateImplementation)
            {
                meth.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntitySource));
            }

            meth.Name = "LoadEntity";
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "values"));

            if (empty)
            {
                return;
            }

            if (EntityCodeType == null)
            {
                // A null EntityCodeType means the lookups in that property found no entity code
                // type. This is reported as a producer exception built from the
                // modelProducerTooLate resource string.
                throw new CodeFluentCodeDomProducerException(SR.GetString("modelProducerTooLate", "ASP.NET Web Controls"));
            }

            // Without a LoadByKey method on the entity code type, LoadEntity keeps an empty body.
            CodeMemberMethod loadByKeyMethod = UserData.GetLoadByKey(EntityCodeType);

            if (loadByKeyMethod == null)
            {
                return;
            }

            // Declares the entity variable, initialised with LoadByKey on keys read from values.
            // createIfNull is false, so a failed load leaves the variable null.
            CodeVariableDeclarationStatement objVariableDeclaration = AddLoadEntityStatements(meth, meth.Statements, false);

            // Generated flow: if the first load found the entity, SetEntity(obj) is called.
            // Otherwise CopyKeyValues(values) runs, LoadByKey is called again, and SetEntity is
            // called only if that second load finds an entity.
            CodeConditionStatement ifObjNotNull = new CodeConditionStatement();
            ifObjNotNull.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(objVariableDeclaration.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            meth.Statements.Add(ifObjNotNull);
            ifObjNotNull.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "SetEntity", new CodeVariableReferenceExpression(objVariableDeclaration.Name)));

            ifObjNotNull.FalseStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "CopyKeyValues", new CodeArgumentReferenceExpression("values")));

            // These parameter expressions index values by name at run time, so the second
            // LoadByKey call sees whatever CopyKeyValues has left in the dictionary.
            CodeExpression[] loadByKeyParameters = BuildParameters(loadByKeyMethod, new CodeArgumentReferenceExpression("values"), false);

            ifObjNotNull.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(objVariableDeclaration.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(BaseType.ClrFullTypeName), loadByKeyMethod.Name, loadByKeyParameters)));

            CodeConditionStatement ifObjNotNull2 = new CodeConditionStatement();
            ifObjNotNull2.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(objVariableDeclaration.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            ifObjNotNull.FalseStatements.Add(ifObjNotNull2);
            ifObjNotNull2.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "SetEntity", new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
        }

        /// <summary>
        /// Add Load Entity CodeMemberMethod
        /// </summary>
        /// <param name="member">CodeTypeMember member</param>
        /// <param name="statements">CodeStatementCollection</param>
        /// <param name="createIfNull">Boolean createIfNull</param>
        /// <returns>Return CodeVariableDeclarationStatement</returns>
        protected CodeVariableDeclarationStatement AddLoadEntityStatements(CodeTypeMember member, CodeStatementCollection statements, bool createIfNull)
        {
            // GetUniqueVariable picks a name, based on the entity's ParameterName, that does not
            // clash with names already used in member. BaseType must be an Entity, and member must
            // have a parameter named values, because the generated LoadByKey arguments read from
            // it.
            CodeVariableDeclarationStatement objVariableDeclaration = CodeDomUtilities.GetUniqueVariable(member, BaseType.ClrFullTypeName, ((Entity)BaseType).ParameterName);
            statements.Add(objVariableDeclaration);

            CodeMemberMethod loadByKeyMethod = UserData.GetLoadByKey(EntityCodeType);

            // Without LoadByKey the variable is declared and set to null, so callers still get a
            // usable declaration.
            if (loadByKeyMethod == null)
            {
                objVariableDeclaration.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);

                return objVariableDeclaration;
            }

            CodeExpression[] loadByKeyParameters = BuildParameters(loadByKeyMethod, new CodeArgumentReferenceExpression("values"), false);

            objVariableDeclaration.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(BaseType.ClrFullTypeName), loadByKeyMethod.Name, loadByKeyParameters);

            // createIfNull adds if (obj == null) obj = new T(); after the declaration, using the
            // entity's CLR type name.
            if (createIfNull)
            {
                CodeConditionStatement objCreateInstanceCondition = new CodeConditionStatement();
                statements.Add(objCreateInstanceCondition);
                objCreateInstanceCondition.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(objVariableDeclaration.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                objCreateInstanceCondition.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(objVariableDeclaration.Name), new CodeObjectCreateExpression(BaseType.ClrFullTypeName)));
            }

            return objVariableDeclaration;
        }

        /// <summary>
        /// Add Set Set
        /// </summary>
        /// <param name="field">CodeMemberField</param>
        /// <returns>Return SetSet CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddSetSet(CodeMemberField field)
        {
            CodeMemberMethod meth = new CodeMemberMethod();
            // No Attributes are set, so the generated SetSet keeps CodeDom's default member
            // attributes. The search-method branches of LoadSet call it through the same SetSet
            // mapping.
            meth.Name = Configuration.GetMapping("SetSet");
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IGalreToSet), "set"));
            CodeType.Members.Add(meth);

            // The generated body only assigns the set argument to the given field.
            meth.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodeArgumentReferenceExpression("set")));

            return meth;
        }

        /// <summary>
        /// Add Set Entity
        /// </summary>
        /// <param name="field">CodeMemberField</param>
        /// <returns>Return SetEntity CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddSetEntity(CodeMemberField field)
        {
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Attributes = MemberAttributes.Family;
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IGalreToEntity), "entity"));
            // Named through the SetEntity mapping, which the generated LoadSet, NewEntity,
            // SaveEntity and DeleteEntity call.
            meth.Name = Configuration.GetMapping("SetEntity");
            CodeType.Members.Add(meth);

            meth.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodeArgumentReferenceExpression("entity")));

            return meth;
        }

        /// <summary>
        /// Add LoadSet
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="defaultOnCollection">Boolean</param>
        /// <param name="commandNameName">String commandNameName</param>
        /// <param name="setEntitySetsSet">SetEntity SetSet</param>
        /// <returns>Return LoadSet CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddLoadSet(bool @override, bool defaultOnCollection, string commandNameName, bool setEntitySetsSet)
        {
            // Defaults privateImplementation to Visual Basic output, as for the other set-source
            // members.
            return AddLoadSet(@override, defaultOnCollection, commandNameName, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic, setEntitySetsSet);
        }

        /// <summary>
        /// Add LoadSet
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="defaultOnCollection">Boolean</param>
        /// <param name="commandNameName">String</param>
        /// <param name="privateImplementation">Boolean Private Implementation</param>
        /// <param name="setEntitySetsSet">Set Entity Sets Set</param>
        /// <returns>Return LoadSet CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddLoadSet(bool @override, bool defaultOnCollection, string commandNameName, bool privateImplementation, bool setEntitySetsSet)
        {
            // Generates LoadSet(IDictionary values, int pageIndex, int pageSize, PageOptions
            // pageOptions), a dispatcher that runs the search or node method whose readable name
            // matches the control's command-name property.
            CodeMemberMethod meth = new CodeMemberMethod();
            if (@override)
            {
                meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }

            CodeType.Members.Add(meth);
            meth.Name = "LoadSet";

            if (privateImplementation)
            {
                // For Visual Basic, LoadSet becomes an explicit IGalreToSetSource implementation,
                // which is why the generated OnInit calls it through that interface cast.
                meth.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToSetSource));
            }

            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "values"));
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "pageIndex"));
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "pageSize"));
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PageOptions), "pageOptions"));

            // With no command-name property, the method keeps only its signature.
            if (commandNameName == null)
            {
                return meth;
            }

            // If DesignMode Then
            //    Return
            // End If

            CodeConditionStatement ifDesignMode = CreateIfDesignMode();
            // In design mode the generated LoadSet returns before it touches any data.
            ifDesignMode.TrueStatements.Add(new CodeMethodReturnStatement());
            meth.Statements.Add(ifDesignMode);

            CodeMemberMethod set;
            CodeMemberMethod pageMeth;
            CodeConditionStatement ifCommandNameEquals;

            CodeExpression[] methodParameters;

            CodeVariableDeclarationStatement objVariableDeclaration;
            string methodName;

            // Only methods declared on the entity itself (Methods, not AllMethods) are considered,
            // and of those only search or node methods that do not return lightweight lists.
            foreach (Method method in ((Entity)BaseType).Methods)
            {
                if ((method.MethodType == MethodType.SearchMethod || method.MethodType == MethodType.NodeMethod) && !method.ReturnsLightWeightList)
                {
                    set = null;

                    // Node methods are looked up on the entity's code type. Search methods are
                    // looked up on the set's code type, and only when that code type exists.
                    if (method.MethodType == MethodType.NodeMethod)
                    {
                        pageMeth = UserData.GetMethod(EntityCodeType, method);
                    }
                    else
                    {
                        pageMeth = SetCodeType != null ? UserData.GetMethod(SetCodeType, method) : null;

                        // When a set method exists, its page variant is also fetched; if present,
                        // the page variant is called instead and receives the paging arguments.
                        if (pageMeth != null)
                        {
                            // Paging a set returns a temporary set
                            set = UserData.GetPageMethod(SetCodeType, method);
                        }
                    }

                    if (pageMeth != null)
                    {
                        // Generated methods that are not public get no branch.
                        if (CodeDomUtilities.IsPublic(pageMeth.Attributes))
                        {
                            ifCommandNameEquals = new CodeConditionStatement();
                            ifCommandNameEquals.TrueStatements.Add(new CodeCommentStatement(method.DisplayName));
                            // The branch condition is this.<commandNameName> ==
                            // method.UniqueReadableName, and the branch opens with a comment
                            // holding the method's display name.
                            ifCommandNameEquals.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), commandNameName), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(method.UniqueReadableName));
                            meth.Statements.Add(ifCommandNameEquals);

                            // A page variant gets paging arguments in its leading slots, shaped by
                            // the entity's PagingMode in BuildParameters; otherwise all arguments
                            // come from values.
                            if (set != null)
                            {
                                // pageIndex, pageSize and pageOptions are automatically added
                                methodParameters = BuildLocalParameters(set, true);
                            }
                            else
                            {
                                methodParameters = BuildLocalParameters(pageMeth, false);
                            }

                            // A node method returns one entity. It is loaded by a static call on
                            // the entity class and passed to SetEntity, with an extra true
                            // argument when setEntitySetsSet is set; that form needs a SetEntity
                            // on the generated type that takes a second argument.
                            if (method.MethodType == MethodType.NodeMethod)
                            {
                                objVariableDeclaration = CodeDomUtilities.GetUniqueVariable(meth, BaseType.ClrFullTypeName, ((Entity)BaseType).ParameterName);
                                ifCommandNameEquals.TrueStatements.Add(objVariableDeclaration);

                                // paging is done automatically
                                objVariableDeclaration.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(BaseType.ClrFullTypeName), pageMeth.Name, methodParameters);

                                if (setEntitySetsSet)
                                {
                                    ifCommandNameEquals.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SetEntity"), new CodeVariableReferenceExpression(objVariableDeclaration.Name), CodeDomUtilities.CreateCodePrimitiveExpression(true)));
                                }
                                else
                                {
                                    ifCommandNameEquals.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SetEntity"), new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
                                }
                            }
                            else if (method.MethodType == MethodType.SearchMethod)
                            {
                                // A search method fills a variable of the set's type from a static
                                // call on the set class, naming the page method when one exists,
                                // and passes the result to SetSet.
                                objVariableDeclaration = CodeDomUtilities.GetUniqueVariable(meth, ((Entity)BaseType).Set.ClrFullTypeName, ((Entity)BaseType).Set.ParameterName);
                                ifCommandNameEquals.TrueStatements.Add(objVariableDeclaration);
                                
                                if (set != null)
                                {
                                    methodName = set.Name;
                                }
                                else
                                {
                                    methodName = pageMeth.Name;
                                }

                                // no need to do paging: already done

                                objVariableDeclaration.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(((Entity)BaseType).Set.ClrFullTypeName), methodName, methodParameters);

                                ifCommandNameEquals.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SetSet"), new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
                            }

                            // Each matching branch returns, so one LoadSet call runs at most one
                            // method; if two methods share a readable name, the first one declared
                            // wins.
                            ifCommandNameEquals.TrueStatements.Add(new CodeMethodReturnStatement());
                        }
                    }
                }
            }

            return meth;
        }

        /// <summary>
        /// Build Local Parameters
        /// </summary>
        /// <param name="codeMethod">CodeMemberMethod</param>
        /// <param name="paging">Boolean paging</param>
        /// <returns>Return Return CodeExpression[] Parameters</returns>
        private CodeExpression[] BuildLocalParameters(CodeMemberMethod codeMethod, bool paging)
        {
            // The generated arguments read from the method's own values parameter, so only
            // generated methods that declare values, such as LoadSet and LoadEntity, can use them.
            return BuildParameters(codeMethod, new CodeArgumentReferenceExpression("values"), paging);
        }

        /// <summary>
        /// Build Method Parameter
        /// </summary>
        /// <param name="name">String Parameter name</param>
        /// <returns>Return Method Parameter as a CodeExpression</returns>
        private CodeExpression BuildMethodParameter(string name)
        {
            // Unlike BuildLocalParameters, this reads from the control's own Values, cast to
            // IDictionaryValuesControl, and not from a method parameter; the generated Save has no
            // values parameter.
            return new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeCastExpression("IDictionaryValuesControl", new CodeThisReferenceExpression()), "Values"), new CodeExpression[] { CodeDomUtilities.CreateCodePrimitiveExpression(name) });
        }

        /// <summary>
        /// Build Parameters
        /// </summary>
        /// <param name="codeMethod">CodeMemberMethod</param>
        /// <param name="indexerExpression">CodeExpression Indexer Values</param>
        /// <param name="paging">Boolean paging</param> 
        /// <returns>Return Return CodeExpression[] Parameters</returns>
        private CodeExpression[] BuildParameters(CodeMemberMethod codeMethod, CodeExpression indexerExpression, bool paging)
        {
            // Produces one argument expression per declared parameter of codeMethod, in order. The
            // loop header has no increment; each branch advances i by the number of slots it
            // fills.
            CodeExpression[] parameterExpressions = new CodeExpression[codeMethod.Parameters.Count];

            // BaseType must be an Entity; its PagingMode decides the shape of the paging
            // arguments.
            Entity rootEntity = (Entity)BaseType;

            for (int i = 0; i < parameterExpressions.Length; )
            {
                // Paging arguments occupy the leading slots. Client or dynamic paging fills one
                // slot with pageOptions; other modes fill three with pageIndex, pageSize and
                // pageOptions. Example: for a page method (pageIndex, pageSize, pageOptions, name)
                // under another paging mode, i jumps from 0 to 3 and slot 3 reads values["name"].
                if (paging && i == 0)
                {
                    if (rootEntity.PagingMode == PagingMode.Client || rootEntity.PagingMode == PagingMode.Dynamic)
                    {
                        parameterExpressions[i++] = new CodeArgumentReferenceExpression("pageOptions");
                    }
                    else
                    {
                        parameterExpressions[i++] = new CodeArgumentReferenceExpression("pageIndex");
                        parameterExpressions[i++] = new CodeArgumentReferenceExpression("pageSize");
                        parameterExpressions[i++] = new CodeArgumentReferenceExpression("pageOptions");
                    }
                }
                else
                {
                    CodeParameterDeclarationExpression codeParameter = codeMethod.Parameters[i];
                    // Every other slot reads the dictionary entry named after the code parameter,
                    // converted by Helpers.CreateChangeType.
                    CodeExpression valueExpression = new CodeIndexerExpression(indexerExpression, new CodeExpression[] { CodeDomUtilities.CreateCodePrimitiveExpression(codeParameter.Name) });

                    MethodParameter parameter = UserData.GetParameter(codeParameter);

                    if (parameter != null)
                    {
                        // A model parameter that refers to an entity is resolved through that
                        // entity's key, with the key part expressions built by the recursive
                        // overload.
                        if (parameter.ProjectEntity != null)
                        {
                            CodeExpression[] parameters = BuildParameters(indexerExpression, parameter.ProjectEntity, parameter.Name);

                            // If the code parameter is typed as the entity itself, one slot
                            // receives Entity.LoadByKey(key parts). Otherwise the key parts fill
                            // consecutive slots, which requires the code method to declare one
                            // parameter per key part, in the same order.
                            if (codeParameter.Type.BaseType == parameter.ProjectEntity.ClrFullTypeName)
                            {
                                parameterExpressions[i++] = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(parameter.ProjectEntity.ClrFullTypeName), parameter.ProjectEntity.LoadByKeyMethod.Name, parameters);
                            }
                            else
                            {
                                for (int j = 0; j < parameters.Length; j++)
                                {
                                    parameterExpressions[i++] = parameters[j];
                                }
                            }
                        }
                        else
                        {
                            // For a scalar parameter, the key property recorded on the code
                            // parameter drives the conversion when there is one; otherwise the
                            // model parameter itself does.
                            ITypedObject keyProperty = UserData.GetParameterKeyProperty(codeParameter);

                            if (keyProperty == null)
                            {
                                keyProperty = parameter;
                            }

                            parameterExpressions[i++] = Helpers.CreateChangeType(Configuration.WebControlsProducer.ModelProducer, keyProperty, valueExpression, new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName));
                        }
                    }
                    else
                    {
                        // A code parameter with no model parameter is converted by its CLR type
                        // name alone.
                        parameterExpressions[i++] = Helpers.CreateChangeType(Configuration.WebControlsProducer.ModelProducer, codeParameter.Type.BaseType, valueExpression, null);
                    }

                    // A conversion that yields null stops production with an internal exception
                    // naming the parameter in the last filled slot.
                    if (parameterExpressions[i - 1] == null)
                    {
                        throw new CodeFluentInternalException("codeMethod.Parameters=" + codeMethod.Parameters[i - 1].Name);
                    }
                }
            }

            return parameterExpressions;
        }

        /// <summary>
        /// Build Parameters
        /// </summary>
        /// <param name="indexerExpression">CodeExpression Indexer Values</param>
        /// <param name="entity">Entity</param>
        /// <param name="propertyName">String propertyName</param>
        /// <returns>Return CodeExpression[] parameters</returns>
        private CodeExpression[] BuildParameters(CodeExpression indexerExpression, Entity entity, string propertyName)
        {
            // Collects the flattened key parts through the recursive overload and copies them into
            // an array in key order.
            ArrayList parameters = new ArrayList();

            BuildParameters(indexerExpression, entity, propertyName, parameters);

            CodeExpression[] parameterExpressions = new CodeExpression[parameters.Count];
            parameters.CopyTo(parameterExpressions);

            return parameterExpressions;
        }

        /// <summary>
        /// Build Parameters
        /// </summary>
        /// <param name="indexerExpression">CodeExpression Indexer Values</param>
        /// <param name="entity">Entity</param>
        /// <param name="propertyName">name</param>
        /// <param name="parameters">ArrayList parameter list</param>
        private void BuildParameters(CodeExpression indexerExpression, Entity entity, string propertyName, ArrayList parameters)
        {
            // Dictionary entry names are built by joining prefixes. Example: for a parameter Order
            // whose key Id is scalar, the entry read is values["OrderId"]; if Order's key were
            // instead a Customer reference with key Id, the recursion would read
            // values["OrderCustomerId"].
            foreach (Property property in entity.KeyProperties)
            {
                if (property.ProjectEntity != null)
                {
                    BuildParameters(indexerExpression, property.ProjectEntity, propertyName + property.Name, parameters);
                }
                else
                {
                    parameters.Add(Helpers.CreateChangeType(Configuration.WebControlsProducer.ModelProducer, property, new CodeIndexerExpression(indexerExpression, new CodeExpression[] { CodeDomUtilities.CreateCodePrimitiveExpression(propertyName + property.Name) }), new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName)));
                }
            }
        }

        /// <summary>
        /// Add NewEntity
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="empty">Boolean</param>
        /// <returns>Return NewEntity CodeMemberMethod </returns>
        protected virtual CodeMemberMethod AddNewEntity(bool @override, bool empty)
        {
            // Defaults privateImplementation to Visual Basic output, as for the other
            // entity-source members.
            return AddNewEntity(@override, empty, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic);
        }

        /// <summary>
        /// Add New Entity
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="empty">Boolean</param>
        /// <param name="privateImplementation">Boolean Private Implementation</param>
        /// <returns>Return NewEntity CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddNewEntity(bool @override, bool empty, bool privateImplementation)
        {
            // Generates NewEntity(). It creates an entity with
            // CodeDomEntity.CreateEntityCreateExpression, passes it to SetEntity, saves it through
            // the private Save method from AddSave, and calls base.NewEntity() when overriding.
            CodeMemberMethod meth = new CodeMemberMethod();
            if (@override)
            {
                meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }

            if (privateImplementation)
            {
                meth.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntitySource));
            }

            // Added before the empty exit, so the signature exists even when no body is generated.
            CodeType.Members.Add(meth);

            meth.Name = "NewEntity";
            
            if (empty)
            {
                return meth;
            }

            CodeVariableDeclarationStatement objVariableDeclaration = CodeDomUtilities.GetUniqueVariable(meth, BaseType.ClrFullTypeName, ((Entity)BaseType).ParameterName);
            objVariableDeclaration.InitExpression = CodeDomEntity.CreateEntityCreateExpression(Configuration.WebControlsProducer.ModelProducer, (Entity)BaseType, false, false, false);
            meth.Statements.Add(objVariableDeclaration);
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SetEntity"), new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
            // Save is called by name, so the generated type also needs the method that AddSave
            // produces.
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Save", new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
            if (@override)
            {
                meth.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name));
            }

            return meth;
        }

        /// <summary>
        /// Add Save
        /// </summary>
        /// <param name="saveMethod">CodeMemberMethod Save Method</param>
        protected virtual void AddSave(CodeMemberMethod saveMethod)
        {
            // Generates private Save(T entity). It copies values from the control's Values onto
            // the entity, sets the row version, calls saveMethod, and then writes uploaded binary
            // data.
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Attributes = MemberAttributes.Private;
            meth.Parameters.Add(new CodeParameterDeclarationExpression(BaseType.ClrFullTypeName, ((Entity)BaseType).ParameterName));
            CodeType.Members.Add(meth);

            meth.Name = "Save";


            CodeConditionStatement ifNotNull;

            foreach (Property p in ((Entity)BaseType).AllProperties)
            {
                // Only model properties that are not protected are copied.
                if (p.IsModel && !p.IsProtected)
                {
                    if (p.IsSet)
                    {
                        // Set-valued properties are copied only for aggregation relations, through
                        // the entity's Set<Name>(value) method, and only when the value is
                        // present.
                        if (p.ProjectRelation != null && p.ProjectRelation.RelationType == RelationType.Aggregation)
                        {
                            ifNotNull = new CodeConditionStatement();
                            ifNotNull.Condition = new CodeBinaryOperatorExpression(BuildMethodParameter(p.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                            meth.Statements.Add(ifNotNull);
                            ifNotNull.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(((Entity)BaseType).ParameterName), "Set" + p.Name, BuildMethodParameter(p.Name)));
                        }
                    }
                    else if (p.HasSet)
                    {
                        // Scalar and reference properties need a setter. A composition relation
                        // whose related property is a key is skipped.
                        if (p.ProjectRelation == null || p.ProjectRelation.RelationType != RelationType.Composition || !p.ProjectRelation.RelatedProperty.IsKey)
                        {
                            // test on each key property
                            if (p.ProjectEntity != null && p.ProjectRelation != null)
                            {
                                // References to other entities are assigned one key part at a time
                                // through AddSavePropertyParameters, not as a whole object.
                                AddSavePropertyParameters(meth.Statements, new CodeArgumentReferenceExpression(((Entity)BaseType).ParameterName), p.ProjectEntity, p, p.Name);
                            }
                            else
                            {
                                // For a plain property, entity.Name = converted value is assigned
                                // when Values[name] is not null; a null entry leaves the property
                                // unchanged.
                                ifNotNull = new CodeConditionStatement();
                                ifNotNull.Condition = new CodeBinaryOperatorExpression(BuildMethodParameter(p.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                                ifNotNull.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(((Entity)BaseType).ParameterName), p.Name), Helpers.CreateChangeType(Configuration.WebControlsProducer.ModelProducer, p, BuildMethodParameter(p.Name), new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName))));
                                meth.Statements.Add(ifNotNull);
                            }
                        }
                    }
                }
            }

            // The row version property is looked for on the entity's code type first, then on its
            // root entity's; when neither has one, no assignment is made.
            PropertyDefinition def = UserData.GetRowVersionProperty(EntityCodeType);

            if (def == null)
            {
                def = UserData.GetRowVersionProperty(RootEntityCodeType);
            }

            if (def != null)
            {
                // When present, the row version is assigned before the save call, without a null
                // check, from Values[<row version name>] converted to the row version type.
                meth.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(((Entity)BaseType).ParameterName), def.PropertyGet.Name), Helpers.CreateChangeType(Configuration.WebControlsProducer.ModelProducer, TypedObject.CreateRowVersion((Entity)BaseType), BuildMethodParameter(def.PropertyGet.Name), new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName))));
            }
            // Only the name of saveMethod is used; the generated call has no arguments.
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(((Entity)BaseType).ParameterName), saveMethod.Name));

            CodeConditionStatement ifWriteChunk;

            // Binary large object properties are written after the save call:
            // entity.Name.SavePostedFile(Values[name]) runs for each one whose value is present.
            foreach (Property p in ((Entity)BaseType).AllProperties)
            {
                if (p.IsModel && p.IsBinaryLargeObject && !p.IsProtected)
                {
                    ifWriteChunk = new CodeConditionStatement();

                    ifWriteChunk.Condition = new CodeBinaryOperatorExpression(BuildMethodParameter(p.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                    ifWriteChunk.TrueStatements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(((Entity)BaseType).ParameterName), p.Name), "SavePostedFile", BuildMethodParameter(p.Name)));

                    meth.Statements.Add(ifWriteChunk);

                }
            }
        }

        /// <summary>
        /// Add Save Property Parameters
        /// </summary>
        /// <param name="statements">CodeStatementCollection</param>
        /// <param name="targetObject">CodeExpression target object</param>
        /// <param name="entity">Entity</param>
        /// <param name="property">Property</param>
        /// <param name="propertyName">String property name</param>
        private void AddSavePropertyParameters(CodeStatementCollection statements, CodeExpression targetObject, Entity entity, Property property, string propertyName)
        {
            CodeConditionStatement ifNotNull;

            // Walks the referenced entity's key properties recursively. The dictionary entry is
            // propertyName plus the key name, while the assigned property uses the same text with
            // dots removed. Example: propertyName Customer with key Id checks Values["CustomerId"]
            // and sets entity.CustomerId; for Customer.Address it would read
            // Values["Customer.AddressId"] and set entity.CustomerAddressId.
            foreach (Property p in entity.KeyProperties)
            {
                if (p.ProjectEntity != null)
                {
                    AddSavePropertyParameters(statements, targetObject, p.ProjectEntity, p, propertyName + p.Name);
                }
                else
                {
                    ifNotNull = new CodeConditionStatement();
                    ifNotNull.Condition = new CodeBinaryOperatorExpression(BuildMethodParameter(propertyName + p.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                    ifNotNull.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, propertyName.Replace(".", "") + p.Name), Helpers.CreateChangeType(Configuration.WebControlsProducer.ModelProducer, p, BuildMethodParameter(propertyName + p.Name), new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName))));
                    statements.Add(ifNotNull);
                }
            }
        }

        /// <summary>
        /// Add SaveEntity
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="empty">Boolean</param>
        /// <returns>Return SaveEntity CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddSaveEntity(bool @override, bool empty)
        {
            // Defaults privateImplementation to Visual Basic output, as for the other
            // entity-source members.
            return AddSaveEntity(@override, empty, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic);
        }

        /// <summary>
        /// Add Save Entity
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="empty">Boolean</param>
        /// <param name="privateImplementation">Boolean Private Implementation</param>
        /// <returns>Return SaveEntity CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddSaveEntity(bool @override, bool empty, bool privateImplementation)
        {
            // Generates SaveEntity(), which loads the current entity from Values, creates one when
            // none exists, and otherwise saves it.
            CodeMemberMethod meth = new CodeMemberMethod();
            if (@override)
            {
                meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }

            if (privateImplementation)
            {
                meth.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntitySource));
            }

            CodeType.Members.Add(meth);

            meth.Name = "SaveEntity";
            
            if (empty)
            {
                return meth;
            }

            // Without LoadByKey the method returns null to the caller, while the member already
            // added to the type keeps an empty body.
            CodeMemberMethod loadByKeyMethod = UserData.GetLoadByKey(EntityCodeType);

            if (loadByKeyMethod == null)
            {
                return null;
            }

            // Generated flow: LoadEntity(Values) through the entity-source interface, then obj =
            // (T)Entity. With no entity, NewEntity() is called and the method returns; otherwise
            // SetEntity(obj), Save(obj), and base.SaveEntity() when overriding.
            meth.Statements.Add(BuildInvokeInterfaceCall(typeof(IGalreToEntitySource), new CodeThisReferenceExpression(), "LoadEntity", new CodePropertyReferenceExpression(new CodeCastExpression("IDictionaryValuesControl", new CodeThisReferenceExpression()), "Values")));

            CodeVariableDeclarationStatement objVariableDeclaration = CodeDomUtilities.GetUniqueVariable(meth, BaseType.ClrFullTypeName, ((Entity)BaseType).ParameterName);
            meth.Statements.Add(objVariableDeclaration);

            // The cast to T relies on LoadEntity having stored either an entity of BaseType's CLR
            // type or null.
            objVariableDeclaration.InitExpression = new CodeCastExpression(BaseType.ClrFullTypeName, BuildGetInterfaceProperty(typeof(IGalreToEntitySource), new CodeThisReferenceExpression(), "Entity"));

            CodeConditionStatement ifObjNull = new CodeConditionStatement();
            meth.Statements.Add(ifObjNull);
            ifObjNull.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(objVariableDeclaration.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            ifObjNull.TrueStatements.Add(BuildInvokeInterfaceCall(typeof(IGalreToEntitySource), new CodeThisReferenceExpression(), "NewEntity"));
            ifObjNull.TrueStatements.Add(new CodeMethodReturnStatement());

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SetEntity"), new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Save", new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
            if (@override)
            {
                meth.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name));
            }

            return meth;
        }

        /// <summary>
        /// Add DeleteEntity
        /// </summary>
        /// <param name="override">Boolean override</param>
        /// <param name="empty">Boolean</param>
        /// <returns>Return DeleteEntity CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddDeleteEntity(bool @override, bool empty)
        {
            return AddDeleteEntity(@override, empty, Configuration.WebControlsProducer.LanguageCode == LanguageCode.VisualBasic);
        }

        /// <summary>
        /// Add Delete Entity
        /// </summary>
        /// <param name="override">Boolean Override</param>
        /// <param name="empty">Boolean</param>
        /// <param name="privateImplementation">Boolean Private Implementation</param>
        /// <returns>Return DeleteEntity CodeMemberMethod</returns>
        protected virtual CodeMemberMethod AddDeleteEntity(bool @override, bool empty, bool privateImplementation)
        {
            // Generates DeleteEntity(), which loads the current entity from Values and deletes it
            // when one is found.
            CodeMemberMethod meth = new CodeMemberMethod();
            if (@override)
            {
                meth.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }

            if (privateImplementation)
            {
                meth.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntitySource));
            }

            CodeType.Members.Add(meth);

            meth.Name = "DeleteEntity";
            if (empty)
            {
                return meth;
            }

            // Without LoadByKey the method returns null to the caller, while the member already
            // added to the type keeps an empty body.
            CodeMemberMethod loadByKeyMethod = UserData.GetLoadByKey(EntityCodeType);
            if (loadByKeyMethod == null)
            {
                return null;
            }

            // Generated flow: LoadEntity(Values) through the interface, obj = (T)Entity; with no
            // entity the method returns, otherwise SetEntity(obj) and obj.Delete().
            meth.Statements.Add(BuildInvokeInterfaceCall(typeof(IGalreToEntitySource), new CodeThisReferenceExpression(), "LoadEntity", new CodePropertyReferenceExpression(new CodeCastExpression("IDictionaryValuesControl", new CodeThisReferenceExpression()), "Values")));

            CodeVariableDeclarationStatement objVariableDeclaration = CodeDomUtilities.GetUniqueVariable(meth, BaseType.ClrFullTypeName, ((Entity)BaseType).ParameterName);
            meth.Statements.Add(objVariableDeclaration);

            objVariableDeclaration.InitExpression = new CodeCastExpression(BaseType.ClrFullTypeName, BuildGetInterfaceProperty(typeof(IGalreToEntitySource), new CodeThisReferenceExpression(), "Entity"));

            CodeConditionStatement ifObjNull = new CodeConditionStatement();
            meth.Statements.Add(ifObjNull);
            ifObjNull.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(objVariableDeclaration.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

            // When overriding, base.DeleteEntity() runs on both paths: before returning when no
            // entity was found, and after Delete otherwise.
            if (@override)
            {
                ifObjNull.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name));
            }

            ifObjNull.TrueStatements.Add(new CodeMethodReturnStatement());

            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), Configuration.GetMapping("SetEntity"), new CodeVariableReferenceExpression(objVariableDeclaration.Name)));
            meth.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(objVariableDeclaration.Name), "Delete"));
            if (@override)
            {
                meth.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), meth.Name));
            }

            return meth;
        }

        /// <summary>
        /// Add Trace Statement
        /// </summary>
        /// <param name="statements">CodeStatementCollection</param>
        /// <param name="level">Int level</param>
        /// <param name="controlExpression">CodeExpression controlExpression</param>
        /// <param name="expression">String expression</param>
        protected void AddTrace(CodeStatementCollection statements, int level, CodeExpression controlExpression, string expression)
        {
            // Wraps the string in a primitive expression, so a null string becomes a null literal
            // in the generated call.
            AddTrace(statements, level, controlExpression, CodeDomUtilities.CreateCodePrimitiveExpression(expression));
        }

        /// <summary>
        /// Add Trace
        /// </summary>
        /// <param name="statements">CodeStatementCollection</param>
        /// <param name="index">Int index</param>
        /// <param name="level">Int level</param>
        /// <param name="controlExpression">CodeExpression controlExpression</param>
        /// <param name="expression">CodeExpression expression</param>
        protected void AddTrace(CodeStatementCollection statements, int index, int level, CodeExpression controlExpression, CodeExpression expression)
        {
            // A null expression is replaced by CreateCodePrimitiveExpression(null), a null
            // literal, and a null control expression by this. The generated statement is
            // TraceRangeCollection.Current.Trace(control, level, expression).
            if (expression == null)
            {
                expression = CodeDomUtilities.CreateCodePrimitiveExpression(expression);
            }

            if (controlExpression == null)
            {
                controlExpression = new CodeThisReferenceExpression();
            }

            // Wrapped in a CodeExpressionStatement because Insert takes statements. Inserting at
            // index lets the trace come before statements that are already present.
            statements.Insert(index, new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(TraceRangeCollection)), "Current"), "Trace", controlExpression, CodeDomUtilities.CreateCodePrimitiveExpression(level), expression)));
        }

        /// <summary>
        /// Add Trace Statement
        /// </summary>
        /// <param name="statements">CodeStatementCollection</param>
        /// <param name="level">Int level</param>
        /// <param name="controlExpression">CodeExpression controlExpression</param>
        /// <param name="expression">CodeExpression expression</param>
        protected void AddTrace(CodeStatementCollection statements, int level, CodeExpression controlExpression, CodeExpression expression)
        {
            // Same null defaults as the inserting overload, but the trace call is appended at the
            // end of statements.
            if (expression == null)
            {
                expression = CodeDomUtilities.CreateCodePrimitiveExpression(expression);
            }
            if (controlExpression == null)
            {
                controlExpression = new CodeThisReferenceExpression();
            }
            // Passes the invoke expression to CodeStatementCollection.Add, which wraps it as an
            // expression statement.
            statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(TraceRangeCollection)), "Current"), "Trace", controlExpression, CodeDomUtilities.CreateCodePrimitiveExpression(level), expression));
        }
    }
}
