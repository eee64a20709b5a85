using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Provides a type converter to convert blob binary stream.
	/// </summary>
	public class ProjectBlobTypeConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object to the given destination type using the context.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="destinationType">A <see cref="Type"/> that represents the type that you want to convert to.</param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
            // Conversion to string goes through NormalizeBlobPath, so the grid shows a portable
            // path.
            if (destinationType == typeof(string))
                return true;
            
            // Any blob type is accepted as a target; ConvertTo returns such values unchanged.
            if (typeof(BaseBinaryLargeObject).IsAssignableFrom(destinationType))
                return true;

			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Returns whether this converter can convert an object of the given source type using the context.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="sourceType">A <see cref="Type"/> that represents the type that you want to convert from.</param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            if (sourceType == typeof(string))
                return true;
			
			return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Converts the given value to the type of this converter, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">The information of the used <see cref="CultureInfo"/>.</param>
		/// <param name="value">The value to convert.</param>
		/// <returns>An <see cref="Object"/> that represents the converted value.</returns>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
            string path = value as string;

            // A string is read as a blob path and normalized against the project the context
            // resolves to.
            if (path != null)
                return NormalizeBlobPath(TypeNameEditor.GetProject(context), path);
			
			return base.ConvertFrom(context, culture, value);
		}
        
        /// <summary>
        /// Normalizes the blob path.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="path">The path.</param>
        public static string NormalizeBlobPath(Project project, object path)
        {
            // A null value stays null; any other value is turned into text with its ToString under
            // the current culture.
            if (path == null)
                return null;

            string normalizedPath = string.Format(CultureInfo.CurrentCulture, "{0}", path);

            // With no project the path is only made portable; with a project it is made relative
            // to the package directory.
            if (project == null)
                normalizedPath = Part.GetPortablePath(normalizedPath);
            else
                normalizedPath = project.Package.GetPortableRelativeDirectoryPath(normalizedPath);

            return normalizedPath;
        }

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">The information of the used <see cref="CultureInfo"/>.</param>
		/// <param name="value">The <see cref="Object"/> to convert.</param>
		/// <param name="destinationType">The <see cref="Type"/> to convert the value parameter to.</param>
		/// <returns>An <see cref="Object"/> that represents the converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
            // Any failure, including normalization errors, is reported and then handed to the base
            // converter, which may still throw.
            try
            {
                if (destinationType == typeof(string))
                    return NormalizeBlobPath(TypeNameEditor.GetProject(context), value);

                if (typeof(BaseBinaryLargeObject).IsAssignableFrom(destinationType))
                    return value;

                return base.ConvertTo(context, culture, value, destinationType);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return base.ConvertTo(context, culture, value, destinationType);
            }
		}
	}
}
