// PkgCmdID.cs
// MUST match PkgCmdID.h

namespace GalreTo.Modeler.Package
{
    // GalreToModel context menu
    static class PkgCmdIDList
    {
        // Std VS
        public const int cmdidExploreFolderInWindows = 0x663;

        // Menus and submenus

        public const int galreToModelMenu = 0x103;
        /// <summary>
        /// Menu ids run from 0x103 to 0x11D in declaration order but leave 0x10C, 0x10D and 0x11B
        /// unassigned.
        /// </summary>
        public const int galreToSurfacesMenu = 0x104;
        public const int galreToProducersMenu = 0x105;
        public const int galreToPartsMenu = 0x106;
        public const int galreToPatternsMenu = 0x107;
        public const int galreToSurfaceContextMenu = 0x108;
        public const int galreToAddNewConceptsMenu = 0x109;
        public const int galreToArrangeMenu = 0x10A;
        public const int galreToShowMenu = 0x10B;
        public const int galreToZoomMenu = 0x10E;
        public const int galreToHeaderFormatMenu = 0x10F;
        public const int galreToMemberFormatMenu = 0x110;
        public const int galreToLayoutMenu = 0x111;
        public const int galreToContextTaskMenu = 0x112;
        public const int galreToReportsMenu = 0x113;
        public const int galreToProducerMenu = 0x114;
        public const int galreToUserTypesMenu = 0x115;
        public const int galreToStoresMenu = 0x116;
        public const int galreToSurfaceMenu = 0x117;
        public const int galreToPatternMenu = 0x118;
        public const int galreToUserTypeMenu = 0x119;
        public const int galreToStoreMenu = 0x11A;
        public const int galreToReferenceMenu = 0x11C;
        public const int galreToSubProducerMenu = 0x11D;

        // Command ids

        public const int cmdidZoomIn = 0x2001;
        /// <summary>
        /// Ids 0x2001–0x2005 are contiguous; the next value, 0x2006, is already taken by
        /// cmdidAddNewRelation in the block below.
        /// </summary>
        public const int cmdidZoomOut = 0x2002;
        public const int cmdidZoomToFit = 0x2003;
        public const int cmdidZoom = 0x2004;
        public const int cmdidSurfaceSelectors = 0x2005;

        /// <summary>
        /// Twelve zoom presets take the consecutive ids 0x2051–0x205C in ascending percentage
        /// order, e.g. cmdidZoom100 is 0x2051 + 6 = 0x2057.
        /// </summary>
        public const int cmdidZoom10 = 0x2051;
        public const int cmdidZoom25 = 0x2052;
        public const int cmdidZoom33 = 0x2053;
        public const int cmdidZoom50 = 0x2054;
        public const int cmdidZoom66 = 0x2055;
        public const int cmdidZoom75 = 0x2056;
        public const int cmdidZoom100 = 0x2057;
        public const int cmdidZoom125 = 0x2058;
        public const int cmdidZoom150 = 0x2059;
        public const int cmdidZoom200 = 0x205A;
        public const int cmdidZoom300 = 0x205B;
        public const int cmdidZoom400 = 0x205C;
        /// <summary>
        /// Options takes the id right after the last zoom preset, 0x205D, making it the highest
        /// fixed command id in the list.
        /// </summary>
        public const int cmdidOptions = 0x205D;

