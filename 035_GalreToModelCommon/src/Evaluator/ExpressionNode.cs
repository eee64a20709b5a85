/*
 * Builds and evaluates a binary expression tree: each node holds a left child, an operator kind
 * and a right child, and Evaluate walks the tree recursively, with subclasses such as
 * IdentifierNode overriding it to produce leaf values. Logical and comparison operators yield
 * booleans, while arithmetic picks its behavior from the left operand's runtime type. The typed
 * Evaluate<T> overloads convert a child's untyped result to the type an operator needs,
 * substituting a default when that result is null. The same named-objects dictionary is passed
 * unchanged down every recursive call. A small non-generic collection type holds lists of nodes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using GalreTo.Model.Common.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Common.Evaluator
{
    /// <summary>
    /// Typed wrapper over an ArrayList; the public Add rejects null, so the cast in the indexer and
    /// the foreach in the collection overload of Add only ever meet ExpressionNode instances.
    /// </summary>
    internal sealed class ExpressionNodeCollection : ICollection
    {
        private readonly ArrayList _list;

        internal ExpressionNodeCollection()
        {
            _list = new ArrayList();
        }

        public ExpressionNode this[int index] => (ExpressionNode)_list[index];

        public void Add(ExpressionNode node)
        {
            if (node is null)
                throw new System.ArgumentNullException(nameof(node));

            _list.Add(node);
        }

        internal void Add(ExpressionNodeCollection collection)
        {
            if (collection is null)
                throw new System.ArgumentNullException(nameof(collection));

            // Nodes are appended in the source collection's order, and the same node instances end
            // up referenced by both collections.
            foreach (ExpressionNode node in collection)
            {
                _list.Add(node);
            }
        }

        /// <summary>
        /// Sorts in place with ArrayList's default comparer, so the resulting order depends on how
        /// the stored elements compare with each other.
        /// </summary>
        internal void Sort()
        {
            _list.Sort();
        }

        public int Count => _list.Count;

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        void ICollection.CopyTo(System.Array array, int index)
        {
            _list.CopyTo(array, index);
        }

        /// <summary>
        /// The typed overload goes through the explicit ICollection implementation, so both
        /// overloads share the single ArrayList copy.
        /// </summary>
        public void CopyTo(ExpressionNode[] array, int index)
        {
            ((ICollection)this).CopyTo(array, index);
        }

        public bool IsSynchronized => _list.IsSynchronized;

        public object SyncRoot => _list.SyncRoot;
    }

    /// <summary>
    /// Defines an evaluator expression node.
    /// </summary>
    public class ExpressionNode
    {
        #region Ctors

        /// <summary>
        /// Unary operators such as Not and Negate use only Right and leave Left null, while leaves
        /// such as IdentifierNode pass null for both children.
        /// </summary>
        internal ExpressionNode(ExpressionNode left, ExpressionType type, ExpressionNode right)
        {
            ExpressionType = type;
            Left = left;
            Right = right;
        }

        #endregion

        #region Properties

        internal ExpressionNode Right { get; private set; }

        internal ExpressionNode Left { get; private set; }

        internal ExpressionType ExpressionType { get; private set; }

        /// <summary>
        /// Gets the expression display name using the prefix notation.
        /// </summary>
        public virtual string DisplayName
        {
            // Builds a parenthesized string from the left text, the operator name and the right
            // text, dropping a missing side together with its separating space. For Left x, Add
            // and Right y it yields (x Add y), a Not node over y yields (Not y), and nested
            // children produce nested parentheses.
            get
            {
                StringBuilder r = new();
                r.Append("(");
                if (Left is not null)
                {
                    r.Append(Left.DisplayName);
                    r.Append(" ");
                }

                r.Append(ExpressionType);
                if (Right is not null)
                {
                    r.Append(" ");
                    r.Append(Right.DisplayName);
                }
                r.Append(")");
                return r.ToString();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Evaluates this node and returns a value of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to return.</typeparam>
        /// <param name="namedObjects">Any objects that can be referenced during the evaluation.</param>
        /// <param name="defaultValue">The default value to return if null.</param>
        /// <param name="provider">The <see cref="IFormatProvider"/> to use for the conversion.</param>
        /// <returns>The evaluation result.</returns>
        public T Evaluate<T>(IDictionary namedObjects, T defaultValue, IFormatProvider provider)
        {
            // A null result returns defaultValue directly without any conversion; otherwise the
            // untyped result is passed to ChangeType together with defaultValue and provider.
            object value = Evaluate(namedObjects);
            if (value is null)
                return defaultValue;

            return (T)value.ChangeType(typeof(T), defaultValue, provider);
        }

        /// <summary>
        /// Evaluates this node and returns a value of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to return.</typeparam>
        /// <param name="namedObjects">Any objects that can be referenced during the evaluation.</param>
        /// <param name="defaultValue">The default value to return if null.</param>
        /// <returns>The evaluation result.</returns>
        public T Evaluate<T>(IDictionary namedObjects, T defaultValue)
        {
            // Passes the current culture as the format provider for the conversion.
            return Evaluate(namedObjects, defaultValue, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Unary minus in C# promotes byte, char, short, sbyte and ushort to int, so negating
        /// (byte)5 returns the int -5. A uint is widened to long first, so 4000000000 becomes
        /// -4000000000 instead of wrapping. Booleans are inverted, null stays null, and types with
        /// no case, such as ulong or string, come back unchanged.
        /// </summary>
        private static object Negate(object obj)
        {
            if (obj is null)
                return null;

            switch (System.Type.GetTypeCode(obj.GetType()))
            {
                case TypeCode.Boolean:
                    return !((bool)obj);
                case TypeCode.Byte:
                    return -((byte)obj);
                case TypeCode.Char:
                    return -((char)obj);
                case TypeCode.Decimal:
                    return -((decimal)obj);
                case TypeCode.Double:
                    return -((double)obj);
                case TypeCode.Int16:
                    return -((short)obj);
                case TypeCode.Int32:
                    return -((int)obj);
                case TypeCode.Int64:
                    return -((long)obj);
                case TypeCode.SByte:
                    return -((sbyte)obj);
                case TypeCode.Single:
                    return -((float)obj);
                case TypeCode.UInt16:
                    return -((ushort)obj);
                case TypeCode.UInt32:
                    return -((long)(uint)obj);
            }
            return obj;
        }

        /// <summary>
        /// Handles Add, Substract, Multiply and Divide. When either operand is null, the result is
        /// chosen without doing any arithmetic.
        /// </summary>
        private object Compute(IDictionary namedObjects)
        {
            if (Left is null || Right is null)
                throw new CodeFluentInternalException(SR.GetString("internalParserError"));

            object left = Left.Evaluate(namedObjects);
            object right = Right.Evaluate(namedObjects);
            // With a null left, Add returns right unchanged, Substract returns the negated right,
            // and Multiply and Divide return the boxed int 0.
            if (left is null)
            {
                switch (ExpressionType)
                {
                    case ExpressionType.Add:
                        return right;
                    case ExpressionType.Substract:
                        return Negate(right);
                    case ExpressionType.Multiply:
                        return 0;
                    case ExpressionType.Divide:
                        return 0;
                }
            }
            else if (right is null)
            {
                // With a null right, Add and Substract return left unchanged, Multiply returns the
                // int 0, and Divide returns float.NaN.
                switch (ExpressionType)
                {
                    case ExpressionType.Add:
                        return left;
                    case ExpressionType.Substract:
                        return left;
                    case ExpressionType.Multiply:
                        return 0;
                    case ExpressionType.Divide:
                        return float.NaN;
                }
            }
            else
            {
                // With both operands present, the left operand's runtime type selects the
                // arithmetic. The Right child is evaluated a second time through Evaluate<T>, so
                // its result is converted to that type, and 0, DateTime.MinValue or the null char
                // stands in if the result is null. Left types with no case, such as string, bool
                // or ulong, raise a parser exception that names the expression.
                switch (System.Type.GetTypeCode(left.GetType()))
                {
                    case TypeCode.DateTime:
                        // Add shifts left by right's tick count, so a right value of
                        // DateTime.MinValue adds nothing. Substract returns a TimeSpan rather than
                        // a DateTime, and Multiply or Divide raise a parser exception.
                        DateTime right1 = Right.Evaluate(namedObjects, DateTime.MinValue);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                DateTime left1 = (DateTime)left;
                                return left1.AddTicks(right1.Ticks);
                            case ExpressionType.Substract:
                                return ((DateTime)left).Subtract(right1);
                            default:
                                throw new CodeFluentRuntimeParserException(SR.GetString("parserSyntaxError2", DisplayName));
                        }
                    // Float and double division by zero yields infinity or NaN instead of
                    // throwing; for example, 1f / 0f gives positive infinity.
                    case TypeCode.Single:
                        float right2 = Right.Evaluate(namedObjects, (float)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (float)left + right2;
                            case ExpressionType.Substract:
                                return (float)left - right2;
                            case ExpressionType.Multiply:
                                return (float)left * right2;
                            case ExpressionType.Divide:
                                return (float)left / right2;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    // Byte arithmetic is promoted to int, so (byte)200 + (byte)100 returns the int
                    // 300 and (byte)1 - (byte)2 returns -1. A zero right operand makes Divide
                    // throw DivideByZeroException.
                    case TypeCode.Byte:
                        byte right3 = Right.Evaluate(namedObjects, (byte)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                 return (byte)left + right3;
                            case ExpressionType.Substract:
                                return (byte)left - right3;
                            case ExpressionType.Multiply:
                                return (byte)left * right3;
                            case ExpressionType.Divide:
                                return (byte)left / right3;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    case TypeCode.Char:
                        // Unlike the numeric cases, no format provider is passed for the char
                        // conversion. The result is an int, so 'B' - 'A' gives 1.
                        char right4 = Right.Evaluate(namedObjects, '\0');
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (char)left + right4;
                            case ExpressionType.Substract:
                                return (char)left - right4;
                            case ExpressionType.Multiply:
                                return (char)left * right4;
                            case ExpressionType.Divide:
                                return (char)left / right4;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    // Decimal division by zero throws DivideByZeroException, and a result too
                    // large for decimal throws OverflowException.
                    case TypeCode.Decimal:
                        decimal right5 = Right.Evaluate(namedObjects, new decimal(), CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (decimal)left + right5;
                            case ExpressionType.Substract:
                                return (decimal)left - right5;
                            case ExpressionType.Multiply:
                                return (decimal)left * right5;
                            case ExpressionType.Divide:
                                return (decimal)left / right5;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    case TypeCode.Double:
                        double right6 = Right.Evaluate(namedObjects, (double)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (double)left + right6;
                            case ExpressionType.Substract:
                                return (double)left - right6;
                            case ExpressionType.Multiply:
                                return (double)left * right6;
                            case ExpressionType.Divide:
                                return (double)left / right6;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    // Int16 results, like those for SByte and UInt16 below, are promoted to int,
                    // so they cannot overflow the operand type.
                    case TypeCode.Int16:
                        short right7 = Right.Evaluate(namedObjects, (short)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (short)left + right7;
                            case ExpressionType.Substract:
                                return (short)left - right7;
                            case ExpressionType.Multiply:
                                return (short)left * right7;
                            case ExpressionType.Divide:
                                return (short)left / right7;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    // Int32 and Int64 results keep their type; in an unchecked context,
                    // int.MaxValue + 1 wraps to int.MinValue.
                    case TypeCode.Int32:
                        int right8 = Right.Evaluate(namedObjects, 0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (int)left + right8;
                            case ExpressionType.Substract:
                                return (int)left - right8;
                            case ExpressionType.Multiply:
                                return (int)left * right8;
                            case ExpressionType.Divide:
                                return (int)left / right8;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    case TypeCode.Int64:
                        long right9 = Right.Evaluate(namedObjects, (long)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (long)left + right9;
                            case ExpressionType.Substract:
                                return (long)left - right9;
                            case ExpressionType.Multiply:
                                return (long)left * right9;
                            case ExpressionType.Divide:
                                return (long)left / right9;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    case TypeCode.SByte:
                        sbyte right10 = Right.Evaluate(namedObjects, (sbyte)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (sbyte)left + right10;
                            case ExpressionType.Substract:
                                return (sbyte)left - right10;
                            case ExpressionType.Multiply:
                                return (sbyte)left * right10;
                            case ExpressionType.Divide:
                                return (sbyte)left / right10;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    case TypeCode.UInt16:
                        ushort right11 = Right.Evaluate(namedObjects, (ushort)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (ushort)left + right11;
                            case ExpressionType.Substract:
                                return (ushort)left - right11;
                            case ExpressionType.Multiply:
                                return (ushort)left * right11;
                            case ExpressionType.Divide:
                                return (ushort)left / right11;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    // Results for uint operands stay uint, so in an unchecked context 1u - 2u
                    // wraps to 4294967295 instead of giving -1.
                    case TypeCode.UInt32:
                        uint right12 = Right.Evaluate(namedObjects, (uint)0, CultureInfo.CurrentCulture);
                        switch (ExpressionType)
                        {
                            case ExpressionType.Add:
                                return (uint)left + right12;
                            case ExpressionType.Substract:
                                return (uint)left - right12;
                            case ExpressionType.Multiply:
                                return (uint)left * right12;
                            case ExpressionType.Divide:
                                return (uint)left / right12;
                            default:
                                throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                        }
                    default:
                        throw new CodeFluentRuntimeParserException(SR.GetString("parserSyntaxError2", DisplayName));
                }
            }
            // Reached only when an operand is null and ExpressionType is none of the four
            // arithmetic kinds; Evaluate calls this method only for those four kinds.
            return null;
        }

        /// <summary>
        /// Returns 0 when the operands are equal and the sign of the CompareTo result when they are comparable.
        /// Returns -2 when exactly one side is null, when CompareTo throws, or when a
        /// non-comparable pair is unequal.
        /// </summary>
        private int Compare(IDictionary namedObjects)
        {
            if (Left is null || Right is null)
                throw new CodeFluentInternalException(SR.GetString("internalParserError"));

            object left = Left.Evaluate(namedObjects);
            object right = Right.Evaluate(namedObjects);
            if (left is null)
            {
                if (right is null)
                    return 0;
                return -2;
            }

            if (right is null)
                return -2;

            object rightValue;
            // When the runtime types differ, right is converted to left's type, so the left
            // operand's type always decides how CompareTo is called.
            if (left.GetType() != right.GetType())
            {
                rightValue = right.ChangeType(left.GetType());
            }
            else
            {
                rightValue = right;
            }

            int result;
            if (left is IComparable comp)
            {
                try
                {
                    result = Math.Sign(comp.CompareTo(rightValue));
                }
                catch
                {
                    // A CompareTo failure, such as the ArgumentException Int32.CompareTo throws
                    // for an operand that isn't an int, becomes the -2 sentinel instead of
                    // propagating.
                    result = -2;
                }
            }
            else
            {
                // Without IComparable only equality can be decided, so an unequal pair maps to -2
                // and never counts as greater or lesser.
                if (left.Equals(rightValue))
                    return 0;
                return -2;
            }
            return result;
        }

        /// <summary>
        /// Evaluates this node.
        /// </summary>
        /// <param name="namedObjects">Any objects that can be referenced during the evaluation.</param>
        /// <returns>The evaluation result.</returns>
        public virtual object Evaluate(IDictionary namedObjects)
        {
            // This base implementation gives ValueNode and IdentifierNode instances null unless
            // they override this method, as IdentifierNode does.
            if (this is ValueNode)
                return null;

            if (this is IdentifierNode)
                return null;

            switch (ExpressionType)
            {
                // Each side is converted to bool with false as the default, so a null operand
                // counts as false. The && operator skips evaluating Right once Left is false.
                case ExpressionType.And:
                    if (Left is null || Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    return Left.Evaluate(namedObjects, false) && Right.Evaluate(namedObjects, false);
                // The || operator skips evaluating Right once Left is true.
                case ExpressionType.Or:
                    if (Left is null || Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    return Left.Evaluate(namedObjects, false) || Right.Evaluate(namedObjects, false);
                // Not is unary and reads only Right.
                case ExpressionType.Not:
                    if (Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    return !Right.Evaluate(namedObjects, false);
                // Compare returns -2 for half-null, failed or unequal incomparable pairs. For
                // those pairs NotEquals is true, and IsGreaterThan and IsGreaterThanOrEqualTo are
                // false; for example, null against 3 gives false for Equals and true for
                // NotEquals.
                case ExpressionType.Equals:
                    return Compare(namedObjects) == 0;
                case ExpressionType.NotEquals:
                    return Compare(namedObjects) != 0;
                case ExpressionType.IsGreaterThan:
                    return Compare(namedObjects) > 0;
                case ExpressionType.IsGreaterThanOrEqualTo:
                    return Compare(namedObjects) >= 0;
                // The -2 sentinel is negative, so it must be excluded explicitly here; otherwise a
                // null or failed comparison would read as less than.
                case ExpressionType.IsLesserThan:
                    int lessResult = Compare(namedObjects);
                    return lessResult < 0 && lessResult != -2;
                case ExpressionType.IsLesserThanOrEqualTo:
                    int lessOrEqualResult = Compare(namedObjects);
                    return lessOrEqualResult <= 0 && lessOrEqualResult != -2;
                // Two nulls count as a match and a single null as a mismatch. Otherwise
                // string.StartsWith with one string argument decides, using the current culture,
                // so abc starts with ab.
                case ExpressionType.StartsWith:
                    if (Left is null || Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    string left = Left.Evaluate<string>(namedObjects, null);
                    string right = Right.Evaluate<string>(namedObjects, null);
                    if (left is null)
                    {
                        if (right is null)
                            return true;
                        return false;
                    }
                    if (right is null)
                        return false;
                    return left.StartsWith(right);
                // Both sides are converted to int with 0 for null, so 6 & 3 gives 2 and 6 & null
                // gives 0. The same applies to BitwiseOr below, where 6 | 3 gives 7.
                case ExpressionType.BitwiseAnd:
                    if (Left is null || Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    int leftValue = Left.Evaluate(namedObjects, 0, CultureInfo.CurrentCulture);
                    int rightValue = Right.Evaluate(namedObjects, 0, CultureInfo.CurrentCulture);
                    return leftValue & rightValue;
                case ExpressionType.BitwiseOr:
                    if (Left is null || Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    int bLeftValue = Left.Evaluate(namedObjects, 0, CultureInfo.CurrentCulture);
                    int bRightValue = Right.Evaluate(namedObjects, 0, CultureInfo.CurrentCulture);
                    return bLeftValue | bRightValue;
                case ExpressionType.Add:
                case ExpressionType.Substract:
                case ExpressionType.Multiply:
                case ExpressionType.Divide:
                    return Compute(namedObjects);
                // Negate is unary on Right; the Negate helper decides which types change and how
                // small integer types are widened.
                case ExpressionType.Negate:
                    if (Right is null)
                        throw new CodeFluentInternalException(SR.GetString("internalParserError"));
                    return Negate(Right.Evaluate(namedObjects));
                // Identifier and any other operator kind without a case end here.
                default:
                    throw new CodeFluentInternalException(SR.GetString("internalParserError"));
            }
        }
        #endregion
    }
}
