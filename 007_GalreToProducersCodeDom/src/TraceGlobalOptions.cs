using System;
using System.ComponentModel;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Defines the trace global options.
    /// </summary>
    [Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Flags]
    public enum TraceGlobalOptions : long
    {
        /// <summary>
        /// No trace at all.
        /// </summary>
        None = 0,
       
        /// <summary>
        /// Trace non project types, field wrappers and schema types. Used only to trace services, constants and cached requests.
        /// </summary>
        [Description("Trace Non Project Types")]
        TraceNonBaseTypeUnit = 0x00000001,
        
        /// <summary>
        /// Trace constructors.
        /// </summary>
        [Description("Trace Constructor Enter")]
        TraceConstructorEnter = 0x00000002,

        /// <summary>
        /// Trace constructors exit.
        /// </summary>
        [Description("Trace Constructor Exit")]
        TraceConstructorExit = 0x00000004,

        /// <summary>
        /// Trace property getters.
        /// </summary>
        [Description("Trace Property Getter Enter")]
        TracePropertyGetEnter = 0x00000008,
        
        /// <summary>
        /// Trace property getters exit.
        /// </summary>
        [Description("Trace Property Getter Exit")]
        TracePropertyGetExit = 0x00000010,

        /// <summary>
        /// Trace property setters.
        /// </summary>
        [Description("Trace Property Setter Enter")]
        TracePropertySetEnter = 0x00000020,

        /// <summary>
        /// Trace property setters exit.
        /// </summary>
        [Description("Trace Property Setter Exit")]
        TracePropertySetExit = 0x00000040,

        /// <summary>
        /// Trace EntityDisplayName property.
        /// </summary>
        [Description("Trace EntityDisplayName Property")]
        TraceEntityDisplayName = 0x00000080,
        
        /// <summary>
        /// Trace EntityKey property.
        /// </summary>
        [Description("Trace EntityKey Property")]
        TraceEntityKey = 0x00000100,

        /// <summary>
        /// Trace EntityState property.
        /// </summary>
        [Description("Trace EntityState Property")]
        TraceEntityState = 0x00000200,

        /// <summary>
        /// Trace RaisePropertyChangedEvents property.
        /// </summary>
        [Description("Trace RaisePropertyChangedEvents Property")]
        TraceRaisePropertyChangedEvents = 0x00000400,

        /// <summary>
        /// Trace RowVersion property.
        /// </summary>
        [Description("Trace RowVersion Property")]
        TraceRowVersion = 0x000000800,

        /// <summary>
        /// Trace BaseSave method.
        /// </summary>
        [Description("Trace BaseSave Method")]
        TraceBaseSave = 0x00001000,

        /// <summary>
        /// Trace CompareTo method.
        /// </summary>
        [Description("Trace CompareTo Method")]
        TraceCompareTo = 0x00002000,
        
        /// <summary>
        /// Trace Clone method.
        /// </summary>
        [Description("Trace Clone Method")]
        TraceClone = 0x00004000,
        
        /// <summary>
        /// Trace CopyFrom method.
        /// </summary>
        [Description("Trace CopyFrom Method")]
        TraceCopyFrom = 0x00008000,

        /// <summary>
        /// Trace CopyTo method.
        /// </summary>
        [Description("Trace CopyTo Method")]
        TraceCopyTo = 0x00010000,
        
        /// <summary>
        /// Trace Delete method.
        /// </summary>
        [Description("Trace Delete Method")]
        TraceDelete = 0x00020000,

        /// <summary>
        /// Trace Equals method.
        /// </summary>
        [Description("Trace Equals Method")]
        TraceEquals = 0x00040000,

        /// <summary>
        /// Trace GetHashCode method.
        /// </summary>
        [Description("Trace GetHashCode Method")]
        TraceGetHashCode = 0x00080000,
        
        /// <summary>
        /// Trace LoadByEntityKey method.
        /// </summary>
        [Description("Trace LoadByEntityKey Method")]
        TraceLoadByEntityKey = 0x00100000,
        
        /// <summary>
        /// Trace OnPropertyChanged method.
        /// </summary>
        [Description("Trace OnPropertyChanged Method")]
        TraceOnPropertyChanged = 0x00200000,
        
        /// <summary>
        /// Trace OnEntityAction method.
        /// </summary>
        [Description("Trace OnEntityAction Method")]
        TraceOnEntityAction = 0x00400000,

        /// <summary>
        /// Trace ReadRecord method.
        /// </summary>
        [Description("Trace ReadRecord Method")]
        TraceReadRecord = 0x00800000,

        /// <summary>
        /// Trace Reload method.
        /// </summary>
        [Description("Trace Reload Method")]
        TraceReload = 0x01000000,

        /// <summary>
        /// Trace Save method.
        /// </summary>
        [Description("Trace Save Method")]
        TraceSave = 0x02000000,

        /// <summary>
        /// Trace Validate method.
        /// </summary>
        [Description("Trace Validate Method")]
        TraceValidate = 0x04000000,
        
        /// <summary>
        /// Default trace value.
        /// </summary>
        Default = TraceConstructorEnter | TracePropertyGetExit | TracePropertySetEnter | TraceBaseSave | TraceDelete | TraceLoadByEntityKey | TraceReload | TraceValidate
    }
}
