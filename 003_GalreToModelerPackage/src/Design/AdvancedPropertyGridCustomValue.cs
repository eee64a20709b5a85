/*
 * Supplies the object a property grid edits, wrapped so that the grid also shows extra settings
 * declared by VisualStudioTargetProjectAttribute on the value's public properties. Setting Value
 * reflects over the value's type and builds one descriptor for each attributed property, reading
 * its starting value from the value's XML element. It then stores a filtered type descriptor over
 * the value, and reading Value returns that wrapper instead of the raw object. Context must be
 * assigned before Value; without a property descriptor in it, the raw value is kept unwrapped. The
 * extra descriptors store edited values themselves, not on the component.
 */
using System;
using System.Collections.Generic;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Diagnostics;
using Attribute = System.Attribute;

namespace GalreTo.Modeler.Package.Design
{
    internal class AdvancedPropertyGridCustomValue : IEditorForm
    {
        private object _value;
        private ModelFilteredTypeDescriptor _enhancedValue;
        /// <summary>
        /// This flag decides which of the two fields the getter returns. Every set clears it first,
        /// so a set that returns early leaves the raw value visible.
        /// </summary>
        private bool _hasEnhancedValue;
        private CfxProjectNode _projectNode;

        public AdvancedPropertyGridCustomValue(CfxProjectNode projectNode)
        {
            _projectNode = projectNode;
        }

        public object Value
        {
            get
            {
                if (_hasEnhancedValue)
                    return _enhancedValue;
                return _value;
            }
            set
            {
                _hasEnhancedValue = false;
                _value = value;

                // Without a context there is no declared type to fall back on, so the raw value is
                // used as it is.
                if (Context == null || Context.PropertyDescriptor == null)
                    return;

                Type t;
                // The declared property type is used only when the value is null. Otherwise the
                // runtime type decides, so a derived value can contribute attributed properties
                // that its declared type lacks.
                if (_value == null)
                {
                    t = Context.PropertyDescriptor.PropertyType;
                }
                else
                {
                    t = _value.GetType();
                }

                List<VsProjectProperty> properties = GetVsProjectProperties(t);
                // A type with no attributed properties gets no wrapper.
                if (properties.Count == 0)
                    return;

                ModelFilteredTypeDescriptor n = new ModelFilteredTypeDescriptor(t);

                // xml "sister node"
                IXmlElementOwner elementOwner = _value as IXmlElementOwner;
                // A null value has no component to describe, so the raw value is kept.
                if (_value == null)
                    return;
                
                // elementOwner is null when the value does not implement IXmlElementOwner; it is
                // passed as it is to each descriptor, which reads its starting value through it.
                foreach (VsProjectProperty vsProject in properties)
                {
                    VsProjectPropertyDescriptor propertyDescriptor = new VsProjectPropertyDescriptor(elementOwner, vsProject);
                    n.Properties.Add(propertyDescriptor);
                }

                // FromComponent binds the descriptor built above to this value. The flag is set
                // only after that, so an exception here leaves the getter returning the raw value.
                _enhancedValue = n.FromComponent(_value);

                _hasEnhancedValue = true;
            }
        }

        /// <summary>
        /// Collects, in the order GetProperties returns them, the public instance properties that
        /// carry VisualStudioTargetProjectAttribute. Properties without it are skipped, and an
        /// empty list comes back when none have it.
        /// </summary>
        private static List<VsProjectProperty> GetVsProjectProperties(Type type)
        {
            List<VsProjectProperty> vsProjectProperties = new List<VsProjectProperty>();

            foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                VisualStudioTargetProjectAttribute vsTarget = AssemblyUtilities.GetAttribute<VisualStudioTargetProjectAttribute>(propertyInfo);
                if (vsTarget != null)
                {
                    VsProjectProperty property = new VsProjectProperty();
                    property.Attribute = vsTarget;
                    property.Property = propertyInfo;
                    
                    // An empty or null ProjectTypes marks the property as file level (FileMode).
                    // Otherwise the value is split at commas by SplitToList and the pieces are
                    // added to ProjectTypes.
                    if (string.IsNullOrEmpty(vsTarget.ProjectTypes))
                    {
                        // file
                        property.FileMode = true;
                    }
                    else
                    {
                        // we have project types
                        List<string> projectTypes = ConvertUtilities.SplitToList<string>(vsTarget.ProjectTypes, ',');
                        property.ProjectTypes.AddRange(projectTypes);
                    }

                    vsProjectProperties.Add(property);
                }
            }

            return vsProjectProperties;
        }

        public ITypeDescriptorContext Context { get; set; }

        public IServiceProvider Provider { get; set; }

        public void Initialize()
        {
        }

        private class VsProjectProperty
        {
            public PropertyInfo Property;
            public bool FileMode;
            public VisualStudioTargetProjectAttribute Attribute;
            /// <summary>
            /// Built with StringComparer.OrdinalIgnoreCase, so project type names that differ only
            /// in case count as the same key.
            /// </summary>
            public DistinctDictionary<string> ProjectTypes = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);

