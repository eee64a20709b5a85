/*
 * Describes one named appearance for the modeling surface and how a property grid sees it. Each
 * editable value sits in a private field with a default and passes through Set, which blocks
 * changes to built-in sets, skips equal values and raises PropertyChanged unless
 * RaisePropertyChangedEvents is off. Three static properties lazily build the built-in sets from
 * those defaults plus a few overrides, and Clone gives an editable copy of any set. A custom
 * TypeDescriptionProvider hands property grids only the properties not marked Browsable(false),
 * built once for the type and shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;
using GalreTo.Modeler.Surface;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// A named set of the surface's fonts, brushes and rendering switches. Brushes and fonts are
    /// kept as the texts the brush and font editors write (so a set serializes as plain XML) and
    /// turned into WPF objects on read. The three built-in sets are system sets: they can be
    /// copied but not changed or deleted.
    /// </summary>
    [XmlType("fontsAndColorsSet")]
    [TypeDescriptionProvider(typeof(FontsAndColorsSet.DescriptionProvider))]
    public class FontsAndColorsSet : INotifyPropertyChanged, IComparable<FontsAndColorsSet>, IComparable
    {
        /// <summary>
        /// Each built-in set is created on first access, and the same instance is returned
        /// afterwards.
        /// </summary>
        private static FontsAndColorsSet _classDesignerStyle;
        private static FontsAndColorsSet _blendStyleStyle;
        private static FontsAndColorsSet _metroStyleStyle;

        private bool _raisePropertyChangedEvents = true;
        private string _name;
        private RibbonStyle _ribbonStyle;
        /// <summary>
        /// Field initializers give a new set its defaults; the DefaultValue attributes on the
        /// matching properties state the same values for the property grid.
        /// </summary>
        private bool _showLinks = true;
        private bool _showNamespaceDropShadows = true;
        private bool _showCommentsDropShadows = true;
        private double _namespaceBorderThickness = 1;
        private double _commentBorderThickness = 1;
        private double _commentCornerRadius = 5;
        /// <summary>
        /// Font texts in the FontOptions format and, below, brush texts in the BrushEditorForm
        /// format; every new set and every built-in set starts from these.
        /// </summary>
        private string _entityHeaderFont = "FF=Segoe UI|WE=Bold|SI=12";
        private string _enumerationHeaderFont = "FF=Segoe UI|WE=Bold|SI=12";
        private string _namespaceBackground = "SolidColor(CO=#F4F4F4)";
        private string _namespaceBorder = "SolidColor(CO=#A0A0A0)";
        private string _namespaceHeaderForeground = "SolidColor(CO=#404040)";
        private string _entityBackground = "SolidColor(CO=#DCE6F4)";
        private string _entityHeaderForeground = "SolidColor(CO=#000000)";
        private string _entityRelationBackground = "SolidColor(CO=#FFF2CC)";
        private string _derivedEntityBorder = "SolidColor(CO=#3C78B4)";
        private string _lightWeightEntityBorder = "SolidColor(CO=#8CA0B4)";
        private string _enumerationBackground = "SolidColor(CO=#E2F0D9)";
        private string _enumerationHeaderForeground = "SolidColor(CO=#000000)";
        private string _enumerationRelationBackground = "SolidColor(CO=#FFF2CC)";
        private string _relationLinkPen = "SolidColor(CO=#5A5A5A)";

        public event PropertyChangedEventHandler PropertyChanged;

        public FontsAndColorsSet()
        {
        }

        #region Built-in sets

        /// <summary>
        /// The classic look: gradients on the boxes, Office 2010 ribbon.
        /// </summary>
        public static FontsAndColorsSet ClassDesignerStyle
        {
            get
            {
                if (_classDesignerStyle == null)
                {
                    // Fields are written directly rather than through the properties, and IsSystem
                    // is set last, because Set throws as soon as IsSystem is true.
                    FontsAndColorsSet set = new FontsAndColorsSet();
                    set._name = "Class Designer Style";
                    set._ribbonStyle = RibbonStyle.Office2010;
                    // Apart from the name and the ribbon style, only the entity and enumeration
                    // backgrounds differ from the field defaults.
                    set._entityBackground = "LinearGradient(SC=#D3DCEF|EC=#FFFFFF)";
                    set._enumerationBackground = "LinearGradient(SC=#D6EAD0|EC=#FFFFFF)";
                    set.IsSystem = true;
                    _classDesignerStyle = set;
                }
                return _classDesignerStyle;
            }
        }

        /// <summary>
        /// Dark boxes on a light surface.
        /// </summary>
        public static FontsAndColorsSet BlendStyleStyle
        {
            get
            {
                if (_blendStyleStyle == null)
                {
                    FontsAndColorsSet set = new FontsAndColorsSet();
                    set._name = "Blend Style";
                    set._ribbonStyle = RibbonStyle.Office2010;
                    // Overrides the entity and enumeration backgrounds and header foregrounds and
                    // the namespace background; everything else keeps the defaults.
                    set._entityBackground = "SolidColor(CO=#3C3C3C)";
                    set._entityHeaderForeground = "SolidColor(CO=#FFFFFF)";
                    set._enumerationBackground = "SolidColor(CO=#505050)";
                    set._enumerationHeaderForeground = "SolidColor(CO=#FFFFFF)";
                    set._namespaceBackground = "SolidColor(CO=#E6E6E6)";
                    set.IsSystem = true;
                    _blendStyleStyle = set;
                }
                return _blendStyleStyle;
            }
        }

        /// <summary>
        /// Flat colours, square boxes, no shadows, Metro ribbon.
        /// </summary>
        public static FontsAndColorsSet MetroStyleStyle
        {
            get
            {
                if (_metroStyleStyle == null)
                {
                    FontsAndColorsSet set = new FontsAndColorsSet();
                    set._name = "Metro Style";
                    set._ribbonStyle = RibbonStyle.Metro;
                    // Turns off both kinds of drop shadow and squares the comment corners; brushes
                    // and fonts keep the defaults.
                    set._showNamespaceDropShadows = false;
                    set._showCommentsDropShadows = false;
                    set._commentCornerRadius = 0;
                    set.IsSystem = true;
                    _metroStyleStyle = set;
                }
                return _metroStyleStyle;
            }
        }

        #endregion

        #region Notification

        /// <summary>
        /// Hidden from the grid and not saved: a runtime switch only, which Clone copies as is.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool RaisePropertyChangedEvents
        {
            get { return _raisePropertyChangedEvents; }
            set { _raisePropertyChangedEvents = value; }
        }

        protected void OnPropertyChanged(string name)
        {
            // While suppressed, values still change but subscribers are not told, and nothing is
            // queued to raise later.
            if (!RaisePropertyChangedEvents)
                return;

            // The handler is copied to a local, so a subscriber removed between the null check and
            // the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Every editable property goes through here: the field changes and PropertyChanged is
        /// raised with the given name only when the value differs and the set is not a built-in
        /// one.
        /// </summary>
        private void Set<T>(ref T field, T value, string name)
        {
            // The system check comes before the equality check, so even assigning a system set's
            // current value throws.
            if (IsSystem)
                throw new InvalidOperationException("The system set '" + _name + "' cannot be changed.");

            // object.Equals handles null on either side; an equal value returns without raising
            // PropertyChanged.
            if (Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(name);
        }

        #endregion

        #region Identity

        [Browsable(false)]
        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            // Also goes through Set, so a built-in set cannot be renamed; XmlSerializer assigns it
            // through this setter when loading.
            set { Set(ref _name, value, "Name"); }
        }

        /// <summary>
        /// Not serialized and set only inside this class, so every deserialized set is a user set;
        /// only the three built-in getters and Clone change it.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool IsSystem { get; private set; }

        #endregion

        #region Switches

        [Category("Surface Rendering")]
        [DisplayName("Ribbon Style")]
        [DefaultValue(RibbonStyle.Automatic)]
        [XmlAttribute("ribbonStyle")]
        public RibbonStyle RibbonStyle
        {
            get { return _ribbonStyle; }
            set { Set(ref _ribbonStyle, value, "RibbonStyle"); }
        }

        /// <summary>
        /// The ribbon style to draw with; Automatic follows the IDE (Metro from Visual Studio 2012).
        /// </summary>
        public RibbonStyle GetRibbonStyle()
        {
            // Returns the stored style unless it is Automatic; a set loaded with
            // ribbonStyle="Metro" draws Metro whatever IDE hosts it.
            if (_ribbonStyle != RibbonStyle.Automatic)
                return _ribbonStyle;

            // Automatic is resolved on every call and never stored, so a saved set keeps
            // Automatic.
            return GalreTo.Model.Project.IsRunningInVisualStudio2012OrHigher() ? RibbonStyle.Metro : RibbonStyle.Office2010;
        }

        [Category("Surface Rendering")]
        [DisplayName("Show Links")]
        [DefaultValue(true)]
        [XmlAttribute("showLinks")]
        public bool ShowLinks
        {
            get { return _showLinks; }
            set { Set(ref _showLinks, value, "ShowLinks"); }
        }

        [Category("Namespaces")]
        [DisplayName("Show Drop Shadows")]
        [DefaultValue(true)]
        [XmlAttribute("showNamespaceDropShadows")]
        public bool ShowNamespaceDropShadows
        {
            get { return _showNamespaceDropShadows; }
            set { Set(ref _showNamespaceDropShadows, value, "ShowNamespaceDropShadows"); }
        }

        [Category("Comments")]
        [DisplayName("Show Drop Shadows")]
        [DefaultValue(true)]
        [XmlAttribute("showCommentsDropShadows")]
        public bool ShowCommentsDropShadows
        {
            get { return _showCommentsDropShadows; }
            set { Set(ref _showCommentsDropShadows, value, "ShowCommentsDropShadows"); }
        }

        [Category("Namespaces")]
        [DisplayName("Border Thickness")]
        [DefaultValue(1d)]
        [XmlAttribute("namespaceBorderThickness")]
        public double NamespaceBorderThickness
        {
            get { return _namespaceBorderThickness; }
            set { Set(ref _namespaceBorderThickness, value, "NamespaceBorderThickness"); }
        }

        [Category("Comments")]
        [DisplayName("Border Thickness")]
        [DefaultValue(1d)]
        [XmlAttribute("commentBorderThickness")]
        public double CommentBorderThickness
        {
            get { return _commentBorderThickness; }
            set { Set(ref _commentBorderThickness, value, "CommentBorderThickness"); }
        }

        [Category("Comments")]
        [DisplayName("Corner Radius")]
        [DefaultValue(5d)]
        [XmlAttribute("commentCornerRadius")]
        public double CommentCornerRadius
        {
            get { return _commentCornerRadius; }
            set { Set(ref _commentCornerRadius, value, "CommentCornerRadius"); }
        }

        /// <summary>
        /// An auto-property that bypasses Set: it can be assigned even on a built-in set, raises no
        /// PropertyChanged, and is null until assigned.
        /// </summary>
        [Category("Surface Rendering")]
        [DisplayName("Auto Color Options")]
        [XmlElement("autoColorOptions")]
        public AutoColorOptions AutoColorOptions { get; set; }

        #endregion

        #region Fonts

        /// <summary>
        /// Font text in the format the font editor writes, such as the default "FF=Segoe
        /// UI|WE=Bold|SI=12"; the grid edits this string and XML stores it.
        /// </summary>
        [Category("Entities")]
        [DisplayName("Header Font")]
        [XmlAttribute("entityHeaderFont")]
        public string EntityHeaderFont
        {
            get { return _entityHeaderFont; }
            set { Set(ref _entityHeaderFont, value, "EntityHeaderFont"); }
        }

        /// <summary>
        /// Hidden from the grid and from XML because it is derived from EntityHeaderFont, the value
        /// that is edited and saved.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public FontOptions EntityHeaderFontOptions
        {
            // Parsed again on every read; a text for which Deserialize returns null falls back to
            // a default FontOptions.
            get { return FontOptions.Deserialize(_entityHeaderFont) ?? new FontOptions(); }
        }

        [Category("Enumerations")]
        [DisplayName("Header Font")]
        [XmlAttribute("enumerationHeaderFont")]
        public string EnumerationHeaderFont
        {
            get { return _enumerationHeaderFont; }
            set { Set(ref _enumerationHeaderFont, value, "EnumerationHeaderFont"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public FontOptions EnumerationHeaderFontOptions
        {
            // Same fallback as EntityHeaderFontOptions.
            get { return FontOptions.Deserialize(_enumerationHeaderFont) ?? new FontOptions(); }
        }

        #endregion

        #region Brushes

        [Category("Namespaces")]
        [DisplayName("Background")]
        [XmlAttribute("namespaceBackground")]
        public string NamespaceBackground
        {
            get { return _namespaceBackground; }
            set { Set(ref _namespaceBackground, value, "NamespaceBackground"); }
        }

        /// <summary>
        /// A System.Windows.Media brush made from the NamespaceBackground text; only the text is
        /// serialized and shown in the grid.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Brush NamespaceBackgroundBrush
        {
            // Each brush property is rebuilt from its text on every read, and no brush is stored
            // in the set, so a changed text shows at the next read.
            get { return BrushEditorForm.Deserialize(_namespaceBackground); }
        }

        [Category("Namespaces")]
        [DisplayName("Border")]
        [XmlAttribute("namespaceBorder")]
        public string NamespaceBorder
        {
            get { return _namespaceBorder; }
            set { Set(ref _namespaceBorder, value, "NamespaceBorder"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush NamespaceBorderBrush
        {
            get { return BrushEditorForm.Deserialize(_namespaceBorder); }
        }

        [Category("Namespaces")]
        [DisplayName("Header Foreground")]
        [XmlAttribute("namespaceHeaderForeground")]
        public string NamespaceHeaderForeground
        {
            get { return _namespaceHeaderForeground; }
            set { Set(ref _namespaceHeaderForeground, value, "NamespaceHeaderForeground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush NamespaceHeaderForegroundBrush
        {
            get { return BrushEditorForm.Deserialize(_namespaceHeaderForeground); }
        }

        [Category("Entities")]
        [DisplayName("Background")]
        [XmlAttribute("entityBackground")]
        public string EntityBackground
        {
            get { return _entityBackground; }
            set { Set(ref _entityBackground, value, "EntityBackground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush EntityBackgroundBrush
        {
            // For the Class Designer set this turns the text
            // "LinearGradient(SC=#D3DCEF|EC=#FFFFFF)" into a brush on each read.
            get { return BrushEditorForm.Deserialize(_entityBackground); }
        }

        [Category("Entities")]
        [DisplayName("Header Foreground")]
        [XmlAttribute("entityHeaderForeground")]
        public string EntityHeaderForeground
        {
            get { return _entityHeaderForeground; }
            set { Set(ref _entityHeaderForeground, value, "EntityHeaderForeground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush EntityHeaderForegroundBrush
        {
            get { return BrushEditorForm.Deserialize(_entityHeaderForeground); }
        }

        [Category("Entities")]
        [DisplayName("Relation Background")]
        [XmlAttribute("entityRelationBackground")]
        public string EntityRelationBackground
        {
            get { return _entityRelationBackground; }
            set { Set(ref _entityRelationBackground, value, "EntityRelationBackground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush EntityRelationBackgroundBrush
        {
            get { return BrushEditorForm.Deserialize(_entityRelationBackground); }
        }

        [Category("Entities")]
        [DisplayName("Derived Entity Border")]
        [XmlAttribute("derivedEntityBorder")]
        public string DerivedEntityBorder
        {
            get { return _derivedEntityBorder; }
            set { Set(ref _derivedEntityBorder, value, "DerivedEntityBorder"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush DerivedEntityBorderBrush
        {
            get { return BrushEditorForm.Deserialize(_derivedEntityBorder); }
        }

        [Category("Entities")]
        [DisplayName("Light Weight Entity Border")]
        [XmlAttribute("lightWeightEntityBorder")]
        public string LightWeightEntityBorder
        {
            get { return _lightWeightEntityBorder; }
            set { Set(ref _lightWeightEntityBorder, value, "LightWeightEntityBorder"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush LightWeightEntityBorderBrush
        {
            get { return BrushEditorForm.Deserialize(_lightWeightEntityBorder); }
        }

        [Category("Enumerations")]
        [DisplayName("Background")]
        [XmlAttribute("enumerationBackground")]
        public string EnumerationBackground
        {
            get { return _enumerationBackground; }
            set { Set(ref _enumerationBackground, value, "EnumerationBackground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush EnumerationBackgroundBrush
        {
            get { return BrushEditorForm.Deserialize(_enumerationBackground); }
        }

        [Category("Enumerations")]
        [DisplayName("Header Foreground")]
        [XmlAttribute("enumerationHeaderForeground")]
        public string EnumerationHeaderForeground
        {
            get { return _enumerationHeaderForeground; }
            set { Set(ref _enumerationHeaderForeground, value, "EnumerationHeaderForeground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush EnumerationHeaderForegroundBrush
        {
            get { return BrushEditorForm.Deserialize(_enumerationHeaderForeground); }
        }

        [Category("Enumerations")]
        [DisplayName("Relation Background")]
        [XmlAttribute("enumerationRelationBackground")]
        public string EnumerationRelationBackground
        {
            get { return _enumerationRelationBackground; }
            set { Set(ref _enumerationRelationBackground, value, "EnumerationRelationBackground"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush EnumerationRelationBackgroundBrush
        {
            get { return BrushEditorForm.Deserialize(_enumerationRelationBackground); }
        }

        [Category("Links")]
        [DisplayName("Relation Link Pen")]
        [XmlAttribute("relationLinkPen")]
        public string RelationLinkPen
        {
            get { return _relationLinkPen; }
            set { Set(ref _relationLinkPen, value, "RelationLinkPen"); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Brush RelationLinkPenBrush
        {
            get { return BrushEditorForm.Deserialize(_relationLinkPen); }
        }

        #endregion

        /// <summary>
        /// A user (non system) copy with the same values.
        /// </summary>
        public FontsAndColorsSet Clone()
        {
            // MemberwiseClone copies every field, including the name, the
            // RaisePropertyChangedEvents switch and the AutoColorOptions reference, so both sets
            // point at the same AutoColorOptions object.
            FontsAndColorsSet clone = (FontsAndColorsSet)MemberwiseClone();
            // Cleared so Set accepts changes on the copy of a built-in set.
            clone.IsSystem = false;
            // The event's delegate field is copied too; clearing it keeps the source's subscribers
            // from hearing about changes to the copy.
            clone.PropertyChanged = null;
            return clone;
        }

        /// <summary>
        /// Sets sort by name, ignoring case.
        /// </summary>
        public int CompareTo(FontsAndColorsSet other)
        {
            // A null other sorts first.
            if (other == null)
                return 1;

            // string.Compare puts a null name before any other name, and "blend style" and "Blend
            // Style" compare equal.
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        int IComparable.CompareTo(object obj)
        {
            // Anything that is not a FontsAndColorsSet is treated like null and sorts first.
            return CompareTo(obj as FontsAndColorsSet);
        }

        public override string ToString()
        {
            // List boxes and combo boxes display items through ToString, so a set placed in a list
            // shows its name.
            return Name;
        }

        /// <summary>
        /// Describes a set by its browsable properties only. The WPF brushes and fonts are
        /// [Browsable(false)]; their types are never resolved here, so the set can be shown in a
        /// property grid where WPF does not exist.
        /// </summary>
        private sealed class DescriptionProvider : TypeDescriptionProvider
        {
            /// <summary>
            /// Chains to the default provider registered for object, which describes the type by
            /// reflection, rather than to the provider this attribute installs.
            /// </summary>
            public DescriptionProvider()
                : base(TypeDescriptor.GetProvider(typeof(object)))
            {
            }

            /// <summary>
            /// Called for the type and for each instance the grid inspects; each call gets a fresh
            /// wrapper, but all wrappers share the cached properties.
            /// </summary>
            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                // Wraps the default descriptor so every request for properties goes through the
                // filtered list below; everything else is answered by the default.
                return new Descriptor(base.GetTypeDescriptor(objectType, instance));
            }
        }

        private sealed class Descriptor : CustomTypeDescriptor
        {
            /// <summary>
            /// Static, so the filtered list is built once for the type and shared by every set and
            /// every descriptor.
            /// </summary>
            private static PropertyDescriptorCollection _properties;

            public Descriptor(ICustomTypeDescriptor parent)
                : base(parent)
            {
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                if (_properties == null)
                {
                    System.Collections.Generic.List<PropertyDescriptor> list = new System.Collections.Generic.List<PropertyDescriptor>();
                    // Walks the public instance properties by reflection and skips those marked
                    // Browsable(false); a property with no Browsable attribute is kept.
                    foreach (System.Reflection.PropertyInfo property in typeof(FontsAndColorsSet).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    {
                        BrowsableAttribute browsable = (BrowsableAttribute)System.Attribute.GetCustomAttribute(property, typeof(BrowsableAttribute));
                        if (browsable != null && !browsable.Browsable)
                            continue;

                        // Each kept property gets a descriptor bound to FontsAndColorsSet, so the
                        // grid reads and writes through the real property and its Set check.
                        list.Add(TypeDescriptor.CreateProperty(typeof(FontsAndColorsSet), property.Name, property.PropertyType));
                    }
                    // The collection is marked read-only because one instance is handed to every
                    // caller.
                    _properties = new PropertyDescriptorCollection(list.ToArray(), true);
                }
                return _properties;
            }

            public override PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
            {
                // Filter attributes from the caller are ignored, and the same full list comes back
                // for any filter.
                return GetProperties();
            }
        }
    }
}
