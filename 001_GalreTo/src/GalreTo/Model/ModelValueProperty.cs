/*
 * Wraps a reflected property and supplies, on first use, the ModelValueAttribute declared on it.
 */
using System.Reflection;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
namespace GalreTo.Model
{
    internal class ModelValueProperty
    {
        private PropertyInfo _property;
        private ModelValueAttribute _valueAttribute;

        public ModelValueProperty(PropertyInfo property)
        {
            _property = property;
        }

        public PropertyInfo Property
        {
            get
            {
                return _property;
            }
        }

        /// <summary>
        /// The first read looks the attribute up. When the property has none, a default-constructed
        /// instance is cached instead, so the getter never returns null and the lookup runs once
        /// per instance.
        /// </summary>
        public ModelValueAttribute ValueAttribute
        {
            get
            {
                if (_valueAttribute == null)
                {
                    _valueAttribute = AssemblyUtilities.GetAttribute<ModelValueAttribute>(_property);
                    if (_valueAttribute == null)
                    {
                        _valueAttribute = new ModelValueAttribute();
                    }
                }
                return _valueAttribute;
            }
        }
    }
}
