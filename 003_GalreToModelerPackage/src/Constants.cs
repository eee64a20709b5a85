/*
 * Collects the GUIDs and XML names shared across the package into one static holder, with a
 * private constructor so that it is never instantiated. GUIDs are kept as string constants because
 * registration and COM attributes require compile-time constants; a few are also parsed once into
 * readonly Guid fields for comparisons at run time, such as command group checks in Exec. The
 * static constructor builds one namespace manager that maps the modeler prefix to its URI for use
 * in XPath queries.
 */
using System;
using System.Xml;
using Microsoft.VisualStudio.TextManager.Interop;

namespace GalreTo.Modeler.Package {
    /// <summary>
    /// Constants for Guids used by the package.
    /// </summary>
    public sealed class Constants {

        public const string GuidPackageString = "00000005-0001-0000-0000-000000c0def1";
        public const string GuidShellPackageString = "00000005-0000-0000-0000-000000c0def1";

        public const string GuidStarterWizardClsidString = "00000005-0029-0000-0000-000000c0def1";
        public const string GuidImportStarterWizardClsidString = "00000005-002A-0000-0000-000000c0def1";

        public const string GuidDteClsidString = "00000005-FFFF-0000-0000-000000c0def1";
        public const string GuidSolutionClsidString = "00000005-FFFE-0000-0000-000000c0def1";



        /// <summary>
        /// Its parsed form, GuidPackageCmdSet, is what Exec compares against the incoming command
        /// group, so both must describe the same GUID.
        /// </summary>
        public const string GuidPackageCmdSetString     = "00000005-0002-0000-0000-000000c0def1";

        public const string GuidModelGridWindowPersistanceString = "00000005-0003-0000-0000-000000c0def1";

        public const string GuidFontsAndColorsWindowPersistanceString = "00000005-0021-0000-0000-000000c0def1";
        
        /// <summary>
        /// Parsed once when the class is first used; a malformed string here would make the type
        /// initializer throw on first access to any static member.
        /// </summary>
        public static readonly Guid GuidPackageCmdSet= new Guid(GuidPackageCmdSetString);

        public const string GuidCfxProjectFactoryString = "00000005-0004-0000-0000-000000c0def1";
        public const string GuidOptionsString = "00000005-0005-0000-0000-000000c0def1";
        public const string GuidCfxProjectNodeString = "00000005-0006-0000-0000-000000c0def1"; 
        public const string GuidGeneralPropertyPageString = "00000005-0007-0000-0000-000000c0def1"; 
        public const string GuidProjectBuildPropertyPageString = "00000005-0008-0000-0000-000000c0def1"; 
        public const string GuidBasePropertyPageString = "00000005-0009-0000-0000-000000c0def1";
        public const string GuidCfxNodeString = "00000005-000A-0000-0000-000000c0def1";
        public const string GuidCfxReferencesNodeString = "00000005-000B-0000-0000-000000c0def1";
        public const string GuidCfxReferenceNodeString = "00000005-000C-0000-0000-000000c0def1";
        public const string GuidCfxSurfacesNodeString = "00000005-000D-0000-0000-000000c0def1";
        public const string GuidCfxSurfaceNodeString = "00000005-000E-0000-0000-000000c0def1";
        public const string GuidCfxModelNodeString = "00000005-000F-0000-0000-000000c0def1";
        public const string GuidCfxProducersNodeString = "00000005-0010-0000-0000-000000c0def1";
        public const string GuidCfxProducerNodeString = "00000005-0011-0000-0000-000000c0def1";
        public const string GuidCfxNamespaceNodeString = "00000005-0012-0000-0000-000000c0def1";
        public const string GuidCfxSurfaceEditorFactoryString = "00000005-0013-0000-0000-000000c0def1";
        public const string GuidCfxPartNodeString = "00000005-0014-0000-0000-000000c0def1";
        public const string GuidCfxPartsNodeString = "00000005-0015-0000-0000-000000c0def1";
        public const string GuidCfxGridEditorFactoryString = "00000005-0016-0000-0000-000000c0def1";
        public const string GuidToolsString = "00000005-0017-0000-0000-000000c0def1";
        public const string GuidCfxSubProducerNodeString = "00000005-0018-0000-0000-000000c0def1";
        public const string GuidCfxPatternsNodeString = "00000005-0019-0000-0000-000000c0def1";
        public const string GuidFontsAndColorsString = "00000005-0020-0000-0000-000000c0def1";
        public const string GuidCfxUserTypesNodeString = "00000005-0022-0000-0000-000000c0def1";
        public const string GuidCfxPatternNodeString = "00000005-0023-0000-0000-000000c0def1";
        public const string GuidCfxUserTypeNodeString = "00000005-0024-0000-0000-000000c0def1";
        public const string GuidCfxStoreNodeString = "00000005-0025-0000-0000-000000c0def1";
        public const string GuidCfxStoresNodeString = "00000005-0026-0000-0000-000000c0def1";
        public const string GuidCfxSurfacePartNodeString = "00000005-0028-0000-0000-000000c0def1";

        /// <summary>
        /// These four are written with braces, unlike the package's own GUIDs; the Guid constructor
        /// accepts both forms.
        /// </summary>
        public const string GuidXmlEditorString = "{fa3cd31e-987b-443a-9b81-186104e8dac1}";
        public const string GuidSourceEditorString = "{8B382828-6202-11D1-8870-0000F87579D2}";
        public const string GuidSqlEditorFactoryString = "{cc5d8df0-88f4-4bb2-9dbb-b48cee65c30a}";
        public const string GuidSqlEditorFactoryWithEncodingString = "{F9D1E5B1-8A59-439C-9BB9-D5598B830ECB}";

        public static readonly Guid GuidXmlEditor = new Guid(GuidXmlEditorString);
        public static readonly Guid GuidSourceEditor = new Guid(GuidSourceEditorString);
        public static readonly Guid GuidSqlEditorFactory = new Guid(GuidSqlEditorFactoryString);
        public static readonly Guid GuidSqlEditorFactoryWithEncoding = new Guid(GuidSqlEditorFactoryWithEncodingString);

        /// <summary>
        /// Together with the prefix below, this is the mapping the shared namespace manager is
        /// built from.
        /// </summary>
        public const string CodeFluentModelerNamespaceUri = "http://www.sytara.com/codefluent/modeler/2008/1";
        public const string CodeFluentModelerNamespacePrefix = "cfx";

        /// <summary>
        /// Created once by the static constructor and handed out through
        /// CodeFluentModelerNamespaceManager to all callers.
        /// </summary>
        static XmlNamespaceManager _nsmgr;

        private Constants() {
        }

        /// <summary>
        /// Registers the modeler prefix so that XPath expressions using "cfx:" resolve to the
        /// modeler namespace URI.
        /// </summary>
        static Constants() {
            _nsmgr = new XmlNamespaceManager(new NameTable());
            _nsmgr.AddNamespace(CodeFluentModelerNamespacePrefix, CodeFluentModelerNamespaceUri);
        }

        /// <summary>
        /// Returns the same instance on every call, so a namespace that one caller adds to it is
        /// seen by every other caller.
        /// </summary>
        public static XmlNamespaceManager CodeFluentModelerNamespaceManager {
            get {
                return _nsmgr;
            }
        }
    }
}
