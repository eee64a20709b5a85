using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    /// <summary>Defines the levels at which a property is shown in designers.</summary>
    [Flags]
    public enum DesignLevel
    {
        Unspecified = 0x0,
        Basic = 0x1,
        Normal = 0x2,
        Advanced = 0x4,
        Expert = 0x8,
        Sample = 0x10,
    }

    /// <summary>
    /// Gives a property the design level it is shown at.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DesignLevelAttribute : Attribute
    {
        /// <summary>Initializes a new instance with the <see cref="DesignLevel.Normal"/> level.</summary>
        public DesignLevelAttribute()
            : this(DesignLevel.Normal)
        {
        }

        /// <summary>Initializes a new instance with a level.</summary>
        public DesignLevelAttribute(DesignLevel level)
        {
            Level = level;
        }

        /// <summary>Gets or sets the level.</summary>
        public DesignLevel Level { get; set; }

        /// <summary>
        /// Gets the design level of a member; undecorated members are <see cref="DesignLevel.Normal"/>.
        /// </summary>
        public static DesignLevel GetDesignLevel(MemberDescriptor descriptor)
        {
            if (descriptor == null)
                return DesignLevel.Unspecified;

            DesignLevelAttribute att = descriptor.Attributes[typeof(DesignLevelAttribute)] as DesignLevelAttribute;
            return att != null ? att.Level : DesignLevel.Normal;
        }

        /// <summary>
        /// Gets the browsable properties of a component that are shown at a level.
        /// </summary>
        public static IEnumerable<PropertyDescriptor> GetLevelProperties(object component, DesignLevel level)
        {
            if (component == null)
                throw new ArgumentNullException("component");

            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(component))
            {
                if (prop.IsBrowsable && (GetDesignLevel(prop) & level) != 0)
                    yield return prop;
            }
        }
    }

    /// <summary>Defines what a culture editor shows.</summary>
    [Flags]
    public enum CultureEditorOptions
    {
        None = 0x0,
        ShowName = 0x1,
        ShowEnglishName = 0x2,
        ShowNativeName = 0x4,
        Default = ShowName | ShowEnglishName,
    }

    /// <summary>Defines the positions of a docked window.</summary>
    public enum DockWindowPosition
    {
        Left,
        Top,
        Right,
        Bottom,
    }

    /// <summary>Defines the modes of a docked window.</summary>
    public enum DockWindowMode
    {
        Dock,
        AutoHide,
        Float,
    }

    /// <summary>Defines the buttons of a dock caption.</summary>
    public enum DockCaptionButton
    {
        None,
        WindowPosition,
        AutoHideToggle,
        Close,
    }

    /// <summary>Defines the items of a dock window menu.</summary>
    public enum DockWindowMenuItem
    {
        Float,
        Dock,
        AutoHide,
        Hide,
    }

    /// <summary>
    /// Wraps a binary large object so a property grid shows its content.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PreviewObject
    {
        /// <summary>Initializes a new instance of the <see cref="PreviewObject"/> class.</summary>
        public PreviewObject(BinaryServices.BaseBinaryLargeObject blob)
        {
            if (blob == null)
                throw new ArgumentNullException("blob");

            BinaryLargeObject = blob;
        }

        /// <summary>Gets the binary large object.</summary>
        [Browsable(false)]
        public BinaryServices.BaseBinaryLargeObject BinaryLargeObject { get; private set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return BinaryLargeObject.DisplayName;
        }
    }

    /// <summary>Defines the display modes of a ribbon item.</summary>
    public enum RibbonItemMode
    {
        Icon,
        SmallIcon,
        SmallIconNoText,
    }

    /// <summary>
    /// Defines a window that belongs to a dock panel.
    /// </summary>
    public interface IDockWindowOwner
    {
        /// <summary>Gets the dock panel.</summary>
        DockPanel Panel { get; }

        /// <summary>Gets the windows of the owner.</summary>
        DockWindowCollection Windows { get; }

        /// <summary>Gets the font.</summary>
        System.Drawing.Font Font { get; }

        /// <summary>Gets the background color.</summary>
        System.Drawing.Color BackColor { get; }

        /// <summary>Lays out the window.</summary>
        void PerformLayout();
    }

    /// <summary>
    /// Defines the owner of a dock caption.
    /// </summary>
    public interface IDockCaptionOwner
    {
        /// <summary>Gets the dock panel.</summary>
        DockPanel Panel { get; }

        /// <summary>Gets the current item.</summary>
        DockItem Item { get; }

        /// <summary>Gets or sets the window mode.</summary>
        DockWindowMode Mode { get; set; }

        /// <summary>Gets the window position.</summary>
        DockWindowPosition Position { get; }

        /// <summary>Gets the index of the window.</summary>
        int Index { get; }

        /// <summary>Gets the title.</summary>
        string Title { get; }
    }

    /// <summary>
    /// Converts an object to its name and shows its properties in an expandable list.
    /// </summary>
    public class NameTypeConverter : ExpandableObjectConverter
    {
        /// <inheritdoc/>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                PropertyDescriptor name = TypeDescriptor.GetProperties(value)["Name"];
                if (name != null)
                    return string.Format(culture, "{0}", name.GetValue(value));
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