            public string XmlName
            {
                get
                {
                    // The name under which the setting's value is looked up in the XML: the
                    // Camel() form of the reflected property name.
                    return Property.Name.Camel();
                }
            }
        }

        private class VsProjectPropertyDescriptor : PropertyDescriptor
        {
            private VsProjectProperty _property;
            private object _value;
            /// <summary>
            /// True only when the attribute supplies a default value; both CanResetValue and
            /// ResetValue depend on it.
            /// </summary>
            private bool _canResetValue;

            /// <summary>
            /// Descriptor for one attributed property. Its display attributes come from
            /// GetAttributes and its starting value from the owner's XML.
            /// </summary>
            public VsProjectPropertyDescriptor(IXmlElementOwner elementOwner, VsProjectProperty property) :
                 base(property.Property.Name, GetAttributes(property))
            {
                _property = property;

                this.ReadOnly = property.Attribute.PropertyIsReadOnly;

                if (property.Attribute.PropertyDefaultValue != null)
                {
                    _canResetValue = true;
                    // The default is converted to the reflected property's type, as the XML value
                    // is below, so both hold values of PropertyType.
                    this.DefaultValue = property.Attribute.PropertyDefaultValue.ChangeType(property.Property.PropertyType);
                }

                // The value is looked up under XmlName in the modeler's XML namespace, then
                // converted to the property type before being stored.
                object xmlValue = VsUtilities.GetXmlValue(elementOwner, property.XmlName, "http://www.vendor.example/codefluent/modeler/2008/1", null, property.Property.PropertyType);
                this.Value = xmlValue.ChangeType(property.Property.PropertyType);
            }

            /// <summary>
            /// Builds the attribute set the grid sees: any extra attributes first, then the
            /// Category copied from the reflected property, then Description, DisplayName, ReadOnly
            /// and DefaultValue taken from the target attribute when they are set.
            /// ModelLevel.Advanced is always appended, so every such property is marked advanced.
            /// </summary>
            private static Attribute[] GetAttributes(VsProjectProperty property, params Attribute[] additionalAttributes)
            {
                List<Attribute> attributes = new List<Attribute>();       
                if (additionalAttributes != null)
                    attributes.AddRange(additionalAttributes);

                CategoryAttribute categoryAttribute = AssemblyUtilities.GetAttribute<CategoryAttribute>(property.Property);
                if (categoryAttribute != null)
                {
                    attributes.Add(categoryAttribute);
                }

                if (string.IsNullOrEmpty(property.Attribute.PropertyDescription) == false)
                {
                    DescriptionAttribute descriptionAttribute = new DescriptionAttribute(property.Attribute.PropertyDescription);
                    attributes.Add(descriptionAttribute);
                }

                if (string.IsNullOrEmpty(property.Attribute.PropertyDisplayName) == false)
                {
                    DisplayNameAttribute displayNameAttribute = new DisplayNameAttribute(property.Attribute.PropertyDisplayName);
                    attributes.Add(displayNameAttribute);
                }
                
                if (property.Attribute.PropertyIsReadOnly == true)
                {
                    ReadOnlyAttribute readOnlyAttribute = new ReadOnlyAttribute(true);
                    attributes.Add(readOnlyAttribute);
                }

                if (property.Attribute.PropertyDefaultValue != null)
                {
                    object conversion = property.Attribute.PropertyDefaultValue.ChangeType(property.Property.PropertyType);
                    DefaultValueAttribute defaultValueAttribute = new DefaultValueAttribute(conversion);
                    attributes.Add(defaultValueAttribute);
                }

                ModelLevelAttribute modelLevelAttribute = new ModelLevelAttribute(ModelLevel.Advanced);
                attributes.Add(modelLevelAttribute);

                return attributes.ToArray();
            }
            public bool ReadOnly { get; set; }

            public object DefaultValue { get; set; }

            public object Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }

            public override bool CanResetValue(object component)
            {
                return _canResetValue;
            }

            public override Type ComponentType
            {
                // Reports the class that declares the reflected property, not the runtime type of
                // the edited value.
                get { return _property.Property.DeclaringType; }
            }

            /// <summary>
            /// The component argument is ignored because the value lives in this descriptor, so
            /// every component described through it sees the same value.
            /// </summary>
            public override object GetValue(object component)
            {
                return Value;
            }

            public override bool IsReadOnly
            {
                get 
                {
                    return ReadOnly; 
                }
            }

            public override Type PropertyType
            {
                get { return this._property.Property.PropertyType; }
            }

            /// <summary>
            /// Without a default this does nothing, in line with CanResetValue returning false.
            /// </summary>
            public override void ResetValue(object component)
            {
                if (!_canResetValue)
                    return;
                
                Value = DefaultValue;
            }

            /// <summary>
            /// Stores the value in the descriptor only; the component and its XML are not touched
            /// here.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                this.Value = value;
            }

            /// <summary>
            /// Always returns false, so a property grid never shows these values in bold as changed
            /// from their default.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
