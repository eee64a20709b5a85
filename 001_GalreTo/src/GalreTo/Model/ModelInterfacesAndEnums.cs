/*
 * Declares the shared contracts and option enumerations of the model layer. The interfaces are for
 * producers, design-time producers, name transformers, file generators and typed model nodes. The
 * enumerations describe node, relation, method and expression kinds, plus flag sets for loading,
 * saving, producing, tracking and searching. No member here has a body, so all behavior lives in
 * the implementing types. Many enumerations give several names to one value, so Enum.ToString can
 * print a different name than the one written; many flag enumerations define Default as a fixed
 * combination of bits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing.Design;
using System.Globalization;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Timers;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.UI;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.Persistence;
using GalreTo.Model.UI;

/// <summary>
/// Declared outside any namespace with internal access, so only this assembly can use it. CompareTo
/// takes a Node rather than object, so callers compare nodes without a cast.
/// </summary>
internal interface INodeComparable
{
	int CompareTo(Node other);
}

/// <summary>
/// Internal and in the global namespace. None is 0, so an uninitialized field reads as None; Stage1
/// to Stage7 take the values 1 to 7 in declaration order.
/// </summary>
internal enum InternalStage
{
	None,
	Stage1,
	Stage2,
	Stage3,
	Stage4,
	Stage5,
	Stage6,
	Stage7
}

/// <summary>
/// Same layout as InternalStage: None is 0 and Kind1 to Kind5 take the values 1 to 5.
/// </summary>
internal enum InternalKind
{
	None,
	Kind1,
	Kind2,
	Kind3,
	Kind4,
	Kind5
}

namespace GalreTo.Model
{
	/// <summary>
	/// Initialize receives the Project and the owning Producer, Produce and Terminate take no
	/// arguments, and progress is raised through the Production event, whose delegate type is
	/// nested in Producer. The interface itself does not enforce any order among these calls.
	/// </summary>
	public interface IProducer
	{
		event Producer.OnProductionEventHandler Production;

		void Initialize(Project project, Producer producer);

		void Produce();

		void Terminate();
	}

	/// <summary>
	/// Separate from IProducer, so a producer that accepts ProductionOptions implements both and
	/// callers find it with a type test.
	/// </summary>
	public interface IConfigurableProducer
	{
		void Configure(ProductionOptions options);
	}

	/// <summary>
	/// Inherits GetHelpUrl from IHelpProvider. Every method except TargetFrameworkVersion takes a
	/// string-keyed context dictionary. ExecuteMenu takes an int index and returns a bool; what the
	/// index counts and what the result means are left to the implementer.
	/// </summary>
	public interface IDesignProducer : IHelpProvider
	{
		IEnumerable<string> GetReferences(IDictionary<string, object> context);

		Version TargetFrameworkVersion { get; }

		IEnumerable<IDesignProducerMenu> EnumerateMenus(IServiceProvider serviceProvider, IDictionary<string, object> context);

		bool ExecuteMenu(IServiceProvider serviceProvider, IDictionary<string, object> context, int index);
	}

	public interface IDesignProducerMenu
	{
		string Text { get; }

		bool Enabled { get; }

		bool Checked { get; }
	}

	public interface IHelpProvider
	{
		string GetHelpUrl(object node);
	}

	/// <summary>
	/// Listing IHelpProvider again adds no member, since IDesignProducer already inherits it. The
	/// only new member is ExecuteCommand, which takes an int command code and returns an untyped
	/// object.
	/// </summary>
	public interface IDesignProducer2 : IDesignProducer, IHelpProvider
	{
		object ExecuteCommand(int command, IDictionary<string, object> context);
	}

	public interface IMultiNodeSelector
	{
		ICollection GetSelectableNodes(object node);
	}

	/// <summary>
	/// Files are identified only by path strings. Nothing here defines case handling or path
	/// normalization, so whether IsGeneratedFile matches a differently spelled path depends on the
	/// implementer.
	/// </summary>
	public interface IFileGenerator
	{
		void AddToGeneratedFiles(string filePath);

		void ClearGeneratedFiles();

		bool IsGeneratedFile(string filePath);
	}

	/// <summary>
	/// Run takes a non-generic IDictionary and returns an XmlDocument, so values in the context are
	/// untyped objects.
	/// </summary>
	public interface IProjectTemplate
	{
		XmlDocument Run(IDictionary context);
	}

	/// <summary>
	/// Compatibility flags are addressed by an int code. The query takes an extra checkAscendency
	/// bool that SetCompatibilityFlag lacks.
	/// </summary>
	public interface ICompatible
	{
		bool IsCompatibilityFlagEnabled(int code, bool checkAscendency);

		void SetCompatibilityFlag(int code, bool enabled);
	}

	public interface IDescribable
	{
		IEnumerable<Descriptor> Descriptors { get; }

		IEnumerable<RendererDescriptor> RendererDescriptors { get; }
	}

	public interface IProjectNode
	{
		Project Project { get; }
	}

	public interface IRuleCollectionNode
	{
		RuleCollection Rules { get; }
	}

	public interface IXmlElementOwner
	{
		XmlElement[] Elements { get; }
	}

	/// <summary>
	/// Combines CLR type naming with project access, adding the owning ProjectPart, three bool
	/// shape tests and a UIType from the runtime UI namespace, written fully qualified.
	/// </summary>
	public interface IPartTypedObject : IClrFullTypeNamedObject, IProjectNode
	{
		ProjectPart Part { get; }

		bool IsEntity { get; }

		bool IsSet { get; }

		bool IsEnumeration { get; }

		GalreTo.Runtime.UI.UIType UIType { get; }
	}

	/// <summary>
	/// Combines nine other contracts with the type metadata below. IProjectNode and
	/// IClrFullTypeNamedObject are already brought in through IPartTypedObject, so listing them
	/// again adds no members. Fields is written fully qualified, as
	/// GalreTo.Model.UI.FieldCollection.
	/// </summary>
	public interface ITypedObject : IClrAssemblyName, IClrFullTypeNamedObject, IDisplayNamedObject, INamedObject, IUniqueNamedObject, IPartTypedObject, IProjectNode, IRuleCollectionNode, IRendererCollectionNode
	{
		Entity Entity { get; }

		DbType DbType { get; }

		string Format { get; }

		int MaxLength { get; }

		string DefaultValue { get; }

		string ContentType { get; }

		object TypedDefaultValue { get; }

		bool IsKey { get; }

		bool IsReadOnly { get; }

		bool IsNullable { get; }

		bool IsModelNullable { get; }

		bool IsSortable { get; }

		bool IsGenerated { get; }

		XmlElement Element { get; }

		UserType UserType { get; }

		MessageCollection Messages { get; }

		GalreTo.Model.UI.FieldCollection Fields { get; }

		GalreTo.Model.Code.Method ChoiceMethod { get; }

		View TypeView { get; }

		bool UIEnabled { get; }

		UnknownBoolean IsValueType { get; }
	}

	/// <summary>
	/// Every member name starts with an underscore, which the CLS naming rules reject for public
	/// identifiers, so the type is marked not CLS-compliant. The Description strings carry the
	/// readable names.
	/// </summary>
	[CLSCompliant(false)]
	public enum AttributeClass
	{
		[Description(".NET Custom Attribute")]
		_custom,
		[Description("User Defined")]
		_undefined,
		[Description("Service Attribute")]
		_serviceModel_service,
		[Description("Service Interface Attribute")]
		_serviceModel_serviceInterface,
		[Description("Service Interface Proxy Attribute")]
		_serviceModel_serviceInterfaceProxy
	}

	/// <summary>
	/// Flags with one bit per kind of target, from Property (1) to EnumerationValue (0x200). All
	/// and Default both equal 0x3FF, the OR of those ten bits.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum AttributeContext
	{
		Unspecified = 0,
		Property = 1,
		Enumeration = 2,
		Set = 4,
		Entity = 8,
		[Description("Method Parameter")]
		MethodParameter = 0x10,
		[Description("To Many Relation Property")]
		ToManyRelationProperty = 0x20,
		[Description("To One Relation Key Property")]
		ToOneRelationKeyProperty = 0x40,
		[Description("To One Relation Property")]
		ToOneRelationProperty = 0x80,
		Method = 0x100,
		[Description("Enumeration Value")]
		EnumerationValue = 0x200,
		/// <summary>
		/// 0x8000000 lies outside All (0x3FF), so a value built from All never includes it; test
		/// for Specific on its own.
		/// </summary>
		Specific = 0x8000000,
		All = 0x3FF,
		/// <summary>
		/// 0xE0 is ToManyRelationProperty, ToOneRelationKeyProperty and ToOneRelationProperty
		/// together (0x20 + 0x40 + 0x80).
		/// </summary>
		RelationProperties = 0xE0,
		Default = 0x3FF,
		// Other names the tree uses for these members.
		DataSource = MethodParameter,
		Delete = Method,
		File = Set,
		Get = Property,
		Load = MethodParameter,
		Member = Property,
		Parameter = MethodParameter,
		Run = Entity,
		Save = Method,
		SummaryActionArguments = MethodParameter,
		SummaryMethods = Method,
		TypeDeclaration = Entity,
		Value = EnumerationValue,
	}

	/// <summary>
	/// A plain choice, not flags. None is 0, which is also the value of an uninitialized field.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum AutoLightweightMergeMode
	{
		None,
		OverwriteIfNotExist,
		OverwriteAlways
	}

	/// <summary>
	/// Default is 4, DisableReflection alone, so the DisableInference bit is clear by default. The
	/// two priority members are separate bits (0x1000 and 0x2000), so nothing here prevents both
	/// from being set together.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum BackgroundOptions
	{
		None = 0,
		[Browsable(false)]
		ShowServerWindow = 1,
		[Description("Disable Inference")]
		DisableInference = 2,
		[Description("Disable Reflection")]
		DisableReflection = 4,
		[Browsable(false)]
		CfqlAllowAllChars = 0x100,
		[Description("Below Normal Priority")]
		PriorityClassBelowNormal = 0x1000,
		[Description("Idle Priority")]
		PriorityClassIdle = 0x2000,
		[Description("Keep Server Alive")]
		KeepServerAlive = 0x4000,
		Default = 4,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		KillPreviousServer = 0x8000,
		Hight = 0x10000,
		InnerHight = 0x20000,
		// Members the tree uses that the enumeration lacked.
		AvoidOutput = 0x40000,
	}

	/// <summary>
	/// Default aliases None, so a default value sets no bit. IgnoreMatch is the same bit as
	/// PartialMatch (4).
	/// </summary>
	[Flags]
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum BindingPathOptions
	{
		None = 0,
		PersistentOnly = 1,
		NoAscendency = 2,
		PartialMatch = 4,
		// Other names the tree uses for these members.
		Default = None,
		IgnoreMatch = PartialMatch,
	}

	/// <summary>
	/// Default (11) is TreatPersistenceSnippetsAsError, DisallowRawOrderByColumns and
	/// DisallowLooseTyping (1 + 2 + 8), leaving DisallowRawMethods (4) clear. Undefined is
	/// 0x40000000, far above these bits, so it can be told apart from any real combination,
	/// including None.
	/// </summary>
	[Flags]
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum CheckLevel
	{
		Undefined = 1073741824,
		None = 0,
		Default = 11,
		TreatPersistenceSnippetsAsError = 1,
		DisallowRawOrderByColumns = 2,
		DisallowRawMethods = 4,
		DisallowLooseTyping = 8,
		// Other names the tree uses for these members.
		Medium = Default,
		Style = Default,
	}

	/// <summary>
	/// Default is 1, the same value as Optimistic, RowVersion and UseRowVersion, while an
	/// uninitialized field holds None (0). Same (3) is hidden from IntelliSense by
	/// EditorBrowsableState.Never but is still a valid value.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum ConcurrencyMode
	{
		None,
		Optimistic,
		Pessimistic,
		[EditorBrowsable(EditorBrowsableState.Never)]
		Same,
		Default = 1,
		// Other names the tree uses for these members.
		RowVersion = Optimistic,
		UseRowVersion = Optimistic,
	}

	/// <summary>
	/// Default is an alias of Public (3). The members after it are numbered 4 to 7, so Default and
	/// Public are the only pair sharing a value.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum EntityCloneMode
	{
		None,
		Private,
		Internal,
		Public,
		Default = 3,
		// Members the tree uses that the enumeration lacked.
		AllowClone = 4,
		CloneableShallowAndDeep = 5,
		Copy = 6,
		CopyReference = 7,
	}

	/// <summary>
	/// Default 0x53 is DeletionState, CreationState, User and Time (0x40 + 0x10 + 0x2 + 0x1).
	/// ModelHistory, PersistenceHistory and NoPropertyChanged are therefore off by default.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum EntityTrackingModes
	{
		None = 0,
		Time = 1,
		User = 2,
		ModelHistory = 4,
		[Browsable(false)]
		PersistenceHistory = 8,
		CreationState = 0x10,
		NoPropertyChanged = 0x20,
		DeletionState = 0x40,
		[Browsable(false)]
		Same = 0x1000,
		Default = 0x53,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		ModelOnly = 0x2000,
		UnknownValue = 0x4000,
		// Members the tree uses that the enumeration lacked.
		AutomaticTransitionToModified = 0x8000,
		AutomaticTransitionToNew = 0x10000,
	}

	/// <summary>
	/// Marked Flags but numbered 0, 1, 2. AllMessages is 0, so HasFlag(AllMessages) is true for
	/// every value, and FirstMessage | NoValidation gives 3, which has no name. Test these members
	/// by equality.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum EntityValidationModes
	{
		AllMessages,
		FirstMessage,
		NoValidation,
		Default = 0
	}

	/// <summary>
	/// Default 7 sets all three bits: Equatable, EntityKey and ObjectEquals (1 + 2 + 4).
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum IdentityModes
	{
		None = 0,
		Equatable = 1,
		EntityKey = 2,
		ObjectEquals = 4,
		Default = 7
	}

	/// <summary>
	/// Default equals None (0), so a Paste import has to be asked for explicitly.
	/// </summary>
	[Flags]
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum ImportFragmentOptions
	{
		None = 0,
		Paste = 1,
		Default = 0
	}

	/// <summary>
	/// Default equals None (0), so RunTemplate is off unless the caller sets it.
	/// </summary>
	[Flags]
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum ImportOptions
	{
		None = 0,
		RunTemplate = 1,
		Default = 0
	}

	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum ImportParameterCommand
	{
		ReplaceValue,
		SearchAndReplaceValue,
		DeleteNode
	}

	/// <summary>
	/// Numeric order does not stop at End (11). ProjectTypesInference (12) and Types through
	/// Dynamic (13 to 18) all compare greater than End.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum ImportStep
	{
		Start,
		Hints,
		UserTypes,
		ProjectTypes,
		Tables,
		Methods,
		PersistenceViews,
		Procedures,
		Categories,
		Messages,
		UI,
		End,
		ProjectTypesInference,
		// steps of the project load and of the entity inference named by their callers
		Types,
		Properties,
		Views,
		Attributes,
		Static,
		Dynamic
	}

	public interface IMessageValue
	{
		string GetValue(string @class, CultureInfo culture);
	}

	/// <summary>
	/// Undefined is 0. ProtectedInternal is set to 5 explicitly, the same number implicit counting
	/// after Internal (4) would give.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum MemberVisibility
	{
		Undefined,
		Private,
		Public,
		Protected,
		Internal,
		// Members the tree uses that the enumeration lacked.
		ProtectedInternal = 5,
	}

	/// <summary>
	/// Marked not CLS-compliant because its public member names begin with an underscore. The
	/// Description attribute gives each member its readable name.
	/// </summary>
	[CLSCompliant(false)]
	public enum MessageClass
	{
		[Description("User Defined")]
		_undefined,
		[Description("Default")]
		_default,
		[Description("Plural")]
		_plural,
		[Description("Action")]
		_action,
		[Description("Code Documentation")]
		_doc,
		[Description("Message")]
		_message,
		[Description("Type")]
		_type
	}

	/// <summary>
	/// One bit per usage, from Load (1) to Search (0x20). Unspecified is its own bit, 0x40, rather
	/// than zero, so None and Unspecified are different values.
	/// </summary>
	[Flags]
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum MethodUsages
	{
		None = 0,
		Load = 1,
		Save = 2,
		Delete = 4,
		Count = 8,
		Raw = 0x10,
		Search = 0x20,
		Unspecified = 0x40
	}

	/// <summary>
	/// Default 0x10001 is RunAsInvoker (0x10000) plus the 32-bit build member (1). None is hidden
	/// from browsing.
	/// </summary>
	[Flags]
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum OptionsBuildPlatform
	{
		[Browsable(false)]
		None = 0,
		[Description("CodeFluent Entities Build - 32 Bits")]
		CodeFluentEntities32Bits = 1,
		[Description("CodeFluent Entities Build - 64 Bits")]
		CodeFluentEntities64Bits = 2,
		[Description("CodeFluent Entities Build - CLR4")]
		CodeFluentEntitiesClr4 = 4,
		[Description("Run As Invoker")]
		RunAsInvoker = 0x10000,
		Default = 0x10001
	}

	/// <summary>
	/// Implicitly numbered: Undefined is 0, Project is 1, and counting runs on to Association at
	/// 108, so the explicit values from Action (109) to WebSite (151) do not overlap. None is 98,
	/// not 0, so a default NodeType reads as Undefined, not None.
	/// </summary>
	public enum NodeType
	{
		Undefined,
		Project,
		Store,
		Schema,
		Entity,
		Property,
		Set,
		Enumeration,
		EnumerationValue,
		Category,
		View,
		ViewProperty,
		Interface,
		UserType,
		Hint,
		Setting,
		Attribute,
		AttributeArgument,
		Instance,
		InstanceValue,
		Producer,
		Import,
		Configuration,
		Method,
		Parameter,
		Body,
		Rule,
		RuleParameter,
		Snippet,
		SetSnippet,
		Message,
		Control,
		ControlDefinition,
		Application,
		Culture,
		Stylesheet,
		Renderer,
		SetRenderer,
		Form,
		Field,
		Tab,
		Column,
		Surface,
		Pattern,
		Reference,
		Layer,
		OtherNamespace,
		Descriptor,
		DerivedProperty,
		RendererDescriptor,
		SurfaceSelector,
		SubProducer,
		Command,
		Zone,
		All,
		// an element in a namespace the model does not handle
		Unsupported,
		// XML Schema elements (nodes of an imported schema)
		Element,
		Restriction,
		Sequence,
		Annotation,
		Documentation,
		ComplexType,
		SimpleType,
		MaxLength,
		Extension,
		Selector,
		AppInfo,
		Key,
		Unique,
		KeyReference,
		FractionDigits,
		TotalDigits,
		Group,
		MaxExclusive,
		MaxInclusive,
		MinExclusive,
		MinInclusive,
		Choice,
		MinLength,
		// Node kinds the callers name that the enumeration lacked.
		Comment,
		Unknown,
		Trigger,
		Index,
		Condition,
		Class,
		XmlComment,
		WhiteSpace,
		Unspecified,
		UndefinedType,
		Text,
		Tag,
		StandardVSPPropertiesProducer,
		StandardNUnitProducer,
		Shape,
		RegisterNode,
		PersistentViewProperty,
		Package,
		Notification,
		None,
		MethodParameter,
		Management,
		Layout,
		Imported,
		EnumerationMessage,
		EntityDataProvider,
		DocumentationProducer,
		DatabaseTable,
		BasedOn,
		Association,
		// Other names the tree uses for these members, and members only the tree names.
		Root = Project,
		EnumerationItem = EnumerationValue,
		Action = 109,
		Alias = 110,
		Argument = 111,
		Authentication = 112,
		ClrAttribute = 113,
		Code = 114,
		CodeVariable = 115,
		Composite = 116,
		Connection = 117,
		CustomEntity = 118,
		CustomMethod = 119,
		Data = 120,
		DataReference = 121,
		DataTypeArgument = 122,
		Deployment = 123,
		Editor = 124,
		EntityType = 125,
		GrantRule = 126,
		HandlerDeclarations = 127,
		HiddenProperty = 128,
		ImportedProject = 129,
		Job = 130,
		Localization = 131,
		MethodCall = 132,
		MissingImportedProject = 133,
		NamedMembersTreeNode = 134,
		Part = 135,
		PrimitiveProperty = 136,
		ProjectSource = 137,
		Role = 138,
		SchemaImport = 139,
		Section = 140,
		Service = 141,
		Settings = 142,
		Structure = 143,
		TransformationParameter = 144,
		Type = 145,
		TypeCreate = 146,
		ValidationRule = 147,
		ViewCustomMethod = 148,
		ViewHandmadeMethod = 149,
		ViewMethod = 150,
		WebSite = 151,
	}

	/// <summary>
	/// Default is 2, the value of Model, while an uninitialized field is None (0). The explicit
	/// members from Advanced (5) to Uncontrolled (15) continue after UI (4).
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum PagingMode
	{
		None,
		Store,
		Model,
		ModelAndUI,
		UI,
		Default = 2,
		// Members the tree uses that the enumeration lacked.
		Advanced = 5,
		Client = 6,
		Clustered = 7,
		Controlled = 8,
		Declaration = 9,
		Dynamic = 10,
		Mixed = 11,
		OnlyDefault = 12,
		Optional = 13,
		Required = 14,
		Uncontrolled = 15,
	}

	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum PersistenceViewsOptions
	{
		None = 0,
		/// <summary>
		/// Create is not a single bit. It is the four low bits CreateIfUnspecified, CreateStrict,
		/// SkipSnippetErrors and SkipNotPersistentErrors, so HasFlag(Create) needs all four.
		/// </summary>
		Create = 0xF,
		CreateIfUnspecified = 0x1,
		CreateStrict = 0x2,
		SkipSnippetErrors = 0x4,
		SkipNotPersistentErrors = 0x8,
		CopyTypeName = 0x10,
		GetKeyFromSourceTable = 0x20,
		GetNullsFromSourceTable = 0x40,
		FailOnUnmatchedExpression = 0x80,
		CopyRowVersion = 0x100,
		CopyTimeTracking = 0x200,
		CopyUserTracking = 0x400,
		DontReusePropertiesForWhere = 0x800,
		/// <summary>
		/// 0x71F is CopyUserTracking, CopyTimeTracking, CopyRowVersion, CopyTypeName and Create
		/// (0x400 + 0x200 + 0x100 + 0x10 + 0xF). GetKeyFromSourceTable, GetNullsFromSourceTable,
		/// FailOnUnmatchedExpression and DontReusePropertiesForWhere are off by default.
		/// </summary>
		Default = 0x71F,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		SnippetBodyOptions = 0x1000,
		AutoBind = 0x2000,
		ReportNotPersistentErrors = 0x4000,
		SelectTypeColumn = 0x8000,
		SelectRowVersionColumn = 0x10000,
		SelectTrackColumn = 0x20000,
		SelectTrackUserColumn = 0x40000,
		SkipSqlWhere = 0x80000,
		ForceColumnUpdate = 0x100000
	}

	/// <summary>
	/// Default 0x211 is EntityKeyCheck, ChangeState and ModelRaiseChanged (0x200 + 0x10 + 0x1). No
	/// member uses bit 0x40.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum PropertyTrackingModes
	{
		None = 0,
		ModelRaiseChanged = 1,
		CheckChanged = 2,
		ModelHistory = 4,
		PersistenceHistory = 8,
		ChangeState = 0x10,
		ChangeRelatedState = 0x20,
		CommitOnSet = 0x80,
		CheckChangedPublic = 0x100,
		EntityKeyCheck = 0x200,
		PublicCommitShadow = 0x400,
		PublicRollbackShadow = 0x800,
		Default = 0x211,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		SuppressNotifyPropertyChanged = 0x1000,
		MetaData = 0x2000,
		Set = 0x4000,
		Entity = 0x8000,
		MemberwisePropertyNotification = 0x10000
	}

	/// <summary>
	/// Not flags. PublicByReference is 3, PublicByValue 4 and PublicByKeys 5, and the extra
	/// SetRelation value takes 6.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum PropertyCloneMode
	{
		None,
		Private,
		Internal,
		PublicByReference,
		PublicByValue,
		PublicByKeys,
		// Other names the tree uses for these members, and members only the tree names.
		CopyKeys = PublicByKeys,
		CopyReference = PublicByReference,
		DeepCopy = PublicByValue,
		SetRelation = 6,
	}

	/// <summary>
	/// Default is 2, which here is Store, while in PagingMode the same number 2 is Model. An
	/// uninitialized field holds None (0).
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum SortingMode
	{
		None,
		Model,
		Store,
		Default = 2
	}

	/// <summary>
	/// Unlike most Default members here, Default (5) is a value of its own, not an alias. A zero
	/// value is List, and None is 3.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum SetType
	{
		List,
		Collection,
		ListCollection,
		None,
		// Members the tree uses that the enumeration lacked.
		Compound = 4,
		Default = 5,
		Entity = 6,
		Full = 7,
		Lazy = 8,
		Normal = 9,
		Readonly = 10,
	}

	/// <summary>
	/// Default 5 is DistinctResults and CombineWithAnds (1 + 4); FuzzySearch and SearchAsYouType
	/// are off.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ProjectSearchOptions
	{
		None = 0,
		[Description("Distinct Results")]
		DistinctResults = 1,
		[Description("Fuzzy Search")]
		FuzzySearch = 2,
		[Description("Combine Query Token With ANDS")]
		CombineWithAnds = 4,
		[Description("Search As You Type")]
		SearchAsYouType = 8,
		Default = 5
	}

	/// <summary>
	/// Undefined (0) and None (1) are different values. The Parents aliases reuse Before (2) and
	/// After (3).
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum CascadeType
	{
		Undefined,
		None,
		Before,
		After,
		// Other names the tree uses for these members.
		AfterParents = After,
		BeforeParents = Before,
	}

	/// <summary>
	/// Default is 0, the same as None. Undefined is 0x40000000, hidden from browsing and far above
	/// the real bits.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ProductionFlags
	{
		[Browsable(false)]
		Undefined = 0x40000000,
		None = 0,
		Overwrite = 1,
		[Description("Don't Unprotect")]
		DontUnprotect = 2,
		Skip = 4,
		[Description("Remove Dates")]
		[Browsable(false)]
		RemoveDates = 8,
		[Description("Remove Diffs")]
		RemoveDiffs = 8,
		[Description("Continue On Error")]
		ContinueOnError = 0x10,
		Default = 0,
		// Members the tree uses that the enumeration lacked.
		ClearTempFiles = 0x20,
		DisableProcedureEmilatorEnvironmentVersion = 0x40,
		DoNotProduceModelVersion = 0x80,
		SourceControlEnabled = 0x100,
	}

	public interface IChildNode
	{
		Node Parent { get; }
	}

	/// <summary>
	/// Backed by long because the values from ClearAllErrors (0x80000000) upward do not fit in a
	/// signed int. Each member is a single bit, from FileWrite (1) to GenerationWatcher
	/// (0x20000000000), so any set of event types fits in one value.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ProductionEventType : long
	{
		FileWrite = 1,
		FileCopy = 2,
		FileSkip = 4,
		FileTemplateGenerate = 8,
		FileExecute = 0x10,
		FileCompile = 0x20,
		ProcessExecute = 0x40,
		ProducerStart = 0x80,
		ProducerTerminate = 0x100,
		ParameterValue = 0x200,
		CompilationInformation = 0x400,
		DirectoryCreate = 0x800,
		Custom = 0x1000,
		VirtualRootCreate = 0x2000,
		DatabaseOperation = 0x4000,
		FileTemplateRun = 0x8000,
		DirectorySkip = 0x10000,
		ModelLoad = 0x20000,
		ProducerInitialize = 0x40000,
		SubProducerInitialize = 0x80000,
		SubProducerProduce = 0x100000,
		SubProducerTerminate = 0x200000,
		AlwaysDisplay = 0x400000,
		MsBuild = 0x800000,
		OutOfProcessInformation = 0x1000000,
		Exception = 0x2000000,
		Warning = 0x4000000,
		Information = 0x8000000,
		ProducerInitialized = 0x10000000,
		FileTransform = 0x20000000,
		AddToGeneratedFiles = 0x40000000,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		ClearAllErrors = 0x80000000,
		LoadSubProducer = 0x100000000,
		NewProducer = 0x200000000,
		NewSubProducer = 0x400000000,
		LoadProducer = 0x800000000,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		OnBeforeSort = 0x1000000000,
		OnBeforeRun = 0x2000000000,
		OnAfterRun = 0x4000000000,
		OnProjectCompleteExecution = 0x8000000000,
		// Members the tree uses that the enumeration lacked.
		Verbose = 0x10000000000,
		GenerationWatcher = 0x20000000000,
	}

	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum HintType
	{
		Undefined,
		AutoPropertyTypeName
	}

	/// <summary>
	/// Unknown aliases Undefined (0), and None is 1, so an unset field reads as Undefined. The
	/// explicit values from Aggregation (7) continue after Embedded (6).
	/// </summary>
	public enum RelationType
	{
		Undefined,
		None,
		OneToOne,
		OneToMany,
		ManyToMany,
		ManyToOne,
		Embedded,
		// Other names the tree uses for these members, and members only the tree names.
		Unknown = Undefined,
		Aggregation = 7,
		Bucket = 8,
		Composition = 9,
		CustomOne = 10,
		Extension = 11,
		NToNToOne = 12,
		One = 13,
		OneWay = 14,
		Secondary = 15,
		ToManyExternal = 16,
		ToManyInternal = 17,
		ZeroOrOneToOne = 18,
	}

	/// <summary>
	/// Reversed is set to 4, so the value 3 has no name. Unspecified and Property alias Declared
	/// (0), and Child (5) onward continue after Reversed.
	/// </summary>
	public enum RelationOrigin
	{
		Declared,
		Implicit,
		Indirect,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		Reversed = 4,
		// Other names the tree uses for these members, and members only the tree names.
		Unspecified = Declared,
		Property = Declared,
		Child = 5,
		Current = 6,
		ChildToParent = 7,
		ParentToChild = 8,
		CodeFluentEntities = 9,
		Internal = 10,
	}

	/// <summary>
	/// DoNotUpdateInstances and DoNotUpdateLargeObjects reuse bits 1 and 4. DoNotProduceFiles takes
	/// the next free bit, 8.
	/// </summary>
	[Flags]
	public enum ProductionOptionsFlags
	{
		None = 0,
		DontSaveInstances = 1,
		DontProduceInstances = 2,
		DontSaveBlobInstances = 4,
		// Other names the tree uses for these members, and members only the tree names.
		DoNotUpdateInstances = DontSaveInstances,
		DoNotUpdateLargeObjects = DontSaveBlobInstances,
		DoNotProduceFiles = 0x8,
	}

	/// <summary>
	/// Follows the usual event handler shape of a sender object and an event-argument object.
	/// </summary>
	public delegate void XmlWriteEventHandler(object sender, XmlWriteEventArgs e);

	public interface IProjectInitializeNode
	{
		void Initialize(Project project);
	}

	/// <summary>
	/// Default is 1, ServiceOrientedArchitecture alone; DotNetFramework (2) is off.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ReferenceBindingModes
	{
		None = 0,
		ServiceOrientedArchitecture = 1,
		DotNetFramework = 2,
		Default = 1
	}

	/// <summary>
	/// Backed by long because the members from AddBuildServices (0x80000000) up to
	/// SearchProducerLocalPath (0x80000000000000) need more than 32 bits. Bit 4 has no member.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ProjectLoadOptions : long
	{
		None = 0,
		ValidateSchema = 1,
		DisableProducers = 2,
		/// <summary>
		/// DisableImports is 0x88000, the union of DisableTemplateImports (0x8000) and
		/// DisableStaticImports (0x80000). Setting it turns both on, and HasFlag(DisableImports)
		/// needs both.
		/// </summary>
		DisableImports = 0x88000,
		AutoDisableImports = 8,
		DisableInference = 0x10,
		DisableShapesLoad = 0x20,
		EnableSearchEngine = 0x40,
		DontThrowOnException = 0x80,
		WrapSharingViolations = 0x100,
		[Browsable(false)]
		ShowFullNames = 0x1000,
		[Browsable(false)]
		ShowFullNamesWithTypes = 0x2000,
		DontHandleExceptions = 0x4000,
		DisableTemplateImports = 0x8000,
		Overwrite = 0x10000,
		[Browsable(false)]
		EnableEvents = 0x20000,
		BubbleEvents = 0x40000,
		DisableStaticImports = 0x80000,
		DisableReflection = 0x100000,
		/// <summary>
		/// Default 0x2000 is ShowFullNamesWithTypes alone, a member that is hidden from browsing.
		/// </summary>
		Default = 0x2000,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		Minify = 0x200000,
		IgnoreMissingImports = 0x400000,
		UserVisible = 0x800000,
		CompactFormat = 0x1000000,
		RequiresValidation = 0x2000000,
		Exception = 0x4000000,
		NoModel = 0x8000000,
		NoException = 0x10000000,
		IgnoreErrors = 0x20000000,
		ThrowErrors = 0x40000000,
		/// <summary>
		/// 0x200 sits in a gap between WrapSharingViolations (0x100) and ShowFullNames (0x1000), so
		/// it collides with no other bit.
		/// </summary>
		DontResolveAssemblies = 0x200,
		// Other names the tree uses for these members, and members only the tree names.
		WithSearchEngine = EnableSearchEngine,
		IgnoreDesign = DisableShapesLoad,
		NoErrors = IgnoreErrors,
		AddBuildServices = 0x80000000,
		Annotations = 0x100000000,
		AutoBackup = 0x200000000,
		Background = 0x400000000,
		CreateInstances = 0x800000000,
		Design = 0x1000000000,
		DisableAutoGenerate = 0x2000000000,
		DisableDocumentFormat = 0x4000000000,
		DoNotPreserveErrors = 0x8000000000,
		Download = 0x10000000000,
		Find = 0x20000000000,
		IgnoreCompilations = 0x40000000000,
		IgnoreExtensibility = 0x80000000000,
		ImplicitIncludePartSearch = 0x100000000000,
		LoadPatterns = 0x200000000000,
		LoadReferences = 0x400000000000,
		LoadSurfaces = 0x800000000000,
		NoConfiguration = 0x1000000000000,
		NoMerge = 0x2000000000000,
		NoValidation = 0x4000000000000,
		PhysicalSchema = 0x8000000000000,
		PreserveExternal = 0x10000000000000,
		PreserveKeys = 0x20000000000000,
		PreserveNodesDocumentationAndLineNumbers = 0x40000000000000,
		SearchProducerLocalPath = 0x80000000000000,
	}

	/// <summary>
	/// EnableEvents and BubbleEvents are bits 1 and 2 here but 0x20000 and 0x40000 in
	/// ProjectLoadOptions. Casting between the two enums does not carry the meaning across.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ProjectDesignOptions
	{
		None = 0,
		EnableEvents = 1,
		BubbleEvents = 2,
		[Browsable(false)]
		DesignerMode = 0x40000000,
		Default = 1
	}

	/// <summary>
	/// Free, Normalized and Original are hidden aliases of the three Format members (1, 2, 4).
	/// Default 0x104 is AddImportsFromFile and OriginalFormat.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ProjectSaveOptions : long
	{
		None = 0,
		FreeFormat = 1,
		[Browsable(false)]
		Free = 1,
		NormalizedFormat = 2,
		[Browsable(false)]
		Normalized = 2,
		OriginalFormat = 4,
		[Browsable(false)]
		Original = 4,
		KeepDirty = 8,
		CfxFormat = 0x10000,
		RemoveSensitiveInformation = 0x20000,
		SavePartsInplace = 0x40000,
		DontSaveShapes = 0x10,
		DontUnprotect = 0x20,
		CreateModelDocument = 0x40,
		ModelPartsOnly = 0x80,
		AddImportsFromFile = 0x100,
		AddImportsFromModelDocument = 0x200,
		OrderNodes = 0x400,
		Default = 0x104,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		IfAlreadyLoaded = 0x80000,
		ExtractImports = 0x100000,
		KeepImports = 0x200000,
		// Other names the tree uses for these members, and members only the tree names.
		NoDesigner = DontSaveShapes,
		Model = ModelPartsOnly,
		PrettyPrint = NormalizedFormat,
		EnableXmlFormatting = NormalizedFormat,
		UseRealImports = KeepImports,
		/// <summary>
		/// All and SaveAll are the single bit 0x400000, not a union of the other members, so
		/// HasFlag(All) tests only that bit.
		/// </summary>
		All = 0x400000,
		SaveAll = All,
		SetCodeFluentVersion = 0x800000,
		CurrentProjectVersion = SetCodeFluentVersion,
		MainPackage = 0x1000000,
		/// <summary>
		/// 0x1000004: MainPackage (0x1000000) combined with OriginalFormat (4).
		/// </summary>
		MainPackageKeepIndentation = MainPackage | OriginalFormat,
		Backup = 0x2000000,
		Compress = 0x4000000,
		DisablePackageReserved = 0x8000000,
		EnableNotMerged = 0x10000000,
		GenerateOldDefaultNamespace = 0x20000000,
		KeepEditorSignature = 0x40000000,
		Overwrites = 0x80000000,
		ProducerIsLatest = 0x100000000,
		SaveDeleted = 0x200000000,
		SaveIds = 0x400000000,
		SaveSerialized = 0x800000000,
		SaveSurface = 0x1000000000,
		Silent = 0x2000000000,
		SynchronizeXmlFromModel = 0x4000000000,
		UpdateModelDate = 0x8000000000,
		UpdateProducers = 0x10000000000,
		WithRecent = 0x20000000000,
		Xml = 0x40000000000,
	}

	/// <summary>
	/// Default is 0. FullWords, IndexCode and OutputBody sit at bits 1, 0x10000 and 0x100000, so
	/// each must be set explicitly.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum SearchEngineOptions
	{
		None = 0,
		[Description("Index Full Words")]
		FullWords = 1,
		[Description("Index Code")]
		IndexCode = 0x10000,
		[Description("Output Body")]
		OutputBody = 0x100000,
		Default = 0
	}

	/// <summary>
	/// Default equals AutoJoins (1), so automatic joins are on unless a caller passes None.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ViewPropertyBindOptions
	{
		None = 0,
		AutoJoins = 1,
		Default = 1
	}
}

namespace GalreTo.Model.Code
{
	/// <summary>
	/// PostgreSQL aliases PGSQL (7) and Sql aliases TSql (2). The Description strings give the
	/// display names.
	/// </summary>
	public enum BodyLanguage
	{
		[Description("Unspecified")]
		Unspecified,
		[Description("User Defined")]
		UserDefined,
		[Description("T-SQL")]
		TSql,
		[Description("PL/SQL")]
		PSql,
		[Description("C#")]
		CSharp,
		[Description("VB.NET")]
		VisualBasic,
		[Description("MySQL")]
		MySQL,
		[Description("PostgreSQL")]
		PGSQL,
		// Other names the tree uses for these members.
		PostgreSQL = PGSQL,
		Sql = TSql,
	}

	/// <summary>
	/// Implicitly numbered from And (0) to Average (30). Text is set to 32, so 31 has no name, and
	/// All through Matches take 33 to 36. The arithmetic names alias Add to Negate (15 to 19).
	/// </summary>
	public enum ExpressionType
	{
		And,
		Or,
		Not,
		Exists,
		Equals,
		NotEquals,
		IsGreaterThan,
		IsGreaterThanOrEqualTo,
		IsLesserThan,
		IsLesserThanOrEqualTo,
		StartsWith,
		BitwiseAnd,
		BitwiseOr,
		Contains,
		FreeText,
		Add,
		Substract,
		Multiply,
		Divide,
		Negate,
		In,
		Tuple,
		Value,
		Identifier,
		ParameterReference,
		Raw,
		Sum,
		Min,
		Max,
		Count,
		Average,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		Text = 32,
		// Other names the tree uses for these members, and members only the tree names.
		Addition = Add,
		Subtraction = Substract,
		Multiplication = Multiply,
		Division = Divide,
		Negation = Negate,
		All = 33,
		EndsWith = 34,
		Like = 35,
		Matches = 36,
	}

	/// <summary>
	/// Marked Flags, but the values are not distinct bits. Static (3) equals Abstract | Final,
	/// Const (5) equals Abstract | Override, and Family (0x3000) equals Assembly |
	/// FamilyAndAssembly. HasFlag(Abstract) is therefore also true for Static and Const.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum EditorMemberAttributes
	{
		Default = 0,
		Abstract = 1,
		Assembly = 0x1000,
		Const = 5,
		Family = 0x3000,
		FamilyAndAssembly = 0x2000,
		FamilyOrAssembly = 0x4000,
		Final = 2,
		New = 0x10,
		Overloaded = 0x100,
		Override = 4,
		Private = 0x5000,
		Public = 0x6000,
		Static = 3
	}

	public interface IBodyCollectionNode
	{
		Entity Entity { get; }

		BodyCollection Bodies { get; }

		/// <summary>
		/// returnUnspecified is a bool that lets the caller choose whether a body with an
		/// unspecified language may be returned when no body matches the given language string.
		/// </summary>
		Body GetBody(string language, bool returnUnspecified);
	}

	/// <summary>
	/// SetContext takes the project, a context node, the text, a language and a StringBuilder. The
	/// Append methods take no builder, so anything they produce has to go through state set up
	/// earlier, such as that builder. The overloads differ by model type, so the compiler picks one
	/// from the argument's static type.
	/// </summary>
	public interface INameTransformer
	{
		string Text { get; }

		string Language { get; }

		bool SupportsLanguage(string language);

		void SetContext(Project project, Node context, string text, string language, StringBuilder builder);

		void AppendFinalName(string name);

		void AppendColumns(GalreTo.Model.Persistence.Table table);

		void AppendColumns(GalreTo.Model.Persistence.View view);

		void AppendName(GalreTo.Model.Persistence.Table table);

		void AppendName(GalreTo.Model.Persistence.View view);

		void AppendName(EnumerationValue value);

		/// <summary>
		/// defaultName is passed alongside the property, so the implementer has a fallback name as
		/// well as the model node.
		/// </summary>
		void AppendFullPersistenceName(ViewProperty viewProperty, string defaultName);

		void AppendFullPersistenceName(Property property, string defaultName);

		void AppendFormat(string format, ViewProperty viewProperty);

		void AppendFormat(string format, Property property);

		void AppendFormat(string format, EnumerationValue value);

		void AppendFormat(string format, GalreTo.Model.Persistence.View view);

		void AppendFormat(string format, GalreTo.Model.Persistence.Table table);
	}

	public interface INameTransformerOwner
	{
		INameTransformer NameTransformer { get; }
	}

	/// <summary>
	/// Unknown (0) is hidden from browsing, and Undefined is 1, so an uninitialized field is
	/// Unknown, not Undefined. None aliases Undefined.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum LanguageCode
	{
		[Browsable(false)]
		Unknown,
		Undefined,
		[Description("C#")]
		CSharp,
		[Description("VB.NET")]
		VisualBasic,
		// Other names the tree uses for these members.
		None = Undefined,
	}

	/// <summary>
	/// Static, Instance, InstanceClass, Type and TypeClass alias the five declared values 0 to 4;
	/// Custom takes 5.
	/// </summary>
	public enum MethodBindingType
	{
		InstancePerMethod,
		InstancePerClass,
		SharedInstancePerClass,
		InstancePerType,
		SharedInstancePerType,
		// Other names the tree uses for these members, and members only the tree names.
		Static = InstancePerMethod,
		Instance = InstancePerClass,
		InstanceClass = SharedInstancePerClass,
		Type = InstancePerType,
		TypeClass = SharedInstancePerType,
		Custom = 5,
	}

	/// <summary>
	/// Default is 0x80, the same bit as Inherits, so the UsedFor bits are all clear by default. The
	/// extra members run as single bits from Raw (0x100) to UseStartIndex (0x8000).
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum MethodParameterOptions
	{
		None = 0,
		Ambient = 1,
		UsedForLoad = 2,
		UsedForSave = 4,
		UsedForDelete = 8,
		UsedForCount = 0x10,
		UsedForRaw = 0x20,
		UsedForSearch = 0x40,
		Inherits = 0x80,
		Default = 0x80,
		// Members the callers use that the enumeration lacked (values after the existing ones).
		Raw = 0x100,
		// Other names the tree uses for these members, and members only the tree names.
		UseInSave = UsedForSave,
		Exclude = 0x200,
		Ignore = 0x400,
		Out = 0x800,
		Parameter = 0x1000,
		PersistenceParameter = 0x2000,
		Return = 0x4000,
		UseStartIndex = 0x8000,
	}

	/// <summary>
	/// LoadAll and LoadByCollection both alias SetLoad (2), and SearchMethod aliases Search (12).
	/// The explicit values from Script (13) to Update (51) continue after Search without overlap.
	/// </summary>
	public enum MethodType
	{
		Undefined,
		Load,
		SetLoad,
		Rule,
		BodySnippet,
		SetBodySnippet,
		Snippet,
		SetSnippet,
		Delete,
		Count,
		Raw,
		WellKnown,
		Search,
		// Other names the tree uses for these members, and members only the tree names.
		Default = Undefined,
		LoadOne = Load,
		LoadAll = SetLoad,
		LoadByCollection = SetLoad,
		SearchMethod = Search,
		Script = 13,
		Add2 = 14,
		AfterGetControl = 15,
		Attach = 16,
		BeforeSetControl = 17,
		Constructor = 18,
		Custom = 19,
		Detach = 20,
		EntityStatic = 21,
		Extension = 22,
		ExternalMethodReference = 23,
		ExternalRule = 24,
		FindBy = 25,
		FindByUid = 26,
		Get = 27,
		GetByForeignKey = 28,
		GetByPrimaryKey = 29,
		GetBySecondaryKey = 30,
		GetByTextIdentifier = 31,
		GetForeignKeys = 32,
		GetSetByForeignKey = 33,
		GetSetByRelation = 34,
		InstanceFactoryRule = 35,
		InstanceLoadingRule = 36,
		Io = 37,
		Launch2 = 38,
		LoadScalar = 39,
		MethodReference = 40,
		NodeMethod = 41,
		Page = 42,
		Relate = 43,
		Save = 44,
		ServiceReferenceIoMethod = 45,
		ServiceReferenceMethod = 46,
		SetStatic = 47,
		SetStaticNoTransaction = 48,
		TableValuedFunction = 49,
		Unrelate = 50,
		Update = 51,
	}

	/// <summary>
	/// Inside GalreTo.Model.Code this enum hides System.Nullable for unqualified uses of the name
	/// Nullable. Undefined (0) is hidden from browsing, Default is 1, and Enabled and Yes alias
	/// True (2).
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum Nullable
	{
		[Browsable(false)]
		Undefined,
		Default,
		True,
		False,
		// Other names the tree uses for these members.
		Enabled = True,
		Yes = True,
	}
}

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Default and All are both 0xB, that is bits 1, 2 and 8, leaving XmlAsText (4) out. The extra
	/// members start at 0x10 and are single bits above those four.
	/// </summary>
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum ClipboardOptions
	{
		None = 0,
		TextFormat = 1,
		XmlFormat = 2,
		XmlAsText = 4,
		CodeFluentFormat = 8,
		Default = 0xB,
		All = 0xB,
		// Other names the tree uses for these members, and members only the tree names.
		CopyAsString = TextFormat,
		Appearance = 0x10,
		CollectionType = 0x20,
		Containers = 0x40,
		Details = 0x80,
		DropDown = 0x100,
		Shape = 0x200,
	}
}
