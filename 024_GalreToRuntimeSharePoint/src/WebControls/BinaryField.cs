/*
 * Grid column that shows binary data as hexadecimal text. FormatDataValue hands the raw value and
 * the base-formatted text to Render. Render converts the value to a byte array and writes it as
 * 0x-prefixed hex, cut to MaxLength bytes with a trailing '...'. It can also wrap the result in a
 * composite format string. Values that do not convert to bytes fall back to the base formatting.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime;
using GalreTo.Runtime.SharePoint;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class BinaryField : DataBoundField
    {
        public BinaryField()
        {
            // Default cut-off: at most 16 bytes are written before the ellipsis.
            MaxLength = 16;
        }

        protected override DataControlField CreateField()
        {
            return new BinaryField();
        }

        public int MaxLength
        {
            get;
            set;
        }

        public string Format
        {
            get;
            set;
        }

        protected override void CopyProperties(DataControlField newField)
        {
            // Clones made through CreateField keep the same cut-off and format string, so copied
            // columns render the same way.
            BinaryField binaryField = (BinaryField)newField;
            binaryField.MaxLength = MaxLength;
            binaryField.Format = Format;
            base.CopyProperties(newField);
        }

        protected override string FormatDataValue(object dataValue, bool encode)
        {
            return Render(dataValue, base.FormatDataValue(dataValue, encode), MaxLength, Format);
        }

        internal static string Render(object value, string defaultValue, int maxLength, string format)
        {
            byte[] binary = ConvertUtilities.ChangeType<byte[]>(value);
            if (binary == null)
            {
                return defaultValue;
            }
            string result;
            // Example: with MaxLength 16, a 20-byte value gives 0x, the first 16 bytes in hex,
            // then '...'. A value of exactly 16 bytes is shown in full with no ellipsis.
            if (binary.Length <= maxLength)
            {
                result = "0x" + ConvertUtilities.ToHexa(binary);
            }
            else
            {
                result = "0x" + ConvertUtilities.ToHexa(binary, 0, maxLength) + "...";
            }
            if (string.IsNullOrEmpty(format))
            {
                return result;
            }
            // The format string receives the whole 0x text as argument {0}, so "[{0}]" yields
            // "[0x…]".
            return string.Format(format, result);
        }
    }
}
