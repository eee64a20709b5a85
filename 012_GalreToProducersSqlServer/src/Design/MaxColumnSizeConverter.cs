/*
 * Turns a column size typed as text into a stored string: a number at or below
 * SqlServerProducer.MaxColumnSize becomes null, and a larger number is kept as its text.
 */
namespace GalreTo.Producers.SqlServer.Design
{
    using System;
    using System.Globalization;
    using System.ComponentModel;

    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    public class MaxColumnSizeConverter : ChangeTypeConverter<string>
    {
        public MaxColumnSizeConverter()
        {
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            // Non-string values and "max" in any letter case go to the base converter unchanged.
            if (s != null && string.Compare(s, "max", StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Text that is not a number becomes -1.
                int i = ConvertUtilities.ChangeType<int>(value, -1);
                return i <= SqlServerProducer.MaxColumnSize ? null : i.ToString();
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
