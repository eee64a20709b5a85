using System;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// This class contains static constant fields used to represent package specific resources.
    /// </summary>
    public sealed class Constants
    {
        #region Guid strings

        /// <summary>
        /// Guid of this package.
        /// </summary>
        public const string GuidPackageString = "00000005-0001-0000-0000-000000c0def1";

        /// <summary>
        /// The guid of the VS shell package.
        /// </summary>
        public const string GuidShellPackageString = "00000005-0000-0000-0000-000000c0def1";

        /// <summary>
        /// Kept as const strings because attribute arguments such as [Guid] must be compile-time
        /// constants, and a Guid value cannot be const. [Guid] attributes that repeat a literal,
        /// such as those on CfxPatternsNode and FontsAndColorsToolWindow, do not follow a change
        /// made here; they must be edited in step.
        /// </summary>
        public const string GuidStarterWizardClsidString = "00000005-0029-0000-0000-000000c0def1";

        public const string GuidImportStarterWizardClsidString = "00000005-002A-0000-0000-000000c0def1";

        /// <summary>
        /// Like the two wizard ids above, these are plain strings. No Guid field is derived from
        /// them in this class.
        /// </summary>
        public const string GuidDteClsidString = "00000005-FFFF-0000-0000-000000c0def1";

        public const string GuidSolutionClsidString = "00000005-FFFE-0000-0000-000000c0def1";

        /// <summary>
        /// The guid of the commands of this package.
        /// </summary>
        public const string GuidPackageCmdSetString = "00000005-0002-0000-0000-000000c0def1";

        /// <summary>
        /// The guid of the model grid window persistance object.
        /// </summary>
        public const string GuidModelGridWindowPersistanceString = "00000005-0003-0000-0000-000000c0def1";

        /// <summary>
        /// The guid of the fonts and colors window persistance object.
        /// </summary>
        public const string GuidFontsAndColorsWindowPersistanceString = "00000005-0021-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the editor factory (implements IVsEditorFactory).
        /// </summary>
        public const string GuidCfxProjectFactoryString = "00000005-0004-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the <see cref="Options"/>.
        /// </summary>
        public const string GuidOptionsString = "00000005-0005-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the project node.
        /// </summary>
        public const string GuidCfxProjectNodeString = "00000005-0006-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the general property page.
        /// </summary>
        public const string GuidGeneralPropertyPageString = "00000005-0007-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the build project property page.
        /// </summary>
        public const string GuidProjectBuildPropertyPageString = "00000005-0008-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the base project property page.
        /// </summary>
        public const string GuidBasePropertyPageString = "00000005-0009-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project node.
        /// </summary>
        public const string GuidCfxNodeString = "00000005-000A-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project references node.
        /// </summary>
        public const string GuidCfxReferencesNodeString = "00000005-000B-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project reference node.
        /// </summary>
        public const string GuidCfxReferenceNodeString = "00000005-000C-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project surfaces node.
        /// </summary>
        public const string GuidCfxSurfacesNodeString = "00000005-000D-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project surface node.
        /// </summary>
        public const string GuidCfxSurfaceNodeString = "00000005-000E-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project model node.
        /// </summary>
        public const string GuidCfxModelNodeString = "00000005-000F-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project producers node.
        /// </summary>
        public const string GuidCfxProducersNodeString = "00000005-0010-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project producer node.
        /// </summary>
        public const string GuidCfxProducerNodeString = "00000005-0011-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project namespace node.
        /// </summary>
        public const string GuidCfxNamespaceNodeString = "00000005-0012-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the cfx editor factory (implements IVsEditorFactory).
        /// </summary>
        public const string GuidCfxSurfaceEditorFactoryString = "00000005-0013-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the CodeFluent project part node.
        /// </summary>
        public const string GuidCfxPartNodeString = "00000005-0014-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project parts node.
        /// </summary>
        public const string GuidCfxPartsNodeString = "00000005-0015-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the cfx grid editor factory (implements IVsEditorFactory.
        /// </summary>
        public const string GuidCfxGridEditorFactoryString = "00000005-0016-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the tools.
        /// </summary>
        public const string GuidToolsString = "00000005-0017-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project subproducer node.
        /// </summary>
        public const string GuidCfxSubProducerNodeString = "00000005-0018-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the CodeFluent project patterns node.
        /// </summary>
        public const string GuidCfxPatternsNodeString = "00000005-0019-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the project fonts and colors.
        /// </summary>
        public const string GuidFontsAndColorsString = "00000005-0020-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project user types node.
        /// </summary>
        public const string GuidCfxUserTypesNodeString = "00000005-0022-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project pattern node.
        /// </summary>
        public const string GuidCfxPatternNodeString = "00000005-0023-0000-0000-000000c0def1";

        /// <summary>
        /// Id of the CodeFluent project user type node.
        /// </summary>
        public const string GuidCfxUserTypeNodeString = "00000005-0024-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the CodeFluent project store node.
        /// </summary>
        public const string GuidCfxStoreNodeString = "00000005-0025-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the CodeFluent project stores node.
        /// </summary>
        public const string GuidCfxStoresNodeString = "00000005-0026-0000-0000-000000c0def1";
        
        /// <summary>
        /// Id of the CodeFluent project part node.
        /// </summary>
        public const string GuidCfxSurfacePartNodeString = "00000005-0028-0000-0000-000000c0def1";
        
        /// <summary>
        /// Guid of the xml editor.
        /// </summary>
        public const string GuidXmlEditorString = "{fa3cd31e-987b-443a-9b81-186104e8dac1}";

        /// <summary>
        /// Guid of the source code editor.
        /// </summary>
        public const string GuidSourceEditorString = "{8B382828-6202-11D1-8870-0000F87579D2}";

        /// <summary>
        /// Guid of the SQL editor provider.
        /// </summary>
        public const string GuidSqlEditorFactoryString = "{cc5d8df0-88f4-4bb2-9dbb-b48cee65c30a}";

        /// <summary>
        /// Guid of the SQL editor provider with encoding.
        /// </summary>
        public const string GuidSqlEditorFactoryWithEncodingString = "{F9D1E5B1-8A59-439C-9BB9-D5598B830ECB}";

        #endregion

        #region Guids

        /// <summary>
        /// Guid of the commands of this package.
        /// </summary>
        public static readonly Guid GuidPackageCmdSet = new Guid(GuidPackageCmdSetString);
        /// <summary>
        /// Guid of the xml editor.
        /// </summary>
        public static readonly Guid GuidXmlEditor = new Guid(GuidXmlEditorString);
        /// <summary>
        /// Guid of the source code editor.
        /// </summary>
        public static readonly Guid GuidSourceEditor = new Guid(GuidSourceEditorString);
        /// <summary>
        /// Guid of the SQL editor provider.
        /// </summary>
        public static readonly Guid GuidSqlEditorFactory = new Guid(GuidSqlEditorFactoryString);
        /// <summary>
        /// Guid of the SQL editor provider with encoding.
        /// </summary>
        public static readonly Guid GuidSqlEditorFactoryWithEncoding = new Guid(GuidSqlEditorFactoryWithEncodingString);

        #endregion

        #region Namespaces

        /// <summary>
        /// Identifies elements in model XML. Documents written with this URI stop matching queries
        /// that use the cfx prefix if the value changes.
        /// </summary>
        public const string CodeFluentModelerNamespaceUri = "http://www.sytara.com/codefluent/modeler/2008/1";
        /// <summary>
        /// The prefix only matters to XPath queries run through the manager below. Documents may
        /// bind any prefix to the same URI and still match.
        /// </summary>
        public const string CodeFluentModelerNamespacePrefix = "cfx";

        /// <summary>
        /// A single shared instance. XmlNamespaceManager is mutable, so a caller that adds or pops
        /// namespaces on it changes the result for every other caller.
        /// </summary>
        private static readonly System.Xml.XmlNamespaceManager _nsmgr;

        public static System.Xml.XmlNamespaceManager CodeFluentModelerNamespaceManager
        {
            get { return _nsmgr; }
        }

        /// <summary>
        /// Runs before the first access to any static member, so the manager is ready whenever the
        /// property is read. The static readonly Guid fields are also parsed during type
        /// initialization; a malformed string there makes first use of the class throw
        /// TypeInitializationException.
        /// </summary>
        static Constants()
        {
            _nsmgr = new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());
            _nsmgr.AddNamespace(CodeFluentModelerNamespacePrefix, CodeFluentModelerNamespaceUri);
        }

        #endregion

        #region CTOR

        /// <summary>
        /// Blocks instantiation. The sealed class exists only to hold constants and static members.
        /// </summary>
        private Constants()
        {
        }

        #endregion
    }
}
