/*
 * Wraps a literal value as an expression node of type Value with no operands, and renders it as
 * readable text. DisplayName picks a format from the value's TypeCode: numbers and booleans as
 * their ToString text, characters and strings in single quotes, dates between # signs, and GUIDs
 * in braced form.
 */
using System;
using System.Text;

namespace GalreTo.Model.CodeEditor
{
    /// <summary>
    /// Constant.
    /// </summary>
    internal class ConstantExpression : BinaryExpression
    {
        /// <summary>
        /// Any object is accepted, including null; it is set once, in the constructor, through the
        /// private setter.
        /// </summary>
        private object _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantExpression"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        internal ConstantExpression(object value)
            : base(null, GalreTo.Model.Code.ExpressionType.Value, null)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get { return _value; }
            private set { _value = value; }
        }
        public override string DisplayName
        {
            get
            {
                // Checked first because GetType below would throw on null.
                if (Value == null)
                    return "null";

                StringBuilder builder = new StringBuilder();

                TypeCode typeCode = Type.GetTypeCode(Value.GetType());
                switch(typeCode)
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
                        // Append(object) uses the value's ToString, so true shows as True and 42
                        // as 42; floating-point and decimal text follows the current culture's
                        // number format.
                        builder.Append(Value);
                        break;
                    case TypeCode.Char:
                        // A char c and a string abc both come out in single quotes, as 'c' and
                        // 'abc'.
                        builder.Append((char)39);
                        builder.Append(Value);
                        builder.Append((char)39);
                        break;
                    case TypeCode.DateTime:
                        // (char)35 is #, so a DateTime shows as its culture-formatted text between
                        // two # signs.
                        builder.Append((char)35);
                        builder.Append(Value);
                        builder.Append((char)35);
                        break;
                    case TypeCode.DBNull:
                        builder.Append("DBNull");
                        break;
                    case TypeCode.Empty:
                        builder.Append("Empty");
                        break;
                    case TypeCode.String:
                        builder.Append((char)39);
                        builder.Append(Value);
                        builder.Append((char)39);
                        break;
                    case TypeCode.Object:
                        // Guid has no TypeCode of its own, so it lands in Object; the B format
                        // gives the braced 32-digit form, and any other object uses its ToString.
                        if (Value is Guid)
                            builder.Append(((Guid)Value).ToString("B"));
                        else
                            builder.Append(Value);
                        break;
                }
                return builder.ToString();
            }
        }
    }
}
