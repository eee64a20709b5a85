using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web.Security;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Entity web service generator.
    /// </summary>
    internal class WebServiceEntityProducer
    {
        /// <summary>
        /// Supplies namespaces, output directory, encoding, production flags and the CodeDom
        /// provider, and builds the individual service methods.
        /// </summary>
        private readonly WebServiceProducer _producer;
        /// <summary>
        /// Per-entity caches filled on first read; Produce(Entity) clears all of them so one
        /// instance can be reused across entities.
        /// </summary>
        private CodeTypeDeclaration _codeType;
        private Entity _entity;
        private CodeTypeDeclaration _entityCodeType;
        private CodeTypeDeclaration _rootEntityCodeType;
        private CodeTypeDeclaration _setCodeType;

        public WebServiceEntityProducer(WebServiceProducer producer)
        {
            _producer = producer;
        }

        public Entity Entity { get { return _entity; } }

        public WebServiceProducer WebServiceProducer { get { return _producer; } }

        /// <summary>
        /// For example an entity named "Customer" yields the service type name "CustomerService".
        /// </summary>
        public string TypeName { get { return Entity.Name + PostFix; } }

        public string PostFix { get { return "Service"; } }

        public string Namespace { get { return _producer.ServicesDefaultNamespace; } }

        public string AssemblyName { get { return _producer.ServicesAssemblyName; } }

        public string FullPath
        {
            get
            {
                // Combines the base namespace, service type name, services namespace and target
                // directory into a file path, then appends the producer's file extension.
                string path = Model.BaseType.GetFilePath(_producer.TargetBaseNamespace, TypeName, Namespace,
                    _producer.FullTargetDirectory, null) + _producer.FileExtension;
                return path;
            }
        }

        public CodeTypeDeclaration SetCodeType
        {
            get
            {
                // Lightweight entities have no set type, so null is returned. Because null is
                // never stored, the lightweight check runs again on each read.
                if (_setCodeType == null)
                {
                    if (_entity.IsLightWeight)
                        return null;

                    _setCodeType = (CodeTypeDeclaration)_producer.ModelProducer.AllTypes[_entity.Set];
                }
                return _setCodeType;
            }
        }

        public CodeTypeDeclaration RootEntityCodeType
        {
            // If the lookup yields null, nothing is cached and the lookup repeats on the next
            // read; the same holds for EntityCodeType.
            get { return _rootEntityCodeType ?? (_rootEntityCodeType = (CodeTypeDeclaration)_producer.ModelProducer.AllTypes[_entity.RootEntity]); }
        }

        public CodeTypeDeclaration EntityCodeType
        {
            get { return _entityCodeType ?? (_entityCodeType = (CodeTypeDeclaration)_producer.ModelProducer.AllTypes[_entity]); }
        }

        public CodeTypeDeclaration CodeType
        {
            get
            {
                if (_codeType == null)
                {
                    // Created once per entity and marked partial only when the producer generates
                    // per-entity partial types.
                    _codeType = new CodeTypeDeclaration(TypeName);
                    Helpers.AddGeneratedCodeAttribute(_codeType, _producer.ModelProducer.ProductionFlags);

                    if (_producer.IsPerEntityTypePartial)
                        _codeType.IsPartial = true;
                }
                return _codeType;
            }
        }

        public void Produce(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // All caches are cleared so type lookups from the previous entity are not reused for
            // this one.
            _entity = entity;
            _setCodeType = null;
            _codeType = null;
            _entityCodeType = null;
            _rootEntityCodeType = null;

            // Output goes to a temporary sibling file first, so the target is only replaced after
            // generation has finished writing.
            var tempPath = FullPath + ".tmp";

            try
            {
                string currentFileText;
                string safeRegionText = null;

                // this is to save user code (V1.8 SafeRegions)
                if (File.Exists(FullPath))
                {
                    using (var reader = new StreamReader(FullPath, _producer.OutputEncoding))
                    {
                        currentFileText = reader.ReadToEnd();
                    }

                    // Only the first "#region generator safe" marker and the first end marker are
                    // considered; if the end marker comes before the start, nothing is kept.
                    int iSafeRegionStart = currentFileText.IndexOf("#region generator safe");

                    if (iSafeRegionStart >= 0)
                    {
                        int iSafeRegionEnd = currentFileText.IndexOf("#endregion generator safe");

                        if (iSafeRegionEnd > iSafeRegionStart)
                        {
                            // Walks backwards from the marker: first through indentation to a line
                            // break, then through the line breaks to the last non-newline
                            // character, and steps forward one. For "}\r\n\r\n    #region
                            // generator safe" the kept text starts at the "\r\n\r\n" after "}", so
                            // the blank lines and indentation come along.
                            bool blankStarted = false;

                            while (iSafeRegionStart >= 0)
                            {
                                iSafeRegionStart--;

                                if (!blankStarted)
                                {
                                    if (currentFileText[iSafeRegionStart] == '\r' || currentFileText[iSafeRegionStart] == '\n')
                                        blankStarted = true;
                                }
                                else if (currentFileText[iSafeRegionStart] != '\r' && currentFileText[iSafeRegionStart] != '\n')
                                {
                                    iSafeRegionStart++;
                                    break;
                                }
                            }

                            // The length includes the end marker itself, so the kept text ends
                            // exactly after "#endregion generator safe".
                            safeRegionText = currentFileText.Substring(iSafeRegionStart,
                                iSafeRegionEnd - iSafeRegionStart + "#endregion generator safe".Length);
                        }
                    }
                }

                BaseProducer.CreateFileDirectory(tempPath, _producer);

                try
                {
                    // The write runs inside the sharing-violation wrapper; the writer is disposed
                    // before the temp file is moved.
                    IOUtilities.WrapSharingViolations(() =>
                    {
                        using (var writer = new StreamWriter(tempPath, false, _producer.OutputEncoding))
                        {
                            IndentedTextWriter iwriter;

                            // The RemoveDiffs production flag picks a writer variant; both write the
                            // same CodeDom output to the same stream.
                            if ((_producer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
                            {
                                iwriter = new NoDiffIndentedTextWriter(writer);
                            }
                            else
                            {
                                iwriter = new IndentedTextWriter(writer);
                            }

                            Produce(iwriter, safeRegionText);
                        }                        
                    });
                }
                catch (Exception ex)
                {
                    // When the helper maps the failure to a runtime exception, that exception is
                    // thrown instead; otherwise the original is rethrown with its stack intact.
                    GalreToRuntimeException sharingViolation = IOUtilities.GetSharingViolationException(tempPath, ex);
                    if (sharingViolation == null)
                        throw;

                    throw sharingViolation;
                }

                // check & update file only if it has been touched          
                if (File.Exists(tempPath))
                {
                    // The write event is raised before the target is overwritten, then the path is
                    // recorded among the generated files.
                    _producer.RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(FullPath));

                    BaseProducer.FileOverwrite(tempPath, FullPath, _producer, false);
                    _producer.AddToGeneratedFiles(FullPath);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported as an exception event tagged with this producer's type
                // name and then rethrown; the finally block still removes the temp file.
                _producer.RaiseProduction(this, ProductionEventArgs.CreateExceptionEvent(ex, "CodeProducerType", GetType().Name));
                throw;
            }
            finally
            {
                // force delete just in case
                File.Delete(tempPath);
            }
        }

        void Produce(TextWriter writer, string safeRegionText)
        {
            var compileUnit = new CodeCompileUnit();
            var codeNamespace = _producer.AddNamespace(Namespace);

            // The producer adds its signature to the type before the kept region and the methods.
            _producer.AddSignature(CodeType);

            if (safeRegionText != null)
            {
                // The kept region is added before any generated method, so it comes first among
                // the type's members. The trailing newline makes the next member start on its own
                // line.
                CodeType.Members.Add(new CodeSnippetTypeMember(safeRegionText + Environment.NewLine));
            }

            ProduceType();
            // The producer's WebServiceName acts as a format string, with the entity's full CLR
            // type name as its argument.
            WebServiceProducer.AddDocumentation(CodeType, string.Format(CultureInfo.CurrentCulture, _producer.WebServiceName, Entity.ClrFullTypeName), WebServiceProducer.WebServiceDescription);

            codeNamespace.Types.Add(CodeType);
            UserData.SetNamespace(CodeType, codeNamespace);

            _producer.AddFileName(FullPath);
            // Registered under its qualified name, for example "MyServices.CustomerService".
            _producer.AddType(Namespace + "." + CodeType.Name, CodeType);

            compileUnit.Namespaces.Add(codeNamespace);

            _producer.CodeDomProvider.GenerateCodeFromCompileUnit(compileUnit, writer, _producer.CodeGeneratorOptions);
        }

        private void ProduceType()
        {
            // Derives from System.Web.Services.WebService; the methods added next make up the
            // service surface.
            CodeType.BaseTypes.Add(new CodeTypeReference(typeof(System.Web.Services.WebService)));
            CreateMethods();
        }

        private void CreateMethods()
        {
            // Existing entities get no methods; the file still holds the class with its base type,
            // signature and any kept region.
            if (Entity.IsExisting)
                return;

            // all loadBy methods
            var list = new List<CodeMemberMethod>();

            // Load-by methods come from the user data attached to the generated entity type.
            // Sorting them fixes their order in the output, so it does not depend on dictionary
            // order.
            foreach (CodeMemberMethod method in UserData.GetLoadBy(EntityCodeType).Values)
            {
                list.Add(method);
            }

            list.Sort(new Helpers.CodeTypeMemberComparer<CodeMemberMethod>());

            foreach (var method in list)
            {
                WebServiceProducer.CreateLoadByMethod(CodeType, EntityCodeType, method, false, false);
            }

            // The set type's load-by methods are gathered the same way, after the entity's.
            if (SetCodeType != null)
            {
                list.Clear();

                foreach (CodeMemberMethod method in UserData.GetLoadBy(SetCodeType).Values)
                {
                    list.Add(method);
                }

                list.Sort(new Helpers.CodeTypeMemberComparer<CodeMemberMethod>());

                foreach (var method in list)
                {
                    WebServiceProducer.CreateLoadByMethod(CodeType, SetCodeType, method, false, false);
                }
            }

            // Methods are added in this order, so the output lists blob, delete, delete-by-key and
            // validate methods for the entity before those for the set, followed by the save
            // methods.
            WebServiceProducer.CreateBinaryLargeObjectMethods(CodeType, EntityCodeType, false);
            WebServiceProducer.CreateDeleteMethod(CodeType, EntityCodeType, UserData.GetDelete(EntityCodeType), false);
            WebServiceProducer.CreateDeleteByKeyMethod(CodeType, EntityCodeType, UserData.GetDelete(EntityCodeType), false);
            WebServiceProducer.CreateValidateMethod(CodeType, EntityCodeType, UserData.GetValidate(EntityCodeType), false);

            if (SetCodeType != null)
            {
                WebServiceProducer.CreateDeleteMethod(CodeType, SetCodeType, UserData.GetDelete(SetCodeType), false);
                WebServiceProducer.CreateDeleteByKeyMethod(CodeType, SetCodeType, UserData.GetDelete(SetCodeType), false);
            }

            WebServiceProducer.CreateSaveMethods(CodeType, EntityCodeType, WebServiceProducer.GetSaveMethod(EntityCodeType), false);

            if (SetCodeType != null)
            {
                WebServiceProducer.CreateSaveMethods(CodeType, SetCodeType, WebServiceProducer.GetSaveMethod(SetCodeType), false);
            }

            // Only methods whose metadata marks them as rules with a rule CLR type name become
            // external rule methods. Add throws if two members map to the same Method.
            var dict = new Dictionary<Method, CodeMemberMethod>();
            foreach (CodeTypeMember member in EntityCodeType.Members)
            {
                var method = member as CodeMemberMethod;
                if (method != null)
                {
                    var codeElement = UserData.GetMethod(method);
                    if (codeElement != null)
                    {
                        var mt = codeElement.MethodType;

                        if (mt == MethodType.Rule && codeElement.RuleClrTypeName != null)
                        {
                            dict.Add(codeElement, method);
                        }
                    }
                }
            }

            // Sorted by rule name so generated rule methods keep a steady order between runs.
            var methods = new List<KeyValuePair<Method, CodeMemberMethod>>(dict);
            methods.Sort(new MethodComparer());

            foreach (KeyValuePair<Method, CodeMemberMethod> pair in methods)
            {
                WebServiceProducer.CreateExternalRuleMethod(CodeType, EntityCodeType, pair.Key, pair.Value, false);
            }

            // The dictionary is reused for the set's rules; with no set type it stays empty and no
            // set rule methods are created.
            dict.Clear();

            if (SetCodeType != null)
            {
                foreach (CodeTypeMember member in SetCodeType.Members)
                {
                    var method = member as CodeMemberMethod;
                    if (method != null)
                    {
                        var codeElement = UserData.GetMethod(method);
                        if (codeElement != null)
                        {
                            var mt = codeElement.MethodType;

                            if (mt == MethodType.Rule && codeElement.RuleClrTypeName != null)
                            {
                                dict.Add(codeElement, method);
                            }
                        }
                    }
                }
            }

            methods = new List<KeyValuePair<Method, CodeMemberMethod>>(dict);
            methods.Sort(new MethodComparer());

            foreach (KeyValuePair<Method, CodeMemberMethod> pair in methods)
            {
                WebServiceProducer.CreateExternalRuleMethod(CodeType, SetCodeType, pair.Key, pair.Value, false);
            }
        }

        /// <summary>
        /// Orders rule pairs by Method.Name using string.CompareTo, which compares with the current
        /// culture.
        /// </summary>
        private class MethodComparer : IComparer<KeyValuePair<Method, CodeMemberMethod>>
        {
            public int Compare(KeyValuePair<Method, CodeMemberMethod> x, KeyValuePair<Method, CodeMemberMethod> y)
            {
                return x.Key.Name.CompareTo(y.Key.Name);
            }
        }
    }
}
