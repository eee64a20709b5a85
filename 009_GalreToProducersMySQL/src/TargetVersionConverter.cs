namespace GalreTo.Producers.MySQL
{
    /// <summary>
    /// Provides method to convert <see cref="TargetVersion"/> to other type.
    /// </summary>
    public static class TargetVersionConverter
    {
        /// <summary>
        /// Converts a <see cref="TargetVersion"/> value to a <see cref="double"/> value.
        /// </summary>
        /// <param name="version">The version to convert.</param>
        /// <returns>A double representing the <paramref name="version"/> value.</returns>
        public static double ToDoubleValue(TargetVersion version)
        {
            // Dividing by 10.0 maps MySQL51 (51) to 5.1 and MySQL55 (55) to 5.5. The MariaDB
            // members share these values and give the same results.
            return (int)version / 10.0;
        }
    }
}
