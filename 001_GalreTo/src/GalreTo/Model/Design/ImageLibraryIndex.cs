/*
 * Gives names to integer icon indices, grouped by comment into folders, references, model items,
 * Metro items and further pictures. The type has no Flags attribute, so ToString prints one name,
 * or the bare number for a value with no member, and never a comma-joined list. Several names
 * share a value, either as the aliases at the end or as repeated numbers within the list. For a
 * shared value, Enum.ToString and Enum.GetName return one of the names without fixing which. Some
 * numbers in the range have no member at all.
 */
namespace GalreTo.Model.Design
{
    /// <summary>
    /// Icon Index
    /// </summary>
    public enum ImageLibraryIndex
    {
        // Folders
        CodeFluentFolder = 1,
        OpenCodeFluentFolder = 2,
        ReferenceFolder = 3,

        // References
        Reference = 4,
        /// <summary>
        /// No member takes 6, so casting 6 to this type still succeeds, Enum.IsDefined returns
        /// false for it, and ToString prints the digit.
        /// </summary>
        UnresolvedReference = 5,
        
        // Folder
        Folder = 7,
        OpenFolder = 8,
        ExcludedFolder = 9,
        OpenExcludedFolder = 10,
        ExcludedFile = 11,
        MissingFile = 13,

        // Model
        CodeFluentNamespacesView = 14,
        CodeFluentSolarView = 15,
        CodeFluentEmptyView = 16,
        CodeFluentModel = 17,
        CodeFluentGoToXml = 18,
        CodeFluentGrid = 19,
        CodeFluentModelGrid = 20,
        CodeFluentProducer = 21,
        CodeFluentPattern = 22,
        CodeFluentPropertyRule = 23,
        CodeFluentEntityRule = 24,
        CodeFluentSaveSurface = 25,
        CodeFluentNewSurface = 26,
        CodeFluentStylesheet = 27,
        CodeFluentCollection = 28,
        /// <summary>
        /// CodeFluentRule reuses 21, the value of CodeFluentProducer, so comparisons treat the two
        /// as equal. A switch may not list both as case labels, because the compiler rejects
        /// duplicate case values.
        /// </summary>
        CodeFluentRule = 21,
		CodeFluentResource = 31,
        CodeFluentMembership = 32,
        CodeFluentRenderer = 34,
        CodeFluentApplication = 35,
        XWorld = 36,
        CodeFluentSchema = 37,
        /// <summary>
        /// Shares 37 with CodeFluentSchema, so a value read back as 37 may print as either name.
        /// </summary>
        CodeFluentTreeView = 37,
        CodeFluentView = 38,
        CodeFluentAdd = 39,
        CodeFluentRename = 40,
        /// <summary>
        /// Holds 61, the value CodeFluentInstanceValue gets further down, so the two names compare
        /// equal even though they are declared far apart.
        /// </summary>
        CodeFluentConstraint = 61,
        CodeFluentModelSearch = 42,
        MissingReference = 43,
        CodeFluentStandardType = 44,
        CodeFluentConceptAction = 45,
        CodeFluentPackage = 46,
        CodeFluentStore = 47,
        CodeFluentApplication2 = 48,
        CodeFluentImport = 49,
        License = 51,
        CodeFluentSurface = 52,
        CodeFluentProject = 53,
        CodeFluentSave = 54,
        CodeFluentCategory = 55,
        CodeFluentBody = 56,
        CodeFluentRawMethod = 57,
        CodeFluentSnippet = 58,
        CodeFluentViewProperty = 59,
        CodeFluentInstance = 60,
        CodeFluentInstanceValue = 61,
        CodeFluentEntity = 62,
        CodeFluentEnumeration = 63,
        CodeFluentNamespace = 64,
        CodeFluentPart = 65,
        CodeFluentProjectPart = 66,
        CodeFluentDefaultPart = 67,
        CodeFluentDerivedEntity = 68,
        CodeFluentLightWeightEntity = 69,
        CodeFluentExistingEntity = 70,
        CodeFluentMethod = 71,
        CodeFluentProperty = 72,
        CodeFluentEnumerationValue = 73,
        CodeFluentUserType = 74,
        CodeFluentCut = 75,
        CodeFluentCopy = 76,
        CodeFluentPaste = 77,
        CodeFluentDelete = 78,
        CodeFluentSearch = 79,
        /// <summary>
        /// Shares 79 with CodeFluentSearch, so lookups keyed by this value cannot tell the two
        /// names apart.
        /// </summary>
        CodeFluentSelector = 79,
        CodeFluentBuild = 80,
        CodeFluentPasteSpecial = 81,
        CodeFluentCopyAsXml = 82,
        CodeFluentRemoveSurface = 83,
        CodeFluentRemoveFromSurface = 84,
        CodeFluentParameter = 85,
        CodeFluentProducers = 86,
        CodeFluentSurfaces = 87,
        CodeFluentParts = 88,
        CodeFluentModels = 89,
        CodeFluentPatterns = 90,
        CodeFluentStruct = 91,
        CodeFluentSpecificProcedure = 92,
        CodeFluentCfqlProcedure = 93,
        CodeFluentTables = 94,
        CodeFluentColumn = 95,
        CodeFluentKey = 96,
        CodeFluentDbEngine = 97,
        CodeFluentTable = 98,
        CodeFluentForms = 99,
        CodeFluentCulture = 100,
        CodeFluentUIControlDefinition = 101,
        CodeFluentUIForm = 102,
        /// <summary>
        /// 104 follows 102 and 107 follows 105, leaving 103 and 106 without names.
        /// </summary>
        CodeFluentViews = 104,
        CodeFluentPersistentView = 105,
        CodeFluentSetting = 107,
        CodeFluentEnumerationFlags = 108,
        CodeFluentAttribute = 109,
        CodeFluentAttributeArgument = 110,
        CodeFluentUITab = 111,
        CodeFluentUIColumn = 112,
        CodeFluentUIField = 113,
        CodeFluentUIControl = 114,
        CodeFluentUIWindow = 115,
        CodeFluentMessage = 116,
        CodeFluentGlobalMessage = 117,
        CodeFluentDisabledProducer = 118,
        CodeFluentSubProducer = 119,
        CodeFluentDisabledSubProducer = 120,
        CodeFluentInvalidProducer = 121,
        CodeFluentInvalidSubProducer = 122,
        CodeFluentStores = 123,
        CodeFluentUserTypes = 124,
        CodeFluentExistingEnumeration = 125,
        CodeFluentPrimaryKey = 126,
        CodeFluentForeignKey = 127,
        CodeFluentPropertyEntity = 128,
        CodeFluentPropertyKey = 129,
        CodeFluentSurfaceParts = 130,
        CodeFluentSurfacePart = 131,
        CodeFluentNewPattern = 132,
        CodeFluentReferencedPattern = 133,
        CodeFluentNewTab = 134,
        CodeFluentPropertyBlob = 135,
        CodeFluentPropertyEnum = 136,        
        CodeFluentPropertyCollection = 137,
        CodeFluentAutoLightweightView = 138,
        CodeFluentDescriptor = 139,
        NavPath = 140,
        CodeFluentPropertyComputed = 141,
        CodeFluentSystemPattern = 142,
        Checkbox = 143,
        Checked = 144,
        CodeFluentCompiledPattern = 145,
        Import = 146,
        StarterWizard = 147,

