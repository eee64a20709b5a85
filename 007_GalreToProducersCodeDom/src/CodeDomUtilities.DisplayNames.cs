/*
 * Turns CodeDom object graphs into readable text and copies parts of them. The Write overloads
 * print expressions and type references to an IndentedTextWriter in roughly C# or Visual Basic
 * form, and they call each other for every child node. The GetDisplayName overloads build short
 * labels for compile units, statements, type references, properties, fields, events and
 * MemberAttributes values. The modifier helpers read the access, vtable and scope bit groups of
 * MemberAttributes, and the Is* predicates test those same groups. The Clone and BuildType methods
 * make new CodeTypeReference, member, parameter and attribute-argument objects, with CodeCloneMode
 * choosing which parts are copied.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom {
    public sealed partial class CodeDomUtilities {
        /// <summary>
        /// Prints an expression as approximate source text. It tests the node against each
        /// supported CodeDom expression class in turn and writes the form of the first class that
        /// matches. Child nodes go back through this overload, the type-reference overload, and the
        /// overloads for operators and parameter collections. A null writer throws
        /// ArgumentNullException. A null expression writes the marker $null$ instead of failing,
        /// and a null child found during recursion does the same, so an incomplete tree still
        /// prints.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeExpression expr, LanguageCode language) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (expr == null) {
                writer.Write("$null$");
            }
            else {
                // nr counts the array initializers written so far, so a separator goes only
                // between items. For initializers a, b and c, the first item raises nr to 1 and
                // writes no comma, and each later item writes ", " first, giving {a, b, c}.
                int nr = 0;
                CodeArgumentReferenceExpression argumentReference = expr as CodeArgumentReferenceExpression;
                if (argumentReference != null) {
                    // An argument reference prints only the parameter name, with no target in
                    // front. CreateEscapedIdentifier escapes the name for the chosen language.
                    writer.Write(CreateEscapedIdentifier(language, argumentReference.ParameterName));
                }
                else {
                    CodeArrayCreateExpression arrayCreate = expr as CodeArrayCreateExpression;
                    if (arrayCreate != null) {
                        writer.Write("new ");
                        CodeDomUtilities.Write(writer, arrayCreate.CreateType, language);
                        if (arrayCreate.Initializers.Count > 0) {
                            for (int i = 0; i < arrayCreate.Size; i++) {
                                writer.Write('[');
                                if (i == 0) {
                                    CodeDomUtilities.Write(writer, arrayCreate.SizeExpression, language);
                                }
                                writer.Write(']');
                            }
                            writer.Write("{");
                            foreach (CodeExpression expression in arrayCreate.Initializers) {
                                if (nr > 0) {
                                    writer.Write(", ");
                                }
                                else {
                                    nr++;
                                }
                                CodeDomUtilities.Write(writer, expression, language);
                            }
                            writer.Write("}");
                        }
                    }
                    else {
                        CodeArrayIndexerExpression arrayIndexer = expr as CodeArrayIndexerExpression;
                        if (arrayIndexer != null) {
                            CodeDomUtilities.Write(writer, arrayIndexer.TargetObject, language);
                            writer.Write('.');
                            for (int i = 0; i < arrayIndexer.Indices.Count; i++) {
                                writer.Write('[');
                                CodeDomUtilities.Write(writer, arrayIndexer.Indices[i], language);
                                writer.Write(']');
                            }
                        }
                        else {
                            CodeBaseReferenceExpression baseReference = expr as CodeBaseReferenceExpression;
                            if (baseReference != null) {
                                writer.Write("base.");
                            }
                            else {
                                CodeBinaryOperatorExpression binaryOperator = expr as CodeBinaryOperatorExpression;
                                if (binaryOperator != null) {
                                    // Every binary operation is wrapped in its own parentheses, so
                                    // nested operations keep their grouping without any precedence
                                    // rules. An operation whose left operand is another operation
                                    // prints as ((a op b) op c).
                                    writer.Write('(');
                                    CodeDomUtilities.Write(writer, binaryOperator.Left, language);
                                    writer.Write(' ');
                                    CodeDomUtilities.Write(writer, binaryOperator.Operator, language);
                                    writer.Write(' ');
                                    CodeDomUtilities.Write(writer, binaryOperator.Right, language);
                                    writer.Write(')');
                                }
                                else {
                                    CodeCastExpression cast = expr as CodeCastExpression;
                                    if (cast != null) {
                                        // The cast always takes the C# form (Type)expr, whatever
                                        // the language. The language only changes how the type
                                        // name is spelled, through the type-reference overload.
                                        writer.Write('(');
                                        CodeDomUtilities.Write(writer, cast.TargetType, language);
                                        writer.Write(')');
                                        CodeDomUtilities.Write(writer, cast.Expression, language);
                                    }
                                    else {
                                        CodeDefaultValueExpression defaultValue = expr as CodeDefaultValueExpression;
                                        if (defaultValue != null) {
                                            // default(Type) uses the same fixed layout for every
                                            // language. Only the type name inside it depends on
                                            // the language.
                                            writer.Write("default(");
                                            CodeDomUtilities.Write(writer, defaultValue.Type, language);
                                            writer.Write(')');
                                        }
                                        else {
                                            CodeDelegateCreateExpression delegateCreate = expr as CodeDelegateCreateExpression;
                                            if (delegateCreate != null) {
                                                // A delegate creation prints as new
                                                // DelegateType(target.Method). The method name is
                                                // escaped, while the target is printed recursively
                                                // as an expression.
                                                writer.Write("new ");
                                                CodeDomUtilities.Write(writer, delegateCreate.DelegateType, language);
                                                writer.Write('(');
                                                CodeDomUtilities.Write(writer, delegateCreate.TargetObject, language);
                                                writer.Write('.');
                                                writer.Write(CreateEscapedIdentifier(language, delegateCreate.MethodName));
                                                writer.Write(')');
                                            }
                                            else {
                                                CodeDelegateInvokeExpression delegateInvoke = expr as CodeDelegateInvokeExpression;
                                                if (delegateInvoke != null) {
                                                    // A delegate invocation writes the target expression
                                                    // followed straight away by the argument list. No
                                                    // member name goes in between.
                                                    CodeDomUtilities.Write(writer, delegateInvoke.TargetObject, language);
                                                    writer.Write('(');
                                                    CodeDomUtilities.Write(writer, delegateInvoke.Parameters, language);
                                                    writer.Write(')');
                                                }
                                                else {
                                                    CodeDirectionExpression direction = expr as CodeDirectionExpression;
                                                    if (direction != null) {
                                                        writer.Write(direction.Direction.ToString());
                                                        CodeDomUtilities.Write(writer, direction.Expression, language);
                                                    }
                                                    else {
                                                        CodeEventReferenceExpression eventReference = expr as CodeEventReferenceExpression;
                                                        if (eventReference != null) {
                                                            // Events, fields and properties all print as
                                                            // target.Name, with the name escaped. With a
                                                            // this-reference target, for example, the result is
                                                            // this.Name.
                                                            CodeDomUtilities.Write(writer, eventReference.TargetObject, language);
                                                            writer.Write('.');
                                                            writer.Write(CreateEscapedIdentifier(language, eventReference.EventName));
                                                        }
                                                        else {
                                                            CodeFieldReferenceExpression fieldReference = expr as CodeFieldReferenceExpression;
                                                            if (fieldReference != null) {
                                                                CodeDomUtilities.Write(writer, fieldReference.TargetObject, language);
                                                                writer.Write('.');
                                                                writer.Write(CreateEscapedIdentifier(language, fieldReference.FieldName));
                                                            }
                                                            else {
                                                                CodeIndexerExpression indexer = expr as CodeIndexerExpression;
                                                                if (indexer != null) {
                                                                    CodeDomUtilities.Write(writer, indexer.TargetObject, language);
                                                                    writer.Write('.');
                                                                    for (int j = 0; j < indexer.Indices.Count; j++) {
                                                                        writer.Write('[');
                                                                        CodeDomUtilities.Write(writer, indexer.Indices[j], language);
                                                                        writer.Write(']');
                                                                    }
                                                                }
                                                                else {
                                                                    CodeMethodInvokeExpression methodInvoke = expr as CodeMethodInvokeExpression;
                                                                    if (methodInvoke != null) {
                                                                        // A method call uses the method-reference branch
                                                                        // below to print target.Name, with any type
                                                                        // arguments. The arguments then follow in
                                                                        // parentheses.
                                                                        CodeDomUtilities.Write(writer, methodInvoke.Method, language);
                                                                        writer.Write('(');
                                                                        CodeDomUtilities.Write(writer, methodInvoke.Parameters, language);
                                                                        writer.Write(')');
                                                                    }
                                                                    else {
                                                                        CodeMethodReferenceExpression methodReference = expr as CodeMethodReferenceExpression;
                                                                        if (methodReference != null) {
                                                                            CodeDomUtilities.Write(writer, methodReference.TargetObject, language);
                                                                            writer.Write('.');
                                                                            writer.Write(CodeDomUtilities.CreateEscapedIdentifier(language, methodReference.MethodName));
                                                                            // Generic method arguments are written only when
                                                                            // there are some, as <A, B> with a comma and a space
                                                                            // between them. Angle brackets are used here for
                                                                            // every language, while the type-reference overload
                                                                            // uses (Of ...) for Visual Basic.
                                                                            if (methodReference.TypeArguments.Count > 0) {
                                                                                writer.Write('<');
                                                                                for (int k = 0; k < methodReference.TypeArguments.Count; k++) {
                                                                                    if (k > 0) {
                                                                                        writer.Write(", ");
                                                                                    }
                                                                                    CodeDomUtilities.Write(writer, methodReference.TypeArguments[k], language);
                                                                                }
                                                                                writer.Write('>');
                                                                            }
                                                                        }
                                                                        else {
                                                                            CodeObjectCreateExpression objectCreate = expr as CodeObjectCreateExpression;
                                                                            if (objectCreate != null) {
                                                                                // An object creation prints as new Type(args). The
                                                                                // argument list comes from the overload for
                                                                                // parameter collections.
                                                                                writer.Write("new ");
                                                                                CodeDomUtilities.Write(writer, objectCreate.CreateType, language);
                                                                                writer.Write('(');
                                                                                CodeDomUtilities.Write(writer, objectCreate.Parameters, language);
                                                                                writer.Write(')');
                                                                            }
                                                                            else {
                                                                                CodeParameterDeclarationExpression parameterDeclaration = expr as CodeParameterDeclarationExpression;
                                                                                if (parameterDeclaration != null) {
                                                                                    // Only a direction other than the default In is
                                                                                    // written. A plain parameter therefore prints as
                                                                                    // just Type name.
                                                                                    if (parameterDeclaration.Direction != FieldDirection.In) {
                                                                                        writer.Write(parameterDeclaration.Direction.ToString());
                                                                                    }
                                                                                    CodeDomUtilities.Write(writer, parameterDeclaration.Type, language);
                                                                                    writer.Write(' ');
                                                                                    writer.Write(CreateEscapedIdentifier(language, parameterDeclaration.Name));
                                                                                }
                                                                                else {
                                                                                    CodePrimitiveExpression primitive = expr as CodePrimitiveExpression;
                                                                                    if (primitive != null) {
                                                                                        // A null primitive value prints the keyword null. A
                                                                                        // string value is placed between double quotes
                                                                                        // exactly as stored. Any other value goes to
                                                                                        // TextWriter.Write(object), which formats it through
                                                                                        // the writer.
                                                                                        if (primitive.Value == null) {
                                                                                            writer.Write("null");
                                                                                        }
                                                                                        else {
                                                                                            string text = primitive.Value as string;
                                                                                            if (text != null) {
                                                                                                writer.Write('"');
                                                                                                writer.Write(primitive.Value);
                                                                                                writer.Write('"');
                                                                                            }
                                                                                            else {
                                                                                                writer.Write(primitive.Value);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    else {
                                                                                        CodePropertyReferenceExpression propertyReference = expr as CodePropertyReferenceExpression;
                                                                                        if (propertyReference != null) {
                                                                                            CodeDomUtilities.Write(writer, propertyReference.TargetObject, language);
                                                                                            writer.Write('.');
                                                                                            writer.Write(CreateEscapedIdentifier(language, propertyReference.PropertyName));
                                                                                        }
                                                                                        else {
                                                                                            CodePropertySetValueReferenceExpression propertySetValue = expr as CodePropertySetValueReferenceExpression;
                                                                                            if (propertySetValue != null) {
                                                                                                // A reference to the value of a property setter
                                                                                                // always prints the word value, the implicit
                                                                                                // parameter of the setter.
                                                                                                writer.Write("value");
                                                                                            }
                                                                                            else {
                                                                                                CodeSnippetExpression snippet = expr as CodeSnippetExpression;
                                                                                                if (snippet != null) {
                                                                                                    // A snippet is written exactly as stored, with no
                                                                                                    // escaping and no recursion.
                                                                                                    writer.Write(snippet.Value);
                                                                                                }
                                                                                                else {
                                                                                                    CodeThisReferenceExpression thisReference = expr as CodeThisReferenceExpression;
                                                                                                    if (thisReference != null) {
                                                                                                        writer.Write("this");
                                                                                                    }
                                                                                                    else {
                                                                                                        CodeTypeOfExpression typeOf = expr as CodeTypeOfExpression;
                                                                                                        if (typeOf != null) {
                                                                                                            writer.Write("typeof(");
                                                                                                            CodeDomUtilities.Write(writer, typeOf.Type, language);
                                                                                                            writer.Write(')');
                                                                                                        }
                                                                                                        else {
                                                                                                            CodeTypeReferenceExpression typeReference = expr as CodeTypeReferenceExpression;
                                                                                                            if (typeReference != null) {
                                                                                                                // A type-reference expression prints only the type
                                                                                                                // name, which the type-reference overload spells for
                                                                                                                // the language.
                                                                                                                CodeDomUtilities.Write(writer, typeReference.Type, language);
                                                                                                            }
                                                                                                            else {
                                                                                                                CodeVariableReferenceExpression variableReference = expr as CodeVariableReferenceExpression;
                                                                                                                if (variableReference != null) {
                                                                                                                    writer.Write(CreateEscapedIdentifier(language, variableReference.VariableName));
                                                                                                                }
                                                                                                                else {
                                                                                                                    // Any other expression class is passed to
                                                                                                                    // TextWriter.Write(object), which writes the node's
                                                                                                                    // ToString result. An unsupported node therefore
                                                                                                                    // still gives some text instead of throwing.
                                                                                                                    writer.Write(expr);
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a type reference in the spelling of the target language. A null writer throws
        /// ArgumentNullException. A null type writes nothing at all, unlike the $null$ marker of
        /// the expression overload. When AssemblyUtilities.IsVoidType accepts the base type, the
        /// keyword void is written in lowercase for every language. Any other non-array type is
        /// parsed into an AssemblyUtilities.ParsedType and printed with output options chosen by
        /// language.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeTypeReference type, LanguageCode language) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (type != null) {
                if (type.ArrayRank == 0) {
                    if (AssemblyUtilities.IsVoidType(type.BaseType)) {
                        writer.Write("void");
                    }
                    else {
                        AssemblyUtilities.ParsedType parsedType = AssemblyUtilities.ParsedType.Parse(type.BaseType);
                        AssemblyUtilities.ParsedType.OutputOptions outputOptions = AssemblyUtilities.ParsedType.OutputOptions.Default;
                        // The Default option is always set. The CSharp or VbNet flag is OR'd onto
                        // it for those two languages, and any other LanguageCode keeps Default
                        // alone.
                        switch (language) {
                            case LanguageCode.CSharp:
                                outputOptions |= AssemblyUtilities.ParsedType.OutputOptions.CSharp;
                                break;
                            case LanguageCode.VisualBasic:
                                outputOptions |= AssemblyUtilities.ParsedType.OutputOptions.VbNet;
                                break;
                        }
                        writer.Write(parsedType.ToString(outputOptions));
                    }
                }
                else {
                    for (int i = 0; i < type.ArrayRank; i++) {
                        writer.Write("[]");
                    }
                }
                // Type arguments come after the base name: <A, B> for C# and (Of A, B) for Visual
                // Basic. Neither switch has a case for any other language, so the arguments are
                // then written comma-separated with no brackets. Each argument goes back through
                // this overload, so nested generic arguments are printed the same way.
                if (type.TypeArguments.Count > 0) {
                    switch (language) {
                        case LanguageCode.CSharp:
                            writer.Write('<');
                            break;
                        case LanguageCode.VisualBasic:
                            writer.Write("(Of ");
                            break;
                    }
                    for (int i = 0; i < type.TypeArguments.Count; i++) {
                        if (i > 0) {
                            writer.Write(", ");
                        }
                        CodeDomUtilities.Write(writer, type.TypeArguments[i], language);
                    }
                    switch (language) {
                        case LanguageCode.CSharp:
                            writer.Write('>');
                            break;
                        case LanguageCode.VisualBasic:
                            writer.Write(')');
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists every type in every namespace as Namespace.Type, joined by ", ". For example,
        /// namespace N holding A and B, followed by namespace M holding C, gives "N.A, N.B, M.C". A
        /// null unit returns null. A unit with no types returns an empty string, not null.
        /// </summary>
        public static string GetDisplayName(CodeCompileUnit unit) {
            if (unit == null) {
                return null;
            }

            StringBuilder displayName = new StringBuilder();

            foreach (CodeNamespace ns in unit.Namespaces) {
                foreach (CodeTypeDeclaration type in ns.Types) {
                    // The separator is added only once something is already in the builder, so the
                    // text never starts with a comma. Namespaces that hold no types add nothing.
                    if (displayName.Length > 0) {
                        displayName.Append(", ");
                    }
                    displayName.Append(ns.Name);
                    displayName.Append('.');
                    displayName.Append(type.Name);
                }
            }

            return displayName.ToString();
        }

        /// <summary>
        /// A null statement returns null. Any other statement is labelled by whatever its ToString
        /// returns.
        /// </summary>
        public static string GetDisplayName(CodeStatement statement) {
            if (statement == null) {
                return null;
            }
            return statement.ToString();
        }

        /// <summary>
        /// Builds a reflection-style name rather than language syntax, by recursion. It uses the
        /// base type name as stored, then array brackets, then each type argument in its own square
        /// brackets. For example, System.Collections.Generic.Dictionary`2 with the arguments
        /// System.String and System.Int32 gives
        /// System.Collections.Generic.Dictionary`2[[System.String],[System.Int32]]. A null
        /// reference returns null.
        /// </summary>
        public static string GetDisplayName(CodeTypeReference type) {
            if (type == null) {
                return null;
            }
            string name;
            if (type.ArrayRank == 0) {
                if (AssemblyUtilities.IsVoidType(type.BaseType)) {
                    // A void type always displays as System.Void, however its BaseType is spelled.
                    name = "System.Void";
                }
                else {
                    name = type.BaseType;
                }
            }
            else {
                // An array takes the display name of its element type, and one [] is appended for
                // each unit of ArrayRank.
                name = GetDisplayName(type.ArrayElementType);
                for (int i = 0; i < type.ArrayRank; i++) {
                    name += "[]";
                }
            }
            if (type.TypeArguments.Count > 0) {
                // The arguments are separated by a bare comma with no space, and the whole list is
                // wrapped in one outer pair of square brackets.
                name += "[";
                for (int i = 0; i < type.TypeArguments.Count; i++) {
                    if (i > 0) {
                        name += ",";
                    }
                    name += "[" + GetDisplayName(type.TypeArguments[i]) + "]";
                }
                name += "]";
            }
            return name;
        }

        /// <summary>
        /// Builds a C#-like signature for a property. It joins the modifiers, the display name of
        /// the type, an optional explicit-interface prefix, the name, any indexer parameters in
        /// square brackets, and finally an Implements clause. A null property returns null.
        /// </summary>
        public static string GetDisplayName(CodeMemberProperty property) {
            if (property == null) {
                return null;
            }

            StringBuilder name = new StringBuilder();
            // Modifiers are written only when there is no explicit interface implementation. Their
            // order is access, then new, then scope or virtual. A Public property with no scope
            // bits gives "public " + "" + "virtual ", for example "public virtual System.String
            // Name".
            if (property.PrivateImplementationType == null) {
                name.Append(OutputMemberAccessModifier(property.Attributes));
                name.Append(OutputVTableModifier(property.Attributes));
                name.Append(OutputMemberScopeModifier(property.Attributes));
            }
            name.Append(GetDisplayName(property.Type));
            name.Append(" ");
            // For an explicit implementation, the interface's display name and a dot come before
            // the name. For example, the interface System.Collections.IList and the name Item give
            // "System.Object System.Collections.IList.Item" when the type is System.Object.
            if (property.PrivateImplementationType != null) {
                name.Append(GetDisplayName(property.PrivateImplementationType));
                name.Append(".");
            }
            name.Append(property.Name);
            // rank counts the indexer parameters. The first one opens "[" and each later one is
            // preceded by ", ". The closing bracket is added only when there was at least one
            // parameter, so one int parameter named index gives Item[System.Int32 index].
            int rank = 0;
            foreach (CodeParameterDeclarationExpression p in property.Parameters) {
                if (rank > 0) {
                    name.Append(", ");
                }
                else {
                    name.Append("[");
                }
                rank++;
                name.Append(GetDisplayName(p.Type));
                name.Append(" ");
                name.Append(p.Name);
            }
            if (rank > 0) {
                name.Append("]");
            }
            // The list of implemented interfaces is appended last, after the name and any
            // parameters.
            AddImplementationTypes(name, property.ImplementationTypes);
            return name.ToString();
        }
        /// <summary>
        /// Appends " Implements " before the first implemented type and ", " before each later one,
        /// using the reflection-style display names. For example, IA and IB give " Implements IA,
        /// IB". An empty collection appends nothing.
        /// </summary>
        private static void AddImplementationTypes(StringBuilder sb, CodeTypeReferenceCollection types) {
            int count = 0;
            foreach (CodeTypeReference imptype in types) {
                if (count == 0) {
                    sb.Append(" Implements ");
                }
                else {
                    sb.Append(", ");
                }
                count++;
                sb.Append(GetDisplayName(imptype));
            }
        }

        /// <summary>
        /// Lists, in a fixed order, the name of each MemberAttributes member whose bits are all
        /// set, each followed by a space, and then adds the raw value in hex. Several of these
        /// members share bits, so one value can produce several names. Static is 3, so it also
        /// passes the Abstract (1) and Final (2) tests and gives "Abstract Final Static
        /// 0x00000003". The hex suffix shows the exact value.
        /// </summary>
        public static string GetDisplayName(MemberAttributes attributes) {
            StringBuilder name = new StringBuilder();

            if ((attributes & MemberAttributes.Abstract) == MemberAttributes.Abstract) {
                name.Append("Abstract ");
            }

            if ((attributes & MemberAttributes.Assembly) == MemberAttributes.Assembly) {
                name.Append("Assembly ");
            }

            if ((attributes & MemberAttributes.Const) == MemberAttributes.Const) {
                name.Append("Const ");
            }

            if ((attributes & MemberAttributes.Family) == MemberAttributes.Family) {
                name.Append("Family ");
            }

            if ((attributes & MemberAttributes.FamilyAndAssembly) == MemberAttributes.FamilyAndAssembly) {
                name.Append("FamilyAndAssembly ");
            }

            if ((attributes & MemberAttributes.FamilyOrAssembly) == MemberAttributes.FamilyOrAssembly) {
                name.Append("FamilyOrAssembly ");
            }

            if ((attributes & MemberAttributes.Final) == MemberAttributes.Final) {
                name.Append("Final ");
            }

            if ((attributes & MemberAttributes.New) == MemberAttributes.New) {
                name.Append("New ");
            }
            if ((attributes & MemberAttributes.Overloaded) == MemberAttributes.Overloaded) {
                name.Append("Overloaded ");
            }

            if ((attributes & MemberAttributes.Override) == MemberAttributes.Override) {
                name.Append("Override ");
            }

            if ((attributes & MemberAttributes.Private) == MemberAttributes.Private) {
                name.Append("Private ");
            }

            if ((attributes & MemberAttributes.Public) == MemberAttributes.Public) {
                name.Append("Public ");
            }

            if ((attributes & MemberAttributes.Static) == MemberAttributes.Static) {
                name.Append("Static ");
            }

            // X8 pads the value to eight uppercase hex digits. For example, Public | Final, which
            // is 0x6002, is written as 0x00006002.
            name.Append("0x" + ((int)attributes).ToString("X8"));
            return name.ToString();
        }

        /// <summary>
        /// Labels a field with the same modifier helpers used for properties. There is no
        /// explicit-interface prefix and no Implements clause. Private | Final gives "private " +
        /// "" + "" + type + name, for example "private System.Int32 count".
        /// </summary>
        public static string GetDisplayName(CodeMemberField field) {
            if (field == null) {
                return null;
            }
            StringBuilder name = new StringBuilder();
            name.Append(OutputMemberAccessModifier(field.Attributes));
            name.Append(OutputVTableModifier(field.Attributes));
            name.Append(OutputMemberScopeModifier(field.Attributes));
            name.Append(GetDisplayName(field.Type));
            name.Append(" ");
            name.Append(field.Name);
            return name.ToString();
        }

        /// <summary>
        /// Labels an event in the same way as a property, without indexer parameters. Modifiers are
        /// left out for an explicit interface implementation, which is shown by the prefix
        /// Interface.Name instead. A null event returns null.
        /// </summary>
        public static string GetDisplayName(CodeMemberEvent evt) {
            if (evt == null) {
                return null;
            }

            StringBuilder name = new StringBuilder();
            if (evt.PrivateImplementationType == null) {
                name.Append(OutputMemberAccessModifier(evt.Attributes));
                name.Append(OutputVTableModifier(evt.Attributes));
                name.Append(OutputMemberScopeModifier(evt.Attributes));
            }
            name.Append(GetDisplayName(evt.Type));
            name.Append(" ");
            if (evt.PrivateImplementationType != null) {
                name.Append(GetDisplayName(evt.PrivateImplementationType));
                name.Append(".");
            }
            name.Append(evt.Name);
            AddImplementationTypes(name, evt.ImplementationTypes);
            return name.ToString();
        }

        /// <summary>
        /// New lives in the vtable bit group, separate from the scope and access bits. Public | New
        /// | Final therefore masks to 0x10 here and reports true.
        /// </summary>
        public static bool IsNew(MemberAttributes attributes) {
            return (attributes & MemberAttributes.VTableMask) == MemberAttributes.New;
        }

        /// <summary>
        /// Returns "new " only when the vtable bits are exactly New, and an empty string otherwise.
        /// Callers can concatenate the result without checking it.
        /// </summary>
        private static string OutputVTableModifier(MemberAttributes attributes) {
            MemberAttributes modifiers = attributes & MemberAttributes.VTableMask;

            if (modifiers == MemberAttributes.New) {
                return "new ";
            }

            return string.Empty;
        }

        /// <summary>
        /// These predicates compare the whole scope group, the low four bits, against one value, so
        /// only one of them can be true at a time. Static (3) is not reported as Abstract (1) here,
        /// unlike the bit-by-bit listing in GetDisplayName.
        /// </summary>
        public static bool IsAbstract(MemberAttributes attributes) {
            return (attributes & MemberAttributes.ScopeMask) == MemberAttributes.Abstract;
        }

        public static bool IsFinal(MemberAttributes attributes) {
            return (attributes & MemberAttributes.ScopeMask) == MemberAttributes.Final;
        }

        public static bool IsStatic(MemberAttributes attributes) {
            return (attributes & MemberAttributes.ScopeMask) == MemberAttributes.Static;
        }

        public static bool IsOverride(MemberAttributes attributes) {
            return (attributes & MemberAttributes.ScopeMask) == MemberAttributes.Override;
        }

        public static bool IsOverloaded(MemberAttributes attributes) {
            return (attributes & MemberAttributes.ScopeMask) == MemberAttributes.Overloaded;
        }

        /// <summary>
        /// Returns true for the access values Family, Assembly and Public, and ignores the scope
        /// bits. Private, FamilyAndAssembly, FamilyOrAssembly and a value with no access bits
        /// return false.
        /// </summary>
        public static bool IsVirtual(MemberAttributes attributes) {
            MemberAttributes modifiers = (attributes & MemberAttributes.AccessMask);
            switch (modifiers) {
                case MemberAttributes.Family:
                    return true;
                case MemberAttributes.Assembly:
                    return true;
                case MemberAttributes.Public:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The scope bits are checked first. Abstract, Static and Override map to their keywords,
        /// and Final maps to an empty string, which ends the check. Only when the scope bits are
        /// none of these, for example zero, does access decide: Family, Assembly or Public gives
        /// "virtual ", and anything else gives an empty string.
        /// </summary>
        private static string OutputMemberScopeModifier(MemberAttributes attributes) {
            MemberAttributes modifiers = (attributes & MemberAttributes.ScopeMask);
            switch (modifiers) {
                case MemberAttributes.Abstract:
                    return "abstract ";
                case MemberAttributes.Final:
                    return string.Empty;
                case MemberAttributes.Static:
                    return "static ";
                case MemberAttributes.Override:
                    return "override ";
            }

            modifiers = (attributes & MemberAttributes.AccessMask);
            switch (modifiers) {
                case MemberAttributes.Family:
                case MemberAttributes.Assembly:
                case MemberAttributes.Public:
                    return "virtual ";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true for Family (protected) and FamilyOrAssembly (protected internal).
        /// FamilyAndAssembly and Assembly return false.
        /// </summary>
        public static bool IsProtected(MemberAttributes attributes) {
            MemberAttributes modifiers = (attributes & MemberAttributes.AccessMask);
            switch (modifiers) {
                case MemberAttributes.Assembly:
                    return false;
                case MemberAttributes.FamilyAndAssembly:
                    return false;
                case MemberAttributes.Family:
                    return true;
                case MemberAttributes.FamilyOrAssembly:
                    return true;
            }
            return false;
        }

        public static bool IsPrivate(MemberAttributes attributes) {
            return (attributes & MemberAttributes.AccessMask) == MemberAttributes.Private;
        }

        public static bool IsPublic(MemberAttributes attributes) {
            return (attributes & MemberAttributes.AccessMask) == MemberAttributes.Public;
        }

        /// <summary>
        /// Returns true for Assembly, FamilyAndAssembly and FamilyOrAssembly. A protected internal
        /// member therefore counts as both internal and, through IsProtected, protected.
        /// </summary>
        public static bool IsInternal(MemberAttributes attributes) {
            MemberAttributes modifiers = (attributes & MemberAttributes.AccessMask);
            switch (modifiers) {
                case MemberAttributes.Assembly:
                    return true;
                case MemberAttributes.FamilyAndAssembly:
                    return true;
                case MemberAttributes.FamilyOrAssembly:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the access bits to a C# keyword that ends with a space. FamilyAndAssembly is
        /// written as "internal ", the same as Assembly, and FamilyOrAssembly as "protected
        /// internal ". A value with no access bits gives an empty string.
        /// </summary>
        private static string OutputMemberAccessModifier(MemberAttributes attributes) {
            MemberAttributes modifiers = (attributes & MemberAttributes.AccessMask);
            switch (modifiers) {
                case MemberAttributes.Assembly:
                    return "internal ";
                case MemberAttributes.FamilyAndAssembly:
                    return "internal ";
                case MemberAttributes.Family:
                    return "protected ";
                case MemberAttributes.FamilyOrAssembly:
                    return "protected internal ";
                case MemberAttributes.Private:
                    return "private ";
                case MemberAttributes.Public:
                    return "public ";
                default:
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// Builds a new parameter declaration from the source's Type, Name and Direction only.
        /// Custom attributes and any other settings of the source are not carried over. A null
        /// parameter throws ArgumentNullException.
        /// </summary>
        public static CodeParameterDeclarationExpression Clone(LanguageCode language, CodeParameterDeclarationExpression parameter) {
            if (parameter == null) {
                throw new ArgumentNullException("parameter");
            }

            return new CodeParameterDeclarationExpression(parameter.Type, parameter.Name) { Direction = parameter.Direction };
        }

        /// <summary>
        /// Passes a null newBaseType, so the clone keeps the source's base type.
        /// </summary>
        public static CodeTypeReference Clone(LanguageCode language, CodeTypeReference type, CodeCloneMode cloneMode) {
            return Clone(language, type, cloneMode, null);
        }

        /// <summary>
        /// A null name returns null. Any other name is parsed by ParsedType and then converted by
        /// the ParsedType overload.
        /// </summary>
        public static CodeTypeReference BuildType(string typeName) {
            if (typeName == null)
                return null;

            return CodeDomUtilities.BuildType(AssemblyUtilities.ParsedType.Parse(typeName));
        }

        /// <summary>
        /// Converts a parsed type recursively. TypeName becomes BaseType, and each parsed argument
        /// becomes a TypeArguments entry built the same way, so nested generic arguments become
        /// nested references. No array rank or options are set here. A null parsed type returns
        /// null.
        /// </summary>
        public static CodeTypeReference BuildType(AssemblyUtilities.ParsedType parsedType) {
            if (parsedType == null)
                return null;

            CodeTypeReference ctr = new CodeTypeReference();
            ctr.BaseType = parsedType.TypeName;

            foreach (AssemblyUtilities.ParsedType pt in parsedType.Arguments)
                ctr.TypeArguments.Add(BuildType(pt));

            return ctr;
        }

        /// <summary>
        /// Copies a type reference into a new CodeTypeReference and can replace its base type. A
        /// null source returns null. A null or empty newBaseType keeps the source's base type.
        /// CodeCloneMode is passed to every recursive clone of element and argument types.
        /// </summary>
        public static CodeTypeReference Clone(LanguageCode language, CodeTypeReference type, CodeCloneMode cloneMode, string newBaseType) {
            if (type == null) {
                return null;
            }

            CodeTypeReference clone = new CodeTypeReference();

            if (!string.IsNullOrEmpty(newBaseType)) {
                clone.BaseType = newBaseType;
            }
            else {
                clone.BaseType = type.BaseType;
            }

            // if type argument count = 0, but we have arguments as part of the basetype...
            if (type.TypeArguments.Count == 0) {
                // The name is parsed only when the source has no TypeArguments. If the parsed name
                // has generic arguments, the clone is replaced by BuildType's reference, which
                // holds them as TypeArguments entries. This runs before the element type, rank and
                // options are set, so those are applied to the replacement and not lost.
                AssemblyUtilities.ParsedType pType = AssemblyUtilities.ParsedType.Parse(clone.BaseType);
                if (pType.Arguments.Length > 0)
                    clone = BuildType(pType);
            }

            // When a new base type is given, the element type becomes a cloned reference of that
            // new name. Otherwise the source's element type is cloned recursively.
            if (type.ArrayElementType != null) {
                if (!string.IsNullOrEmpty(newBaseType)) {
                    clone.ArrayElementType = CodeDomUtilities.Clone(language, new CodeTypeReference(newBaseType), cloneMode);
                }
                else {
                    clone.ArrayElementType = CodeDomUtilities.Clone(language, type.ArrayElementType, cloneMode);
                }
            }
            // ArrayRank and Options are copied as they are, after any replacement above.
            clone.ArrayRank = type.ArrayRank;
            clone.Options = type.Options;
            // The source's type arguments are copied only when cloneMode has the TypeArguments
            // bit, and each one is cloned with the same mode. Without that bit, a source that has
            // type arguments gives a clone with none, because the reparsing step above runs only
            // for sources with no arguments.
            if (type.TypeArguments.Count > 0 && (cloneMode & CodeCloneMode.TypeArguments) == CodeCloneMode.TypeArguments) {
                foreach (CodeTypeReference ta in type.TypeArguments) {
                    clone.TypeArguments.Add(CodeDomUtilities.Clone(language, ta, cloneMode));
                }
            }

            return clone;
        }

        /// <summary>
        /// CloneMember builds the copy for the specific kind of member. This method then sets
        /// attributes and the name, copies comments when asked, and copies custom attributes. A
        /// null member throws ArgumentNullException.
        /// </summary>
        public static CodeTypeMember Clone(LanguageCode language, CodeTypeMember member, CodeCloneMode cloneMode) {
            if (member == null) {
                throw new ArgumentNullException("member");
            }

            CodeTypeMember clone = CloneMember(language, member, cloneMode);

            // A constructor keeps only its access bits, so its scope and vtable bits are dropped,
            // and its Name is not copied. Every other member keeps all its attributes and its
            // name.
            if (clone is CodeConstructor) {
                clone.Attributes = member.Attributes & MemberAttributes.AccessMask;
            }
            else {
                clone.Attributes = member.Attributes;
                clone.Name = member.Name;
            }

            // Comments are copied only when cloneMode has the Comments bit. Each copy is a new
            // CodeCommentStatement with the same text and the same doc-comment flag.
            if ((cloneMode & CodeCloneMode.Comments) == CodeCloneMode.Comments) {
                foreach (CodeCommentStatement comment in member.Comments) {
                    clone.Comments.Add(new CodeCommentStatement(comment.Comment.Text, comment.Comment.DocComment));
                }
            }

            // Custom attributes are always passed to Copy with the same cloneMode, whatever its
            // flags.
            Copy(language, member.CustomAttributes, clone.CustomAttributes, cloneMode);

            return clone;
        }

        /// <summary>
        /// Keeps the argument name and clones the value through the expression Clone overload with
        /// the same mode. A null argument throws ArgumentNullException.
        /// </summary>
        public static CodeAttributeArgument Clone(LanguageCode language, CodeAttributeArgument arg, CodeCloneMode cloneMode) {
            if (arg == null) {
                throw new ArgumentNullException("arg");
            }

            return new CodeAttributeArgument(arg.Name, Clone(language, arg.Value, cloneMode));
        }

        /// <summary>
        /// Returns true as soon as IsSame matches the attribute type to DataObjectAttribute,
        /// DataObjectFieldAttribute or DataObjectMethodAttribute from System.ComponentModel,
        /// checked in that order. If none match it returns false. A null attribute throws
        /// ArgumentNullException.
        /// </summary>
        public static bool IsDataObjectAttribute(CodeAttributeDeclaration attribute) {
            if (attribute == null) {
                throw new ArgumentNullException("attribute");
            }
            if (IsSame(typeof(DataObjectAttribute), attribute.AttributeType)) {
                return true;
            }
            else if (IsSame(typeof(DataObjectFieldAttribute), attribute.AttributeType)) {
                return true;
            }
            else if (IsSame(typeof(DataObjectMethodAttribute), attribute.AttributeType)) {
                return true;
            }
            return false;
        }
    }
}
