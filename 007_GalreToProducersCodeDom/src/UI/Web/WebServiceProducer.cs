/*
 * Generates, through CodeDom, ASP.NET web service classes that wrap the methods of the model's
 * entities and sets. Produce(unit, ns) can build one global service in OneType, which holds
 * wrappers for load-by, delete, validate, save, static, rule and binary large object methods of
 * every enabled type. It can also hand each enabled entity to a WebServiceEntityProducer for its
 * own service. Most wrappers go through SetStandardWebMethodCharacteristics, which gives each a
 * WebMethod MessageName that is unique within the current service, tracked in _methodNames. When
 * Guids are replaced by strings, that method also rewrites Guid parameters as strings. Settings
 * are XML attributes on the producer's Element, each with a default.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Text;
using GalreTo.Model;
using System.Collections;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Producers.CodeDom.Resources;
using System.Xml.Serialization;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using System.Web.Services;
using System.Transactions;
using GalreTo.Runtime.Web.UI;
using System.Security;
using System.Security.Principal;
using System.Web;
using GalreTo.Model.Code;
using System.IO;
using System.Globalization;
using GalreTo.Model.Common;
using Method = GalreTo.Model.Code.Method;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Produces ASP.NET web services exposing the methods of the model's entities and sets.
    /// </summary>
    /// <include file="DocumentationTemplates/CodeExport.xml" path="h1[1]"/>
    /// <include file="DocumentationTemplates/CodeExport.xml" path="documentation/producer[@name='WebServiceProducer']/doc/*"/>
	[Category("Web Producers"), DisplayName("ASP.NET Web Service (Legacy)"), Producer("http://www.sytara.com/codefluent/producers.webservice/2005/1", "cfws")]
    public class WebServiceProducer : CodeDomWebServiceBaseProducer
    {
		/// <summary>
		/// Compile unit of the current run, stored at the start of Produce(unit, ns).
		/// CreateGetUserInfoMethod adds the user info type to its first namespace, so that method
		/// works only after Produce has set this field. Reconfigure sets it back to null.
		/// </summary>
		private CodeCompileUnit _unit;
		/// <summary>
		/// Used as a set of MessageName values already given out in the current service; the values
		/// stored are always null. ResetMethodNames empties it before each service, so uniqueness
		/// holds per service, not across the whole output.
		/// </summary>
		private Hashtable _methodNames;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebServiceProducer"/> class.
		/// </summary>
		public WebServiceProducer()
		{
			// The current-culture, case-insensitive comparer treats names that differ only in case
			// as the same. For example, "LoadById" and "loadbyid" collide, and the second one
			// receives a numeric suffix.
			this._methodNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
		}

		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='Producing']/*" />
		public override void Produce()
		{
			// Base production runs first. The configured WebServiceTypes value is then raised as a
			// production parameter named "WebServiceTypes".
			base.Produce();
			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebServiceTypes", WebServiceTypes));
		}

		/// <summary>
		/// Re-configurates this instance.
		/// </summary>
		protected override void Reconfigure()
		{
			base.Reconfigure();

			// A fresh table replaces the old one, so names given out under a previous
			// configuration are not counted against the next run. _unit stays null until
			// Produce(unit, ns) stores the new unit.
			this._methodNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
			this._unit = null;
		}

		/// <summary>
		/// Gets or sets the web service types to produce.
		/// </summary>
		/// <value>The web service types.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='WindowsTypes']/*" />
		[Category("Source Production"), DisplayName("Web Service Types"), Description("Defines the type of web services to produce.")]
		[DefaultValue(WebServiceTypes.Default), ModelLevel(ModelLevel.Project)]
		public virtual WebServiceTypes WebServiceTypes
		{
			get 
			{ 
				// Reads the "webServiceTypes" attribute and falls back to WebServiceTypes.Default
				// when it is absent. Produce tests the Global and PerEntity bits of this value
				// with a bitwise AND.
				return XmlUtilities.GetAttribute(this.Element, "webServiceTypes", WebServiceTypes.Default); 
			}
			set 
			{ 
				// The value is written back as the enum's ToString text, which is the form the
				// getter parses.
				XmlUtilities.SetAttribute(this.Element, "webServiceTypes", value.ToString()); 
			}
		}

		/// <summary>
		/// Gets the namespace suffix to use with additional services namespace.
		/// </summary>
		/// <value>The services namespace suffix.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='ServicesNamespaceSuffix']/*" />
		[Browsable(false)]
		public virtual string ServicesNamespaceSuffix
		{
			get 
			{
				// When no attribute is set, the suffix is NamespaceSuffix plus ".Services". With
				// the default NamespaceSuffix this gives ".Web.Services".
				return XmlUtilities.GetAttribute(this.Element, "servicesNamespaceSuffix", this.NamespaceSuffix + ".Services"); 
			}
		}

		/// <summary>
		/// Gets the additional services namespace.
		/// </summary>
		/// <value>The services namespace.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='ServicesDefaultNamespace']/*" />
		[Browsable(false)]
		public virtual string ServicesDefaultNamespace
		{
			get 
			{
				// The two strings are joined with no separator, so the suffix must supply its own
				// leading dot. For example, DefaultNamespace "Sample" with the default suffix
				// gives "Sample.Web.Services".
				return this.Project.DefaultNamespace + this.ServicesNamespaceSuffix; 
			}
		}

		/// <summary>
		/// Gets the services assembly name.
		/// </summary>
		/// <value>The services assembly name.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='ServicesAssemblyName']/*" />
		[Browsable(false)]
		public virtual string ServicesAssemblyName
		{
			get 
			{
				// Only the file name of OutputName is kept, without its directory and extension.
				// For example, "bin\Sample.Web.dll" becomes "Sample.Web".
				return Path.GetFileNameWithoutExtension(this.OutputName); 
			}
		}

		/// <summary>
		/// Gets the binary large object load method format.
		/// </summary>
		/// <value>The binary large object load method format.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='BinaryLargeObjectLoadMethodFormat']/*" />
		[Browsable(false)]
		public virtual string BinaryLargeObjectLoadMethodFormat
		{
			get 
			{ 
				// In this format, {0} is the property name and {1} is an optional suffix. For a
				// property named Photo, the load method passes null for {1} and gets
				// "LoadBlobPhoto", while the URL method passes "Url" and gets "LoadBlobPhotoUrl".
				return XmlUtilities.GetAttribute(this.Element, "binaryLargeObjectLoadMethodFormat", "LoadBlob{0}{1}");
			}
		}

		/// <summary>
		/// Gets the binary large object save method format.
		/// </summary>
		/// <value>The binary large object save method format.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='BinaryLargeObjectSaveMethodFormat']/*" />
		[Browsable(false)]
		public virtual string BinaryLargeObjectSaveMethodFormat
		{
			get 
			{ 
				// Only {0}, the property name, is used here. Photo gives "SaveBlobPhoto", and the
				// type name may later be put in front of it.
				return XmlUtilities.GetAttribute(this.Element, "binaryLargeObjectSaveMethodFormat", "SaveBlob{0}"); 
			}
		}

		/// <summary>
		/// Gets the namespace suffix.
		/// </summary>
		/// <value>The namespace suffix.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='NamespaceSuffix']/*" />
		[Browsable(false)]
		public virtual string NamespaceSuffix
		{
			get 
			{ 
				// Default ".Web". ServicesNamespaceSuffix builds on this value.
				return XmlUtilities.GetAttribute(this.Element, "namespaceSuffix", ".Web"); 
			}
		}

		/// <summary>
		/// Gets the by reference suffix.
		/// </summary>
		/// <value>The reference suffix.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='ByReferenceSuffix']/*" />
		[Browsable(false)]
		public virtual string ByReferenceSuffix
		{
			get 
			{ 
				// Added to the name of the by-reference save variant. For example, "CustomerSave"
				// becomes "CustomerSaveByRef".
				return XmlUtilities.GetAttribute(this.Element, "byReferenceSuffix", "ByRef");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the generated web services will contain page-specific methods.
		/// </summary>
		/// <value><c>true</c> if services will include page-specific methods; otherwise, <c>false</c>.</value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='MustProducePageMethods']/*" />
		[Browsable(false)]
		public virtual bool MustProducePageMethods
		{
			get 
			{
				// Reads "producePageMethods", default false. CreateLoadByMethod skips load-by
				// methods that UserData marks as page methods unless this is true.
				return XmlUtilities.GetAttribute(this.Element, "producePageMethods", false); 
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether Load methods must be generated.
		/// </summary>
		/// <value>
		/// <c>true</c> if Load methods must be generated; otherwise, <c>false</c>.
		/// </value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='MustProduceLoadMethods']/*" />
		[DisplayName("Produce Load Methods"), Description("Determines if Load methods must be produced.")]
		[DefaultValue(true), Category("Source Production"), ModelLevel(ModelLevel.Model)]
		public virtual bool MustProduceLoadMethods
		{
			// Reads "produceLoadMethods", default true. The setter stores the lower-case text
			// "true" or "false". When false, CreateLoadByMethod emits nothing.
			get { return XmlUtilities.GetAttribute(this.Element, "produceLoadMethods", true); }
			set { XmlUtilities.SetAttribute(this.Element, "produceLoadMethods", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether Save methods must be generated.
		/// </summary>
		/// <value>
		/// <c>true</c> if Save methods must be generated; otherwise, <c>false</c>.
		/// </value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='MustProduceSaveMethods']/*" />
		[DisplayName("Produce Save Methods"), Description("Determines if Save methods must be produced.")]
		[DefaultValue(true), Category("Source Production"), ModelLevel(ModelLevel.Model)]
		public virtual bool MustProduceSaveMethods
		{
			// Reads "produceSaveMethods", default true. Both CreateSaveMethods and the set variant
			// CreateSaveMethod return early when it is false.
			get { return XmlUtilities.GetAttribute(this.Element, "produceSaveMethods", true); }
			set { XmlUtilities.SetAttribute(this.Element, "produceSaveMethods", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether Delete methods must be generated.
		/// </summary>
		/// <value>
		/// <c>true</c> if Delete methods must be generated; otherwise, <c>false</c>.
		/// </value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='MustProduceDeleteMethods']/*" />
		[DisplayName("Produce Delete Methods"), Description("Determines if Delete methods must be produced.")]
		[DefaultValue(true), Category("Source Production"), ModelLevel(ModelLevel.Model)]
		public virtual bool MustProduceDeleteMethods
		{
			// Reads "produceDeleteMethods", default true. It controls both CreateDeleteMethod and
			// CreateDeleteByKeyMethod.
			get { return XmlUtilities.GetAttribute(this.Element, "produceDeleteMethods", true); }
			set { XmlUtilities.SetAttribute(this.Element, "produceDeleteMethods", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether Validate methods must be generated.
		/// </summary>
		/// <value>
		/// <c>true</c> if Validate methods must be generated; otherwise, <c>false</c>.
		/// </value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='MustProduceValidateMethods']/*" />
		[DisplayName("Produce Validate Methods"), Description("Determines if Validate methods must be produced.")]
		[DefaultValue(true), Category("Source Production"), ModelLevel(ModelLevel.Model)]
		public virtual bool MustProduceValidateMethods
		{
			// Reads "produceValidateMethods", default true. When false, CreateValidateMethod emits
			// nothing.
			get { return XmlUtilities.GetAttribute(this.Element, "produceValidateMethods", true); }
			set { XmlUtilities.SetAttribute(this.Element, "produceValidateMethods", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether External Rule methods must be generated.
		/// </summary>
		/// <value>
		/// <c>true</c> if External Rule methods must be generated; otherwise, <c>false</c>.
		/// </value>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='MustProduceRuleMethods']/*" />
		[DisplayName("Produce External Rule Methods"), Description("Determines if External Rule methods must be produced.")]
		[DefaultValue(true), Category("Source Production"), ModelLevel(ModelLevel.Model)]
		public virtual bool MustProduceRuleMethods
		{
			// Reads "produceRuleMethods", default true. When false, CreateExternalRuleMethod emits
			// nothing.
			get { return XmlUtilities.GetAttribute(this.Element, "produceRuleMethods", true); }
			set { XmlUtilities.SetAttribute(this.Element, "produceRuleMethods", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Determines whether the specified node is enabled.
		/// </summary>
		/// <param name="node">The node to test.</param>
		/// <param name="def">The default value to return if not flag is found.</param>
		/// <returns>
		/// 	<c>true</c> if the specified node is enabled for this producer; otherwise, <c>false</c>.
		/// </returns>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='IsEnabled']/*" />
		public override bool IsEnabled(Node node, bool def)
		{
			// The def argument is ignored. The static overload always applies its own default of
			// true when the node has no flag.
			return IsEnabled(node);
		}

		/// <summary>
		/// Determines whether the specified node is enabled.
		/// </summary>
		/// <param name="node">The node to test.</param>
		/// <returns>
		/// 	<c>true</c> if the specified node is enabled for this producer; otherwise, <c>false</c>.
		/// </returns>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='IsEnabled']/*" />
		public static bool IsEnabled(Node node)
		{
			// A null node is rejected with ArgumentNullException before any attribute is read.
			if (node == null)
				throw new ArgumentNullException("node");
			// A set is judged by its item entity's flag, so disabling an entity also disables its
			// set.
			if (node is Set)
				return IsEnabled(((Set)node).ItemEntity);
			// Reads the "enabled" attribute in the producer's own XML namespace on the node's
			// element. A missing attribute means the node is enabled.
			return XmlUtilities.GetAttribute(node.Element, "enabled", "http://www.sytara.com/codefluent/producers.webservice/2005/1", true);
		}

		/// <summary>
		/// Gives the name of the local Guid variable that holds a converted string parameter. For
		/// example, "id" becomes "idGuid". AddStringToGuidConversion declares this local, and
		/// AddArgument, AddKeyArgument, CreateMethodKeyParameter and CreateLoadByMethod refer to
		/// the same name. The naming rule must therefore stay the same in all of them.
		/// </summary>
		private static string GetGuidParameterName(string name)
		{
			return name + "Guid";
		}

        /// <summary>
        /// Emits three statements at the top of the collection that turn a string argument into a
        /// Guid. First the argument is reassigned through Nullify(arg, false). Then a Guid local is
        /// set from ToGuid(arg). Finally, a check throws when the text is present but produced
        /// Guid.Empty. They are inserted at indexes 0, 1 and 2, so they run before every statement
        /// already in the body. When this is called for several parameters, the conversion block of
        /// the last call ends up first.
        /// </summary>
        private void AddStringToGuidConversion(CodeTypeMember member, CodeStatementCollection statements, string nullifyName)
        {
            statements.Insert(0, new CodeAssignStatement(new CodeArgumentReferenceExpression(nullifyName), new CodeMethodInvokeExpression(Helpers.GetUtilityReferenceExpression(), "Nullify", new CodeArgumentReferenceExpression(nullifyName), CodeDomUtilities.CreateCodePrimitiveExpression(false))));
            // The local's requested name comes from GetGuidParameterName, which is the name that
            // argument expressions elsewhere refer to.
            CodeVariableDeclarationStatement guidVariable = CodeDomUtilities.GetUniqueVariable(member, typeof(Guid), GetGuidParameterName(nullifyName), new CodeMethodInvokeExpression(Helpers.GetUtilityReferenceExpression(), "ToGuid", new CodeArgumentReferenceExpression(nullifyName)));
            statements.Insert(1, guidVariable);
            // The condition is true when the argument is not equal to the string default, as
            // Helpers builds that test, and the converted Guid equals Guid.Empty. Text that yields
            // Guid.Empty is rejected only if it is not the default value.
            CodeBinaryOperatorExpression condition = new CodeBinaryOperatorExpression(
                Helpers.CreateNotEqualsDefaultValueExpression(this.ModelProducer, new CodeArgumentReferenceExpression(nullifyName), typeof(string).FullName),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(guidVariable.Name), "Equals", CodeDomUtilities.CreateGuidEmpty()), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true)));
            // Builds the exception text. For argument "id" with the value "abc", the text reads:
            // Parameter 'id', value 'abc' is not a Guid.
            CodeExpression[] messageParts = new CodeExpression[]
            {
                CodeDomUtilities.CreateCodePrimitiveExpression("Parameter '" + nullifyName + "', value '"),
                new CodeArgumentReferenceExpression(nullifyName),
                CodeDomUtilities.CreateCodePrimitiveExpression("' is not a Guid.")
            };
            // Index 2 places the check after both the Nullify assignment and the Guid declaration,
            // which it needs.
            statements.Insert(2, new CodeConditionStatement(condition, CodeDomUtilities.CreateThrow(typeof(GalreTo.Runtime.Web.GalreToRuntimeWebException), CodeDomUtilities.StringConcat(messageParts))));
        }

        /// <summary>
        /// Called before each service is built, so every service restarts its MessageName
        /// numbering.
        /// </summary>
        private void ResetMethodNames()
        {
            this._methodNames.Clear();
        }

        /// <summary>
        /// Returns the method name when it is unused. Otherwise it tries the name followed by 2, 3
        /// and so on until a free one is found. A second "Load" becomes "Load2". If "Load2" is
        /// already taken, even by a real method of that name, it moves on to "Load3". The returned
        /// name is recorded, so later calls never get it again.
        /// </summary>
        private string GetMessageName(CodeTypeMember method)
        {
            int index = 1;
            string name = method.Name;
            while (this._methodNames.ContainsKey(name))
            {
                ++index;
                name = method.Name + index;
            }
            this._methodNames.Add(name, null);
            return name;
        }

        /// <summary>
        /// Attaches a WebMethod attribute with a unique MessageName, makes the method public and
        /// adds it to the target type. When Guids are replaced by strings, it also rewrites the
        /// parameters that exist at that moment. Callers therefore add the wrapped parameters
        /// before calling this. Because the conversion statements are inserted at index 0, they run
        /// ahead of body statements added earlier or later.
        /// </summary>
        private void SetStandardWebMethodCharacteristics(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            // GetMessageName is called here, so the order in which wrappers reach this method
            // decides which one keeps the plain name and which one gets a number.
            method.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(WebMethodAttribute).FullName, new CodeAttributeArgument("MessageName", CodeDomUtilities.CreateCodePrimitiveExpression(this.GetMessageName(method)))));
            method.Attributes = MemberAttributes.Public;
            type.Members.Add(method);
            // Without Guid replacement, only the attribute, the visibility and membership in the
            // type are applied.
            if (!this.MustReplaceGuidsByStrings)
                return;
            foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
            {
                // Scalar string parameters are passed through Nullify(param, false) at the top of
                // the body. String arrays are left as they are.
                if (parameter.Type.BaseType == typeof(string).FullName && parameter.Type.ArrayRank == 0)
                    method.Statements.Insert(0, new CodeAssignStatement(new CodeArgumentReferenceExpression(parameter.Name), new CodeMethodInvokeExpression(Helpers.GetUtilityReferenceExpression(), "Nullify", new CodeArgumentReferenceExpression(parameter.Name), CodeDomUtilities.CreateCodePrimitiveExpression(false))));
                // A scalar Guid parameter becomes a string and gets the conversion block. The body
                // must refer to the "<name>Guid" local rather than the parameter. A parameter
                // already tested as a string above was not yet a Guid, so it never gets a second
                // Nullify.
                if (parameter.Type.BaseType == typeof(Guid).FullName && parameter.Type.ArrayRank == 0)
                {
                    parameter.Type = new CodeTypeReference(typeof(string).FullName);
                    this.AddStringToGuidConversion(method, method.Statements, parameter.Name);
                }
            }
        }

        /// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='Produce2']/*" />
        protected override void Produce(CodeCompileUnit unit, CodeNamespace ns)
        {
            // Stored first because CreateGetUserInfoMethod, which runs inside the global branch,
            // adds a type to this unit.
            this._unit = unit;
            // The global service is built only when the Global bit is set and the
            // WebServiceGlobalCreating event returns true.
            if ((this.WebServiceTypes & WebServiceTypes.Global) != 0 && this.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.WebServiceGlobalCreating, null, true)))
            {
                this.ResetMethodNames();
                // The runtime user-info method is emitted before the model wrappers. It is added
                // with a WebMethod attribute that has no MessageName, and it is not recorded in
                // _methodNames.
                this.CreateRuntimeMethods();
                this.CreateMethods();
                this.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.WebServiceGlobalCreated, null, true));
            }
            // Without the PerEntity bit, production ends after the global part.
            if ((this.WebServiceTypes & WebServiceTypes.PerEntity) == 0)
                return;
            // One helper instance serves every entity and receives this producer, so it can use
            // this producer's settings and Create methods.
            WebServiceEntityProducer webServiceEntityProducer = new WebServiceEntityProducer(this);
            foreach (Entity entity in this.Project.Entities)
            {
                // An entity is skipped if its enabled flag is false, if MustProduce rejects it, or
                // if the WebServiceEntityCreating event returns false.
                if (IsEnabled(entity) && this.MustProduce(entity) && this.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.WebServiceEntityCreating, entity, true)))
                {
                    // Each per-entity service restarts MessageName numbering, so the same wrapper
                    // name can appear in different entity services.
                    this.ResetMethodNames();
                    webServiceEntityProducer.Produce(entity);
                    this.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.WebServiceEntityCreated, entity, true));
                }
            }
        }

        /// <summary>
        /// The user-info method is the only runtime method built here.
        /// </summary>
        private void CreateRuntimeMethods()
        {
            this.CreateGetUserInfoMethod();
        }

        /// <summary>
        /// Does nothing when UserInfoTypeName is null. Otherwise it declares a partial type with
        /// six properties. The type's constructor copies the ASP.NET identity from
        /// HttpContext.Current when a context exists, and always copies the Windows identity from
        /// WindowsIdentity.GetCurrent. A web method named "Get" plus the type name is added to
        /// OneType and returns a new instance of this type.
        /// </summary>
        private void CreateGetUserInfoMethod()
        {
            if (this.UserInfoTypeName == null)
                return;
            CodeTypeDeclaration userInfoType = new CodeTypeDeclaration(this.UserInfoTypeName);
            Helpers.AddGeneratedCodeAttribute(userInfoType, this.ModelProducer.ProductionFlags);
            userInfoType.IsPartial = true;
            // The type goes into the first namespace of _unit, so _unit must be set and must hold
            // at least one namespace.
            this._unit.Namespaces[0].Types.Add(userInfoType);
            // The constructor below assigns fields named _windowsIdentityName, _aspNetIdentityName
            // and so on. Those names must match the backing fields that these AddProperty calls
            // generate for each property.
            Helpers.AddProperty(this.ModelProducer, userInfoType, (Property)null, "WindowsIdentityName", new CodeTypeReference(typeof(string)), (CodeTypeReference)null, (CodeExpression)null, true, false, false, false, false, true, true, true, false, false, false, (Helpers.CheckChangedCallback)null);
            Helpers.AddProperty(this.ModelProducer, userInfoType, (Property)null, "WindowsIdentityAuthenticationType", new CodeTypeReference(typeof(string)), (CodeTypeReference)null, (CodeExpression)null, true, false, false, false, false, true, true, true, false, false, false, (Helpers.CheckChangedCallback)null);
            Helpers.AddProperty(this.ModelProducer, userInfoType, (Property)null, "WindowsIdentityIsAuthenticated", new CodeTypeReference(typeof(bool)), (CodeTypeReference)null, (CodeExpression)null, true, false, false, false, false, true, true, true, false, false, false, (Helpers.CheckChangedCallback)null);
            Helpers.AddProperty(this.ModelProducer, userInfoType, (Property)null, "AspNetIdentityName", new CodeTypeReference(typeof(string)), (CodeTypeReference)null, (CodeExpression)null, true, false, false, false, false, true, true, true, false, false, false, (Helpers.CheckChangedCallback)null);
            Helpers.AddProperty(this.ModelProducer, userInfoType, (Property)null, "AspNetIdentityAuthenticationType", new CodeTypeReference(typeof(string)), (CodeTypeReference)null, (CodeExpression)null, true, false, false, false, false, true, true, true, false, false, false, (Helpers.CheckChangedCallback)null);
            Helpers.AddProperty(this.ModelProducer, userInfoType, (Property)null, "AspNetIdentityIsAuthenticated", new CodeTypeReference(typeof(bool)), (CodeTypeReference)null, (CodeExpression)null, true, false, false, false, false, true, true, true, false, false, false, (Helpers.CheckChangedCallback)null);
            CodeConstructor constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public;
            userInfoType.Members.Add(constructor);
            // HttpContext.Current is null outside an ASP.NET request. The condition below
            // therefore keeps the ASP.NET fields unassigned in that case.
            CodePropertyReferenceExpression currentContext = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(HttpContext)), "Current");
            CodeConditionStatement contextCondition = new CodeConditionStatement();
            contextCondition.Condition = new CodeBinaryOperatorExpression(currentContext, CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            // This is the expression HttpContext.Current.User.Identity. It is read once for each
            // of the three assignments inside the guarded block.
            CodePropertyReferenceExpression aspNetIdentity = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(currentContext, "User"), "Identity");
            contextCondition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_aspNetIdentityName"), new CodePropertyReferenceExpression(aspNetIdentity, "Name")));
            contextCondition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_aspNetIdentityAuthenticationType"), new CodePropertyReferenceExpression(aspNetIdentity, "AuthenticationType")));
            contextCondition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_aspNetIdentityIsAuthenticated"), new CodePropertyReferenceExpression(aspNetIdentity, "IsAuthenticated")));
            constructor.Statements.Add(contextCondition);
            // The same invocation expression object is reused, so the generated constructor calls
            // WindowsIdentity.GetCurrent once for each of the three fields.
            CodeMethodInvokeExpression windowsIdentity = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(WindowsIdentity)), "GetCurrent");
            constructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_windowsIdentityName"), new CodePropertyReferenceExpression(windowsIdentity, "Name")));
            constructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_windowsIdentityAuthenticationType"), new CodePropertyReferenceExpression(windowsIdentity, "AuthenticationType")));
            constructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_windowsIdentityIsAuthenticated"), new CodePropertyReferenceExpression(windowsIdentity, "IsAuthenticated")));
            CodeMemberMethod getMethod = new CodeMemberMethod();
            // The method is added to OneType, the global service type, before its name and body
            // are filled in.
            this.OneType.Members.Add(getMethod);
            getMethod.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(WebMethodAttribute).FullName));
            // For example, a UserInfoTypeName of "UserInfo" gives a web method named
            // "GetUserInfo".
            getMethod.Name = "Get" + this.UserInfoTypeName;
            getMethod.Attributes = MemberAttributes.Public;
            getMethod.ReturnType = new CodeTypeReference(userInfoType.Name);
            // The local is named "userInfo" unless that name is already used in the method.
            CodeVariableDeclarationStatement userInfoVariable = CodeDomUtilities.GetUniqueVariable(getMethod, getMethod.ReturnType, "userInfo", new CodeObjectCreateExpression(getMethod.ReturnType));
            getMethod.Statements.Add(userInfoVariable);
            getMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(userInfoVariable.Name)));
        }

        /// <summary>
        /// Scans every generated type of the model producer and returns the first one whose
        /// attached model type is the given one. It returns null when none matches.
        /// </summary>
        private CodeTypeDeclaration GetTypeDeclaration(BaseType entity)
        {
            foreach (CodeTypeDeclaration typeDeclaration in this.ModelProducer.AllTypes.Values)
            {
                if (UserData.GetBaseType(typeDeclaration) == entity)
                    return typeDeclaration;
            }
            return null;
        }

		/// <summary>
		/// Gets the save method.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='GetSaveMethod']/*" />
		internal CodeMemberMethod GetSaveMethod(CodeTypeDeclaration type)
		{
			// A set uses its own Save method directly.
			Set modelSet = UserData.GetBaseType(type) as Set;
			if (modelSet != null)
				return UserData.GetSave(type);
			// Anything that is neither a set nor an entity has no save method.
			Entity modelEntity = UserData.GetBaseType(type) as Entity;
			if (modelEntity == null)
				return null;
			// A project-derived entity resolves to its base entity's declaration, and the lookup
			// repeats up the chain until a non-derived entity is reached.
			if (modelEntity.IsProjectDerived)
            {
                CodeTypeDeclaration base_type = this.GetTypeDeclaration(modelEntity.BaseEntity);
                return this.GetSaveMethod(base_type);
            }
            return UserData.GetSave(type);
		}

		/// <summary>
		/// Follows BaseEntity up to the first entity that is not project-derived, then returns the
		/// LoadByKey method of that entity's declaration. It returns null when no declaration
		/// exists.
		/// </summary>
		private CodeMemberMethod GetLoadByKeyMethod(Entity entity)
		{
			if (entity.IsProjectDerived)
                return this.GetLoadByKeyMethod(entity.BaseEntity);
		    CodeTypeDeclaration typeDeclaration = this.GetTypeDeclaration(entity);
			if (typeDeclaration == null)
				return null;
			return UserData.GetLoadByKey(typeDeclaration);
		}

		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateMethods']/*" />
        private void CreateMethods()
        {
            // The types are copied out of the dictionary and sorted with
            // CodeTypeDeclarationComparer, so the output order, and with it the MessageName
            // numbering, follows the comparer.
            List<CodeTypeDeclaration> types = new List<CodeTypeDeclaration>();
            foreach (CodeTypeDeclaration typeDeclaration in this.ModelProducer.AllTypes.Values)
                types.Add(typeDeclaration);
            types.Sort(new Helpers.CodeTypeDeclarationComparer());
            foreach (CodeTypeDeclaration type in types)
            {
                BaseType modelType = UserData.GetBaseType(type);
                // A type with no model type skips the enabled test, which would throw on null, but
                // it still passes through MustProduce.
                if (modelType != null && !IsEnabled(modelType))
                    continue;
                if (!this.MustProduce(modelType))
                    continue;

                // Load-by methods are sorted by CodeTypeMemberComparer before wrapping. Each one
                // is wrapped with byKey false, and that call may add a by-key variant of its own.
                List<CodeMemberMethod> loadByMethods = new List<CodeMemberMethod>();
                foreach (CodeMemberMethod loadByMethod in UserData.GetLoadBy(type).Values)
                    loadByMethods.Add(loadByMethod);
                loadByMethods.Sort(new Helpers.CodeTypeMemberComparer<CodeMemberMethod>());
                foreach (CodeMemberMethod loadByMethod in loadByMethods)
                    this.CreateLoadByMethod(this.OneType, type, loadByMethod, false, true);
                // Delete and DeleteByKey both wrap the same model Delete. The fixed order of these
                // calls fixes which wrapper receives a suffixed MessageName on a clash.
                this.CreateDeleteMethod(this.OneType, type, UserData.GetDelete(type), true);
                this.CreateDeleteByKeyMethod(this.OneType, type, UserData.GetDelete(type), true);
                this.CreateValidateMethod(this.OneType, type, UserData.GetValidate(type), true);
                this.CreateSaveMethods(this.OneType, type, this.GetSaveMethod(type), true);
                // External rule methods are gathered in a Hashtable keyed by the model Method and
                // emitted only after every static method of the type.
                Hashtable ruleMethods = new Hashtable();
                foreach (CodeTypeMember typeMember in type.Members)
                {
                    CodeMemberMethod member = typeMember as CodeMemberMethod;
                    if (member == null)
                        continue;
                    Method method = UserData.GetMethod(member);
                    if (method == null)
                        continue;
                    switch (method.MethodType)
                    {
                        case MethodType.ExternalRule:
                            // Only rules with a CLR rule type name get a wrapper.
                            if (method.RuleClrTypeName != null)
                                ruleMethods.Add(method, member);
                            break;
                        // Set static methods are wrapped with a transaction store. The
                        // NoTransaction kind below is wrapped without one.
                        case MethodType.SetStatic:
                            this.CreateSetStaticMethod(this.OneType, type, member, true, true);
                            break;
                        case MethodType.SetStaticNoTransaction:
                            this.CreateSetStaticMethod(this.OneType, type, member, true, false);
                            break;
                        // Entity static methods are wrapped here without a transaction store.
                        case MethodType.EntityStatic:
                            this.CreateEntityStaticMethod(this.OneType, type, member, true, false);
                            break;
                    }
                }
                foreach (DictionaryEntry entry in ruleMethods)
                    this.CreateExternalRuleMethod(this.OneType, type, (Method)entry.Key, (CodeMemberMethod)entry.Value, true);
                // Binary large object methods come last for each type.
                this.CreateBinaryLargeObjectMethods(this.OneType, type, true);
            }
        }

        /// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateBinaryLargeObjectMethods']/*" />
        internal void CreateBinaryLargeObjectMethods(CodeTypeDeclaration targetType, CodeTypeDeclaration type, bool appendTypeName)
        {
            // Only entities reporting public binary large object properties get these methods.
            // Each property that is a binary large object gets a Load, a LoadUrl and a Save
            // method, but only when the entity resolves a LoadByKey method. Without it, nothing is
            // emitted for that property.
            Entity entity = UserData.GetBaseType(type) as Entity;
            if (entity == null || !entity.HasPublicBinaryLargeObjectProperties)
                return;
            foreach (Property property in entity.AllProperties)
            {
                if (property.IsBinaryLargeObject)
                {
                    CodeMemberMethod loadByKeyMethod = this.GetLoadByKeyMethod(entity);
                    if (loadByKeyMethod != null)
                    {
                        CodeMemberMethod loadMethod = this.CreateBinaryLargeObjectLoadMethod(targetType, type, appendTypeName, property, loadByKeyMethod);
                        // The URL method copies the parameters of the load method just built, so
                        // the load method must be created first.
                        this.CreateBinaryLargeObjectLoadByUrlMethod(targetType, type, appendTypeName, property, loadMethod);
                        this.CreateBinaryLargeObjectSaveMethod(targetType, type, appendTypeName, property, loadByKeyMethod);
                    }
                }
            }
        }

		/// <summary>
		/// Creates the binary large object save method.
		/// </summary>
		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateBinaryLargeObjectSaveMethod']/*" />
		private void CreateBinaryLargeObjectSaveMethod(CodeTypeDeclaration targetType, CodeTypeMember type, bool appendTypeName, ITypedObject property, CodeMemberMethod loadByKeyMethod)
		{
			// Builds a method that loads the entity from its key parameters and returns null when
			// no entity is found. It then calls SavePostedFile on the property with the blob
			// argument and returns the entity. With appendTypeName, Photo on type Customer gives
			// "CustomerSaveBlobPhoto".
			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.Attributes = MemberAttributes.Public;
			codeMethod.ReturnType = new CodeTypeReference(property.Entity.ClrFullTypeName);
			codeMethod.Name = string.Format(CultureInfo.CurrentCulture, this.BinaryLargeObjectSaveMethodFormat, property.Name);
			// AddEntityLoad adds the key parameters first, so the signature is the key parameters
			// followed by the blob parameter.
			CodeVariableDeclarationStatement entityVariable = this.AddEntityLoad(codeMethod, loadByKeyMethod, property.Entity);
			CodeParameterDeclarationExpression blobParameter = CodeDomUtilities.GetUniqueParameter(codeMethod, typeof(XmlSerializableBinaryLargeObject), "blob");
			codeMethod.Parameters.Add(blobParameter);
			if (appendTypeName)
				codeMethod.Name = type.Name + codeMethod.Name;
			else
				codeMethod.Name = codeMethod.Name;
			// This is emitted as a statement, so any value that SavePostedFile returns is
			// discarded.
			CodeExpression codeExpression = new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityVariable.Name) as CodeExpression, property.Name) as CodeExpression, "SavePostedFile", new CodeArgumentReferenceExpression(blobParameter.Name));
			codeMethod.Statements.Add(codeExpression);
			codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(entityVariable.Name)));
			// Called last, after the body is built. Guid conversion statements are inserted at
			// index 0, so they still run before the load.
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
		}

		/// <summary>
		/// Builds a method that returns a URL string from BinaryLargeObjectHttpHandler.BuildUrl
		/// instead of the data itself. It takes the same parameters as the load method, followed by
		/// fileExtension, fileExtensionSmall and thumbnailSize.
		/// </summary>
		private void CreateBinaryLargeObjectLoadByUrlMethod(CodeTypeDeclaration targetType, CodeTypeMember type, bool appendTypeName, ITypedObject property, CodeMemberMethod loadMethod)
		{
			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.Attributes = MemberAttributes.Public;
			codeMethod.ReturnType = new CodeTypeReference(typeof(string));
			// Passing "Url" as {1} gives, for example, "LoadBlobPhotoUrl", before any type-name
			// prefix.
			codeMethod.Name = string.Format(CultureInfo.CurrentCulture, this.BinaryLargeObjectLoadMethodFormat, property.Name, "Url");
			if (appendTypeName)
				codeMethod.Name = type.Name + codeMethod.Name;
			else
				codeMethod.Name = codeMethod.Name;
			// The load method has already been through SetStandardWebMethodCharacteristics, so any
			// Guid key there is already a string. These copies therefore need no conversion of
			// their own.
			foreach (CodeParameterDeclarationExpression loadByParameter in loadMethod.Parameters)
			{
				CodeParameterDeclarationExpression byMethodParameter = new CodeParameterDeclarationExpression(loadByParameter.Type, loadByParameter.Name);
				codeMethod.Parameters.Add(byMethodParameter);
			}
			CodeParameterDeclarationExpression fileExtensionParameter = CodeDomUtilities.GetUniqueParameter(codeMethod, typeof(string), "fileExtension");
			codeMethod.Parameters.Add(fileExtensionParameter);
			CodeParameterDeclarationExpression fileExtensionSmallParameter = CodeDomUtilities.GetUniqueParameter(codeMethod, typeof(bool), "fileExtensionSmall");
			codeMethod.Parameters.Add(fileExtensionSmallParameter);
			CodeParameterDeclarationExpression thumbnailSizeParameter = CodeDomUtilities.GetUniqueParameter(codeMethod, typeof(int), "thumbnailSize");
			codeMethod.Parameters.Add(thumbnailSizeParameter);
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			// The BuildUrl arguments are eight fixed values followed by one value per copied
			// parameter. The fixed values are the entity CLR type name, the property name, null,
			// fileExtension, null, null, fileExtensionSmall and thumbnailSize. The array is sized
			// to the parameter count plus 8 to fit them all.
			CodeExpression[] parameters = new CodeExpression[loadMethod.Parameters.Count + 8];
			int i = 0;
			parameters[i++] = CodeDomUtilities.CreateCodePrimitiveExpression(property.Entity.ClrFullTypeName);
			parameters[i++] = CodeDomUtilities.CreateCodePrimitiveExpression(property.Name);
			parameters[i++] = CodeDomUtilities.CreateCodePrimitiveExpression(null);
			parameters[i++] = new CodeArgumentReferenceExpression(fileExtensionParameter.Name);
			parameters[i++] = CodeDomUtilities.CreateCodePrimitiveExpression(null);
			parameters[i++] = CodeDomUtilities.CreateCodePrimitiveExpression(null);
			parameters[i++] = new CodeArgumentReferenceExpression(fileExtensionSmallParameter.Name);
			parameters[i++] = new CodeArgumentReferenceExpression(thumbnailSizeParameter.Name);
			// The key values are passed in the same order as the copied parameters, using the load
			// method's parameter names, which the copies keep.
			for (int j = 0; j < loadMethod.Parameters.Count; ++j)
				parameters[i++] = new CodeArgumentReferenceExpression(loadMethod.Parameters[j].Name);
			CodeExpression codeExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(BinaryLargeObjectHttpHandler)), "BuildUrl", parameters);
			codeMethod.Statements.Add(new CodeMethodReturnStatement(codeExpression));
		}

		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateBinaryLargeObjectLoadMethod']/*" />
		internal CodeMemberMethod CreateBinaryLargeObjectLoadMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, bool appendTypeName, Property property, CodeMemberMethod loadByKeyMethod)
		{
			// Builds a web method that loads the entity by key, returns null when it is not found,
			// and otherwise returns a new XmlSerializableBinaryLargeObject built from the
			// property's value. The method is also returned, so the URL method can copy its
			// parameters.
			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.Attributes = MemberAttributes.Public;
            // A null {1} formats as empty text. Photo therefore gives "LoadBlobPhoto".
            codeMethod.Name = string.Format(CultureInfo.CurrentCulture, this.BinaryLargeObjectLoadMethodFormat, property.Name, null);
			codeMethod.ReturnType = new CodeTypeReference(typeof(XmlSerializableBinaryLargeObject));
			if (appendTypeName)
				codeMethod.Name = type.Name + codeMethod.Name;
			else
				codeMethod.Name = codeMethod.Name;
			CodeVariableDeclarationStatement entityVariable = this.AddEntityLoad(codeMethod, loadByKeyMethod, property.Entity);
			// Registered after the load statements exist but before the blob variable is added.
			// Guid conversion statements still land at the top of the body.
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			CodeVariableDeclarationStatement blobVariable = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(XmlSerializableBinaryLargeObject), "blob");
			codeMethod.Statements.Add(blobVariable);
			// The initializer is set after the declaration is already in the body. This works
			// because the statement collection holds a reference to the same object.
			blobVariable.InitExpression = new CodeObjectCreateExpression(typeof(XmlSerializableBinaryLargeObject), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityVariable.Name) as CodeExpression, property.Name));
			codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(blobVariable.Name)));
			return codeMethod;
		}

		/// <summary>
		/// Adds one parameter per flattened key part to the method, through CreateKeyArguments. It
		/// then declares an entity local loaded with the static LoadByKey call and returns null
		/// when that local is null. The caller's return type must therefore accept null. The
		/// declaration is returned so that callers can refer to the local's final name.
		/// </summary>
		private CodeVariableDeclarationStatement AddEntityLoad(CodeMemberMethod method, CodeTypeMember loadByKeyMethod, Entity entity)
		{
			CodeExpression[] keyArguments = CreateKeyArguments(method, entity, null);
			// The local takes the entity's ParameterName, made unique among the method's names,
			// and is initialised by calling the static load method on the entity's CLR type.
			CodeVariableDeclarationStatement entityVariable = CodeDomUtilities.GetUniqueVariable(method, entity.ClrFullTypeName, entity.ParameterName, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ClrFullTypeName), loadByKeyMethod.Name, keyArguments));
			method.Statements.Add(entityVariable);
			CodeConditionStatement codeConditionStatement = new CodeConditionStatement();
			method.Statements.Add(codeConditionStatement);
			codeConditionStatement.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(entityVariable.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
			codeConditionStatement.TrueStatements.Add(new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(null)));
			return entityVariable;
		}

		/// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateExternalRuleMethod']/*" />
		internal void CreateExternalRuleMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, Method modelMethod, CodeMemberMethod codeMethod, bool appendTypeName)
		{
			// Builds a web method named after the rule, with the type name in front when
			// appendTypeName is set. It takes the model instance first, then copies of the rule's
			// parameters, and invokes the rule on that instance. It does not go through
			// SetStandardWebMethodCharacteristics, so it gets no MessageName and no Guid
			// rewriting.
			if (!this.MustProduceRuleMethods)
				return;
			BaseType modelType = UserData.GetBaseType(type);
			CodeMemberMethod newCodeMethod = new CodeMemberMethod();
			targetType.Members.Add(newCodeMethod);
			newCodeMethod.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(WebMethodAttribute).FullName));
			if (appendTypeName)
				newCodeMethod.Name = type.Name + codeMethod.Name;
			else
				newCodeMethod.Name = codeMethod.Name;
			newCodeMethod.Attributes = MemberAttributes.Public;
			newCodeMethod.ReturnType = codeMethod.ReturnType;
			// The argument array covers only the rule's own parameters. The leading instance
			// parameter is the call target, not an argument.
			CodeExpression[] arguments = new CodeExpression[codeMethod.Parameters.Count];
			newCodeMethod.Parameters.Add(new CodeParameterDeclarationExpression(modelType.ClrFullTypeName, "this"));
			int pos = 0;
			foreach (CodeParameterDeclarationExpression parameter in codeMethod.Parameters)
			{
				// Only each parameter's BaseType text and name are copied into the new
				// declaration.
				newCodeMethod.Parameters.Add(new CodeParameterDeclarationExpression(parameter.Type.BaseType, parameter.Name));
				arguments[pos++] = new CodeArgumentReferenceExpression(parameter.Name);
			}
			// When the model method declares a return type, the result is stored in a "ret" local
			// typed by the normalised return type name and then returned. Otherwise the call is
			// emitted as a plain statement.
			if (modelMethod.ReturnTypeName != null)
			{
				CodeVariableDeclarationStatement returnVariable = CodeDomUtilities.GetUniqueVariable(newCodeMethod, Helpers.NormalizeTypeName(this.LanguageCode, modelMethod.ReturnTypeName), "ret");
				newCodeMethod.Statements.Add(returnVariable);
				newCodeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(returnVariable.Name), new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("this"), codeMethod.Name, arguments)));
				newCodeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(returnVariable.Name)));
			}
			else
				newCodeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("this"), codeMethod.Name, arguments));
		}

		/// <summary>
		/// Reads "saveByRef" in the producer's XML namespace on the entity. When the attribute is
		/// absent, the entity's MustReadOnSave value is used.
		/// </summary>
		private static bool MustAddSaveByRef(Entity entity)
		{
			return XmlUtilities.GetAttribute(entity.Element, "saveByRef", "http://www.sytara.com/codefluent/producers.webservice/2005/1", entity.MustReadOnSave);
		}

        /// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateSaveMethods']/*" />
        internal void CreateSaveMethods(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelSave, bool appendTypeName)
        {
            // A set delegates to CreateSaveMethod. An entity gets a Save wrapper that takes the
            // entity, calls its save method and returns a bool named "saved". When
            // MustAddSaveByRef allows it, the entity also gets a second wrapper whose entity
            // parameter is passed by reference. Other types get nothing.
            if (!this.MustProduceSaveMethods || modelSave == null)
                return;
            if (UserData.GetBaseType(type) is Set set)
            {
                // For a set, the save method is looked up again through GetSaveMethod rather than
                // taken from modelSave. In CreateMethods both give the same method.
                this.CreateSaveMethod(targetType, type, this.GetSaveMethod(type), set, appendTypeName);
            }
            else
            {
                if (!(UserData.GetBaseType(type) is Entity entity))
                    return;
                CodeMemberMethod saveMethod = CodeDomUtilities.CopySignature(this.ModelProducer.LanguageCode, modelSave);
                // When the entity has a store, its name is recorded on the wrapper as the
                // transaction store.
                if (entity.Store != null)
                    UserData.SetTransactionStore(saveMethod, entity.Store.Name);
                if (appendTypeName)
                    saveMethod.Name = type.Name + modelSave.Name;
                else
                    saveMethod.Name = modelSave.Name;
                // The entity parameter is added after the copied signature's parameters. The save
                // call below is made on this parameter.
                saveMethod.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));
                this.SetStandardWebMethodCharacteristics(targetType, saveMethod);
                // Save is called with no arguments on the entity parameter, and its result is
                // returned as a bool.
                CodeVariableDeclarationStatement savedVariable = CodeDomUtilities.GetUniqueVariable(saveMethod, typeof(bool), "saved", new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(entity.ParameterName), modelSave.Name));
                saveMethod.Statements.Add(savedVariable);
                saveMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(savedVariable.Name)));
                if (!MustAddSaveByRef(entity))
                    return;
                CodeMemberMethod saveByRefMethod = CodeDomUtilities.CopySignature(this.ModelProducer.LanguageCode, modelSave);
                if (entity.Store != null)
                    UserData.SetTransactionStore(saveByRefMethod, entity.Store.Name);
                if (appendTypeName)
                    saveByRefMethod.Name = type.Name + modelSave.Name;
                else
                    saveByRefMethod.Name = modelSave.Name;
                // With the defaults, "CustomerSave" becomes "CustomerSaveByRef", and this wrapper
                // receives its own MessageName.
                saveByRefMethod.Name += this.ByReferenceSuffix;
                CodeParameterDeclarationExpression entityParameter = new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName);
                // The parameter is passed by reference, so the caller receives the entity as it
                // stands after the save call.
                entityParameter.Direction = FieldDirection.Ref;
                saveByRefMethod.Parameters.Add(entityParameter);
                this.SetStandardWebMethodCharacteristics(targetType, saveByRefMethod);
                CodeVariableDeclarationStatement savedByRefVariable = CodeDomUtilities.GetUniqueVariable(saveByRefMethod, typeof(bool), "saved", new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(entity.ParameterName), modelSave.Name));
                saveByRefMethod.Statements.Add(savedByRefVariable);
                saveByRefMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(savedByRefVariable.Name)));
            }
        }

		/// <summary>
		/// Copies the set's Save signature and adds the set itself as the last parameter. It then
		/// calls Save on that set argument, forwarding the model method's parameters by name, and
		/// ends with a return statement that has no value.
		/// </summary>
		private void CreateSaveMethod(CodeTypeDeclaration targetType, CodeTypeMember type, CodeMemberMethod modelSave, Set set, bool appendTypeName)
		{
			if (!this.MustProduceSaveMethods)
				return;
			if (modelSave == null)
				return;
			CodeMemberMethod codeMethod = CodeDomUtilities.CopySignature(this.ModelProducer.LanguageCode, modelSave);
			if (set.ItemEntity.Store != null)
				UserData.SetTransactionStore(codeMethod, set.ItemEntity.Store.Name);
			if (appendTypeName)
				codeMethod.Name = type.Name + modelSave.Name;
			else
				codeMethod.Name = modelSave.Name;
			codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(set.ClrFullTypeName, set.ParameterName));
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			// The forwarded names are taken from modelSave's parameters, so the copied signature
			// must keep those same names for the references to resolve.
			CodeExpression[] arguments = new CodeExpression[modelSave.Parameters.Count];
			int pos = 0;
			foreach (CodeParameterDeclarationExpression parameter in modelSave.Parameters)
				arguments[pos++] = new CodeArgumentReferenceExpression(parameter.Name);
			codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(set.ParameterName), modelSave.Name, arguments));
			codeMethod.Statements.Add(new CodeMethodReturnStatement());
		}

		/// <summary>
		/// Handles entities only. The wrapper takes the entity, calls Delete on it with no
		/// arguments and returns the result through a "ret" local that has Delete's return type.
		/// </summary>
		internal void CreateDeleteMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelDelete, bool appendTypeName)
		{
			if (!this.MustProduceDeleteMethods)
				return;
			if (modelDelete == null)
				return;
			var modelEntity = UserData.GetBaseType(type) as Entity;
			if (modelEntity == null)
				return;
			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.ReturnType = modelDelete.ReturnType;
			if (modelEntity.Store != null)
				UserData.SetTransactionStore(codeMethod, modelEntity.Store.Name);
			if (appendTypeName)
				codeMethod.Name = type.Name + modelDelete.Name;
			else
				codeMethod.Name = modelDelete.Name;
			// This is the only parameter; none of the model Delete method's own parameters are
			// added.
			codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(modelEntity.ClrFullTypeName, modelEntity.ParameterName));
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			CodeVariableDeclarationStatement retVar = CodeDomUtilities.GetUniqueVariable(codeMethod, modelDelete.ReturnType, "ret");
			codeMethod.Statements.Add(retVar);
			codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retVar.Name), new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(modelEntity.ParameterName), modelDelete.Name)));
			codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retVar.Name)));
		}

		/// <summary>
		/// Handles entities only. The wrapper takes the entity and a culture string, converts the
		/// string to a CultureInfo with ConvertUtilities.ToCultureInfo, and returns the result of
		/// Validate called with that culture.
		/// </summary>
		internal void CreateValidateMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelValidate, bool appendTypeName)
		{
			if (!this.MustProduceValidateMethods)
				return;
			if (modelValidate == null)
				return;
			var modelEntity = UserData.GetBaseType(type) as Entity;
			if (modelEntity == null)
				return;

			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.ReturnType = modelValidate.ReturnType;
			if (appendTypeName)
				codeMethod.Name = type.Name + modelValidate.Name;
			else
				codeMethod.Name = modelValidate.Name;
			codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(modelEntity.ClrFullTypeName, modelEntity.ParameterName));
			// GetUniqueParameter keeps the culture parameter's name from colliding with the entity
			// parameter's name. Parameters[1] below relies on the culture parameter being second.
			codeMethod.Parameters.Add(CodeDomUtilities.GetUniqueParameter(codeMethod, typeof(string), "culture"));
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			CodeVariableDeclarationStatement cultureVar = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(CultureInfo), "c");
			codeMethod.Statements.Add(cultureVar);
			// ConvertUtilities is referenced by its simple type name, so the generated code must
			// be able to resolve that name.
			cultureVar.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("ConvertUtilities"), "ToCultureInfo", new CodeArgumentReferenceExpression(codeMethod.Parameters[1].Name));
			CodeVariableDeclarationStatement retVar = CodeDomUtilities.GetUniqueVariable(codeMethod, modelValidate.ReturnType, "ret");
			codeMethod.Statements.Add(retVar);
			codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retVar.Name), new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(modelEntity.ParameterName), modelValidate.Name, new CodeVariableReferenceExpression(cultureVar.Name))));
			codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retVar.Name)));
		}

		/// <summary>
		/// Under Guid replacement, a Guid parameter is referenced through its "&lt;name&gt;Guid"
		/// local. That local only exists after SetStandardWebMethodCharacteristics has rewritten
		/// the parameter, which the callers do after building these arguments.
		/// </summary>
		private CodeArgumentReferenceExpression AddArgument(CodeParameterDeclarationExpression parameter)
		{
			if (this.MustReplaceGuidsByStrings && parameter.Type.BaseType == typeof(Guid).FullName)
				return new CodeArgumentReferenceExpression(GetGuidParameterName(parameter.Name));
			return new CodeArgumentReferenceExpression(parameter.Name);
		}

		/// <summary>
		/// The cast assumes the type is a set; any other type throws. When transaction is true,
		/// ItemEntity.Store must not be null. Each model parameter is copied with its direction,
		/// and the static method is called on the set's CLR type.
		/// </summary>
		internal void CreateSetStaticMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelMethod, bool appendTypeName, bool transaction)
		{
			Set modelSet = (Set)UserData.GetBaseType(type);
			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.ReturnType = modelMethod.ReturnType;
			if (transaction)
				UserData.SetTransactionStore(codeMethod, modelSet.ItemEntity.Store.Name);
			if (appendTypeName)
				codeMethod.Name = type.Name + modelMethod.Name;
			else
				codeMethod.Name = modelMethod.Name;
			// The arguments are built before SetStandardWebMethodCharacteristics runs. They can
			// already name the Guid locals that the call will later create.
			CodeExpression[] arguments = new CodeExpression[modelMethod.Parameters.Count];
			for (int i = 0; i < modelMethod.Parameters.Count; ++i)
			{
				var parameter = modelMethod.Parameters[i];
				var newParameter = new CodeParameterDeclarationExpression(parameter.Type, parameter.Name);
				newParameter.Direction = parameter.Direction;
				codeMethod.Parameters.Add(newParameter);
				arguments[i] = this.AddArgument(newParameter);
			}
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			// A return type is treated as void when it is null, has an empty BaseType, or is
			// System.Void. In that case the call is emitted without a result variable.
			if (modelMethod.ReturnType != null && !string.IsNullOrEmpty(modelMethod.ReturnType.BaseType) && modelMethod.ReturnType.BaseType != typeof(void).FullName)
			{
				var retVar = CodeDomUtilities.GetUniqueVariable(codeMethod, codeMethod.ReturnType, "ret");
				codeMethod.Statements.Add(retVar);
				codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retVar.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(modelSet.ClrFullTypeName), modelMethod.Name, arguments)));
				codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retVar.Name)));
			}
			else
				codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(modelSet.ClrFullTypeName), modelMethod.Name, arguments));
		}

		/// <summary>
		/// Works like CreateSetStaticMethod, but casts to an entity and calls the static method on
		/// the entity's CLR type. CreateMethods always passes false for transaction here, so Store
		/// is not read on that path.
		/// </summary>
		internal void CreateEntityStaticMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelMethod, bool appendTypeName, bool transaction)
		{
			Entity modelEntity = (Entity)UserData.GetBaseType(type);
			CodeMemberMethod codeMethod = new CodeMemberMethod();
			codeMethod.ReturnType = modelMethod.ReturnType;
			if (transaction)
				UserData.SetTransactionStore(codeMethod, modelEntity.Store.Name);
			if (appendTypeName)
				codeMethod.Name = type.Name + modelMethod.Name;
			else
				codeMethod.Name = modelMethod.Name;
			CodeExpression[] arguments = new CodeExpression[modelMethod.Parameters.Count];
			for (int i = 0; i < modelMethod.Parameters.Count; ++i)
			{
				var parameter = modelMethod.Parameters[i];
				var newParameter = new CodeParameterDeclarationExpression(parameter.Type, parameter.Name);
				newParameter.Direction = parameter.Direction;
				codeMethod.Parameters.Add(newParameter);
				arguments[i] = this.AddArgument(newParameter);
			}
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			if (modelMethod.ReturnType != null && !string.IsNullOrEmpty(modelMethod.ReturnType.BaseType) && modelMethod.ReturnType.BaseType != typeof(void).FullName)
			{
				var retVar = CodeDomUtilities.GetUniqueVariable(codeMethod, codeMethod.ReturnType, "ret");
				codeMethod.Statements.Add(retVar);
				codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retVar.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(modelEntity.ClrFullTypeName), modelMethod.Name, arguments)));
				codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retVar.Name)));
			}
			else
				codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(modelEntity.ClrFullTypeName), modelMethod.Name, arguments));
		}

		/// <summary>
		/// Adds the flattened key parameters to the method as a side effect and returns the
		/// matching argument expressions, in key order.
		/// </summary>
		private CodeExpression[] CreateKeyArguments(CodeMemberMethod method, Entity entity, string argumentName)
		{
			ArrayList arguments = new ArrayList();
			this.CreateKeyArguments(method, entity, argumentName, arguments);
			CodeExpression[] result = new CodeExpression[arguments.Count];
			arguments.CopyTo(result);
			return result;
		}

		/// <summary>
		/// A key property that refers to another project entity is expanded into that entity's
		/// keys, with the property name added to the name prefix. For example, an Order keyed by
		/// Customer, whose key is Id, gets the parameter "customerId". The null prefix plus
		/// "Customer" plus "Id" gives "CustomerId", which is then camel-cased.
		/// </summary>
		private void CreateKeyArguments(CodeMemberMethod method, Entity entity, string argumentName, ArrayList args)
		{
			foreach (Property keyProperty in entity.KeyProperties)
			{
				if (keyProperty.ProjectEntity != null)
					this.CreateKeyArguments(method, keyProperty.ProjectEntity, argumentName + keyProperty.Name, args);
				else
					args.Add(this.AddKeyArgument(method, keyProperty, argumentName));
			}
		}

		/// <summary>
		/// Requires an entity with a LoadByKey method. The name is the Delete name plus
		/// ByKeySuffix, with the type name in front when appendTypeName is set. The body loads the
		/// entity from key parameters and calls Delete only if the entity was found. Otherwise
		/// "ret" keeps its initial false.
		/// </summary>
		internal void CreateDeleteByKeyMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelDelete, bool appendTypeName)
		{
			if (!this.MustProduceDeleteMethods)
				return;
			if (modelDelete == null)
				return;
			if (!(UserData.GetBaseType(type) is Entity entity))
				return;
			CodeMemberMethod loadByKeyMethod = this.GetLoadByKeyMethod(entity);
			if (loadByKeyMethod == null)
				return;
			CodeMemberMethod codeMethod = CodeDomUtilities.CopySignature(this.ModelProducer.LanguageCode, modelDelete);
            if (entity.Store != null)
                UserData.SetTransactionStore(codeMethod, entity.Store.Name);
            if (appendTypeName)
                codeMethod.Name = type.Name + modelDelete.Name + this.ByKeySuffix;
            else
                codeMethod.Name = modelDelete.Name + this.ByKeySuffix;
			// The key parameters are added before SetStandardWebMethodCharacteristics, so Guid
			// keys are rewritten to strings there. AddKeyArgument already returns references to
			// the "<name>Guid" locals.
			CodeExpression[] keyArguments = this.CreateKeyArguments(codeMethod, entity, null);
			this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
			CodeVariableDeclarationStatement retVar = CodeDomUtilities.GetUniqueVariable(codeMethod, modelDelete.ReturnType, "ret");
			retVar.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(false);
			codeMethod.Statements.Add(retVar);
			CodeVariableDeclarationStatement entityVariable = CodeDomUtilities.GetUniqueVariable(codeMethod, entity.ClrFullTypeName, entity.ParameterName, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ClrFullTypeName), loadByKeyMethod.Name, keyArguments));
			codeMethod.Statements.Add(entityVariable);
			CodeConditionStatement codeConditionStatement = new CodeConditionStatement();
			codeMethod.Statements.Add(codeConditionStatement);
			codeConditionStatement.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(entityVariable.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
			// Delete's own parameters are forwarded by name. These names come from the copied
			// signature, so they exist on this method.
			CodeExpression[] arguments = new CodeExpression[modelDelete.Parameters.Count];
			int pos = 0;
			foreach (CodeParameterDeclarationExpression parameter in modelDelete.Parameters)
				arguments[pos++] = new CodeArgumentReferenceExpression(parameter.Name);
			codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retVar.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(entityVariable.Name), modelDelete.Name, arguments)));
			codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retVar.Name)));
		}

		/// <summary>
		/// Adds one parameter with the key's CLR type and a camel-cased name. The name may be
		/// adjusted to be unique. It returns a reference either to that parameter or, for a Guid
		/// key under replacement, to its Guid local.
		/// </summary>
		private CodeExpression AddKeyArgument(CodeMemberMethod method, ITypedObject keyProperty, string argumentName)
		{
			CodeParameterDeclarationExpression paramExpression = CodeDomUtilities.GetUniqueParameter(method, keyProperty.ClrFullTypeName, ConvertUtilities.Camel(argumentName + keyProperty.Name));
			method.Parameters.Add(paramExpression);
			if (this.MustReplaceGuidsByStrings && keyProperty.ClrFullTypeName == typeof(Guid).FullName)
				return new CodeArgumentReferenceExpression(GetGuidParameterName(paramExpression.Name));
			return new CodeArgumentReferenceExpression(paramExpression.Name);
		}

		/// <summary>
		/// Emits code that loads an entity from key arguments and throws a
		/// GalreToRuntimeWebException (web runtime) naming the key values when nothing is found.
		/// </summary>
		private void AddLoadEntityCode(CodeTypeMember member, CodeStatementCollection statements, string parameterName, string parameterFullTypeName, bool appendParameterName, Entity entity, CodeExpression[] keyArguments)
		{
			// The local starts as null and is assigned on the next statement. GetLoadByKeyMethod
			// must resolve for this entity, because its Name is read directly.
			CodeVariableDeclarationStatement entityVariable = CodeDomUtilities.GetUniqueVariable(member, parameterFullTypeName, parameterName, CodeDomUtilities.CreateCodePrimitiveExpression(null));
			statements.Add(entityVariable);
			statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(entityVariable.Name), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ClrFullTypeName), this.GetLoadByKeyMethod(entity).Name, keyArguments)));
			ArrayList errorStringsList = new ArrayList();
			// The message reads, for example: Cannot load 'Customer' with key value ' followed by
			// customerId and then '. When the key has several parts, their values are joined with
			// no separator.
			errorStringsList.Add(CodeDomUtilities.CreateCodePrimitiveExpression(@"Cannot load '" + entity.Name + @"' with key value '"));
			this.BuildErrorStrings(entity, errorStringsList, parameterName, appendParameterName);
			errorStringsList.Add(CodeDomUtilities.CreateCodePrimitiveExpression("'."));
			CodeExpression[] errorStrings = new CodeExpression[errorStringsList.Count];
			errorStringsList.CopyTo(errorStrings);
			statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(entityVariable.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null)),
				CodeDomUtilities.CreateThrow(typeof(GalreTo.Runtime.Web.GalreToRuntimeWebException), CodeDomUtilities.StringConcat(errorStrings))));
		}

		/// <summary>
		/// Walks the keys the same way CreateMethodKeyParameter does and adds a reference to each
		/// key argument, so the error message shows the values the caller passed. With
		/// appendParameterName, the name is the prefix plus the key name. The result is
		/// camel-cased, so "customer" plus "Id" gives "customerId".
		/// </summary>
		private void BuildErrorStrings(Entity entity, ArrayList al, string parameterName, bool appendParameterName)
		{
			foreach (Property keyProperty in entity.KeyProperties)
			{
				if (keyProperty.ProjectEntity != null)
					this.BuildErrorStrings(keyProperty.ProjectEntity, al, parameterName + keyProperty.Name, appendParameterName);
				else
				{
					string name;
					if (appendParameterName)
						name = parameterName + keyProperty.Name;
					else
						name = keyProperty.Name;
					name = ConvertUtilities.Camel(name);
					al.Add(new CodeArgumentReferenceExpression(name));
				}
			}
		}
        /// <include file="include.xml" path="documentation/doc/producer[@name='WebServiceProducer']/members/member[@name='CreateLoadByMethod']/*" />
        internal void CreateLoadByMethod(CodeTypeDeclaration targetType, CodeTypeDeclaration type, CodeMemberMethod modelLoadBy, bool byKey, bool appendTypeName)
        {
            // Wraps a static load-by method unless Load methods are turned off, or it is a page
            // method and page methods are not produced. In by-key mode, each entity-typed
            // parameter is replaced by that entity's key parts, and load code is added that turns
            // them back into the entity before the call.
            if (!this.MustProduceLoadMethods)
                return;
            if (UserData.IsPageMethod(type, modelLoadBy) && !this.MustProducePageMethods)
                return;
            CodeMemberMethod codeMethod = CodeDomUtilities.CopySignature(this.ModelProducer.LanguageCode, modelLoadBy);
            // The type name is put in front of the name when requested, and by-key variants also
            // get ByKeySuffix. For example, "CustomerLoadByOrder" becomes
            // "CustomerLoadByOrderByKey".
            if (appendTypeName)
                codeMethod.Name = type.Name + codeMethod.Name;
            else
                codeMethod.Name = codeMethod.Name;
            if (byKey)
                codeMethod.Name = codeMethod.Name + this.ByKeySuffix;
            // This runs before any key expansion. Only the copied parameters are rewritten from
            // Guid to string here, and CreateMethodKeyParameter handles Guid keys itself. The
            // plain variant also gets its MessageName before the recursive by-key call below.
            this.SetStandardWebMethodCharacteristics(targetType, codeMethod);
            string parameterName = null;
            BaseType baseType = UserData.GetBaseType(type);
            if (baseType != null)
            {
                if (!byKey)
                {
                    bool hasEntityParameter = false;
                    foreach (CodeParameterDeclarationExpression parameter in modelLoadBy.Parameters)
                    {
                        // Looking up Project.Entities by the parameter's type name gives null when
                        // the type is not an entity.
                        if (this.Project.Entities[parameter.Type.BaseType] != null)
                        {
                            hasEntityParameter = true;
                            break;
                        }
                    }
                    if (hasEntityParameter)
                        this.CreateLoadByMethod(targetType, type, modelLoadBy, true, appendTypeName);
                }
                // The return type becomes the entity's or set's CLR type. When the model method
                // returns a lightweight list, its own return type name is used instead.
                codeMethod.ReturnType = new CodeTypeReference(baseType.ClrFullTypeName);
                Method method = UserData.GetMethod(modelLoadBy);
                if (method != null && method.ReturnsLightWeightList)
                    codeMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(this.LanguageCode, method.ReturnTypeName));
            }
            Entity modelEntity = baseType as Entity;
            if (modelEntity != null)
                parameterName = modelEntity.ParameterName;
            Set modelSet = baseType as Set;
            if (modelSet != null)
            {
                parameterName = modelSet.ParameterName;
                // For sets of lightweight items, the return type comes from the model method's
                // ReturnTypeName. This requires UserData.GetMethod to resolve for the method.
                if (modelSet.ItemEntity.IsLightWeight)
                    codeMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(this.LanguageCode, UserData.GetMethod(modelLoadBy).ReturnTypeName));
            }
            // When the type is neither an entity nor a set, no body is emitted.
            if (parameterName == null)
                return;
            ArrayList argumentList = new ArrayList();
            int pos = 0;
            // pos is the index in codeMethod.Parameters that matches the current model parameter.
            // For example, if the entity parameter is at index 1 and the entity's key has two
            // parts, that parameter is removed and two key parameters are inserted there. pos then
            // becomes 1 + 2 - 1 = 2, the ++ below moves it to 3, and the next model parameter is
            // found at index 3.
            foreach (CodeParameterDeclarationExpression parameter in modelLoadBy.Parameters)
            {
                if (byKey)
                {
                    Entity parameterEntity = this.Project.Entities[parameter.Type.BaseType];
                    if (parameterEntity != null)
                    {
                        codeMethod.Parameters.RemoveAt(pos);
                        ArrayList keyArgumentList = new ArrayList();
                        this.CreateMethodKeyParameter(pos, codeMethod, parameter.Name, parameterEntity, keyArgumentList);
                        pos += keyArgumentList.Count - 1;
                        CodeExpression[] keyArguments = new CodeExpression[keyArgumentList.Count];
                        keyArgumentList.CopyTo(keyArguments);
                        // The load code declares a local with the removed parameter's name. The
                        // argument added below under that same name therefore passes the loaded
                        // entity to the wrapped method.
                        this.AddLoadEntityCode(codeMethod, codeMethod.Statements, parameter.Name, parameter.Type.BaseType, true, parameterEntity, keyArguments);
                    }
                }
                // A scalar Guid parameter is passed through its "<name>Guid" local, which the
                // conversion block declares.
                if (this.MustReplaceGuidsByStrings && parameter.Type.BaseType == typeof(Guid).FullName && parameter.Type.ArrayRank == 0)
                    argumentList.Add(new CodeArgumentReferenceExpression(GetGuidParameterName(parameter.Name)));
                else
                    argumentList.Add(new CodeArgumentReferenceExpression(parameter.Name));
                ++pos;
            }
            CodeExpression[] loadArguments = new CodeExpression[argumentList.Count];
            argumentList.CopyTo(loadArguments);
            if (baseType == null)
                throw new CodeFluentInternalException();
            // The result local has the wrapper's return type and is named after the entity's or
            // set's ParameterName. It holds the result of the static load-by call on the type's
            // CLR class.
            CodeVariableDeclarationStatement resultVariable = CodeDomUtilities.GetUniqueVariable(codeMethod, codeMethod.ReturnType, parameterName, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(baseType.ClrFullTypeName), modelLoadBy.Name, loadArguments));
            codeMethod.Statements.Add(resultVariable);
            codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(resultVariable.Name)));
        }

		/// <summary>
		/// Flattens an entity's key into parameters named prefix plus key name, with no
		/// camel-casing. Each one is inserted at pos, or appended when pos is negative, and a
		/// matching argument expression is collected for each. Guid keys under replacement become
		/// string parameters with their own conversion block. Each part is inserted at the same
		/// index, so the parts of a multi-part key appear in reverse order in the signature.
		/// </summary>
		private void CreateMethodKeyParameter(int pos, CodeMemberMethod method, string parameterName,
											   Entity entity, ArrayList arguments)
		{
			foreach (Property keyProperty in entity.KeyProperties)
			{
				if (keyProperty.ProjectEntity != null)
					this.CreateMethodKeyParameter(pos, method, parameterName + keyProperty.Name,
													keyProperty.ProjectEntity, arguments);
				else
				{
					string argumentName = parameterName + keyProperty.Name;
					if (this.MustReplaceGuidsByStrings && keyProperty.ClrFullTypeName == typeof(Guid).FullName)
					{
						if (pos < 0)
							method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), argumentName));
						else
							method.Parameters.Insert(pos, new CodeParameterDeclarationExpression(typeof(string), argumentName));
						// The conversion statements go to the top of the method body, ahead of the
						// entity load code that uses the Guid local.
						this.AddStringToGuidConversion(method, method.Statements, argumentName);
						arguments.Add(new CodeArgumentReferenceExpression(GetGuidParameterName(argumentName)));
					}
					else
					{
						if (pos < 0)
							method.Parameters.Add(new CodeParameterDeclarationExpression(keyProperty.ClrFullTypeName, argumentName));
						else
							method.Parameters.Insert(pos, new CodeParameterDeclarationExpression(keyProperty.ClrFullTypeName, argumentName));
						arguments.Add(new CodeArgumentReferenceExpression(argumentName));
					}
				}
			}
		}

		///<inheritdoc cref="Producer.Validate"/>
		protected override void Validate(IList<string> errors, string memberName)
		{
			// The base checks run first. The source-directory rule is checked when validating all
			// members, which is when memberName is empty, or when either of the two named members
			// is validated. An empty EditorSourceDirectories adds the mandatory-value error for
			// "SourceDirectories".
			base.Validate(errors, memberName);
			if (string.IsNullOrEmpty(memberName) || memberName == "SourceDirectories" || memberName == "EditorSourceDirectories")
				if (string.IsNullOrEmpty(this.EditorSourceDirectories))
					errors.Add(SR.GetString("validationMandatoryPropertyValue", "SourceDirectories"));
		}

        public override string GetHelpUrl(object node)
        {
            // The same help page name is returned for every node.
            return "StandardProducers_WebServices.html";
        }
    }
}
