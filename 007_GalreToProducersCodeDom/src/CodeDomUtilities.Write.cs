/*
 * Turns CodeDOM object graphs into text in two ways. GetDisplayName overloads build short,
 * readable strings for expressions, attributes and members. Write overloads render compile units,
 * type members and statements as C#-style source through an IndentedTextWriter. Both families
 * recurse: a compile unit is written namespace by namespace, each type member by member, and each
 * body statement by statement. Nested blocks are wrapped in braces, with the writer's Indent
 * raised before their contents and lowered before the closing brace. The path-based and
 * string-returning Write methods only set up the output target and delegate to the writer-based
 * overload.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using GalreTo.Model.Code;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomUtilities
    {
        /// <summary>
        /// Joins the display names of the expressions with ", ", so three variable references a, b
        /// and c give "a, b, c". Returns null both for a null collection and for an empty one,
        /// because code starts as null and the loop never runs. Callers that concatenate the result
        /// treat that null as empty text.
        /// </summary>
        public static string GetDisplayName(CodeExpressionCollection expressions)
        {
            if (expressions == null)
            {
                return null;
            }
            string code = null;
            for (int i = 0; i < expressions.Count; i++)
            {
                if(i > 0)
                {
                    code += ", ";
                }
                // An element whose display name is null appends nothing, but the separator before
                // it is still added.
                code += GetDisplayName(expressions[i]);
            }
            return code;
        }

        /// <summary>
        /// A positional argument renders as its value alone. A named one renders as Name=value with
        /// no spaces, so a named argument Message holding a variable reference msg gives
        /// "Message=msg".
        /// </summary>
        public static string GetDisplayName(CodeAttributeArgument arg)
        {
            if (arg == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(arg.Name))
            {
                return GetDisplayName(arg.Value);
            }

            return arg.Name + "=" + GetDisplayName(arg.Value);
        }

        /// <summary>
        /// Puts the attribute type's display name and the arguments inside square brackets, with ",
        /// " before every argument after the first. A null declaration returns null.
        /// </summary>
        public static string GetDisplayName(CodeAttributeDeclaration att)
        {
            if (att == null)
            {
                return null;
            }

            string arguments = GetDisplayName(att.AttributeType);
            for (int i = 0; i < att.Arguments.Count; i++)
            {
                if (i > 0)
                {
                    arguments += ", ";
                }

                arguments += GetDisplayName(att.Arguments[i]);
            }
            
            return "[" + arguments + "]";
        }

        /// <summary>
        /// Dispatches on the runtime type of the expression with a chain of as-casts and returns at
        /// the first match. Sub-expressions are rendered by recursive calls, so a nested tree
        /// flattens into one string. A null expression, or a type with no branch, fails every test
        /// and ends in null.
        /// </summary>
        public static string GetDisplayName(CodeExpression expression)
        {
            CodeArgumentReferenceExpression argumentReference = expression as CodeArgumentReferenceExpression;
            if (argumentReference != null)
            {
                return argumentReference.ParameterName;
            }
            CodeArrayCreateExpression arrayCreate = expression as CodeArrayCreateExpression;
            if (arrayCreate != null)
            {
                string sizeString = null;
                // The loop runs Size times: the first pass uses SizeExpression when one is set,
                // and every other pass appends "[]". With Size 2 and a SizeExpression n it builds
                // "[n][]". With Size 0, sizeString stays null and no brackets appear even if
                // SizeExpression is set.
                for (int i = 0; i < arrayCreate.Size; i++)
                {
                    if (i == 0 && arrayCreate.SizeExpression != null)
                    {
                        sizeString = "[" + GetDisplayName(arrayCreate.SizeExpression) + "]";
                    }
                    else
                    {
                        sizeString += "[]";
                    }
                }
                // Initializers go through the collection overload, which returns null when there
                // are none, so an array without initializers ends in "()".
                return "new " + GetDisplayName(arrayCreate.CreateType) + sizeString + "(" + GetDisplayName(arrayCreate.Initializers) + ")";
            }
            CodeArrayIndexerExpression arrayIndexer = expression as CodeArrayIndexerExpression;
            if (arrayIndexer != null)
            {
                return GetDisplayName(arrayIndexer.TargetObject) + "[" + GetDisplayName(arrayIndexer.Indices) + "]";
            }
            CodeBaseReferenceExpression baseReference = expression as CodeBaseReferenceExpression;
            if (baseReference != null)
            {
                return "base.";
            }
            CodeBinaryOperatorExpression binaryOperator = expression as CodeBinaryOperatorExpression;
            if (binaryOperator != null)
            {
                // Binary expressions are parenthesized, and the operator is concatenated as its
                // enum member name. A sum of a and b therefore reads "(a Add b)", not the symbol
                // that the private operator writer at the end of the class emits.
                return "(" + GetDisplayName(binaryOperator.Left) + " " + binaryOperator.Operator + " " + GetDisplayName(binaryOperator.Right) + ")";
            }
            CodeCastExpression cast = expression as CodeCastExpression;
            if (cast != null)
            {
                return "(" + GetDisplayName(cast.TargetType) + ")" + GetDisplayName(cast.Expression);
            }
            CodeDefaultValueExpression defaultValue = expression as CodeDefaultValueExpression;
            if (defaultValue != null)
            {
                return "default(" + GetDisplayName(defaultValue.Type) + ")";
            }
            CodeDelegateCreateExpression delegateCreate = expression as CodeDelegateCreateExpression;
            if (delegateCreate != null)
            {
                return "new " + GetDisplayName(delegateCreate.DelegateType) + "(" + GetDisplayName(delegateCreate.TargetObject) + "." + delegateCreate.MethodName + ")";
            }
            CodeDelegateInvokeExpression delegateInvoke = expression as CodeDelegateInvokeExpression;
            if (delegateInvoke != null)
            {
                return GetDisplayName(delegateInvoke.TargetObject) + "(" + GetDisplayName(delegateInvoke.Parameters) + ")";
            }
            CodeDirectionExpression direction = expression as CodeDirectionExpression;
            if (direction != null)
            {
                return direction.Direction + GetDisplayName(direction.Expression);
            }
            CodeEventReferenceExpression eventReference = expression as CodeEventReferenceExpression;
            if (eventReference != null)
            {
                return GetDisplayName(eventReference.TargetObject) + "." + eventReference.EventName;
            }
            CodeFieldReferenceExpression fieldReference = expression as CodeFieldReferenceExpression;
            if (fieldReference != null)
            {
                return GetDisplayName(fieldReference.TargetObject) + "." + fieldReference.FieldName;
            }
            CodeIndexerExpression indexer = expression as CodeIndexerExpression;
            if (indexer != null)
            {
                return GetDisplayName(indexer.TargetObject) + "[" + GetDisplayName(indexer.Indices) + "]";
            }
            CodeMethodInvokeExpression methodInvoke = expression as CodeMethodInvokeExpression;
            if (methodInvoke != null)
            {
                return GetDisplayName(methodInvoke.Method) + "(" + GetDisplayName(methodInvoke.Parameters) + ")";
            }
            CodeMethodReferenceExpression methodReference = expression as CodeMethodReferenceExpression;
            if (methodReference != null)
            {
                // Type arguments form a generic list: the first is preceded by "<", later ones by
                // ", ", and ">" closes the list only when there was at least one. With type
                // arguments displayed as T and U, the name gains "<T, U>".
                string methodRef = GetDisplayName(methodReference.TargetObject) + "." + methodReference.MethodName;
                for (int i = 0; i < methodReference.TypeArguments.Count; i++)
                {
                    if (i > 0)
                    {
                        methodRef += ", ";
                    }
                    else
                    {
                        methodRef += "<";
                    }
                    methodRef += GetDisplayName(methodReference.TypeArguments[i]);
                }
                if (methodReference.TypeArguments.Count > 0)
                {
                    methodRef += ">";
                }
                return methodRef;
            }
            CodeObjectCreateExpression objectCreate = expression as CodeObjectCreateExpression;
            if (objectCreate != null)
            {
                return "new " + GetDisplayName(objectCreate.CreateType) + "(" + GetDisplayName(objectCreate.Parameters) + ")";
            }
            CodeParameterDeclarationExpression parameterDeclaration = expression as CodeParameterDeclarationExpression;
            if (parameterDeclaration != null)
            {
                // Type and name come first. A non-In direction is then prefixed using its enum
                // member name, such as "Ref". Each attribute is prefixed in turn, so attributes A
                // then B end up as "[B][A]" ahead of the rest, the reverse of their collection
                // order.
                string param = GetDisplayName(parameterDeclaration.Type) + " " + parameterDeclaration.Name;
                if (parameterDeclaration.Direction != FieldDirection.In)
                {
                    param = parameterDeclaration.Direction + " " + param;
                }
                foreach (CodeAttributeDeclaration att in parameterDeclaration.CustomAttributes)
                {
                    param = GetDisplayName(att) + param;
                }
                return param;
            }
            CodePrimitiveExpression primitive = expression as CodePrimitiveExpression;
            if (primitive != null)
            {
                // A null literal is handled first because Value.GetType() below would throw on it.
                if (primitive.Value == null)
                {
                    return "null";
                }
                // A non-null literal shows its value and its CLR type name between colons, so the
                // integer 42 gives ":42:Int32:". The value's text comes from its ToString, so
                // types such as double follow the current culture.
                return ":" + primitive.Value + ":" + primitive.Value.GetType().Name + ":";
            }
            CodePropertyReferenceExpression propertyReference = expression as CodePropertyReferenceExpression;
            if (propertyReference != null)
            {
                return GetDisplayName(propertyReference.TargetObject) + "." + propertyReference.PropertyName;
            }
            CodePropertySetValueReferenceExpression setValueReference = expression as CodePropertySetValueReferenceExpression;
            if (setValueReference != null)
            {
                return "value";
            }
            CodeSnippetExpression snippet = expression as CodeSnippetExpression;
            if (snippet != null)
            {
                return snippet.Value;
            }
            CodeThisReferenceExpression thisReference = expression as CodeThisReferenceExpression;
            if (thisReference != null)
            {
                return "this.";
            }
            CodeTypeOfExpression typeOf = expression as CodeTypeOfExpression;
            if (typeOf != null)
            {
                return "typeof(" + GetDisplayName(typeOf.Type) + ")";
            }
            CodeTypeReferenceExpression typeReference = expression as CodeTypeReferenceExpression;
            if (typeReference != null)
            {
                return GetDisplayName(typeReference.Type);
            }
            CodeVariableReferenceExpression variableReference = expression as CodeVariableReferenceExpression;
            if (variableReference != null)
            {
                return variableReference.VariableName;
            }
            // Reached for a null expression and for any expression type without a branch above.
            return null;
        }

        /// <summary>
        /// Chosen by overload resolution only when the argument's static type is
        /// CodeParameterDeclarationExpression. Unlike the matching branch of the CodeExpression
        /// overload, it leaves out direction and attributes and gives just the type and the
        /// parameter name.
        /// </summary>
        public static string GetDisplayName(CodeParameterDeclarationExpression parameter)
        {
            if (parameter == null)
            {
                return null;
            }
            return GetDisplayName(parameter.Type) + " " + parameter.Name;
        }

        /// <summary>
        /// Picks the member-specific overload by runtime type and falls back to the bare Name for
        /// anything else, such as type declarations or snippets. Constructors are CodeMemberMethod
        /// subclasses, so they take the method path.
        /// </summary>
        public static string GetDisplayName(CodeTypeMember member)
        {
            if (member == null)
            {
                return null;
            }

            CodeMemberMethod method = member as CodeMemberMethod;

            if (method != null)
            {
                return GetDisplayName(method);
            }

            CodeMemberProperty prop = member as CodeMemberProperty;

            if (prop != null)
            {
                return GetDisplayName(prop);
            }

            CodeMemberField field = member as CodeMemberField;

            if (field != null)
            {
                return GetDisplayName(field);
            }

            CodeMemberEvent evt = member as CodeMemberEvent;

            if (evt != null)
            {
                return GetDisplayName(evt);
            }

            return member.Name;
        }

        /// <summary>
        /// Builds a signature in a StringBuilder in this order: modifiers, return type, optional
        /// interface prefix, name, parameter list. Whatever AddImplementationTypes appends for the
        /// method's ImplementationTypes comes last.
        /// </summary>
        public static string GetDisplayName(CodeMemberMethod method)
        {
            if (method == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            // Modifiers are emitted only when PrivateImplementationType is null. An explicit
            // interface implementation gets no access, vtable or scope text and is instead
            // prefixed with that interface's display name and a dot.
            if (method.PrivateImplementationType == null)
            {
                sb.Append(OutputMemberAccessModifier(method.Attributes));
                sb.Append(OutputVTableModifier(method.Attributes));
                sb.Append(OutputMemberScopeModifier(method.Attributes));
            }
            sb.Append(GetDisplayName(method.ReturnType));
            sb.Append(" ");
            if (method.PrivateImplementationType != null)
            {
                sb.Append(GetDisplayName(method.PrivateImplementationType));
                sb.Append(".");
            }
            sb.Append(method.Name);
            sb.Append("(");
            // i counts the parameters already written, so ", " goes before every parameter except
            // the first. Parameters show type and name only, without direction or attributes.
            int i = 0;
            foreach (CodeParameterDeclarationExpression param in method.Parameters)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                i++;
                sb.Append(GetDisplayName(param.Type));
                sb.Append(" ");
                sb.Append(param.Name);
            }
            sb.Append(")");

            // ImplementationTypes
            AddImplementationTypes(sb, method.ImplementationTypes);

            return sb.ToString();
        }

        /// <summary>
        /// Throws on a null path before anything else. A null unit returns before the StreamWriter
        /// is constructed, so no file is created or truncated. Otherwise the file at path is
        /// created or overwritten with the rendered unit.
        /// </summary>
        public static void Write(string path, CodeCompileUnit unit, LanguageCode language)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (unit == null)
            {
                return;
            }

            // Disposing the StreamWriter at the end of its using block flushes the written text to
            // the file.
            using (StreamWriter sw = new StreamWriter(path))
            {
                using (IndentedTextWriter writer = new IndentedTextWriter(sw))
                {
                    Write(writer, unit, language);
                }
            }
        }

        /// <summary>
        /// Renders the unit into an in-memory StringWriter and returns the text. A null unit gives
        /// null rather than an empty string.
        /// </summary>
        public static string Write(CodeCompileUnit unit, LanguageCode language)
        {
            if (unit == null)
            {
                return null;
            }

            using (StringWriter sw = new StringWriter())
            {
                using (IndentedTextWriter writer = new IndentedTextWriter(sw))
                {
                    Write(writer, unit, language);
                }

                // Read after the indented writer's using block has ended, so every write through
                // it is complete. StringWriter still returns its contents once closed.
                return sw.ToString();
            }            
        }

        /// <summary>
        /// Writes assembly attributes first, then every namespace with its imports and types inside
        /// a brace block. Indent is raised after the opening brace and lowered before the closing
        /// one, so everything in between is tabbed one level deeper than the namespace line.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeCompileUnit unit, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (unit == null)
            {
                return;
            }

            foreach (CodeAttributeDeclaration att in unit.AssemblyCustomAttributes)
            {
                // The single-attribute overload writes the type and argument list, and the
                // "assembly:" target and brackets are added around it here, one attribute per
                // line.
                writer.Write("[assembly: ");
                Write(writer, att, language);
                writer.WriteLine("]");
            }

            foreach (CodeNamespace space in unit.Namespaces)
            {
                writer.Write("namespace ");
                writer.Write(space.Name);
                // The opening brace follows the namespace name directly on the same line.
                writer.WriteLine("{");
                writer.Indent++;

                // Each import is written as "using", the name and a semicolon, with no line break
                // after it.
                foreach (CodeNamespaceImport import in space.Imports)
                {
                    writer.Write("using ");
                    writer.Write(import.Namespace);
                    writer.Write(';');
                }

                foreach (CodeTypeDeclaration type in space.Types)
                {
                    // Type declarations are CodeTypeMembers, so they go through the member
                    // overload, which writes their members recursively.
                    Write(writer, type, language);
                }

                writer.Indent--;
                writer.WriteLine("}");
            }
        }

        /// <summary>
        /// Writes one type member chosen by runtime type, and each branch returns once it is done.
        /// The order of the tests matters wherever one CodeDOM class derives from another.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeTypeMember member, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (member == null)
            {
                return;
            }

            // Snippet members are excluded so their raw text comes out exactly as given. Every
            // other member gets its attributes comma-separated inside a single bracket pair,
            // followed by a line break, so the member starts on a fresh line even without
            // attributes.
            if (!(member is CodeSnippetTypeMember))
            {
                if (member.CustomAttributes.Count > 0)
                {
                    writer.Write('[');
                    Write(writer, member.CustomAttributes, language);
                    writer.Write(']');
                }
                writer.WriteLine();
            }

            CodeMemberEvent e = member as CodeMemberEvent;

            if (e != null)
            {
                // For an explicit interface event, the interface type and a dot are written in
                // place of the modifiers.
                if (e.PrivateImplementationType != null)
                {
                    Write(writer, e.PrivateImplementationType, language);
                    writer.Write('.');
                }
                else
                {
                    writer.Write(OutputMemberAccessModifier(e.Attributes));
                    writer.Write(OutputVTableModifier(e.Attributes));
                    writer.Write(OutputMemberScopeModifier(e.Attributes));
                    writer.Write(' ');
                }

                writer.Write("event ");
                Write(writer, e.Type, language);
                writer.Write(' ');
                // Names pass through CreateEscapedIdentifier for the target language, as do the
                // names of fields, methods, properties, types, parameters, catch locals and
                // variables below.
                writer.Write(CreateEscapedIdentifier(language, e.Name));
                writer.WriteLine(';');
                return;
            }

            CodeMemberField f = member as CodeMemberField;

            // Fields are written as type, escaped name and an optional initializer, ended by a
            // semicolon and line break. The field's Attributes flags are not read here.
            if (f != null)
            {
                Write(writer, f.Type, language);
                writer.Write(' ');
                writer.Write(CreateEscapedIdentifier(language, f.Name));

                if (f.InitExpression != null)
                {
                    writer.Write(" = ");
                    Write(writer, f.InitExpression, language);
                }

                writer.WriteLine(';');

                return;
            }

            // Must be tested before CodeMemberMethod. CodeConstructor derives from it, so swapping
            // the order would render constructors as methods with a return type.
            CodeConstructor ctor = member as CodeConstructor;

            if (ctor != null)
            {
                writer.Write(OutputMemberAccessModifier(ctor.Attributes));
                writer.Write(' ');
                // Only the access modifier is written, and the constructor's name is written as it
                // stands, without CreateEscapedIdentifier.
                writer.Write(ctor.Name);
                writer.Write('(');
                Write(writer, ctor.Parameters, language);
                writer.Write(')');

                // The base and chained initializer lists are each written only when they have
                // arguments. If both have arguments, both are written, one after the other.
                if (ctor.BaseConstructorArgs.Count > 0)
                {
                    writer.Write(":base(");
                    Write(writer, ctor.BaseConstructorArgs, language);
                    writer.Write(')');
                }

                if (ctor.ChainedConstructorArgs.Count > 0)
                {
                    writer.Write(":this(");
                    Write(writer, ctor.ChainedConstructorArgs, language);
                    writer.Write(')');
                }

                writer.WriteLine();
                writer.WriteLine('{');
                writer.Indent++;

                Write(writer, ctor.Statements, language);

                writer.Indent--;

                writer.WriteLine('}');

                return;
            }

            CodeMemberMethod m = member as CodeMemberMethod;

            if (m != null)
            {
                // An explicit implementation skips the modifiers here and takes the interface
                // prefix after the return type instead, matching the display overload's rule.
                if (m.PrivateImplementationType == null)
                {
                    writer.Write(OutputMemberAccessModifier(m.Attributes));
                    writer.Write(OutputVTableModifier(m.Attributes));
                    writer.Write(OutputMemberScopeModifier(m.Attributes));
                    writer.Write(' ');
                }

                Write(writer, m.ReturnType, language);

                writer.Write(' ');
                if (m.PrivateImplementationType != null)
                {
                    Write(writer, m.PrivateImplementationType, language);
                    writer.Write('.');
                }
                writer.Write(CreateEscapedIdentifier(language, m.Name));
                writer.Write('(');
                Write(writer, m.Parameters, language);
                // The parameter list ends the line, and the body's opening brace goes on the next
                // line.
                writer.WriteLine(')');

                writer.WriteLine('{');
                writer.Indent++;

                Write(writer, m.Statements, language);

                writer.Indent--;
                writer.WriteLine('}');

                return;
            }

            CodeMemberProperty p = member as CodeMemberProperty;

            if (p != null)
            {
                if (p.PrivateImplementationType != null)
                {
                    Write(writer, p.PrivateImplementationType, language);
                    writer.Write('.');
                }
                else
                {
                    writer.Write(OutputMemberAccessModifier(p.Attributes));
                    writer.Write(OutputVTableModifier(p.Attributes));
                    writer.Write(OutputMemberScopeModifier(p.Attributes));
                    writer.Write(' ');
                }

                Write(writer, p.Type, language);

                writer.Write(' ');
                // The property name ends its line. The get and set blocks are written only when
                // HasGet or HasSet is true, each nested one level inside the property's braces.
                writer.WriteLine(CreateEscapedIdentifier(language, p.Name));

                writer.WriteLine('{');
                writer.Indent++;

                if (p.HasGet)
                {
                    writer.WriteLine("get");
                    writer.WriteLine('{');
                    writer.Indent++;

                    Write(writer, p.GetStatements, language);

                    writer.Indent--;
                    writer.WriteLine('}');
                }

                if (p.HasSet)
                {
                    writer.WriteLine("set");
                    writer.WriteLine('{');
                    writer.Indent++;

                    Write(writer, p.SetStatements, language);

                    writer.Indent--;
                    writer.WriteLine('}');
                }

                writer.Indent--;
                writer.WriteLine('}');

                return;
            }

            CodeSnippetTypeMember s = member as CodeSnippetTypeMember;

            // Snippet text is written raw, with no line break added after it.
            if (s != null)
            {
                writer.Write(s.Text);
                return;
            }

            // Must precede the CodeTypeDeclaration test. CodeTypeDelegate derives from
            // CodeTypeDeclaration and would otherwise be written as a type with a body.
            CodeTypeDelegate d = member as CodeTypeDelegate;

            if (d != null)
            {
                Write(writer, d.ReturnType, language);
                
                Write(writer, d.Parameters, language);
                
                writer.WriteLine(';');
                return;
            }
            
            CodeTypeDeclaration type = member as CodeTypeDeclaration;

            // Each of IsPartial, IsClass, IsEnum, IsInterface and IsStruct that is true writes its
            // keyword, in that order. The escaped name follows, then any base types after a colon,
            // separated by ", ".
            if (type != null)
            {
                if (type.IsPartial)
                {
                    writer.Write("partial ");
                }

                if (type.IsClass)
                {
                    writer.Write("class ");
                }

                if (type.IsEnum)
                {
                    writer.Write("enum ");
                }

                if (type.IsInterface)
                {
                    writer.Write("interface ");
                }

                if (type.IsStruct)
                {
                    writer.Write("struct ");
                }

                writer.Write(CreateEscapedIdentifier(language, type.Name));

                if (type.BaseTypes.Count > 0)
                {
                    writer.Write(':');

                    for (int i = 0; i < type.BaseTypes.Count; i++)
                    {
                        if (i > 0)
                        {
                            writer.Write(", ");
                        }

                        Write(writer, type.BaseTypes[i], language);
                    }
                }

                writer.WriteLine();
                writer.WriteLine("{");
                writer.Indent++;

                // Members are written through this same method, so nested types and their members
                // recurse, each one indent level deeper.
                foreach (CodeTypeMember mem in type.Members)
                {
                    Write(writer, mem, language);
                }

                writer.Indent--;

                writer.WriteLine("}");
            }

        }

        /// <summary>
        /// Writes one statement chosen by runtime type and returns from the matching branch. Most
        /// branches end with WriteLine(';') so the next statement starts on a new line. Comments,
        /// snippets and the fallback end without a line break.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeStatement statement, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                return;
            }

            CodeAssignStatement assignStatement = statement as CodeAssignStatement;

            // Assignment, attach and remove statements share one shape: the left side or event,
            // the operator, the right side or listener, then a semicolon and line break.
            if(assignStatement != null)
            {
                Write(writer, assignStatement.Left, language);
                writer.Write(" = ");
                Write(writer, assignStatement.Right, language);
                writer.WriteLine(';');

                return;
            }
            
            CodeAttachEventStatement attachStatement = statement as CodeAttachEventStatement;

            if(attachStatement != null)
            {
                Write(writer, attachStatement.Event, language);
                writer.Write(" += ");
                Write(writer, attachStatement.Listener, language);
                writer.WriteLine(';');

                return;
            }
            
            CodeCommentStatement commentStatement = statement as CodeCommentStatement;

            if(commentStatement != null)
            {
                // The comment is wrapped in a block comment on the current line, and no line break
                // follows it.
                writer.Write("/*");
                writer.Write(commentStatement.Comment);
                writer.Write("*/");

                return;
            }
            
            CodeConditionStatement condStatement = statement as CodeConditionStatement;

            if(condStatement != null)
            {
                writer.Write("if (");
                Write(writer, condStatement.Condition, language);
                writer.WriteLine(")");
                writer.WriteLine("{");
                writer.Indent++;

                Write(writer, condStatement.TrueStatements, language);

                writer.Indent--;
                writer.WriteLine("}");

                // The true block's braces are always written, even when it is empty, but the else
                // block appears only when there are false statements.
                if (condStatement.FalseStatements.Count > 0)
                {
                    writer.WriteLine("else");
                    writer.WriteLine("{");
                    writer.Indent++;

                    Write(writer, condStatement.FalseStatements, language);

                    writer.Indent--;
                    writer.WriteLine("}");
                }

                return;
            }
            
            CodeExpressionStatement expStatement = statement as CodeExpressionStatement;

            if(expStatement != null)
            {
                Write(writer, expStatement.Expression, language);
                writer.WriteLine(';');

                return;
            }
            
            CodeGotoStatement gotoStatement = statement as CodeGotoStatement;

            if(gotoStatement != null)
            {
                writer.Write("goto ");
                writer.Write(gotoStatement.Label);
                writer.WriteLine(';');

                return;
            }
            
            CodeIterationStatement iterStatement = statement as CodeIterationStatement;

            if(iterStatement != null)
            {
                writer.Write("for(");
                // The init and increment parts are statements written through the statement
                // overload, with their trailing semicolon and line break removed.
                WriteInlineStatement(writer, iterStatement.InitStatement, language);
                writer.Write("; ");
                // The test expression sits between the two trimmed statements, giving the
                // for(init; test; increment) shape on one line.
                Write(writer, iterStatement.TestExpression, language);
                writer.Write("; ");
                WriteInlineStatement(writer, iterStatement.IncrementStatement, language);
                writer.WriteLine(')');

                writer.WriteLine("{");
                writer.Indent++;

                Write(writer, iterStatement.Statements, language);

                writer.Indent--;
                writer.WriteLine("}");

                return;
            }
            
            CodeLabeledStatement labeledStatement = statement as CodeLabeledStatement;

            if(labeledStatement != null)
            {
                // The label and the colon each end with a line break. The inner statement follows
                // if there is one, then one more line break.
                writer.WriteLine(labeledStatement.Label);
                writer.WriteLine(':');

                if (labeledStatement.Statement != null)
                {
                    Write(writer, labeledStatement.Statement, language);
                }

                writer.WriteLine();

                return;
            }
            
            CodeMethodReturnStatement returnStatement = statement as CodeMethodReturnStatement;

            if(returnStatement != null)
            {
                writer.Write("return");

                // A return without an expression comes out as just "return;".
                if (returnStatement.Expression != null)
                {
                    writer.Write(' ');
                    Write(writer, returnStatement.Expression, language);
                }

                writer.WriteLine(';');

                return;
            }
            
            CodeRemoveEventStatement removeStatement = statement as CodeRemoveEventStatement;

            if(removeStatement != null)
            {
                Write(writer, removeStatement.Event, language);
                writer.Write(" -= ");
                Write(writer, removeStatement.Listener, language);
                writer.WriteLine(';');

                return;
            }
            
            CodeSnippetStatement snippetStatement = statement as CodeSnippetStatement;

            if(snippetStatement != null)
            {
                // Raw snippet text with no line break, written the same way as snippet members.
                writer.Write(snippetStatement.Value);
                return;
            }
            
            CodeThrowExceptionStatement throwStatement = statement as CodeThrowExceptionStatement;

            if(throwStatement != null)
            {
                writer.Write("throw ");
                Write(writer, throwStatement.ToThrow, language);
                writer.WriteLine(';');

                return;
            }

            CodeTryCatchFinallyStatement tryStatement = statement as CodeTryCatchFinallyStatement;

            if (tryStatement != null)
            {
                // The try block's braces are always written. Catch clauses follow in collection
                // order, then the optional finally block.
                writer.WriteLine("try");
                writer.WriteLine("{");
                writer.Indent++;

                Write(writer, tryStatement.TryStatements, language);

                writer.Indent--;
                writer.WriteLine("}");

                foreach (CodeCatchClause catchClause in tryStatement.CatchClauses)
                {
                    writer.Write("catch(");

                    // The exception type and escaped local name are written only when a type is
                    // set. The braces and statements are written for every clause.
                    if (catchClause.CatchExceptionType != null)
                    {
                        Write(writer, catchClause.CatchExceptionType, language);
                        writer.Write(' ');
                        writer.Write(CreateEscapedIdentifier(language, catchClause.LocalName));
                    }

                    writer.WriteLine(')');
                    writer.WriteLine("{");
                    writer.Indent++;

                    Write(writer, catchClause.Statements, language);

                    writer.Indent--;
                    writer.WriteLine("}");
                }

                // The finally block is written only when it has statements.
                if (tryStatement.FinallyStatements.Count > 0)
                {
                    writer.WriteLine("finally");
                    writer.WriteLine("{");
                    writer.Indent++;

                    Write(writer, tryStatement.FinallyStatements, language);

                    writer.Indent--;
                    writer.WriteLine("}");
                }

                return;
            }

            CodeVariableDeclarationStatement varDecl = statement as CodeVariableDeclarationStatement;

            // Variable declarations take the same shape as fields: type, escaped name, optional
            // initializer, then a semicolon and line break.
            if (varDecl != null)
            {
                Write(writer, varDecl.Type, language);
                writer.Write(' ');
                writer.Write(CreateEscapedIdentifier(language, varDecl.Name));

                if (varDecl.InitExpression != null)
                {
                    writer.Write(" = ");
                    Write(writer, varDecl.InitExpression, language);
                }

                writer.WriteLine(';');

                return;
            }

            // Any other CodeStatement subtype goes through TextWriter.Write(object), which writes
            // its ToString() result with no semicolon or line break.
            writer.Write(statement);
            return;
        }

        /// <summary>
        /// Writes the statements in collection order. A null collection writes nothing, and a null
        /// element is dropped by the single-statement overload's null check.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeStatementCollection statements, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statements == null)
            {
                return;
            }

            for (int i = 0; i < statements.Count; i++)
            {
                Write(writer, statements[i], language);
            }
        }

        /// <summary>
        /// Writes a comma-separated parameter list without the enclosing parentheses, which callers
        /// add. Each parameter is written as attributes, direction, type, then escaped name.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeParameterDeclarationExpressionCollection parameters, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (parameters == null)
            {
                return;
            }

            for (int i = 0; i < parameters.Count; i++)
            {
                if (i > 0)
                {
                    writer.Write(", ");
                }

                if (parameters[i].CustomAttributes.Count > 0)
                {
                    // Each parameter attribute gets its own bracket pair, unlike member
                    // attributes, which share one pair.
                    foreach (CodeAttributeDeclaration att in parameters[i].CustomAttributes)
                    {
                        writer.Write('[');
                        Write(writer, att, language);
                        writer.Write(']');
                    }
                }

                // The direction is the lowercased enum name, so FieldDirection.Out writes "out "
                // and FieldDirection.Ref writes "ref ". In writes nothing.
                if (parameters[i].Direction != FieldDirection.In)
                {
                    writer.Write(parameters[i].Direction.ToString().ToLowerInvariant());
                    writer.Write(' ');
                }

                Write(writer, parameters[i].Type, language);
                writer.Write(' ');
                writer.Write(CreateEscapedIdentifier(language, parameters[i].Name));
            }
        }

        /// <summary>
        /// Writes the attributes comma-separated without brackets. The member overload supplies the
        /// single surrounding pair.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeAttributeDeclarationCollection atts, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (atts == null)
            {
                return;
            }

            for (int i = 0; i < atts.Count; i++)
            {
                if (i > 0)
                {
                    writer.Write(", ");
                }
                
                Write(writer, atts[i], language);
            }
        }

        /// <summary>
        /// Writes the attribute type followed by its arguments in parentheses. The parentheses are
        /// always written, so an attribute with no arguments gets empty ones. i counts the
        /// arguments already written so the separators land between them.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeAttributeDeclaration att, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (att == null)
            {
                return;
            }

            Write(writer, att.AttributeType, language);
            writer.Write('(');

            int i = 0;
            foreach (CodeAttributeArgument arg in att.Arguments)
            {
                if (i > 0)
                {
                    writer.Write(", ");
                }
                i++;
                Write(writer, arg, language);
            }

            writer.Write(')');
        }

        /// <summary>
        /// A named argument is written as escaped name, " = ", then the value. A positional one,
        /// whose name is null or empty, is written as the value alone.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeAttributeArgument arg, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (arg == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(arg.Name))
            {
                writer.Write(CreateEscapedIdentifier(language, arg.Name));
                writer.Write(" = ");
            }

            Write(writer, arg.Value, language);
        }

        /// <summary>
        /// Requires a non-null collection, since reading Count on null throws
        /// NullReferenceException. Expressions are separated by ", " with no surrounding brackets.
        /// </summary>
        public static void Write(IndentedTextWriter writer, CodeExpressionCollection exprs, LanguageCode language)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            for (int i = 0; i < exprs.Count; i++)
            {
                if (i > 0)
                {
                    writer.Write(", ");
                }

                Write(writer, exprs[i], language);
            }
        }

        /// <summary>
        /// Renders the statement into a scratch StringWriter through a fresh IndentedTextWriter at
        /// indent zero, so no tabs are added, then writes the trimmed text inline. An assignment of
        /// 0 to i yields "i = 0;" plus a line break, which becomes "i = 0". A null statement writes
        /// nothing.
        /// </summary>
        private static void WriteInlineStatement(IndentedTextWriter writer, CodeStatement statement, LanguageCode language)
        {
            using (StringWriter sw = new StringWriter())
            {
                using (IndentedTextWriter inner = new IndentedTextWriter(sw))
                {
                    Write(inner, statement, language);
                }

                // The whitespace trim has to come first because the line break follows the
                // semicolon. TrimEnd(';') then removes every trailing semicolon, not just one.
                writer.Write(sw.ToString().TrimEnd().TrimEnd(';'));
            }
        }
        
        /// <summary>
        /// Maps each CodeBinaryOperatorType member to its C# symbol, with IdentityEquality and
        /// ValueEquality both written as "==". A value outside these cases writes nothing.
        /// </summary>
        private static void Write(IndentedTextWriter writer, CodeBinaryOperatorType op, LanguageCode language)
        {
            switch (op)
            {
                case CodeBinaryOperatorType.Add:
                    writer.Write("+");
                    break;
                case CodeBinaryOperatorType.Subtract:
                    writer.Write("-");
                    break;
                case CodeBinaryOperatorType.Multiply:
                    writer.Write("*");
                    break;
                case CodeBinaryOperatorType.Divide:
                    writer.Write("/");
                    break;
                case CodeBinaryOperatorType.Modulus:
                    writer.Write("%");
                    break;
                case CodeBinaryOperatorType.Assign:
                    writer.Write("=");
                    break;
                case CodeBinaryOperatorType.IdentityInequality:
                    writer.Write("!=");
                    break;
                case CodeBinaryOperatorType.IdentityEquality:
                    writer.Write("==");
                    break;
                case CodeBinaryOperatorType.ValueEquality:
                    writer.Write("==");
                    break;
                case CodeBinaryOperatorType.BitwiseOr:
                    writer.Write("|");
                    break;
                case CodeBinaryOperatorType.BitwiseAnd:
                    writer.Write("&");
                    break;
                case CodeBinaryOperatorType.BooleanOr:
                    writer.Write("||");
                    break;
                case CodeBinaryOperatorType.BooleanAnd:
                    writer.Write("&&");
                    break;
                case CodeBinaryOperatorType.LessThan:
                    writer.Write("<");
                    break;
                case CodeBinaryOperatorType.LessThanOrEqual:
                    writer.Write("<=");
                    break;
                case CodeBinaryOperatorType.GreaterThan:
                    writer.Write(">");
                    break;
                case CodeBinaryOperatorType.GreaterThanOrEqual:
                    writer.Write(">=");
                    break;
            }
        }
    }
}
