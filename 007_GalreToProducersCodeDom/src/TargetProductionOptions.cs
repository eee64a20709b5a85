using System;
using System.ComponentModel;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Defines the Target production options.
    /// </summary>
    [Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Flags]
    public enum TargetProductionOptions
    {
        /// <summary>
        /// No option.
        /// </summary>
        None = 0,

        /// <summary>
        /// Group types per directory as the default file name.
        /// </summary>
        [Description("Group Types Per Directory")]
        GroupTypesPerDirectory = 1,
        
        /// <summary>
        /// Group types per target directory as the default file name.
        /// </summary>
        [Description("Group Types Per Target Directory")]
        GroupTypesPerTargetDirectory = 2,
        
        /// <summary>
        /// Group Split By Node Type.
        /// </summary>
        [Description("Group Split By Node Type")]
        GroupSplitByNodeType = 4,
        
        /// <summary>
        /// Group all Web Forms into one file.
        /// </summary>
        [Description("Group Web Types")]
        GroupWebTypes = 8,

        /// <summary>
        /// One file per directory using the directory file name.
        /// </summary>
        [Description("Group Runtime Files")]
        GroupRuntimeFiles = 16,
        
        /// <summary>
        /// Create temp file option. It creates a temporary file and an unique file name.
        /// </summary>
        [Description("Create Temp File")]
        CreateTempFile = 32,


        /// <summary>
        /// A combinaison of <c>GroupTypesPerDirectory</c>, <c>GroupWebTypes</c> and <c>GroupRuntimeFiles</c>.
        /// </summary>
        [Description("One File Per Directory")]
        OneFilePerDirectory = GroupTypesPerDirectory | GroupWebTypes | GroupRuntimeFiles,

        /// <summary>
        /// A combinaison of <c>GroupTypesPerTargetDirectory</c>, <c>GroupWebTypes</c> and <c>GroupRuntimeFiles</c>.
        /// </summary>
        [Description("One File")]
        OneFile = GroupTypesPerTargetDirectory | GroupWebTypes | GroupRuntimeFiles,

        /// <summary>
        /// Defaults to <c>CreateTempFile</c>.
        /// </summary>
        [Description("Default")]
        Default = CreateTempFile
    }
}