        /// <summary>
        /// Ids here are not in strict order and skip 0x2032; check for collisions before adding one.
        /// The project commands below take the ids the others leave free.
        /// </summary>
        public const int cmdidAddNewRelation = 0x2006;
        public const int cmdidNew = 0x2007;
        public const int cmdidOpen = 0x2008;
        /// <summary>
        /// Declared out of numeric order: 0x201A fits between cmdidAddNewView (0x2019) and
        /// cmdidCopyAsXml (0x201B) further down.
        /// </summary>
        public const int cmdidGenerateCode = 0x201A;
        /// <summary>
        /// 0x2028 fits between cmdidShowFontsAndColors (0x2027) and cmdidLayoutNamespaces (0x2029).
        /// </summary>
        public const int cmdidRunCodeFluent = 0x2028;
        /// <summary>
        /// 0x2030 fits between cmdidHeaderFormatChoose (0x202F) and cmdidAddNewPatternFromReference
        /// (0x2031).
        /// </summary>
        public const int cmdidViewReport = 0x2030;
        public const int cmdidAddNewEntity = 0x2009;
        /// <summary>
        /// Lowercase hex digits in 0x200a–0x200d give the same values as uppercase; the sequence
        /// continues at 0x200E below.
        /// </summary>
        public const int cmdidAddNewEnumeration = 0x200a;
        public const int cmdidAddNewAttribute = 0x200b;
        public const int cmdidAddNewRule = 0x200c;
        public const int cmdidAddNewUserType = 0x200d;
        public const int cmdidArrangeGroup = 0x200E;
        public const int cmdidArrangeOverlappingGroups = 0x200F;
        public const int cmdidImport = 0x2010;
        public const int cmdidAddNewProperty = 0x2011;
        public const int cmdidAddNewEnumerationValue = 0x2012;
        public const int cmdidQuickSearch = 0x2013;
        public const int cmdidAddNewMethod = 0x2014;
        public const int cmdidAddNewInstance = 0x2015;
        public const int cmdidAddNewPattern = 0x2016;
        public const int cmdidGoToXml = 0x2017;
        public const int cmdidArrangeSurface = 0x2018;
        public const int cmdidAddNewView = 0x2019;
        public const int cmdidCopyAsXml = 0x201B;
        public const int cmdidAddNewForm = 0x201C;
        public const int cmdidGalreToModelGrid = 0x201D;
        public const int cmdidShowModelGrid = 0x201E;
        public const int cmdidAddNewEntityFromModel = 0x201F;
        public const int cmdidAddNewEnumerationFromModel = 0x2020;
        public const int cmdidAddNewPartFromModel = 0x2021;
        public const int cmdidAddNewPatternFromModel = 0x2022;
        public const int cmdidAddNewSurfaceFromModel = 0x2023;
        public const int cmdidAddNewProducerFromModel = 0x2024;
        public const int cmdidShowAllFiles = 0x2025;
        public const int cmdidAddNewStore = 0x2026;
        public const int cmdidShowFontsAndColors = 0x2027;
        public const int cmdidLayoutNamespaces = 0x2029;
        public const int cmdidLayoutSolar = 0x202A;
        public const int cmdidLayoutRadial = 0x202B;
        public const int cmdidLayoutSaveSurface = 0x202C;
        public const int cmdidRemoveFromSurface = 0x202D;
        public const int cmdidMemberFormatChoose = 0x202E;
        public const int cmdidHeaderFormatChoose = 0x202F;
        public const int cmdidAddNewPatternFromReference = 0x2031;
        public const int cmdidChangeDefaultNamespace = 0x2033;
        public const int cmdidModelSearch = 0x2034;
        public const int cmdidViewLog = 0x2035;
        public const int cmdidAddNewSubProducerToProducer = 0x2036;
        public const int cmdidInferredModel = 0x2037;
        public const int cmdidDatabaseExplorer = 0x2038;
        public const int cmdidProducerEnableDisable = 0x2039;
        /// <summary>
        /// 0x2040 leaves 0x203A–0x203F unused and sits directly below cmdidAbout at 0x2041.
        /// </summary>
        public const int cmdidExportAsImage = 0x2040;

        // Dynamic menu

        public const int cmdidMemberFormatList = 0x10000;
        /// <summary>
        /// Dynamic-list bases are 0x5000 (20480) apart and all lie above every fixed command id; a
        /// base plus an offset up to 0x4FFF stays below the next base, e.g. 0x10000 + 0x4FFF =
        /// 0x14FFF, still under 0x15000.
        /// </summary>
        public const int cmdidContextTaskList = 0x15000;
        public const int cmdidHeaderFormatList = 0x20000;
        public const int cmdidReportsList = 0x25000;
        /// <summary>
        /// At 0x30000 this is the highest id in the list, so no later base in this list limits
        /// offsets added to it.
        /// </summary>
        public const int cmdidProducerVsProducer = 0x30000;

        // Version/Help

        public const int cmdidAbout = 0x2041;
        /// <summary>
        /// Help commands 0x2041–0x2044 continue straight on from cmdidExportAsImage (0x2040).
        /// </summary>
        public const int cmdidHelp = 0x2042;
        public const int cmdidBlog = 0x2043;
        public const int cmdidRss = 0x2044;
        public const int cmdidStarterWizard = 0x2045;
        /// <summary>
        /// The next four ids are offsets from cmdidStarterWizard: Feedback 0x2046, NewProject
        /// 0x2047, ImportExisting 0x2048, Register 0x2049, so changing that base moves all of them
        /// together.
        /// </summary>
        public const int cmdidFeedback = cmdidStarterWizard + 1;
        public const int cmdidNewProject = cmdidStarterWizard + 2;
        public const int cmdidImportExisting = cmdidStarterWizard + 3;
        public const int cmdidRegister = cmdidStarterWizard + 4;
        /// <summary>
        /// Offset from cmdidRegister, not from cmdidStarterWizard: 0x2049 + 7 = 0x2050, which
        /// leaves 0x204A–0x204F unused and ends just below cmdidZoom10; an offset of 8 would give
        /// 0x2051, the value of cmdidZoom10.
        /// </summary>
        public const int cmdidGetStarted = cmdidRegister + 7;
    }
}
