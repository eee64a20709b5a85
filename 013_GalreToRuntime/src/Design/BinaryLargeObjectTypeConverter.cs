/*
 * Extends the name-based type converter so that a BinaryLargeObject shows one extra property,
 * Content, whose value wraps the blob in a PreviewObject. For any other value the base properties
 * are returned unchanged.
 */
using System;
using System.ComponentModel;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    public class BinaryLargeObjectTypeConverter : NameTypeConverter
    {
        #region ExpandableTypeConverter Members

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = base.GetProperties(context, value, attributes);

            BinaryLargeObject blob = value as BinaryLargeObject;
            if (blob == null)
            {
                return properties;
            }

            // The base descriptors are copied into a new collection built with readOnly false, so
            // that Add can be called on it. Content comes after the base properties.
            PropertyDescriptor[] pds = new PropertyDescriptor[properties.Count];
            properties.CopyTo(pds, 0);

            PropertyDescriptorCollection newProperties = new PropertyDescriptorCollection(pds, false);

            ObjectPropertyDescriptor previewProperty = new ObjectPropertyDescriptor("Content", typeof(PreviewObject), new PreviewObject(blob), true, -1, null);
            newProperties.Add(previewProperty);

            return newProperties;
        }

        #endregion
    }
}