        // Metro
        CodeFluentMetroStore = 148,
        CodeFluentMetroUserType = 149,
        CodeFluentMetroPattern = 150,
        CodeFluentMetroEntityFormat = 151,
        CodeFluentMetroPropertyFormat = 152,
        CodeFluentMetroDelete = 153,
        CodeFluentMetroCopy = 154,
        CodeFluentMetroCut = 155,
        CodeFluentMetroPaste = 156,
        CodeFluentMetroCopyAsXml = 157,
        MetroReference = 158,
        CodeFluentMetroPart = 159,
        CodeFluentRelation = 160,

        // pictures the modeler names that no other member stands for (blank placeholders like all pictures)
        Assembly = 161,
        CKBiz = 162,
        DataFile = 163,
        FlagToolsPan = 164,
        FolderSelected = 165,
        FormsDesigner = 166,
        Fragment = 167,
        Layout = 168,
        Link2 = 169,
        /// <summary>
        /// None is 0 although it is declared here among the later pictures. Position does not
        /// change a value, and 0 is what default(ImageLibraryIndex) and an unset field of this type
        /// hold.
        /// </summary>
        None = 0,
        /// <summary>
        /// 171 comes next after 169, so 170 has no name.
        /// </summary>
        PaintSurfaceHS = 171,
        PaintSurfaceRemove = 172,
        ProjectResources = 173,
        Statement = 174,
        StaticData = 175,
        WindowsApplication = 176,
        Xml = 177,
        XmlEditor = 178,
        // Other names the tree uses for these members.
        Database = CodeFluentDbEngine,
        GalreToProject = CodeFluentProject,
        Procedure = CodeFluentCfqlProcedure,
    }
}
