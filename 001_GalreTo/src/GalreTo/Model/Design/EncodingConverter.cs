/*
 * Lets a property grid show and edit an Encoding as text: ConvertTo writes the encoding's web
 * name, ConvertFrom accepts either a code page number or a name, and GetStandardValues offers
 * every encoding the runtime lists as drop-down choices. An empty text and a null value map onto
 * each other, so clearing the field clears the property.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Converts an <see cref="Encoding"/> to its web name (e.g. "utf-8") and back, and lists the encodings the
    /// system knows.
    /// </summary>
    public class EncodingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s != null)
            {
                s = s.Trim();
                if (s.Length == 0)
                    return null;

                int codePage;
                // Digits are tried first as a code page, so " 1200 " trims to "1200" and is looked
                // up by number, while a name such as "utf-8" fails the parse and falls through.
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out codePage))
                    return Encoding.GetEncoding(codePage);

                // An unknown name or code page makes Encoding.GetEncoding throw, and this method
                // does not catch it.
                return Encoding.GetEncoding(s);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                Encoding encoding = value as Encoding;
                if (encoding != null)
                    return encoding.WebName;

                if (value == null)
                    return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Each EncodingInfo is turned into its Encoding so the list holds the same kind of value
        /// the property stores; ConvertTo then renders each as its web name.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            EncodingInfo[] infos = Encoding.GetEncodings();
            Encoding[] encodings = new Encoding[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                encodings[i] = infos[i].GetEncoding();
            }
            return new StandardValuesCollection(encodings);
        }
    }
}
