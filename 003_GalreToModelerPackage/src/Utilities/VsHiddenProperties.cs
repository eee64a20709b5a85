/*
 * VsOnRunAction lists four choices, 0 to 3 in declaration order, for saving changes before a run;
 * __VSHPROPID5 declares negative integer ids under Visual Studio hierarchy property names, listed
 * alphabetically rather than by value.
 */
namespace GalreTo.Modeler.Package.Utilities
{
    internal enum VsOnRunAction
    {
        SaveAllChanges,
        PrompToSaveAllChanges,
        DontSaveAnyChanges,
        SaveChangesToOpenDocumentsOnly
    }

    internal enum __VSHPROPID5
    {
        VSHPROPID_AppContainer = -2117,
        VSHPROPID_DemandLoadDependencies = -2121,
        VSHPROPID_FaultMessage = -2123,
        VSHPROPID_FIRST5 = -2132,
        VSHPROPID_ForceFrameworkRetarget = -2126,
        VSHPROPID_IsFaulted = -2122,
        VSHPROPID_IsPackagingProject = -2131,
        VSHPROPID_IsProjectProvisioned = -2127,
        VSHPROPID_MinimumDesignTimeCompatVersion = -2110,
        VSHPROPID_MonikerSameAsPersistFile = -2130,
        VSHPROPID_OutputType = -2118,
        VSHPROPID_ProjectCapabilities = -2124,
        /// <summary>
        /// Defined through VSHPROPID_FIRST5, so it equals -2132, the lowest value here; changing
        /// FIRST5 changes this member too.
        /// </summary>
        VSHPROPID_ProjectPropertiesDebugPageArg = VSHPROPID_FIRST5,
        VSHPROPID_ProjectUnloadStatus = -2120,
        VSHPROPID_ProvisionalViewingStatus = -2112,
        VSHPROPID_ReferenceManagerUser = -2119,
        VSHPROPID_RequiresReloadForExternalFileChange = -2125,
        VSHPROPID_SupportedOutputTypes = -2113,
        VSHPROPID_SupportsCrossRuntimeReferences = -2128,
        VSHPROPID_TargetPlatformIdentifier = -2114,
        VSHPROPID_TargetPlatformVersion = -2115,
        VSHPROPID_TargetRuntime = -2116,
        VSHPROPID_WinMDAssembly = -2129
    }
}
