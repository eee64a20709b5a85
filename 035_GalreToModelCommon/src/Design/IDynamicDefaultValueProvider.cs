namespace GalreTo.Model.Common.Design
{
    /// <summary>
    /// Defines an interface providing dynamic default values through properties.
    /// </summary>
    public interface IDynamicDefaultValueProvider
    {
        /// <summary>
        /// Gets the default value of a property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The default value of the property.</param>
        /// <returns>true if the interface has a default value for the specified property; otherwise, false.</returns>
        bool TryGetDefaultValue(string propertyName, out object value);
    }
}
