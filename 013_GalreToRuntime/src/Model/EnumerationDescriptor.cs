using System;
using System.Collections;
using System.Collections.Generic;

namespace GalreTo.Runtime.Model
{
	/// <summary>
	/// Represents an enumeration meta data.
	/// </summary>
	public class EnumerationDescriptor
	{
		private readonly Dictionary<string, EnumerationValueDescriptor> _valueDescriptors = new Dictionary<string, EnumerationValueDescriptor>();

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumerationDescriptor"/> class.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="enumerationType"></param>
		public EnumerationDescriptor(ProjectDescriptor project, Type enumerationType)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			if (enumerationType == null)
			{
				throw new ArgumentNullException("enumerationType");
			}

			// Only enum types are allowed, because Enum.GetNames and Enum.GetValues below need
			// one.
			if (!enumerationType.IsEnum)
			{
				throw new ArgumentException(null, "enumerationType");
			}

			this.Project = project;

			this.IsFlags = Utilities.ConvertUtilities.IsFlagsEnum(enumerationType);
			this.EnumerationType = enumerationType;

			string[] names = Enum.GetNames(enumerationType);

			// GetNames and GetValues return arrays in the same order, so index i pairs a name with
			// its value.
			Array values = Enum.GetValues(enumerationType);

			if (names != null && names.Length > 0)
			{
				for (int i = 0; i < names.Length; i++)
				{
					EnumerationValueDescriptor enumerationValueDescriptor = new EnumerationValueDescriptor(this, names[i], values.GetValue(i));

					// Keyed by name, so each value name appears once even when two names share one
					// numeric value.
					_valueDescriptors[enumerationValueDescriptor.Name] = enumerationValueDescriptor;
				}
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.</returns>
		public override string ToString()
		{
			return EnumerationType.ToString();
		}

		/// <summary>
		/// Gets a value indicating if the enumeration is marked with the <see cref="FlagsAttribute"/>.
		/// </summary>
		public bool IsFlags
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the project.
		/// </summary>
		public ProjectDescriptor Project
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the .NET type of the enumeration.
		/// </summary>
		public Type EnumerationType
		{
			get;
			private set;
		}

		#region Values

		/// <summary>
		/// Gets the values.
		/// </summary>
		/// <value>The values.</value>
		public IDictionary<string, EnumerationValueDescriptor> Values
		{
			get
			{
				// The live dictionary is returned, so callers can add or remove values directly.
				return this._valueDescriptors;
			}
		}

		#endregion
	}
}
