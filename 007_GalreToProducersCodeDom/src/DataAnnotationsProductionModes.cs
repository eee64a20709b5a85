using System;
using System.ComponentModel;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Defines the DataAnnotations production modes
    /// </summary>
    [Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Flags]
    public enum DataAnnotationsProductionModes
    {
        /// <summary>
        /// DataAnnotation No attributes.
        /// </summary>
        [Description("No Annotations")]
        NoAnnotations = 0,

        /// <summary>
        /// DataAnnotation to all properties.
        /// </summary>
        [Description("Add Validations rules")]
        AddValidations = 1,

        /// <summary>
        /// DataAnnotation StringLength to all string properties with no largest string length rule.
        /// </summary>
        [Description("Add StringLength without rules")]
        AddStringLengthWithoutRule = 2,

        /// <summary>
        /// DataAnnotation Required to all <c>AllowNulls</c> properties with no required rule.
        /// </summary>
        [Description("Add Required without rules")]
        AddRequiredWithoutRule = 4,

        /// <summary>
        /// DataAnnotation to all caller parameters.
        /// </summary>
        [Description("Add On Parameters")]
        AddOnParameters = 8,

        /// <summary>
        /// DataAnnotation TimestampAttribute to all <c>Timestamp</c> properties.
        /// </summary>
        [Description("Add Timestamp")]
        AddTimestamp = 16,

        /// <summary>
        /// DataAnnotation KeyAttribute to all <c>Identifier</c> properties.
        /// </summary>
        [Description("Add Key")]
        AddKey = 32,
        
        /// <summary>
        /// DataAnnotations DataTypeAttribute to all <c>Value</c> properties.
        /// </summary>
        [Description("Add DataType")]
        AddDataType = 64,

        /// <summary>
        /// DataAnnotations UIHintAttribute to all UIRenderer that are datatype renderer and value property.
        /// </summary>
        [Description("Add UIHint from renderer")]
        AddUIHint = 128,
        
        /// <summary>
        /// All attributes.
        /// </summary>
        [Description("Add All")]
        All = 255,
        
        /// <summary>
        /// No Attributes.
        /// </summary>
        [Description("Default")]
        Default = NoAnnotations
    }
}
