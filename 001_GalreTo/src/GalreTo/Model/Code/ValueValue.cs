/*
 * Models a constant leaf in a query syntax tree and renders it as display text. The base node gets
 * no children and ExpressionType.Value. The value is fixed at construction. DisplayName picks a
 * format from the runtime type code of the value.
 */
using System;
using System.Text;
using GalreTo.Model.Resources;

namespace GalreTo.Model.Code
{
    internal class ValueValue : QuerySyntaxNode
    {
        internal ValueValue(object value) : base(null, ExpressionType.Value, null)
        {
            Value = value;
        }

        public object Value
        {
            get { return _value; }
            private set { _value = value; }
        }

        public override string DisplayName
        {
            get
            {
                // A null value shows as the resource text SR.Null instead of an empty string.
                if (Value == null)
                    return SR.Null;

                StringBuilder sb = new StringBuilder();

                // For an enum, the type code is that of its underlying integer type, so the enum
                // takes the numeric branch. StringBuilder.Append(object) then prints it through
                // ToString, which gives the member name.
                TypeCode code = Type.GetTypeCode(Value.GetType());

                switch (code)
                {
                    case TypeCode.Boolean:
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        // Numbers and booleans are appended unquoted through ToString, which uses
                        // the current culture. For example, 1.5 can print as "1,5" under a culture
                        // that uses a comma as the decimal separator.
                        sb.Append(Value);
                        break;
                    case TypeCode.Char:
                        sb.Append(ModelConstants.Quote);
                        sb.Append(Value);
                        sb.Append(ModelConstants.Quote);
                        break;
                    case TypeCode.DateTime:
                        // Dates are wrapped in ModelConstants.SharpQuote rather than the quote
                        // used for text, so a date literal is told apart from a string. The date
                        // itself is formatted by the current culture.
                        sb.Append(ModelConstants.SharpQuote);
                        sb.Append(Value);
                        sb.Append(ModelConstants.SharpQuote);
                        break;
                    // A DBNull value renders the same text as a null reference.
                    case TypeCode.DBNull:
                        sb.Append(SR.Null);
                        break;
                    case TypeCode.Empty:
                        sb.Append(SR.Null);
                        break;
                    case TypeCode.String:
                        // Strings are wrapped in quotes as they are, so a quote inside the string
                        // is not escaped.
                        sb.Append(ModelConstants.Quote);
                        sb.Append(Value);
                        sb.Append(ModelConstants.Quote);
                        break;
                    case TypeCode.Object:
                        // A Guid uses format "B", which puts braces around the hyphenated digits.
                        // Any other object falls back to its ToString.
                        if (Value is Guid)
                            sb.Append(((Guid)Value).ToString("B"));
                        else
                            sb.Append(Value);
                        break;
                }

                return sb.ToString();
            }
        }

        private object _value;
    }
}
