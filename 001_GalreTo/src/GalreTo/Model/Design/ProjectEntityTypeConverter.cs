using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Model.Common;
using System.Collections.Generic;
using System.Collections;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Provides an type converter for a <see cref="ProjectEntity"/>.
	/// </summary>
	public class ProjectEntityTypeConverter : TypeConverter
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectEntityTypeConverter"/> class.
		/// </summary>
        public ProjectEntityTypeConverter() : 
            base()
        {
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns null for a null key or when no instance's key values match the parsed ones.
        /// </summary>
        private static Instance FindInstance(string key, Entity entity)
        {
            if (key == null)
                return null;

            // The key string is split into values typed after the entity's key properties, with
            // defaults for parts that are missing.
            object[] values = GalreToPersistence.ParseEntityKey(key, entity.AllKeyPropertiesClrFullTypeNames, entity.AllKeyPropertiesDefaultValues);

            foreach (Instance instance in entity.Instances)
            {
                if (ConvertUtilities.IsSame(values, instance.Keys))
                    return instance;
            }

            return null;
        }

        /// <summary>
        /// Builds the key string for a value: a string is taken as already being a key, a
        /// collection's items become the key parts, an instance gives its key values, and any other
        /// object is a single-part key.
        /// </summary>
        internal static string GetKey(object value)
        {
            if (value == null)
                return null;

            string sentity = value as string;
            if (sentity != null)
                return sentity;

            object[] values; 

            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                List<object> objects = new List<object>();

                foreach (object o in enumerable)
                    objects.Add(o);

                values = objects.ToArray();
            }
            else
            {
                Instance entity = value as Instance;

                if (entity != null)
                    values = entity.Keys;
                else
                    values = new object[] { value };
            }

            return GalreToPersistence.BuildEntityKey(values);
        }

        /// <summary>
        /// Converts the specified value object to an <see cref="object"/> using the context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/> object that specifies the culture to represent the color.</param>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string name = value as string;

            if (name != null)
            {
                Property property = GalreTo.Model.Common.PropertyAttribute.FindProperty(context);

                if (property != null)
                {
                    if (property.ProjectEntity != null)
                    {
                        Instance item = FindInstance(name, property.ProjectEntity);

                        // May return null when no instance matches the key.
                        return item;
                    }
                    else if (property.ProjectSet != null)
                    {
                        InstanceCollection items = new InstanceCollection(property, property.ProjectSet.ItemEntity, name);

                        return items;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/> object that specifies the culture to represent the color.</param>
        /// <param name="value">The value to convert.</param>
        /// <param name="destinationType">The type to convert the value parameter to.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            try
            {
                if (destinationType == typeof(string))
                {
                    Property property = GalreTo.Model.Common.PropertyAttribute.FindProperty(context);
                    if (property != null)
                    {
                        if (property.ProjectEntity != null)
                        {
                            // Instances display by name; anything else, such as a raw key,
                            // displays as its key string.
                            Instance entity = value as Instance;
                            if (entity != null)
                                return entity.Name;

                            return GetKey(value);
                        }
                        else if (property.ProjectSet != null)
                        {
                            InstanceCollection items = value as InstanceCollection;
                            if (items != null)
                                return items.ToKeyString();
                        }
                    }
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
            catch (Exception e)
            {
                ExceptionHandler.Current.Report(e);
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
