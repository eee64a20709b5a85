/*
 * Represents the root node of a model as a Project that owns collections of applications,
 * entities, enumerations, producers, stores, rules, surfaces and other child nodes. It routes an
 * added or removed child of a known kind into the matching collection, and gives each kind its own
 * running index. Static members expose licence data read from SytaRa.License.Handler by numeric
 * key, and GetPreludeException turns licence failures into GalreToLicenseException. The static
 * constructor fills three process environment variables from CodeFluentInstallationPath before any
 * instance exists. Each instance records its creation time in the constructor before Initialize
 * sets up the rest of its state.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Resources;
using System.Drawing.Design;
using GalreTo.Runtime;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Security;
using GalreTo.Model.UI;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Model.Packaging;
using System.Text;
using GalreTo.Model.Production;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a CodeFluent project.
    /// </summary>
    [DebuggerDisplay("{NodeType}, DefaultNamespace={DefaultNamespace}")]
    public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode, IServiceProvider
    {
        #region Model Loading

        internal List<Entity.Embedding> pendingEntityItems = new List<Entity.Embedding>();

        #region Model Loading Description

        /// <summary>
        /// <para>Occurs when the project is being produced.</para>
        /// </summary>
        public event Producer.OnProductionEventHandler Producing;

        /// <summary>
        /// <para>Occurs when the project is being loaded.</para>
        /// </summary>
        public event OnLoadEventHandler Loading;

        /// <summary>
        /// <para>Occurs when a single model element is being loaded.</para>
        /// </summary>
        public event OnLoadNodeEventHandler LoadingNode;

        /// <summary>
        /// <para>Occurs when the project is completing a new model loading step or when the project is finishing.</para>
        /// </summary>
        public event OnStepChangeEventHandler StepChanging;

        /// <summary>
        /// <para>Occurs when the project is being imported from another format.</para>
        /// </summary>
        public event OnImportEventHandler Importing;

        /// <summary>
        /// <para>Occurs when the project has been imported from another format.</para>
        /// </summary>
        public event OnImportEventHandler Imported;

        /// <summary>
        /// <para>Occurs when a node has changed.</para>
        /// </summary>
        public event EventHandler<NodeChangedEventArgs> NodeChanged;

        /// <summary>
        /// <para>Occurs when a namespace has changed.</para>
        /// </summary>
        public event EventHandler<NamespaceChangedEventArgs> NamespaceChanged;

        /// <summary>
        /// <para>Occurs when a namespace has been added.</para>
        /// </summary>
        public event EventHandler<NamespaceChangedEventArgs> NamespaceAdded;

        /// <summary>
        /// <para>Occurs when a namespace has been removed.</para>
        /// </summary>
        public event EventHandler<NamespaceChangedEventArgs> NamespaceRemoved;

        #endregion

        private readonly Dictionary<BaseType, Namespace> namespacesByType = new Dictionary<BaseType, Namespace>();
        private readonly List<Namespace> namespaceList = new List<Namespace>();
        internal Dictionary<Guid, Node> nodesById = new Dictionary<Guid, Node>();

        #endregion

        #region Project trace

        /// <summary>
        /// Because of the Conditional("TRACE") attribute, the compiler drops calls to these three
        /// methods, including the evaluation of their arguments, unless the TRACE symbol is defined
        /// where the call is made.
        /// </summary>
        [Conditional("TRACE")]
        internal static void Trace(object category, object value)
        {
        }

        [Conditional("TRACE")]
        internal void TraceObject(object value)
        {
        }

        [Conditional("TRACE")]
        internal static void TraceFormat(object category, object format, params object[] args)
        {
        }

        #endregion

        /// <summary>
        /// ElementName returns this value, so every Project instance reports the same element name.
        /// </summary>
        internal const string ProjectElementName = "project";

        /// <summary>The default type name of default key properties.</summary>
        public const string DefaultDefaultKeyPropertyTypeName = "guid";

        /// <summary>The default type name of default properties.</summary>
        public const string DefaultDefaultPropertyTypeName = "string";

        /// <summary>
        /// Format pattern for a copy's name: string.Format with "Order" as the argument gives
        /// "OrderCopy".
        /// </summary>
        private const string CopyNameFormat = "{0}Copy";
        internal const int DefaultMaximum = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="Project"/> class.
        /// </summary>
        public Project()
        {
            // Captures local time, not UTC, once and before Initialize runs, so Now is already set
            // while initialization proceeds.
            Now = DateTime.Now;
            Initialize();
        }

        #region License management

        internal static bool LicenseFlag
        {
            get
            {
                // Reads key -2 as a literal. It has the same value as LicenseFlagKey but is not
                // tied to it, so changing the constant does not change this lookup.
                return SytaRa.License.Handler.GetValue<bool>(-2);
            }
        }

        /// <summary>
        /// Gets the email of the project's license owner.
        /// </summary>
        public static string LicenseeEmail
        {
            get
            {
                // Negative keys such as LicenseeEmailKey go to the single-argument GetValue, while
                // the positive ids elsewhere in this file also pass the executing assembly.
                return SytaRa.License.Handler.GetValue<string>(LicenseeEmailKey);
            }
        }

        /// <summary>
        /// Gets the maximum number of entities that can be defined in a project.
        /// </summary>
        public static int MaximumEntities
        {
            get
            {
                // A stored count of zero or less means no limit.
                int count = SytaRa.License.Handler.GetValue<int>(MaximumEntitiesKey);

                // For example, a stored 0 or -5 makes this property return int.MaxValue
                // (2147483647), while a stored 50 is returned as 50.
                if (count <= 0)
                    return int.MaxValue;

                return count;
            }
        }

        /// <summary>
        /// Gets the licensee (project's license owner).
        /// </summary>
        public static string Licensee
        {
            get
            {
                return SytaRa.License.Handler.GetValue<string>(LicenseeKey);
            }
        }

        /// <summary>
        /// Gets a text describing the license usage.
        /// </summary>
        public static string LicenseUsage
        {
            get
            {
                string usage;
                // All handler reads for the text sit inside this try, so any failure leaves
                // through GetPreludeException instead of returning partial text.
                try
                {
                    // Exactly one of three base texts is chosen. A zero MaximumDays gives a text
                    // built from the domain, machine and user names of the current process.
                    // Otherwise a real expiration date gives a text with that date. Anything else
                    // gives a fixed text.
                    if (MaximumDays == 0)
                    {
                        usage = SytaRa.License.Handler.GetValue<string>(2420, Assembly.GetExecutingAssembly())
                            + Environment.UserDomainName
                            + SytaRa.License.Handler.GetValue<string>(2301, Assembly.GetExecutingAssembly())
                            + Environment.MachineName
                            + SytaRa.License.Handler.GetValue<string>(2301, Assembly.GetExecutingAssembly())
                            + Environment.UserName
                            + SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
                    }
                    else if (ExpirationDate != DateTime.MinValue && ExpirationDate != DateTime.MaxValue)
                    {
                        // Reached only when MaximumDays is nonzero and ExpirationDate is neither
                        // MinValue nor MaxValue. The DateTime is concatenated, so its text follows
                        // the current culture's default format and includes a midnight time part.
                        usage = SytaRa.License.Handler.GetValue<string>(2117, Assembly.GetExecutingAssembly())
                            + ExpirationDate.Date
                            + SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
                    }
                    else
                    {
                        // Fallback when MaximumDays is nonzero but ExpirationDate is still
                        // MinValue or MaxValue.
                        usage = SytaRa.License.Handler.GetValue<string>(3279, Assembly.GetExecutingAssembly());
                    }

                    // Licensee is a property that queries the handler, so this block performs two
                    // lookups, one for the test and one for the text.
                    if (!string.IsNullOrEmpty(Licensee))
                    {
                        usage = usage + SytaRa.License.Handler.GetValue<string>(3317, Assembly.GetExecutingAssembly()) + Licensee + SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
                    }

                    // MaximumEntities has already mapped a stored value of zero or less to
                    // int.MaxValue, so this compares the mapped value with the value at id 1756.
                    // The entity limit is appended only when the two differ.
                    if (MaximumEntities != SytaRa.License.Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly()))
                    {
                        usage = usage + SytaRa.License.Handler.GetValue<string>(1939, Assembly.GetExecutingAssembly()) + MaximumEntities + SytaRa.License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
                    }
                }
                catch (Exception ex)
                {
                    // Unwraps reflection and type-initialization wrappers and converts a
                    // LicenseException before rethrowing.
                    throw GetPreludeException(ex);
                }
                return usage;
            }
        }

        /// <summary>
        /// Index 1 or 2 picks an indirection id, and the handler turns that id into the key of a
        /// ulong bit mask. The result is true when the mask and module share any set bit. Any other
        /// index returns false. For example, with a mask of 5 (bits 0 and 2), ModuleBit2 (4) gives
        /// 5 &amp; 4 = 4 and so true, while ModuleBit1 (2) gives 0 and so false. A combined module
        /// value is true if just one of its bits is licensed.
        /// </summary>
        internal static bool IsModuleLicensed(int licenseIndex, ulong module)
        {
            if (licenseIndex == 1)
            {
                return (SytaRa.License.Handler.GetValue<ulong>(SytaRa.License.Handler.GetValue<int>(878, Assembly.GetExecutingAssembly())) & module) != 0;
            }
            else if (licenseIndex == 2)
            {
                return (SytaRa.License.Handler.GetValue<ulong>(SytaRa.License.Handler.GetValue<int>(3210, Assembly.GetExecutingAssembly())) & module) != 0;
            }

            return false;
        }

        /// <summary>
        /// Gets a boolean value indicating whether the model defined in this <see cref="Project"/> is licensed or not.
        /// </summary>
        public static bool IsLicensed
        {
            get
            {
                // The three handler switches are turned off for the duration of the lookup so that
                // an invalid licence yields false here instead of prompting, warning or throwing.
                SytaRa.License.Handler.IsInteractive = false;
                SytaRa.License.Handler.ThrowOnInvalidLicense = false;
                SytaRa.License.Handler.WarnOnInvalidLicense = false;
                try
                {
                    // Licensed means the string stored under the key fetched from id 1693 is
                    // non-empty. Any exception during either lookup is swallowed by the catch
                    // below and reported as false.
                    return !string.IsNullOrEmpty(SytaRa.License.Handler.GetValue<string>(SytaRa.License.Handler.GetValue<int>(1693, Assembly.GetExecutingAssembly())));
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // The finally block sets all three switches to true whatever they were before
                    // this property was read, including when the lookup threw.
                    SytaRa.License.Handler.IsInteractive = true;
                    SytaRa.License.Handler.ThrowOnInvalidLicense = true;
                    SytaRa.License.Handler.WarnOnInvalidLicense = true;
                }
            }
        }

        #region Licencing header

        /// <summary>
        /// Read by MaximumEntities. Like the other negative constants below, it is passed to the
        /// handler without an assembly argument.
        /// </summary>
        private const int MaximumEntitiesKey = -10000;

        // Keys of the licence dates, after the licensee keys (their original ids were lost; no other key uses these).
        private const int FirstActivationDateKey = -10003;
        private const int ExpirationDateKey = -10004;
        private const int LicenseeEmailKey = -10001;
        private const int LicenseeKey = -10002;
        private const int LicenseKey3003 = -3003;
        private const int LicenseKey3002 = -3002;
        private const int LicenseKey1003 = -1003;
        private const int LicenseKey1006 = -1006;
        private const int LicenseKey1004 = -1004;
        private const int LicenseKey1005 = -1005;
        private const int LicenseFlagKey = -2;

        /// <summary>
        /// Runs once before the first use of Project. For each of three environment variables whose
        /// names come from the handler, it sets a value only when the variable is empty or missing
        /// and CodeFluentInstallationPath is non-empty. An existing value is never overwritten.
        /// </summary>
        static Project()
        {
            try
            {
                // Setting the CodeFluent installation environment variables
                string path;

                // The first and second variables receive a handler-supplied subpath combined with
                // CodeFluentInstallationPath through Path.Combine.
                path = Environment.GetEnvironmentVariable(SytaRa.License.Handler.GetValue<string>(2378, Assembly.GetExecutingAssembly()));
                if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(CodeFluentInstallationPath))
                {
                    Environment.SetEnvironmentVariable(SytaRa.License.Handler.GetValue<string>(2378, Assembly.GetExecutingAssembly()), Path.Combine(CodeFluentInstallationPath, SytaRa.License.Handler.GetValue<string>(3431, Assembly.GetExecutingAssembly())));
                }

                path = Environment.GetEnvironmentVariable(SytaRa.License.Handler.GetValue<string>(18, Assembly.GetExecutingAssembly()));
                if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(CodeFluentInstallationPath))
                {
                    Environment.SetEnvironmentVariable(SytaRa.License.Handler.GetValue<string>(18, Assembly.GetExecutingAssembly()), Path.Combine(CodeFluentInstallationPath, SytaRa.License.Handler.GetValue<string>(2800, Assembly.GetExecutingAssembly())));
                }

                // The third variable receives CodeFluentInstallationPath itself, with no subpath
                // appended.
                path = Environment.GetEnvironmentVariable(SytaRa.License.Handler.GetValue<string>(3073, Assembly.GetExecutingAssembly()));
                if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(CodeFluentInstallationPath))
                {
                    // The two-argument SetEnvironmentVariable changes only the current process
                    // environment, which child processes started afterwards inherit.
                    Environment.SetEnvironmentVariable(SytaRa.License.Handler.GetValue<string>(3073, Assembly.GetExecutingAssembly()), CodeFluentInstallationPath);
                }
            }
            catch (Exception ex)
            {
                // An exception leaving a static constructor reaches callers wrapped in
                // TypeInitializationException, and later uses of Project rethrow that wrapper.
                // GetPreludeException unwraps such a wrapper when one is passed back through it.
                throw GetPreludeException(ex);
            }
        }

        /// <summary>
        /// This field initializer runs for each new instance, before the constructor body. Each
        /// Project therefore starts with flags cast from the handler's integer at id 806.
        /// </summary>
        private ProductionFlags productionFlags = (ProductionFlags)SytaRa.License.Handler.GetValue<int>(806, Assembly.GetExecutingAssembly());

        #region Modules

        /// <summary>
        /// Each module constant is a single bit, 2 to the power of its suffix, for example
        /// ModuleBit34 = 1UL &lt;&lt; 34 = 17179869184. This lets IsModuleLicensed test one module,
        /// or an OR of several, with a bitwise AND against the licence mask.
        /// </summary>
        internal const ulong ModuleBit0 = 1;
        internal const ulong ModuleBit22 = 4194304;
        internal const ulong ModuleBit34 = 17179869184; // 0x400000000
        internal const ulong ModuleBit1 = 2;
        internal const ulong ModuleBit2 = 4;
        internal const ulong ModuleBit3 = 8;
        internal const ulong ModuleBit4 = 16;
        internal const ulong ModuleBit32 = 4294967296; // 0x100000000
        internal const ulong ModuleBit30 = 1073741824;
        internal const ulong ModuleBit5 = 32;
        internal const ulong ModuleBit6 = 64;
        internal const ulong ModuleBit7 = 128;
        internal const ulong ModuleBit8 = 256;
        internal const ulong ModuleBit9 = 512;
        internal const ulong ModuleBit10 = 1024;
        internal const ulong ModuleBit11 = 2048;
        internal const ulong ModuleBit12 = 4096;
        internal const ulong ModuleBit13 = 8192;
        internal const ulong ModuleBit14 = 16384;
        internal const ulong ModuleBit15 = 32768;
        internal const ulong ModuleBit16 = 65536;
        internal const ulong ModuleBit17 = 131072;
        internal const ulong ModuleBit18 = 262144;
        internal const ulong ModuleBit19 = 524288;
        internal const ulong ModuleBit20 = 1048576;
        internal const ulong ModuleBit21 = 2097152;
        internal const ulong ModuleBit31 = 2147483648; // 0x80000000
        internal const ulong ModuleBit23 = 8388608; // 0x800000
        internal const ulong ModuleBit24 = 16777216; // 0x1000000
        internal const ulong ModuleBit25 = 33554432; // 0x2000000
        internal const ulong ModuleBit26 = 67108864; // 0x4000000
        internal const ulong ModuleBit27 = 134217728; // 0x8000000
        internal const ulong ModuleBit28 = 268435456; // 0x10000000
        internal const ulong ModuleBit29 = 536870912; // 0x20000000
        internal const ulong ModuleBit33 = 8589934592; // 0x200000000
        internal const ulong ModuleBit35 = 34359738368; // 0x800000000
        internal const ulong ModuleBit36 = 68719476736; // 0x1000000000
        internal const ulong ModuleBit37 = 137438953472; // 0x2000000000
        internal const ulong ModuleBit38 = 274877906944; // 0x4000000000

        #endregion

        #endregion

        private static bool? cachedCheckResult;

        [DllImport("mscoree.dll", EntryPoint = "StrongNameSignatureVerificationEx", CharSet = CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(
             [MarshalAs(UnmanagedType.LPTStr)] string filePath,
             [MarshalAs(UnmanagedType.Bool)] bool forceVerification,
             [MarshalAs(UnmanagedType.Bool)] out bool wasVerified);

        [DllImport("msi.dll", EntryPoint = "MsiGetComponentPath", CharSet = CharSet.Unicode)]
        private static extern int MsiGetComponentPath(
            string product,
            string component,
            StringBuilder pathBuffer,
            ref int pathBufferLength);

        /// <summary>
        /// Recursively strips TypeInitializationException and TargetInvocationException layers that
        /// have an inner exception. A LicenseException is wrapped in GalreToLicenseException with
        /// the original as inner. Any other exception is returned as is, so callers throw the
        /// result. For example, TargetInvocationException → TypeInitializationException →
        /// LicenseException yields a GalreToLicenseException whose InnerException is that
        /// LicenseException.
        /// </summary>
        private static Exception GetPreludeException(Exception ex)
        {
            if ((ex is TypeInitializationException) && (ex.InnerException != null))
            {
                // A wrapper without an inner exception falls through both branches and is returned
                // unchanged.
                return GetPreludeException(ex.InnerException);
            }
            else if ((ex is TargetInvocationException) && (ex.InnerException != null))
            {
                return GetPreludeException(ex.InnerException);
            }
            else if ((ex is LicenseException))
            {
                return new GalreToLicenseException("License has expired or is invalid. Contact support@vendor.example if you think this is an error.", ex);
            }

            return ex;
        }

        #endregion

        private Namespace defaultNamespace;

        private InstanceCollection instances;
        private SurfaceCollection surfaces;
        private Store defaultStore;
        private StoreCollection stores;
        private HintCollection hints;
        internal RelationCollection relations;
        private Category rootCategory;
        private MessageCollection messages;
        private ErrorCollection errors;
        private Hashtable lookupTable;
        private ServiceContainer serviceContainer;
        private bool stateFlag1;
        internal ModelSearchIndex modelState;
        internal Dictionary<Guid, Node> _modelsById = new Dictionary<Guid, Node>();
        private string sourcePath;
        private ProjectPart firstPart;
        private ProjectPart secondPart;
        private ProjectPart thirdPart;
        private INamingConvention namingConvention;
        private CultureInfo culture;
        private string storedName;
        private XmlDocument document;
        private Encoding encoding;
        /// <summary>
        /// Per-kind counters handed out by GetNextIndex. They only grow, because removing a child
        /// never decrements them.
        /// </summary>
        internal int applicationIndex;

        private int producerIndex;
        private int entityIndex;
        private int enumerationIndex;
        private int userTypeIndex;
        private int hintIndex;
        private int storeIndex;
        private int ruleIndex;
        private int surfaceIndex;
        private int patternIndex;
        private int referenceIndex;
        private int descriptorIndex;
        private int rendererDescriptorIndex;

        private int otherIndex;
        private NotifyXmlPropertyDescriptorCollection eventsController;

        internal NotifyXmlPropertyDescriptorCollection EventsController
        {
            get
            {
                return this.eventsController;
            }
            private set
            {
                this.eventsController = value;
            }
        }

        /// <summary>
        /// Mirrors EventsController.DirtyFlag. The setter returns early when the value already
        /// matches, so Enable or Disable runs only on a real change.
        /// </summary>
        [Browsable(false)]
        public bool EventsOn
        {
            get
            {
                return EventsController.DirtyFlag;
            }
            set
            {
                if(EventsController.DirtyFlag == value)
                {
                    return;
                }
                
                if(value)
                {
                    EventsController.Enable();
                }
                else
                {
                    EventsController.Disable();
                }
            }
        }
        private bool stateFlag2;
        private MetaDataFileCollection metaDataFiles;
        private int number1;
        private int number2;
        private bool stateFlag3;
        private SearchEngineOptions searchEngineOptions;
        private DateTime timestamp;
        private bool stateFlag4;
        private Version version;
        private Database database;
        private ProducerCollection producers;
        private InterfaceCollection interfaces;
        private BaseTypeCollection baseTypes;
        private DirectoryUserRole directoryUserRole;
        private DirectoryUser directoryUser;
        private DirectoryRole directoryRole;
        private SetCollection sets;
        private EntityCollection entities;
        private EnumerationCollection enumerations;
        private string storedText;
        private GalreTo.Model.UI.ApplicationCollection applications;
        private UserTypeCollection userTypes;
        private PatternCollection patterns;
        private ReferenceCollection references;
        private RuleCollection rules;
        private ProjectLoadOptions loadOptions;
        private bool stateFlag5;
        private DescriptorCollection descriptors;
        private RendererDescriptorCollection rendererDescriptors;
        private ProjectDesignOptions designOptions;

        /// <summary/>
        public override bool IsEquivalent(Node node)
        {
            // Delegates to Equals instead of comparing node contents, so two separately built
            // projects are equivalent only if Equals says so.
            return this.Equals(node);
        }

        /// <summary/>
        protected internal override bool AddingChildNode(Node child)
        {
            // Tests the child's runtime type in a fixed order and stops at the first match,
            // returning true after adding it. A type deriving from two listed types goes to the
            // earlier one's collection. Unmatched children fall through to the base class.
            GalreTo.Model.UI.Application application = child as GalreTo.Model.UI.Application;
            if (application != null)
            {
                Applications.Add(application);
                return true;
            }

            Category category = child as Category;
            if (category != null)
            {
                Categories.Add(category);
                return true;
            }

            Entity entity = child as Entity;
            if (entity != null)
            {
                Entities.Add(entity);
                return true;
            }

            Enumeration enumeration = child as Enumeration;
            if (enumeration != null)
            {
                Enumerations.Add(enumeration);
                return true;
            }

            Pattern pattern = child as Pattern;
            if (pattern != null)
            {
                Patterns.Add(pattern);
                return true;
            }

            Producer producer = child as Producer;
            if (producer != null)
            {
                Producers.Add(producer);
                return true;
            }

            Reference reference = child as Reference;
            if (reference != null)
            {
                References.Add(reference);
                return true;
            }

            Rule rule = child as Rule;
            if (rule != null)
            {
                Rules.Add(rule);
                return true;
            }

            Store store = child as Store;
            if (store != null)
            {
                Stores.Add(store);
                return true;
            }

            Surface surface = child as Surface;
            if (surface != null)
            {
                Surfaces.Add(surface);
                return true;
            }

            UserType userType = child as UserType;
            if (userType != null)
            {
                UserTypes.Add(userType);
                return true;
            }

            Hint hint = child as Hint;
            if (hint != null)
            {
                Hints.Add(hint);
                return true;
            }

            Descriptor descriptor = child as Descriptor;
            if (descriptor != null)
            {
                Descriptors.Add(descriptor);
                return true;
            }

            RendererDescriptor rendererDescriptor = child as RendererDescriptor;
            if (rendererDescriptor != null)
            {
                RendererDescriptors.Add(rendererDescriptor);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary/>
        protected internal override bool RemovingChildNode(Node child)
        {
            // Uses the same first-match dispatch as AddingChildNode, but the order and the set of
            // kinds differ, and Category is not handled here. Unmatched children go to the base
            // class.
            GalreTo.Model.UI.Application application = child as GalreTo.Model.UI.Application;
            if (application != null)
            {
                Applications.Remove(application);
                return true;
            }

            Producer producer = child as Producer;
            if (producer != null)
            {
                // Producers, hints and rules return the collection's Remove result, so removing
                // one that is absent reports false. The other kinds report true whether or not the
                // child was present.
                return Producers.Remove(producer);
            }

            Entity entity = child as Entity;
            if (entity != null)
            {
                Entities.Remove(entity);
                return true;
            }

            Enumeration enumeration = child as Enumeration;
            if (enumeration != null)
            {
                Enumerations.Remove(enumeration);
                return true;
            }

            UserType userType = child as UserType;
            if (userType != null)
            {
                UserTypes.Remove(userType);
                return true;
            }

            Hint hint = child as Hint;
            if (hint != null)
            {
                return Hints.Remove(hint);
            }

            Store store = child as Store;
            if (store != null)
            {
                Stores.Remove(store);
                return true;
            }

            Rule rule = child as Rule;
            if (rule != null)
            {
                return Rules.Remove(rule);
            }

            Surface surface = child as Surface;
            if (surface != null)
            {
                Surfaces.Remove(surface);
                return true;
            }

            Pattern pattern = child as Pattern;
            if (pattern != null)
            {
                Patterns.Remove(pattern);
                return true;
            }

            Reference reference = child as Reference;
            if (reference != null)
            {
                References.Remove(reference);
                return true;
            }

            Descriptor descriptor = child as Descriptor;
            if (descriptor != null)
            {
                Descriptors.Remove(descriptor);
                return true;
            }

            RendererDescriptor rendererDescriptor = child as RendererDescriptor;
            if (rendererDescriptor != null)
            {
                RendererDescriptors.Remove(rendererDescriptor);
                return true;
            }

            return base.RemovingChildNode(child);
        }

        internal override int GetNextIndex(Node child)
        {
            // Each kind keeps its own counter and is post-incremented, so the current value is
            // returned and then increased. The first Entity gets 0 and the second gets 1,
            // independent of how many producers or stores were numbered.
            if (child is GalreTo.Model.UI.Application)
            {
                return applicationIndex++;
            }
            if (child is Producer)
            {
                return producerIndex++;
            }
            if (child is Entity)
            {
                return entityIndex++;
            }
            if (child is Enumeration)
            {
                return enumerationIndex++;
            }
            if (child is UserType)
            {
                return userTypeIndex++;
            }
            if (child is Hint)
            {
                return hintIndex++;
            }
            if (child is Store)
            {
                return storeIndex++;
            }
            if (child is Rule)
            {
                return ruleIndex++;
            }
            if (child is Surface)
            {
                return surfaceIndex++;
            }
            if (child is Pattern)
            {
                return patternIndex++;
            }
            if (child is Reference)
            {
                return referenceIndex++;
            }
            if (child is Descriptor)
            {
                return descriptorIndex++;
            }
            if (child is RendererDescriptor)
            {
                return rendererDescriptorIndex++;
            }

            // Kinds not listed above, including Category, share this single counter.
            return otherIndex++;
        }

        /// <summary />
        public override string ElementName
        {
            get
            {
                return Project.ProjectElementName;
            }
        }

        /// <summary>Gets the type of the node.</summary>
        public override NodeType NodeType
        {
            get
            {
                return GalreTo.Model.NodeType.Project;
            }
        }

        /// <summary />
        public override string ModelId
        {
            get
            {
                // Fixed root id: every Project returns the same ModelId regardless of its
                // contents.
                return "cf:/";
            }
        }
    }
}
