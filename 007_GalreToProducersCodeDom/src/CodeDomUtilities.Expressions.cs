/*
 * Builds CodeDom expression and statement trees for generated code: enum values, including
 * bitwise-OR combinations of flag names, null tests and throw-if-null guards, flags tests,
 * try/finally disposal, and references to culture, Guid, DateTime and string members. The typed
 * and named overloads of GetEnumValueExpression all end in the CodeTypeReferenceExpression one,
 * which turns comma-separated names into ORed field references, while GetFlagsEnumValueExpression
 * instead splits a value into its set bits. Guard builders are layered: CreateThrowIfNull joins
 * CreateIfNull with CreateThrow, and the variable and parameter variants only choose a variable or
 * an argument reference. No method keeps state between calls; the lookup helpers search existing
 * declarations for constructors and out or ref parameters.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Provides a set of <see cref="CodeDomUtilities"/> objects and methods.
    /// </summary>
    public sealed partial class CodeDomUtilities
    {
        /// <summary>
        /// Plain holder pairing a statement with a statement collection; nothing here checks that
        /// Parent actually contains Statement.
        /// </summary>
        public class CodeStatementAndParent
        {
            public CodeStatement Statement;

            public CodeStatementCollection Parent;
        }

        /// <devdoc>
        /// <para>
        ///    Simulates an C# using by creating a disposable variable and calling dispose in a finally block.
        /// </para>
        /// </devdoc>
        public static CodeTryCatchFinallyStatement CreateUsing(string variableName)
        {
            if (variableName == null) throw new ArgumentNullException("variableName");
            // The try block is returned empty and the variable is not declared: the caller adds
            // the body to TryStatements and must declare the variable before this statement, since
            // the finally block reads it.
            CodeTryCatchFinallyStatement statement = new CodeTryCatchFinallyStatement();
            // The finally block emits if (name != null) name.Dispose(), so a variable that is
            // still null is skipped instead of raising NullReferenceException.
            statement.FinallyStatements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(variableName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
                new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(variableName), "Dispose"))));
            return statement;
        }

        #region GetEnumValueExpression

        /// <summary>
        /// Bit values are powers of two so that modes combine with bitwise OR; a new mode needs the
        /// next free bit, 8192. The named combinations below the bits are shorthands.
        /// </summary>
        [Flags]
        [Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(UITypeEditor))]
        public enum CodeCloneMode
        {
            /// <summary>
            /// None is zero, so GetFlagsEnumValueExpression writes a zero CodeCloneMode by this
            /// name instead of a bare literal.
            /// </summary>
            None = 0,
            CustomAttributes = 1,
            UserData = 2,
            TypeArguments = 4,
            DontClearFirst = 8,
            Statements = 16,
            TypeMembers = 32,
            DataObjectAttributes = 64,
            Comments = 128,
            Rules = 256,

            /// <summary>The clone gets no explicit interface implementation type.</summary>
            DontClonePrivateImplementationType = 512,

            /// <summary>Private members are cloned; the clone keeps the member's access as it is.</summary>
            Private = 1024,

            /// <summary>Read-only properties are cloned; the clone keeps the accessors it has.</summary>
            ReadOnly = 2048,

            /// <summary>Protected properties are cloned; the clone keeps the member's access as it is.</summary>
            ProtectedProperty = 4096,

            /// <summary>The custom attributes are cloned.</summary>
            Attributes = CustomAttributes,

            /// <summary>The clone gets the member's concrete body: statements and initializer.</summary>
            Concrete = Statements,

            /// <summary>Only the signature is cloned: no body.</summary>
            Signature = TypeArguments,

            /// <summary>A type reference is cloned as it is, type arguments included.</summary>
            SameContext = TypeArguments,

            /// <summary>The type members are cloned.</summary>
            CloneMembers = TypeMembers,

            /// <summary>The statements are cloned.</summary>
            CloneStatements = Statements,

            /// <summary>The comments are cloned.</summary>
            CloneComments = Comments,

            /// <summary>Everything is cloned.</summary>
            Clone = CustomAttributes | UserData | TypeArguments | Statements | TypeMembers | Comments,

            /// <summary>Everything but the type arguments is cloned.</summary>
            CloneExceptArgs = CustomAttributes | UserData | Statements | TypeMembers | Comments,

            /// <summary>Everything but the statements is cloned.</summary>
            CloneWithoutStatements = CustomAttributes | UserData | TypeArguments | TypeMembers | Comments
        }

        /// <devdoc>
        /// <para>
        ///    Gets a <see cref="CodeExpression"/> for the given <see cref="System.Enum"/>.
        /// </para>
        /// </devdoc>
        public static CodeExpression GetEnumValueExpression(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only enum instances pass; a boxed integer is rejected even if it equals a defined
            // constant.
            if (!value.GetType().IsEnum)
            {
                throw new ArgumentException(null, "value");
            }
            // Flags types go bit by bit, so a combined value such as 5 becomes two ORed field
            // references instead of one name lookup.
            if (ConvertUtilities.IsFlagsEnum(value.GetType()))
            {
                return GetFlagsEnumValueExpression((Enum)value);
            }
            // A non-flags value maps to its single constant name; if no constant has that value,
            // Enum.GetName returns null and the Type overload throws ArgumentNullException.
            return GetEnumValueExpression(value.GetType(), Enum.GetName(value.GetType(), value));
        }

        /// <devdoc>
        /// <para>
        ///    Gets a <see cref="CodeExpression"/> for the given flags <see cref="System.Enum"/>.
        /// </para>
        /// </devdoc>
        public static CodeExpression GetFlagsEnumValueExpression(Enum value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            Type enumType = value.GetType();

            if (!enumType.IsEnum)
            {
                throw new ArgumentException(null, "value");
            }

            // Plain enums are rejected here because the bitwise split below is only meant for
            // [Flags] types.
            if (!enumType.IsDefined(typeof(FlagsAttribute), true))
            {
                throw new ArgumentException(null, "value");
            }

            CodeExpression expression = null;
            // Reading the value as an unsigned 64-bit pattern through
            // ConvertUtilities.EnumToUInt64 lets one bit loop serve every underlying type.
            ulong input = ConvertUtilities.EnumToUInt64(value);
            int valueLength;

            // valueLength is the bit width of the underlying type and bounds the loop; an
            // underlying type outside these eight integer type codes throws
            // CodeFluentCodeDomProducerException.
            switch (Type.GetTypeCode(enumType.UnderlyingSystemType))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                    valueLength = 8;
                    break;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    valueLength = 16;
                    break;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    valueLength = 32;
                    break;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    valueLength = 64;
                    break;
                default:
                    throw new CodeFluentCodeDomProducerException();
            }

            // index walks the single-bit masks 1, 2, 4 and so on for valueLength steps. Example
            // with CustomAttributes | TypeArguments (5): step 0 matches mask 1 and step 2 matches
            // mask 4, giving a field for 1 ORed with a field for 4. A named combination such as
            // Clone is therefore written as its six single bits.
            UInt64 index = 1;
            for (int i = 0; i < valueLength; i++)
            {
                if ((index & input) != 0)
                {
                    // A name is sought for this single bit alone; when several names share the
                    // value, as CustomAttributes and Attributes do, Enum.GetName returns one of
                    // them.
                    string name = Enum.GetName(enumType, index);
                    CodeExpression current = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(enumType), name);

                    if (expression == null)
                    {
                        expression = current;
                    }
                    else
                    {
                        // Terms nest to the left, so three set bits give ((a | b) | c).
                        expression = new CodeBinaryOperatorExpression(expression, CodeBinaryOperatorType.BitwiseOr, current);
                    }
                }

                // For a 64-bit type the mask shifts out to zero after the last step, but the loop
                // has ended by then.
                index <<= 1;
            }

            // No bit in the type's width was set. The enum's own name for 0 is preferred, such as
            // CodeCloneMode.None; otherwise a literal is built from
            // ConvertUtilities.ChangeType(null, ...) in the underlying type.
            if (expression == null)
            {
                string name = Enum.GetName(enumType, 0);
                if (name != null)
                {
                    expression = GetEnumValueExpression(enumType, name);
                }
                else
                {
                    expression = new CodePrimitiveExpression(ConvertUtilities.ChangeType(null, enumType.UnderlyingSystemType));
                }
            }

            return expression;
        }

        /// <summary>
        /// Wraps the reference in a type expression; every typed overload funnels into the
        /// CodeTypeReferenceExpression overload, so its parsing rules hold for all of them.
        /// </summary>
        public static CodeExpression GetEnumValueExpression(CodeTypeReference type, string value)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            return GetEnumValueExpression(new CodeTypeReferenceExpression(type), value);
        }

        /// <summary>
        /// typeName is emitted exactly as given, so it must be a name the generated code can
        /// resolve.
        /// </summary>
        public static CodeExpression GetEnumValueExpression(string typeName, string value)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            return GetEnumValueExpression(new CodeTypeReferenceExpression(typeName), value);
        }

        public static CodeExpression GetEnumValueExpression(Type type, string value)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            return GetEnumValueExpression(new CodeTypeReferenceExpression(type), value);
        }

        /// <summary>
        /// value may hold one name or several separated by commas, which is the form Enum.ToString
        /// gives for flags combinations. Names are not checked against the enum, so a misspelled
        /// name is only caught when the generated code compiles.
        /// </summary>
        public static CodeExpression GetEnumValueExpression(CodeTypeReferenceExpression type, string value)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            CodeExpression result = null;
            // Example: "Read, , Write" splits into "Read", " " and " Write"; trimming keeps "Read"
            // and "Write" and drops the blank piece, which yields Type.Read | Type.Write.
            string[] flags = value.Split(',');
            foreach (string flag in flags)
            {
                string v = flag.Trim();
                if (v.Length > 0)
                {
                    if (result == null)
                    {
                        result = new CodeFieldReferenceExpression(type, v);
                    }
                    else
                    {
                        result = new CodeBinaryOperatorExpression(result, CodeBinaryOperatorType.BitwiseOr, new CodeFieldReferenceExpression(type, v));
                    }
                }
            }

            // The result is null when value has no non-blank piece, such as "" or " , ".
            return result;
        }

        #endregion

        #region CreateCulture, CreateCurrentCulture, CreateGuidEmpty, CreateNewGuid, CreateDateTimeNow, CreateDateTimeUtcNow, CreateStringEmpty

        /// <summary>
        /// culture is an LCID number. The call runs when the generated code runs, so
        /// CreateCulture(1033) emits CultureInfo.GetCultureInfo(1033).
        /// </summary>
        public static CodeMethodInvokeExpression CreateCulture(int culture)
        {
            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(System.Globalization.CultureInfo)), "GetCultureInfo", new CodePrimitiveExpression(culture));
        }

        public static CodePropertyReferenceExpression CreateCurrentCulture()
        {
            return new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(System.Globalization.CultureInfo)), "CurrentCulture");
        }

        public static CodePropertyReferenceExpression CreateCurrentUICulture()
        {
            return new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(System.Globalization.CultureInfo)), "CurrentUICulture");
        }

        public static CodeFieldReferenceExpression CreateGuidEmpty()
        {
            return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(System.Guid)), "Empty");
        }

        /// <summary>
        /// NewGuid runs each time the emitted expression is evaluated, so each evaluation gives a
        /// different Guid, not one fixed at generation time.
        /// </summary>
        public static CodeMethodInvokeExpression CreateNewGuid()
        {
            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(System.Guid)), "NewGuid");
        }

        /// <summary>
        /// DateTime.Now, like UtcNow below, is read when the generated code runs, not when the code
        /// is produced.
        /// </summary>
        public static CodePropertyReferenceExpression CreateDateTimeNow()
        {
            return new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(System.DateTime)), "Now");
        }

        public static CodePropertyReferenceExpression CreateDateTimeUtcNow()
        {
            return new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(System.DateTime)), "UtcNow");
        }

        public static CodeFieldReferenceExpression CreateStringEmpty()
        {
            return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(string)), "Empty");
        }

        #endregion

        #region CreateEnumFlagsTest, CreateVariableTest, CreateTest, CreateThrowIfNull, CreateThrow, CreateVariableIfNull, CreateIfNull, CreateIfNotNull

        public static CodeBinaryOperatorExpression CreateEnumFlagsTest(CodeExpression left, Type enumFlagsType, string enumFlagsValue, bool flagsSet)
        {
            if (enumFlagsType == null)
            {
                throw new ArgumentNullException("enumFlagsType");
            }
            // Converts the Type to a CodeTypeReference and defers to the overload below.
            return CreateEnumFlagsTest(left, new CodeTypeReference(enumFlagsType), enumFlagsValue, flagsSet);
        }

        /// <summary>
        /// Creates a flags test over an enumeration type named by reference.
        /// </summary>
        public static CodeBinaryOperatorExpression CreateEnumFlagsTest(CodeExpression left, CodeTypeReference enumFlagsType, string enumFlagsValue, bool flagsSet)
        {
            if (enumFlagsType == null)
            {
                throw new ArgumentNullException("enumFlagsType");
            }
            if (enumFlagsValue == null)
            {
                throw new ArgumentNullException("enumFlagsValue");
            }

            // With flagsSet true, the false form is wrapped as ((left & Flags) == 0) == false.
            // This is true when at least one named bit is set, not necessarily all of them.
            // Example: with A = 1, B = 2, value "A, B" and left = 2, 2 & 3 = 2, so the inner test
            // is false and the outer test is true.
            if (flagsSet)
            {
                return new CodeBinaryOperatorExpression(CreateEnumFlagsTest(left, enumFlagsType, enumFlagsValue, false), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false));
            }

            // With flagsSet false, the test is (left & Flags) == 0, which is true only when none
            // of the named bits is set. enumFlagsValue is parsed by GetEnumValueExpression, so
            // comma-separated names are accepted.
            return new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(left, CodeBinaryOperatorType.BitwiseAnd, GetEnumValueExpression(enumFlagsType, enumFlagsValue)), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(0));
        }

        /// <summary>
        /// Compares two variables with IdentityEquality, which generators render as a reference
        /// comparison: == in C# and Is in VB.
        /// </summary>
        public static CodeBinaryOperatorExpression CreateVariableTest(string left, string right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            return CreateTest(new CodeVariableReferenceExpression(left), new CodeVariableReferenceExpression(right));
        }

        public static CodeBinaryOperatorExpression CreateVariableTest(string left, CodeExpression right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            return CreateTest(new CodeVariableReferenceExpression(left), right);
        }

        public static CodeBinaryOperatorExpression CreateTest(CodeExpression left, CodeExpression right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            // IdentityEquality gives reference comparison in generated code, not a call to Equals.
            return new CodeBinaryOperatorExpression(left, CodeBinaryOperatorType.IdentityEquality, right);
        }

        public static CodeConditionStatement CreateVariableThrowIfNull(string left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            // The variable name also serves as the parameter name passed to the exception.
            return CreateVariableThrowIfNull(left, left);
        }

        public static CodeConditionStatement CreateParameterThrowIfNull(string left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            // An argument reference is used instead of a variable reference, so the test reads the
            // method parameter of that name.
            return CreateThrowIfNull(new CodeArgumentReferenceExpression(left), left);
        }

        public static CodeConditionStatement CreateVariableThrowIfNull(string left, string parameterName)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }
            // parameterName only becomes the string handed to the exception; it need not match
            // left.
            return CreateThrowIfNull(new CodeVariableReferenceExpression(left), parameterName);
        }

        public static CodeConditionStatement CreateVariableThrowIfNull(string left, string parameterName, Type exceptionType)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }
            if (exceptionType == null)
            {
                throw new ArgumentNullException("exceptionType");
            }
            return CreateThrowIfNull(new CodeVariableReferenceExpression(left), parameterName, exceptionType);
        }

        public static CodeConditionStatement CreateThrowIfNull(CodeExpression left, string parameterName)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }
            // The default exception is ArgumentNullException. Example: CreateThrowIfNull(x, "x")
            // emits if (x == null) throw new ArgumentNullException("x").
            return CreateThrowIfNull(left, parameterName, typeof(ArgumentNullException));
        }

        public static CodeConditionStatement CreateThrowIfNull(CodeExpression left, string parameterName, Type exceptionType)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }
            if (exceptionType == null)
            {
                throw new ArgumentNullException("exceptionType");
            }
            // The exception type is built with a single string argument, so it needs a constructor
            // taking one string or the generated code will not compile.
            return new CodeConditionStatement(CreateIfNull(left), CreateThrow(exceptionType, new CodePrimitiveExpression(parameterName)));
        }

        public static CodeThrowExceptionStatement CreateThrow(string typeName, params CodeExpression[] parameters)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
            // parameters become the constructor arguments; an empty list emits a parameterless
            // new.
            return new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeName, parameters));
        }

        public static CodeThrowExceptionStatement CreateThrow(CodeTypeReference type, params CodeExpression[] parameters)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return new CodeThrowExceptionStatement(new CodeObjectCreateExpression(type, parameters));
        }

        public static CodeThrowExceptionStatement CreateThrow(Type type, params CodeExpression[] parameters)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return new CodeThrowExceptionStatement(new CodeObjectCreateExpression(type, parameters));
        }

        public static CodeBinaryOperatorExpression CreateVariableIfNull(string left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            return CreateIfNull(new CodeVariableReferenceExpression(left));
        }

        /// <summary>
        /// Returns only the condition left != null; wrapping it in a statement is left to the
        /// caller.
        /// </summary>
        public static CodeBinaryOperatorExpression CreateIfNotNull(CodeExpression left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            return new CodeBinaryOperatorExpression(left, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
        }

        /// <summary>
        /// Identity comparison with the null literal; CreateThrowIfNull, CreateVariableIfNull and
        /// CreateIfNullParameter build on it.
        /// </summary>
        public static CodeBinaryOperatorExpression CreateIfNull(CodeExpression left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            return new CodeBinaryOperatorExpression(left, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
        }

        public static CodeBinaryOperatorExpression CreateIfNullParameter(string parameterName)
        {
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }
            return CreateIfNull(new CodeArgumentReferenceExpression(parameterName));
        }

        #endregion

        #region GetConstructor, GetTypeConstructor, HasOutOrRefParameter

        public static CodeConstructor GetConstructor(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Returns the first instance constructor in member order, or null if there is none.
            // Later overloads are not seen, and a static constructor never matches because
            // CodeTypeConstructor is not a CodeConstructor.
            foreach (CodeTypeMember member in type.Members)
            {
                CodeConstructor constructor = member as CodeConstructor;
                if (constructor != null)
                {
                    return constructor;
                }
            }

            return null;
        }

        public static CodeTypeConstructor GetTypeConstructor(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Returns the first static constructor found, or null.
            foreach (CodeTypeMember member in type.Members)
            {
                CodeTypeConstructor constructor = member as CodeTypeConstructor;
                if (constructor != null)
                {
                    return constructor;
                }
            }

            return null;
        }

        public static bool HasOutOrRefParameter(CodeMemberMethod method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            // Stops at the first out or ref parameter; a method with no parameters gives false.
            foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
            {
                if (parameter.Direction == FieldDirection.Out || parameter.Direction == FieldDirection.Ref)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
