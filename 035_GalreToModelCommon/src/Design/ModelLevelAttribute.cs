namespace GalreTo.Model.Common.Design
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime.Utilities;

	/// <summary>
	/// Decorates an element with the corresponding display level.
	/// </summary>
	public class ModelLevelAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ModelLevelAttribute"/> class.
		/// </summary>
		public ModelLevelAttribute()
			: this(ModelLevel.Normal)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelLevelAttribute"/> class.
		/// </summary>
		/// <param name="level">The model level.</param>
		public ModelLevelAttribute(ModelLevel level)
		{
			this.Level = level;
		}

		/// <summary>
		/// Gets or sets the model level.
		/// </summary>
		/// <value>The model level.</value>
		public ModelLevel Level { get; set; }

		/// <summary>
		/// Gets the attribute model level.
		/// </summary>
		/// <param name="descriptor">The member descriptor.</param>
		/// <returns></returns>
		public static ModelLevel GetModelLevel(MemberDescriptor descriptor)
		{
			// A null descriptor is treated like an undecorated member.
			if (descriptor == null)
				return ModelLevel.Unspecified;

			// ModelLevelAttribute wins over DesignLevelAttribute. The design level is used only
			// when no model level is declared.
			ModelLevelAttribute modelLevel = AssemblyUtilities.GetAttribute<ModelLevelAttribute>(descriptor);
			if (modelLevel == null)
			{
				DesignLevelAttribute designLevel = AssemblyUtilities.GetAttribute<DesignLevelAttribute>(descriptor);
				if (designLevel == null)
					return ModelLevel.Unspecified;
				return FromDesignLevel(designLevel.Level);
			}

			return modelLevel.Level;
		}

		/// <summary>
		/// Converts a design level to the corresponding model level.
		/// </summary>
		/// <param name="level">The design level.</param>
		/// <returns>A model level.</returns>
		public static ModelLevel FromDesignLevel(DesignLevel level)
		{
			switch (level)
			{
				case DesignLevel.Advanced:
					return ModelLevel.Advanced;
				case DesignLevel.Normal:
					return ModelLevel.Normal;
				// Any design level other than Advanced or Normal has no model equivalent and
				// counts as unspecified.
				default:
					return ModelLevel.Unspecified;
			}
		}

		/// <summary>
		/// Gets the model level of the specified attribute provider.
		/// </summary>
		/// <param name="provider">The custom attribute provider.</param>
		/// <returns>A model level.</returns>
		public static ModelLevel GetModelLevel(ICustomAttributeProvider provider)
		{
			if (provider == null)
				return ModelLevel.Unspecified;

			ModelLevelAttribute modelLevel = AssemblyUtilities.GetAttribute<ModelLevelAttribute>(provider);
			if (modelLevel == null)
			{
				DesignLevelAttribute designLevel = AssemblyUtilities.GetAttribute<DesignLevelAttribute>(provider);
				if (designLevel == null)
					return ModelLevel.Unspecified;
				return FromDesignLevel(designLevel.Level);
			}

			return modelLevel.Level;
		}

		/// <summary>
		/// Gets the properties corresponding with the specified level.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="level">The model level.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">If the specified <paramref name="component"/> is null.</exception>
		public static IEnumerable<PropertyDescriptor> GetLevelProperties(object component, ModelLevel level)
		{
			// The method is an iterator, so this check runs only when enumeration starts, not at
			// the call.
			if (component == null)
				throw new ArgumentNullException("component");

			PropertyDescriptorCollection properties;
			// For a wrapped object, TypeDescriptor returns its already filtered set. A non-Normal
			// level therefore filters the unfiltered originals, so a property is not left out by a
			// filter already applied.
			if (level != ModelLevel.Normal)
			{
				ModelFilteredTypeDescriptor filteredTypeDescriptor = component as ModelFilteredTypeDescriptor;
				if (filteredTypeDescriptor != null)
					properties = filteredTypeDescriptor.OriginalProperties;
				else
					properties = TypeDescriptor.GetProperties(component);
			}
			else
				properties = TypeDescriptor.GetProperties(component);
			foreach (PropertyDescriptor prop in properties)
			{
				if (prop.IsBrowsable)
				{
					ModelLevel propertyLevel = GetModelLevel(prop);
					// This is the same rule as the descriptor constructor: Normal keeps every
					// browsable property. Otherwise every requested flag must be present.
					if (level == ModelLevel.Normal || (propertyLevel & level) == level)
						yield return prop;
				}
			}
		}
	}
}
