/*
 * Decorates CodeDom-generated service contract interfaces and data types with System.ServiceModel
 * and System.Runtime.Serialization attributes. Optional settings such as ProtectionLevel,
 * SessionMode, Name or IsOneWay are read from XML attributes on model elements by the paired
 * AddArgumentIfDefined and GetDefinedArgument helpers, which add an attribute argument only when a
 * value is actually present. CheckDuplicateMembersNames walks the project-derived base interfaces
 * through AddBaseNames and renames clashing operations with numeric suffixes. Set types become
 * collection data contracts, and their public methods are copied onto the item entity's service
 * interface. Other members decide which properties are data members, shorten data member names
 * shared by several types, and pick assembly references for desktop or Silverlight targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.ComponentModel;
using System.CodeDom;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.IO;

using GalreTo.Runtime;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// This producer generates WCF service description code that can be used to consume WCF services from .NET projects.
    /// </summary>
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Fills names with every member of the base entity's matching interface, keyed by the
        /// OperationContract Name argument when there is one and otherwise by the member name, then
        /// recurses one level up. It stops when the entity is not project derived or the base
        /// declaration cannot be resolved. Because names.Add is used, two inherited members with
        /// the same key raise ArgumentException.
        /// </summary>
        private void AddBaseNames(Dictionary<string, CodeTypeMember> names, Interface iface, CodeTypeDeclaration interfaceType)
        {
            if (iface == null || interfaceType == null)
                return;

            if (iface.Entity.IsProjectDerived)
            {
                // A proxy service interface is compared only with the base's proxy interface, and
                // a regular one only with the base's service interface, so the two contract
                // families never mix.
                Interface baseInterface = iface.IsProxyService ? iface.Entity.BaseEntity.ProxyServiceInterface : iface.Entity.BaseEntity.ServiceInterface;
                CodeTypeDeclaration baseInterfaceType = ResolveTypeDeclaration(baseInterface);
                if (baseInterfaceType != null)
                {
                    foreach (CodeTypeMember member in baseInterfaceType.Members)
                    {
                        string name = member.Name;
                        CodeAttributeDeclaration customAttribute = CodeDomUtilities.GetAttribute(member, new CodeAttributeDeclaration(new CodeTypeReference(typeof(OperationContractAttribute))), true);
                        if (customAttribute != null)
                        {
                            CodeAttributeArgument nameAttribute = CodeDomUtilities.GetArgument(customAttribute, "Name");
                            if (nameAttribute != null)
                            {
                                // The Name argument is expected to hold a CodePrimitiveExpression
                                // whose value is a string; any other expression makes the cast
                                // throw InvalidCastException.
                                name = (string)((CodePrimitiveExpression)nameAttribute.Value).Value;
                            }
                        }
                        names.Add(name, member);
                    }
                    // Each call climbs one level, so the chain ends at the first ancestor that is
                    // not project derived.
                    AddBaseNames(names, baseInterface, baseInterfaceType);
                }
            }
        }

        /// <summary>
        /// Gives every operation on interfaceType a contract name that differs from all inherited
        /// operations and from the members before it in the same interface. The check flag read
        /// first and set last means that later calls for the same declaration return at once.
        /// </summary>
        protected virtual void CheckDuplicateMembersNames(Interface iface, CodeTypeDeclaration interfaceType)
        {
            if (ServiceModelUserData.IsDuplicateMemberChecked(interfaceType))
                return;

            Dictionary<string, CodeTypeMember> names = new Dictionary<string, CodeTypeMember>();
            AddBaseNames(names, iface, interfaceType);

            foreach (CodeTypeMember member in interfaceType.Members)
            {
                string name = member.Name;
                CodeAttributeArgument nameAttribute = null;
                CodeAttributeDeclaration customAttribute = CodeDomUtilities.GetAttribute(member, new CodeAttributeDeclaration(new CodeTypeReference(typeof(OperationContractAttribute))), true);
                if (customAttribute != null)
                {
                    nameAttribute = CodeDomUtilities.GetArgument(customAttribute, "Name");
                    if (nameAttribute != null)
                    {
                        name = (string)((CodePrimitiveExpression)nameAttribute.Value).Value;
                    }
                }

                // For example, if "Load" is already taken, the loop tries "Load2" and then "Load3"
                // until a key is free. Because i starts at 2, the first duplicate gets the suffix
                // 2 and never 1.
                string alt = name;
                int i = 2;
                CodeTypeMember existing;
                while (names.TryGetValue(alt, out existing))
                {
                    alt = name + i.ToString();
                    i++;
                }

                // Only the contract name changes. member.Name is left as it is, so the CLR method
                // keeps its own name while the service exposes the suffixed one.
                if (alt != name)
                {
                    if (nameAttribute != null)
                    {
                        nameAttribute.Value = new CodePrimitiveExpression(alt);
                    }
                    else
                    {
                        // When the member had no Name argument, one is created. If the member had
                        // no OperationContract attribute either, that attribute is created and
                        // attached first.
                        nameAttribute = new CodeAttributeArgument("Name", new CodePrimitiveExpression(alt));
                        if (customAttribute == null)
                        {
                            customAttribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(OperationContractAttribute)));
                            member.CustomAttributes.Add(customAttribute);
                        }
                        customAttribute.Arguments.Add(nameAttribute);
                    }
                }
                // The chosen name is recorded so that members later in this loop also avoid it.
                names.Add(alt, member);
            }

            ServiceModelUserData.SetDuplicateMemberChecked(interfaceType);
        }

        /// <summary>
        /// Builds the ServiceContract attribute carrying the entity's namespace URL.
        /// ProtectionLevel and SessionMode arguments are added only when one of the model elements
        /// sets them.
        /// </summary>
        protected virtual CodeAttributeDeclaration CreateServiceContractAttribute(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            CodeAttributeDeclaration serviceContractAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(ServiceContractAttribute)));
            serviceContractAtt.Arguments.Add(new CodeAttributeArgument("Namespace", new CodePrimitiveExpression(entity.NamespaceUrl)));

            // The elements are tried in order, so a value on the entity wins and the project
            // element is used only when the entity has none.
            AddArgumentIfDefined<ProtectionLevel>(serviceContractAtt, new XmlElement[] { entity.Element, this.Project.Element }, "ProtectionLevel", ProtectionLevel.None);
            AddArgumentIfDefined<SessionMode>(serviceContractAtt, new XmlElement[] { entity.Element, this.Project.Element }, "SessionMode", SessionMode.Allowed);

            return serviceContractAtt;
        }

        /// <summary>
        /// Adds the argument from the first element that defines the property and reports whether
        /// any element did. When none does, the attribute is left unchanged.
        /// </summary>
        private static bool AddArgumentIfDefined<T>(CodeAttributeDeclaration att, IEnumerable<XmlElement> elements, string propertyName, T defaultValue)
        {
            foreach (XmlElement element in elements)
            {
                if (AddArgumentIfDefined<T>(att, element, propertyName, defaultValue))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the property under its ConvertUtilities.Camel form, but the attribute argument
        /// keeps the original property name. Enum values become enum field references built from
        /// the runtime type of defaultValue, and all other values become primitive expressions.
        /// </summary>
        private static bool AddArgumentIfDefined<T>(CodeAttributeDeclaration att, XmlElement element, string propertyName, T defaultValue)
        {
            bool defined;
            T value = GetDefinedArgument<T>(element, ConvertUtilities.Camel(propertyName), defaultValue, out defined);
            if (defined)
            {
                if (typeof(T).IsEnum)
                {
                    // defaultValue.GetType() supplies the enum type, so this branch relies on
                    // defaultValue being non-null. That always holds when T is an enum, because
                    // enums are value types.
                    att.Arguments.Add(new CodeAttributeArgument(propertyName, CodeDomUtilities.GetEnumValueExpression(defaultValue.GetType(), value.ToString())));
                }
                else
                {
                    att.Arguments.Add(new CodeAttributeArgument(propertyName, new CodePrimitiveExpression(value)));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the value from the first element that defines name and sets defined to true. If
        /// no element defines it, defined is false and default(T) is returned instead of
        /// defaultValue.
        /// </summary>
        private static T GetDefinedArgument<T>(IEnumerable<XmlElement> elements, string name, T defaultValue, out bool defined)
        {
            foreach (XmlElement element in elements)
            {
                T t = GetDefinedArgument<T>(element, name, defaultValue, out defined);
                if (defined)
                    return t;
            }
            defined = false;
            return default(T);
        }

        private static T GetDefinedArgument<T>(XmlElement element, string name, T defaultValue, out bool defined)
        {
            // The attribute is read in the producer's own XML namespace and passed through
            // ConvertUtilities.Nullify. A null result counts as not defined, and defaultValue is
            // returned unchanged.
            string val = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, name, "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", (string)null), true);
            if (val == null)
            {
                defined = false;
                return defaultValue;
            }
            defined = true;
            // Any non-null text counts as defined, even if the conversion cannot use it.
            // ConvertUtilities.ChangeType receives defaultValue along with the text.
            return ConvertUtilities.ChangeType<T>(val, defaultValue);
        }

        /// <summary>
        /// Overload for a model node. A null node is passed on as a null element, which produces an
        /// OperationContract attribute with no arguments.
        /// </summary>
        protected CodeAttributeDeclaration CreateOperationContractAttribute(Entity entity, Node node, string actionName)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (node == null)
                return CreateOperationContractAttribute(entity, (XmlElement)null, actionName);
            else
                return CreateOperationContractAttribute(entity, node.Element, actionName);
        }

        /// <summary>
        /// Name, ProtectionLevel and IsOneWay are taken only from the given element. Unlike the
        /// service contract, they never fall back to the entity or the project.
        /// </summary>
        protected virtual CodeAttributeDeclaration CreateOperationContractAttribute(Entity entity, XmlElement element, string actionName)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            CodeAttributeDeclaration operationContractAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(OperationContractAttribute)));
            if (element != null)
            {
                AddArgumentIfDefined<string>(operationContractAtt, new XmlElement[] { element }, "Name", null);
                AddArgumentIfDefined<ProtectionLevel>(operationContractAtt, new XmlElement[] { element }, "ProtectionLevel", ProtectionLevel.None);
                AddArgumentIfDefined<bool>(operationContractAtt, new XmlElement[] { element }, "IsOneWay", false);
                bool defined;
                // IsInitiating and IsTerminating are emitted only when the entity, or failing that
                // the project, explicitly sets SessionMode to Required. Those properties apply
                // only to sessionful contracts, so other session modes skip them.
                SessionMode sessionMode = GetDefinedArgument<SessionMode>(new XmlElement[] { entity.Element, this.Project.Element }, ConvertUtilities.Camel("SessionMode"), SessionMode.Allowed, out defined);
                if (defined && sessionMode == SessionMode.Required)
                {
                    AddArgumentIfDefined<bool>(operationContractAtt, new XmlElement[] { element }, "IsInitiating", true);
                    AddArgumentIfDefined<bool>(operationContractAtt, new XmlElement[] { element }, "IsTerminating", false);
                }
            }
            return operationContractAtt;
        }

        /// <summary>
        /// Turns a set (collection) type into a collection data contract with known types, and
        /// copies each public member of the set onto the service interface of its item entity.
        /// Instance methods gain the set as an extra first parameter.
        /// </summary>
        protected virtual void AddServiceInterfaceSetTypeDeclaration(Interface iface, CodeTypeDeclaration setType)
        {
            if (iface == null)
                throw new ArgumentNullException("iface");

            if (setType == null)
                throw new ArgumentNullException("setType");

            Set set = (Set)UserData.GetBaseType(setType);

            // The declaration is looked up through the parent producer's type table. A null result
            // stops generation with an internal exception that names the item entity.
            CodeTypeDeclaration itemType = (CodeTypeDeclaration)ParentProducer.AllTypes[set.ItemEntity];
            if (itemType == null)
            {
                throw new CodeFluentInternalException("entity=" + set.ItemEntity.DisplayName);
            }
            // The interface already attached to the item type is preferred. Only when none is
            // attached does the code resolve the declaration from iface.
            CodeTypeDeclaration serviceInterfaceType = iface.IsProxyService ? ServiceModelUserData.GetProxyServiceInterfaceType(itemType) : ServiceModelUserData.GetServiceInterfaceType(itemType);
            if (serviceInterfaceType == null)
            {
                serviceInterfaceType = ResolveTypeDeclaration(iface);
            }
            // The "setMethodsAdded" user data key is only read here. When it is present, neither
            // the attributes nor the methods are added again.
            if (serviceInterfaceType.UserData.Contains("setMethodsAdded"))
                return;

            // addEntity is true, so a KnownType attribute is added for the item entity and for
            // each of its descendants. TypeConversion.None selects the non-proxy CLR names even
            // when iface is a proxy service.
            AddKnownTypes(set.ItemEntity, setType, true, ServiceProducer.TypeConversion.None);
            CodeDomUtilities.EnsureAttribute(setType, new CodeAttributeDeclaration(
                new CodeTypeReference(typeof(CollectionDataContractAttribute)),
                new CodeAttributeArgument("Namespace", new CodePrimitiveExpression(set.NamespaceUrl)),
                new CodeAttributeArgument("ItemName", new CodePrimitiveExpression(set.ItemEntity.Name)))
                , true);

            foreach (CodeTypeMember setTypeMember in setType.Members)
            {
                if (CodeDomUtilities.IsPublic(setTypeMember.Attributes))
                {
                    // Non-method members reach GetServiceInterfaceMethod as null because of the as
                    // cast. A null result is skipped. Proxy services also convert project types to
                    // proxy types.
                    CodeMemberMethod newMember = GetServiceInterfaceMethod(iface, set.ItemEntity, serviceInterfaceType, setTypeMember as CodeMemberMethod, iface.IsProxyService ? ServiceProducer.TypeConversion.ProjectTypesToProxyTypes | ServiceProducer.TypeConversion.Translate : ServiceProducer.TypeConversion.Translate);
                    if (newMember != null)
                    {
                        if ((this.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
                        {
                            // With JSON enabled, the new modifier is cleared here, and the branch
                            // further down that would add it is skipped.
                            newMember.Attributes &= ~MemberAttributes.New;
                        }
                        if (!CodeDomUtilities.IsStatic(newMember.Attributes))
                        {
                            // The set parameter goes in at position 0 under a name made unique
                            // within the method. The member is then flagged so that later code
                            // treats that first parameter as the instance.
                            newMember.Parameters.Insert(0, CodeDomUtilities.GetUniqueParameter(newMember, ResolveType(null, set.ClrFullTypeName, iface.IsProxyService ? ServiceProducer.TypeConversion.ProjectTypesToProxyTypes | ServiceProducer.TypeConversion.Translate : ServiceProducer.TypeConversion.Translate), set.ParameterName));
                            ServiceModelUserData.SetFirstParamInstance(newMember);
                        }
                        CodeTypeDeclaration serviceItemInterfaceType = null;
                        if (set.ItemEntity.IsProjectDerived)
                        {
                            serviceItemInterfaceType = ResolveTypeDeclaration(set.ItemEntity.BaseEntity.ServiceInterface);
                        }
                        // The method is added only if the base item entity's service interface
                        // lacks an equivalent member. This keeps the derived interface from
                        // redeclaring an inherited operation.
                        if (serviceItemInterfaceType == null || CodeDomUtilities.GetSameMember(serviceItemInterfaceType, newMember, true) == null)
                        {
                            if ((this.JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson)
                            {
                                Method method = UserData.GetMethod((CodeMemberMethod)setTypeMember);
                                // The new modifier is added when the model method has an enabled
                                // base method with the same signature key, so the generated member
                                // hides the inherited interface member.
                                if (method != null && method.BaseMethod != null && IsEnabled(method.BaseMethod) && method.SignatureKey == method.BaseMethod.SignatureKey)
                                {
                                    newMember.Attributes |= MemberAttributes.New;
                                }
                            }
                            serviceInterfaceType.Members.Add(newMember);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flags that choose how model types are mapped in generated service code. EntityToService
        /// equals Translate, and ServiceToProxy equals both low bits. TypeTranslateProperty sits at
        /// 0x1000, away from those bits.
        /// </summary>
        [Flags]
        public enum TypeConversion
        {
            None = 0,
            ProjectTypesToProxyTypes = 0x01,
            Translate = 0x02,
            All = ProjectTypesToProxyTypes | Translate,
            EntityToService = Translate,
            ServiceToProxy = All,
            TypeTranslateProperty = 0x1000
        }

        /// <summary>
        /// Appends one KnownType attribute for the entity itself when addEntity is true, plus one
        /// for each descendant. Proxy CLR names are used whenever the ProjectTypesToProxyTypes bit
        /// is set, and plain CLR names otherwise.
        /// </summary>
        protected virtual void AddKnownTypes(Entity entity, CodeTypeDeclaration type, bool addEntity, TypeConversion typeConversion)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (type == null)
                throw new ArgumentNullException("type");

            if (addEntity)
            {
                if ((typeConversion & TypeConversion.ProjectTypesToProxyTypes) == TypeConversion.ProjectTypesToProxyTypes)
                {
                    type.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(KnownTypeAttribute).FullName, new CodeAttributeArgument(new CodeTypeOfExpression(entity.ProxyClrFullTypeName))));
                }
                else
                {
                    type.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(KnownTypeAttribute).FullName, new CodeAttributeArgument(new CodeTypeOfExpression(entity.ClrFullTypeName))));
                }
            }

            foreach (Entity descendant in entity.Descendants)
            {
                if ((typeConversion & TypeConversion.ProjectTypesToProxyTypes) == TypeConversion.ProjectTypesToProxyTypes)
                {
                    type.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(KnownTypeAttribute).FullName, new CodeAttributeArgument(new CodeTypeOfExpression(descendant.ProxyClrFullTypeName))));
                }
                else
                {
                    type.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(KnownTypeAttribute).FullName, new CodeAttributeArgument(new CodeTypeOfExpression(descendant.ClrFullTypeName))));
                }
            }
        }

        /// <summary>
        /// Decides whether a generated property is serialized as a data member. The
        /// property-changed switch property is always excluded. EntityState is excluded when it is
        /// serialized privately. Indexers, XmlIgnore properties and binary large object properties
        /// are also excluded. Properties with no model counterpart are included.
        /// </summary>
        protected virtual bool IsDataMember(CodeMemberProperty property, Property modelProperty)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            if (property.Name == this.ParentProducer.RaisePropertyChangedEventsPropertyName)
                return false;

            if (property.Name == "EntityState" && this.ParentProducer.PrivateEntityStateSerialization)
                return false;

            // A property with no setter is normally excluded. The exception is a settable,
            // serialized model property whose CodeDom setter is empty: it receives a setter that
            // writes the private backing field, so the serializer can assign it on
            // deserialization.
            if (!property.HasSet)
            {
                if (modelProperty == null)
                    return false;

                if (modelProperty.IsSet && modelProperty.IsIncludedInSerialization && property.SetStatements.Count == 0)
                {
                    property.HasSet = true;
                    property.SetStatements.Add(new CodeCommentStatement("NOTE: Added for support of WCF serialization."));
                    property.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), modelProperty.PrivateMemberName), new CodePropertySetValueReferenceExpression()));
                    return true;
                }
                return false;
            }

            // Properties with parameters are indexers and cannot be data members.
            if (property.Parameters.Count > 0)
                return false;

            if (CodeDomUtilities.GetAttribute(property, new CodeAttributeDeclaration(new CodeTypeReference(typeof(XmlIgnoreAttribute))), true) != null)
                return false;

            // The model property is checked only after the CodeDom checks, so properties that
            // exist only in generated code are accepted here.
            if (modelProperty == null)
                return true;

            if (modelProperty.IsBinaryLargeObject)
                return false;

            return true;
        }

        /// <summary>
        /// Holds the types that declare a data member property with one given name. Properties
        /// holds those property declarations, added in step with the types.
        /// </summary>
        internal class ListWithMembers : List<CodeTypeDeclaration>
        {
            public List<CodeMemberProperty> Properties = new List<CodeMemberProperty>();
        }

        /// <summary>
        /// When DataMembers optimization is on, finds the data member property names shared by the
        /// given types and gives them shorter serialized names through the DataMember Name
        /// argument. SerializationNamesMaxLength caps the length of those names.
        /// </summary>
        protected virtual void OptimizeSerialization(params CodeTypeDeclaration[] types)
        {
            if ((this.SerializationOptimization & SerializationOptimization.DataMembers) == SerializationOptimization.DataMembers)
            {
                Dictionary<string, ListWithMembers> propertiesByName = new Dictionary<string, ListWithMembers>();
                foreach (CodeTypeDeclaration type in types)
                {
                    foreach (CodeTypeMember member in type.Members)
                    {
                        CodeMemberProperty property = member as CodeMemberProperty;
                        if (property != null && CodeDomUtilities.GetAttribute(property, typeof(DataMemberAttribute)) != null)
                        {
                            ListWithMembers list;
                            if (!propertiesByName.TryGetValue(property.Name, out list))
                            {
                                list = new ListWithMembers();
                                propertiesByName.Add(property.Name, list);
                            }
                            list.Properties.Add(property);
                            list.Add(type);
                        }
                    }
                }

                List<string> candidateNames = new List<string>();
                foreach (var item in propertiesByName)
                {
                    // A name qualifies only when its list has as many entries as there are types.
                    // For example, with three types a name found on three properties qualifies,
                    // while one found on two does not.
                    if (item.Value.Count == types.Length)
                    {
                        candidateNames.Add(item.Key);
                    }
                }

                IDictionary<string, string> newNames = ShortNameUtilities.BuildShortNames(candidateNames.ToArray(), this.SerializationNamesMaxLength);

                // BuildShortNames returns the short name as the key and the original name as the
                // value, which is why Key and Value look swapped here.
                foreach (KeyValuePair<string, string> pair in newNames)
                {
                    string origName = pair.Value;
                    string newName = pair.Key;

                    foreach (var property in propertiesByName[origName].Properties)
                    {
                        // Every property in these lists was collected because it has a DataMember
                        // attribute, so attDecl is present.
                        var attDecl = CodeDomUtilities.GetAttribute(property, typeof(DataMemberAttribute));
                        CodeAttributeArgument nameArg = null;
                        foreach (CodeAttributeArgument att in attDecl.Arguments)
                        {
                            if (string.Compare(att.Name, "Name", true) == 0)
                            {
                                nameArg = att;
                                break;
                            }
                        }

                        // A Name argument that already exists, matched without regard to case, is
                        // left untouched. Only properties without one receive the short name.
                        if (nameArg == null)
                        {
                            nameArg = new CodeAttributeArgument("Name", new CodePrimitiveExpression(newName));
                            attDecl.Arguments.Add(nameArg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the SDK only for a real Silverlight version whose SDK has a known runtime path.
        /// A null result sends callers down the desktop framework path.
        /// </summary>
        private static SilverlightUtilities.SilverlightSdk GetSLSdk(SilverlightTargetVersion slVersion)
        {
            // Silverlight 1 and Unspecified have no SDK with WCF assemblies, so those targets fall back
            // to desktop references.
            if ((slVersion & SilverlightTargetVersion.Silverlight1) != SilverlightTargetVersion.Silverlight1
                && slVersion != SilverlightTargetVersion.Unspecified)
            {
                // The target flag value is cast directly to SilverlightVersion, so the two enums
                // are expected to share numeric values.
                var version = (SilverlightVersion)slVersion;
                var sdk = SilverlightUtilities.GetSdk(version);
                if (sdk != null && sdk.RuntimeInstallationPath != null)
                {
                    return sdk;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds two boolean descriptors, both defaulting to true: saveByRef at project and entity
        /// level, and publishService at entity level.
        /// </summary>
        protected override void BuildDescriptors(IList<Descriptor> descriptors)
        {
            base.BuildDescriptors(descriptors);
            descriptors.Add(BuildDescriptor("saveByRef", "bool", "true", "Save By Reference", "Determines if SaveByRef methods are added to services.", NodeType.Project, NodeType.Entity));
            descriptors.Add(BuildDescriptor("publishService", "bool", "true", "Publish Service", "Determines if the service is published for this entity. Supported mostly by UI producers.", NodeType.Entity));
        }

        /// <summary>
        /// Yields the service model and serialization assemblies, taken from the Silverlight SDK
        /// when one is found and otherwise from the locations of the desktop attribute types. JSON
        /// support adds the matching web extensions assembly in either case.
        /// </summary>
        public virtual IEnumerable<string> GetDesignReferences(SilverlightTargetVersion slVersion)
        {
            var sdk = GetSLSdk(slVersion);
            if (sdk != null)
            {
                yield return Path.Combine(sdk.RuntimeInstallationPath, "System.ServiceModel.dll");
                yield return Path.Combine(sdk.RuntimeInstallationPath, "System.Runtime.Serialization.dll");
                if ((this.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
                {
                    yield return Path.Combine(sdk.ClientLibrariesPath, "System.ServiceModel.Web.Extensions.dll");
                }
            }
            else
            {
                yield return typeof(OperationContractAttribute).Assembly.Location;
                yield return typeof(DataContractAttribute).Assembly.Location;
                if ((this.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
                {
                    yield return AssemblyUtilities.GetAssemblyPath("System.ServiceModel.Web");
                }
            }
        }

        /// <summary>
        /// A Silverlight target replaces the base references with the SDK's System and System.Xml.
        /// A desktop target keeps the base references and adds DataAnnotations on framework 4 or
        /// later when it can be located. The design references are then appended in both cases.
        /// </summary>
        protected override void AddReferences(IDictionary<string, object> context, IList<string> assemblies)
        {
            var sdk = GetSLSdk(this.SilverlightTargetVersion);
            if (sdk != null)
            {
                // NOTE: Silverlight has System.dll and System.Xml.dll versions in installed SDK...
                assemblies.Add(Path.Combine(sdk.RuntimeInstallationPath, "System.dll"));
                assemblies.Add(Path.Combine(sdk.RuntimeInstallationPath, "System.Xml.dll"));
            }
            else
            {
                base.AddReferences(context, assemblies);
                Version v = GetTargetFrameworkVersion(context, null);
                if (v != null && v.Major >= 4)
                {
                    string asmLocation = AssemblyUtilities.GetAssemblyPath("System.ComponentModel.DataAnnotations");
                    if (asmLocation != null)
                    {
                        assemblies.Add(asmLocation);
                    }
                }
            }
            foreach (string asm in GetDesignReferences(this.SilverlightTargetVersion))
            {
                assemblies.Add(asm);
            }
        }

        /// <summary>
        /// Runs the full base validation only when a proxy is being produced. Otherwise it runs the
        /// default validation.
        /// </summary>
        protected override void Validate(IList<string> errors, string memberName)
        {
            if (MustProduceProxy)
            {
                base.Validate(errors, memberName);
            }
            else
            {
                base.DefaultValidate(errors, memberName);
            }
        }

        /// <summary>
        /// Returns the same help page whatever node is passed.
        /// </summary>
        public override string GetHelpUrl(object node)
        {
            return "StandardProducers_ServiceObjectModel.html";
        }
    }
}
