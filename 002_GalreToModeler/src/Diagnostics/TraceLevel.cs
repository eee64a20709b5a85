/*
 * Maps trace categories to numeric ids from 50000 to 50647, and no two members share a value.
 * Members are not declared in numeric order. FormEditor to ViewUi (50022 to 50024) and
 * StarterWizard to NavigateTo (50036 to 50038) fill gaps in the earlier block, so a new id must be
 * checked against the whole list, not only the last line. The modeler's own ids end at Shape
 * (50500). The package's ids start at 50600 with Verbose and run one apart, without gaps, up to
 * Debug. The enum shares its name with System.Diagnostics.TraceLevel, so a file importing both
 * namespaces has to qualify it.
 */
namespace GalreTo.Modeler.Diagnostics
{
    public enum TraceLevel
    {
        /// <summary>
        /// Default is the lowest id. No member is zero, so default(TraceLevel) matches no named
        /// member.
        /// </summary>
        Default                  = 50000,
        // internal packages are from 50010 to 50020

        Package                  = 50010,
        Brushes                  = 50015,
        Options                  = 50020,
        ConfigProvider           = 50025,
        PropertyPages            = 50030,

        Properties               = 50035,        
        UnhandledException       = 50040,

        AutomationProperty       = 50043,
        AutomationProperties     = 50044,
        AutomationItem           = 50045,
        AutomationProject        = 50046,
        AutomationGlobals        = 50047,
        AutomationProjectItems   = 50048,

        Project                  = 50050,

        Node                     = 50060,
        Help                     = 50065,
        Builder                  = 50070,
        Build                    = 50080,
        Tracker                  = 50090,
        SurfaceEditor            = 50100,
        LineEvents               = 50105,
        SelectionEvents          = 50106,
        HierarchyNode            = 50107,
        SurfaceEditorFactory     = 50110,
        Notify                   = 50115,
        Command                  = 50120,
        DocData                  = 50130,
        PartDocData              = 50131,
        FilterProject            = 50132,
        EditorDocData            = 50135,
        Part                     = 50140,
        PartNode                 = 50142,

        DocHolder                = 50145,
        CFModel                  = 50150,
        Folder                   = 50160,
        ProjectUpdater           = 50165,
        File                     = 50170,
        Resource                 = 50180,
        Rdt                      = 50190,

        ModelGrid                = 50200,
        ModelTree                = 50250,
        Surface                  = 50300,
        Comment                  = 50305,
        SurfaceNode              = 50310,

        Utilities                = 50400,
        ServiceProvider          = 50405,
        Library                  = 50410,
        SolutionEvents           = 50420,
        Timer                    = 50460,
        BroadcastMessage         = 50470,

        // extensions
        FileBasedNode            = 50475,
        PatternNode              = 50476,
        Colors                   = 50478,
        Focus                    = 50479,
        Tasks                    = 50480,

        /// <summary>
        /// Shape has the highest value of the modeler's own ranges; the package's follow it.
        /// </summary>
        Shape                    = 50500,

        /// <summary>
        /// Declared after Shape but numbered inside the gap between Options (50020) and
        /// ConfigProvider (50025).
        /// </summary>
        FormEditor               = 50022,
        AStar                    = 50023,
        ViewUi                   = 50024,
        StarterWizard            = 50036,

        /// <summary>
        /// Also out of place: numbered between StarterWizard (50036) and UnhandledException
        /// (50040), not after Shape.
        /// </summary>
        Ribbon                   = 50037,
        NavigateTo               = 50038,

        // ranges the Visual Studio package traces to
        Verbose                  = 50600,
        Infos                    = 50601,
        Hierarchy                = 50602,
        E_NOTIMPL                = 50603,
        Info                     = 50604,
        RunDL                    = 50605,
        ProjectNode              = 50606,
        HierarchyError           = 50607,
        Management               = 50608,
        VeryVerbose              = 50609,
        Global                   = 50610,
        TraceRanges0             = 50611,
        External                 = 50612,
        SymbolDisplay            = 50613,
        Ranges                   = 50614,
        ModelLibrary             = 50615,
        Methods                  = 50616,
        Information              = 50617,
        RunRanges                = 50618,
        DesignTime               = 50619,
        IDE                      = 50620,
        Exceptions               = 50621,
        Initialize               = 50622,
        DesignPartBuild          = 50623,
        TraceRunResolution       = 50624,
        DragDrop                 = 50625,
        CfPackage                = 50626,
        TraceRanges2             = 50627,
        ErrorHandled             = 50628,
        Design                   = 50629,
        WCF                      = 50630,
        TraceRanges3             = 50631,
        TraceDatamodelReader     = 50632,
        Event                    = 50633,
        Entering                 = 50634,
        BuildToolbox             = 50635,
        All                      = 50636,
        RunSurface               = 50637,
        Rename3                  = 50638,
        Property                 = 50639,
        ParsingDelete            = 50640,
        PackageVerbose           = 50641,
        Method                   = 50642,
        HierarchyHelp            = 50643,
        General                  = 50644,
        Error                    = 50645,
        Details                  = 50646,
        Debug                    = 50647,
    }
}
