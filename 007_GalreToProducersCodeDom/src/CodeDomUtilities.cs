/*
 * Static helpers for building and rewriting System.CodeDom trees that are emitted as C# or Visual
 * Basic. CreateWrappingTransactionScope moves a method's statements into a try block that first
 * creates a TransactionScope. It then relies on AddCodeBeforeReturn, which finds return statements
 * through VisitStatements, to put a Complete call before each return. Visit walks any CodeDom
 * object graph depth-first, calling an action on each node before its children, while
 * VisitStatements walks only statement collections and reports each statement together with the
 * collection that holds it. Two keyword sets, filled once by the static constructor, back
 * IsKeyword and the identifier-escaping methods, and a group of string builders writes event
 * declaration text for explicit interface implementations.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Transactions;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// CodeDom utilities.
    /// </summary>
    public sealed partial class CodeDomUtilities
    {
        /// <summary>
        /// Reserved words of C#, filled once in the static constructor and read by IsKeyword; no
        /// comparer is passed here, unlike the Visual Basic set below.
        /// </summary>
        private static readonly DistinctDictionary<string> _csharpKeywords = new DistinctDictionary<string>();
        // Visual Basic keywords are case-insensitive: "Class" must be escaped as "class" is.
        private static readonly DistinctDictionary<string> _vbKeywords = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Fills both keyword sets once, before any static member of the class runs, so IsKeyword
        /// and the escaping methods always see complete sets. Each AddRange call adds one group of
        /// words of equal length to the same set. The C# words starting with two underscores are
        /// also escaped by the IsPrefixTwoUnderscore test, but IsKeyword reports them only because
        /// they are listed here.
        /// </summary>
        static CodeDomUtilities()
        {
            // CSharp

            _csharpKeywords.AddRange(new[] { "as", "do", "if", "in", "is" });
            _csharpKeywords.AddRange(new[] { "for", "int", "new", "out", "ref", "try" });
            _csharpKeywords.AddRange(new[] { "base", "bool", "byte", "case", "char", "else", "enum", "goto", "lock", "long", "null", "this", "true", "uint", "void" });
            _csharpKeywords.AddRange(new[] { "break", "catch", "class", "const", "event", "false", "fixed", "float", "sbyte", "short", "throw", "ulong", "using", "while" });
            _csharpKeywords.AddRange(new[] { "double", "extern", "object", "params", "public", "return", "sealed", "sizeof", "static", "string", "struct", "switch", "typeof", "unsafe", "ushort" });
            _csharpKeywords.AddRange(new[] { "checked", "decimal", "default", "finally", "foreach", "private", "virtual" });
            _csharpKeywords.AddRange(new[] { "abstract", "continue", "delegate", "explicit", "implicit", "internal", "operator", "override", "readonly", "volatile" });
            _csharpKeywords.AddRange(new[] { "__arglist", "__makeref", "__reftype", "interface", "namespace", "protected", "unchecked" });
            _csharpKeywords.AddRange(new[] { "__refvalue", "stackalloc" });

            // VB

            _vbKeywords.AddRange(new[] { "as", "do", "if", "in", "is", "me", "of", "on", "or", "to" });
            _vbKeywords.AddRange(new[] { "and", "dim", "end", "for", "get", "let", "lib", "mod", "new", "not", "rem", "set", "sub", "try", "xor" });
            _vbKeywords.AddRange(new[] { "ansi", "auto", "byte", "call", "case", "cdbl", "cdec", "char", "cint", "clng", "cobj", "csng", "cstr", "date", "each", "else", "enum", "exit", "goto", "like", "long", "loop", "next", "step", "stop", "then", "true", "wend", "when", "with" });
            _vbKeywords.AddRange(new[] { "alias", "byref", "byval", "catch", "cbool", "cbyte", "cchar", "cdate", "class", "const", "ctype", "cuint", "culng", "endif", "erase", "error", "event", "false", "gosub", "isnot", "redim", "sbyte", "short", "throw", "ulong", "until", "using", "while" });
            _vbKeywords.AddRange(new[] { "csbyte", "cshort", "double", "elseif", "friend", "global", "module", "mybase", "object", "option", "orelse", "public", "resume", "return", "select", "shared", "single", "static", "string", "typeof", "ushort" });
            _vbKeywords.AddRange(new[] { "andalso", "boolean", "cushort", "decimal", "declare", "default", "finally", "gettype", "handles", "imports", "integer", "myclass", "nothing", "partial", "private", "shadows", "trycast", "unicode", "variant" });
            _vbKeywords.AddRange(new[] { "assembly", "continue", "delegate", "function", "inherits", "operator", "optional", "preserve", "property", "readonly", "synclock", "uinteger", "widening" });
            _vbKeywords.AddRange(new[] { "addressof", "interface", "namespace", "narrowing", "overloads", "overrides", "protected", "structure", "writeonly" });
            _vbKeywords.AddRange(new[] { "addhandler", "directcast", "implements", "paramarray", "raiseevent", "withevents" });
            _vbKeywords.AddRange(new[] { "mustinherit", "overridable" });
            _vbKeywords.AddRange(new[] { "mustoverride" });
            _vbKeywords.AddRange(new[] { "removehandler" });
            _vbKeywords.AddRange(new[] { "class_finalize", "notinheritable", "notoverridable" });
            _vbKeywords.AddRange(new[] { "class_initialize" });
        }

        /// <summary>
        /// The private constructor means code outside the class cannot create an instance; the
        /// members are used through the type itself.
        /// </summary>
        private CodeDomUtilities()
        {
        }

        /// <summary>
        /// Creates a wrapping <see cref="TransactionScope"/>.
        /// </summary>
        public static void CreateWrappingTransactionScope(CodeMemberMethod member, CodeStatementCollection statements, TransactionScopeOption option, TimeSpan timeout, IsolationLevel isolationLevel)
        {
            // Both arguments are required: member is handed to GetUniqueVariable for the two
            // variable declarations, and statements is the collection rewritten in place.
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }
            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }

            // The scope variable is declared before the try statement and starts as null, so it
            // belongs to the block that encloses the try statement CreateUsing builds from its
            // name. Later code refers to both variables only through var.Name and varOption.Name,
            // so whatever names GetUniqueVariable returns are the ones used throughout.
            CodeVariableDeclarationStatement var = GetUniqueVariable(member, typeof(TransactionScope), "scope", new CodePrimitiveExpression(null));
            // The options value starts as new TransactionOptions(), so the assignments below
            // change only the fields they name.
            CodeVariableDeclarationStatement varOption = GetUniqueVariable(member, typeof(TransactionOptions), "options", new CodeObjectCreateExpression(typeof(TransactionOptions)));
            
            CodeTryCatchFinallyStatement @using = CreateUsing(var.Name);

            // The current statements are copied out before the collection is cleared, because they
            // are moved, not duplicated, into the try block below; after the rewrite, statements
            // holds just the scope declaration and the try statement.
            var backStatements = new List<CodeStatement>();

            foreach (CodeStatement statement in statements)
            {
                backStatements.Add(statement);
            }

            statements.Clear();
            statements.Add(var);
            statements.Add(@using);

            // The options variable is declared inside the try block, ahead of every assignment to
            // it and ahead of the scope creation that reads it.
            @using.TryStatements.Add(varOption);

            // A new TransactionOptions value already has Serializable isolation and a zero
            // timeout, so each assignment is emitted only when the argument differs from that
            // default. Example: Serializable with TimeSpan.Zero yields just the declaration and
            // the scope creation; ReadCommitted with a 30-second timeout adds both assignments.
            if (isolationLevel != IsolationLevel.Serializable)
            {
                @using.TryStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(varOption.Name), "IsolationLevel"), GetEnumValueExpression(typeof(IsolationLevel), isolationLevel.ToString())));
            }
            if (timeout != TimeSpan.Zero)
            {
                @using.TryStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(varOption.Name), "Timeout"), CreateCodePrimitiveExpression(timeout)));
            }

            // The scope is created after the options are set and before the original statements,
            // so those statements run inside it; the generated call is new
            // TransactionScope(option, options), with the option written through
            // GetEnumValueExpression from its enum name.
            @using.TryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(var.Name), new CodeObjectCreateExpression(typeof(TransactionScope), GetEnumValueExpression(typeof(TransactionScopeOption), option.ToString()), new CodeVariableReferenceExpression(varOption.Name))));

            // The original statements follow in their original order.
            foreach (CodeStatement statement in backStatements)
            {
                @using.TryStatements.Add(statement);
            }
            // Complete is inserted before each return that VisitStatements reaches inside the try
            // block, including returns nested in conditions, loop bodies or inner try statements,
            // so those exits call it first. The same statement instance is inserted at each
            // return. When there is no return, AddCodeBeforeReturn reports false and one call is
            // appended at the end of the try block instead.
            if (!AddCodeBeforeReturn(@using.TryStatements, new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(var.Name), "Complete"))))
            {
                // CodeStatementCollection.Add with an expression wraps it in an expression
                // statement, giving the same scope.Complete() call as above.
                @using.TryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(var.Name), "Complete"));
            }
        }

        /// <summary>
        /// Adds the code snippet code before return.
        /// </summary>
        /// <returns>Returns true if any code was added.</returns>
        public static bool AddCodeBeforeReturn(CodeStatementCollection statements, CodeStatement code)
        {
            // A null collection is treated as having no returns, so the caller gets false rather
            // than an exception; a null code argument, by contrast, throws.
            if (statements == null)
            {
                return false;
            }
            if (code == null)
            {
                throw new ArgumentNullException("code");
            }
            // Returns are collected first and inserted afterwards, so the walk never sees a
            // collection that is changing under it. Entries with no Parent come from a loop's init
            // or increment slot, which is not a collection and has no index to insert at, so they
            // are skipped.
            List<CodeStatementAndParent> returns = new List<CodeStatementAndParent>();
            VisitStatements(statements, sp => {
                if (sp.Parent != null && sp.Statement is CodeMethodReturnStatement)
                {
                    returns.Add(sp);
                }
            });
            // Inserting at the return's own index pushes the return down one place, so the code
            // runs just before it: [a, return x] becomes [a, code, return x]. The index is looked
            // up at insertion time, so earlier inserts do not misplace later ones: [return 1, b,
            // return 2] becomes [code, return 1, b, code, return 2].
            foreach (CodeStatementAndParent sp in returns)
            {
                int i = sp.Parent.IndexOf(sp.Statement);
                sp.Parent.Insert(i, code);
            }
            // True means at least one insert happened.
            return returns.Count > 0;
        }

        /// <summary>
        /// Visits the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="action">The action.</param>
        /// <remarks>
        /// Visit only <see cref="CodeObject"/> and <see cref="IEnumerable"/>.
        /// </remarks>
        public static void Visit(object obj, Action<object> action)
        {
            // The action is required; a null obj ends that branch of the walk, which lets the
            // calls below pass optional members such as InitExpression or
            // PrivateImplementationType without checking them first.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            if (obj == null)
            {
                return;
            }

            // The action runs on a node before any of its children, giving a depth-first pre-order
            // walk; children are visited in the order the calls below list them.
            action(obj);

            // This branch does not return, so after comments and custom attributes the object goes
            // on to the branch for its concrete member kind, such as event, field, method,
            // property or type declaration.
            CodeTypeMember member = obj as CodeTypeMember;
            if (member != null)
            {
                Visit(member.Comments, action);
                Visit(member.CustomAttributes, action);
            }
            CodeMemberEvent memberEvent = obj as CodeMemberEvent;
            if (memberEvent != null)
            {
                Visit(memberEvent.ImplementationTypes, action);
                Visit(memberEvent.PrivateImplementationType, action);
                Visit(memberEvent.Type, action);
                return;
            }
            CodeMemberField memberField = obj as CodeMemberField;
            if (memberField != null)
            {
                Visit(memberField.InitExpression, action);
                Visit(memberField.Type, action);
                return;
            }
            // No return here: CodeConstructor derives from CodeMemberMethod, so a constructor has
            // its parameters and statements visited in this branch and then reaches the
            // constructor branch below for its base and chained constructor arguments.
            CodeMemberMethod memberMethod = obj as CodeMemberMethod;
            if (memberMethod != null)
            {
                Visit(memberMethod.ImplementationTypes, action);
                Visit(memberMethod.Parameters, action);
                Visit(memberMethod.PrivateImplementationType, action);
                Visit(memberMethod.ReturnType, action);
                Visit(memberMethod.ReturnTypeCustomAttributes, action);
                Visit(memberMethod.Statements, action);
                Visit(memberMethod.TypeParameters, action);
            }
            CodeMemberProperty memberProperty = obj as CodeMemberProperty;
            if (memberProperty != null)
            {
                Visit(memberProperty.ImplementationTypes, action);
                Visit(memberProperty.Parameters, action);
                Visit(memberProperty.PrivateImplementationType, action);
                Visit(memberProperty.Type, action);
                Visit(memberProperty.GetStatements, action);
                Visit(memberProperty.SetStatements, action);
                return;
            }
            // No return here either, so a CodeTypeDelegate, which derives from
            // CodeTypeDeclaration, gets its base types, members and type parameters visited and
            // then its parameters and return type in the delegate branch.
            CodeTypeDeclaration type = obj as CodeTypeDeclaration;
            if (type != null)
            {
                Visit(type.BaseTypes, action);
                Visit(type.Members, action);
                Visit(type.TypeParameters, action);
            }
            CodeTypeReference typeRef = obj as CodeTypeReference;
            if (typeRef != null)
            {
                Visit(typeRef.ArrayElementType, action);
                Visit(typeRef.TypeArguments, action);
                return;
            }
            CodeArrayCreateExpression array = obj as CodeArrayCreateExpression;
            if (array != null)
            {
                Visit(array.CreateType, action);
                Visit(array.Initializers, action);
                Visit(array.SizeExpression, action);
                return;
            }
            CodeArrayIndexerExpression arrayIndex = obj as CodeArrayIndexerExpression;
            if (arrayIndex != null)
            {
                Visit(arrayIndex.Indices, action);
                Visit(arrayIndex.TargetObject, action);
                return;
            }
            CodeAssignStatement assign = obj as CodeAssignStatement;
            if (assign != null)
            {
                Visit(assign.Left, action);
                Visit(assign.Right, action);
                return;
            }
            CodeAttachEventStatement attachEvent = obj as CodeAttachEventStatement;
            if (attachEvent != null)
            {
                Visit(attachEvent.Event, action);
                Visit(attachEvent.Listener, action);
                return;
            }
            CodeAttributeArgument argument = obj as CodeAttributeArgument;
            if (argument != null)
            {
                Visit(argument.Value, action);
                return;
            }
            CodeAttributeDeclaration attribute = obj as CodeAttributeDeclaration;
            if (attribute != null)
            {
                Visit(attribute.Arguments, action);
                Visit(attribute.AttributeType, action);
                return;
            }
            CodeBinaryOperatorExpression operatorExpression = obj as CodeBinaryOperatorExpression;
            if (operatorExpression != null)
            {
                Visit(operatorExpression.Left, action);
                Visit(operatorExpression.Right, action);
                return;
            }
            CodeCastExpression cast = obj as CodeCastExpression;
            if (cast != null)
            {
                Visit(cast.Expression, action);
                Visit(cast.TargetType, action);
                return;
            }
            CodeCatchClause catchClause = obj as CodeCatchClause;
            if (catchClause != null)
            {
                Visit(catchClause.CatchExceptionType, action);
                Visit(catchClause.Statements, action);
                return;
            }
            // comment.Comment is a CodeComment, which matches no branch and is not a collection,
            // so the action sees it and the walk stops there.
            CodeCommentStatement comment = obj as CodeCommentStatement;
            if (comment != null)
            {
                Visit(comment.Comment, action);
                return;
            }
            CodeCompileUnit unit = obj as CodeCompileUnit;
            if (unit != null)
            {
                Visit(unit.Namespaces, action);
                return;
            }
            CodeConditionStatement condition = obj as CodeConditionStatement;
            if (condition != null)
            {
                // The true branch is visited before the false branch, and the condition expression
                // last.
                Visit(condition.TrueStatements, action);
                Visit(condition.FalseStatements, action);
                Visit(condition.Condition, action);
                return;
            }
            CodeConstructor constructor = obj as CodeConstructor;
            if (constructor != null)
            {
                Visit(constructor.BaseConstructorArgs, action);
                Visit(constructor.ChainedConstructorArgs, action);
                return;
            }
            CodeDefaultValueExpression defaultValue = obj as CodeDefaultValueExpression;
            if (defaultValue != null)
            {
                Visit(defaultValue.Type, action);
                return;
            }
            CodeDelegateCreateExpression delegateCreate = obj as CodeDelegateCreateExpression;
            if (delegateCreate != null)
            {
                Visit(delegateCreate.DelegateType, action);
                Visit(delegateCreate.TargetObject, action);
                return;
            }
            CodeDelegateInvokeExpression delegateInvoke = obj as CodeDelegateInvokeExpression;
            if (delegateInvoke != null)
            {
                Visit(delegateInvoke.Parameters, action);
                Visit(delegateInvoke.TargetObject, action);
                return;
            }
            CodeDirectionExpression direction = obj as CodeDirectionExpression;
            if (direction != null)
            {
                Visit(direction.Expression, action);
                return;
            }
            CodeEventReferenceExpression eventRef = obj as CodeEventReferenceExpression;
            if (eventRef != null)
            {
                Visit(eventRef.TargetObject, action);
                return;
            }
            CodeExpressionStatement expr = obj as CodeExpressionStatement;
            if (expr != null)
            {
                Visit(expr.Expression, action);
                return;
            }
            CodeFieldReferenceExpression fieldRef = obj as CodeFieldReferenceExpression;
            if (fieldRef != null)
            {
                Visit(fieldRef.TargetObject, action);
                return;
            }
            CodeIndexerExpression indexer = obj as CodeIndexerExpression;
            if (indexer != null)
            {
                Visit(indexer.Indices, action);
                Visit(indexer.TargetObject, action);
                return;
            }
            CodeIterationStatement iteration = obj as CodeIterationStatement;
            if (iteration != null)
            {
                // Increment is visited before init here, the reverse of the order VisitStatements
                // reports them in.
                Visit(iteration.IncrementStatement, action);
                Visit(iteration.InitStatement, action);
                Visit(iteration.Statements, action);
                Visit(iteration.TestExpression, action);
                return;
            }
            CodeLabeledStatement labeled = obj as CodeLabeledStatement;
            if (labeled != null)
            {
                Visit(labeled.Statement, action);
                return;
            }
            CodeMethodInvokeExpression invoke = obj as CodeMethodInvokeExpression;
            if (invoke != null)
            {
                Visit(invoke.Method, action);
                Visit(invoke.Parameters, action);
                return;
            }
            CodeMethodReferenceExpression methodRef = obj as CodeMethodReferenceExpression;
            if (methodRef != null)
            {
                Visit(methodRef.TargetObject, action);
                Visit(methodRef.TypeArguments, action);
                return;
            }
            CodeMethodReturnStatement methodReturn = obj as CodeMethodReturnStatement;
            if (methodReturn != null)
            {
                Visit(methodReturn.Expression, action);
                return;
            }
            CodeNamespace @namespace = obj as CodeNamespace;
            if (@namespace != null)
            {
                Visit(@namespace.Comments, action);
                // A namespace is not a CodeTypeMember, so its comments are visited here rather
                // than in the member branch above.
                Visit(@namespace.Imports, action);
                Visit(@namespace.Types, action);
                return;
            }
            CodeObjectCreateExpression objectCreate = obj as CodeObjectCreateExpression;
            if (objectCreate != null)
            {
                Visit(objectCreate.CreateType, action);
                Visit(objectCreate.Parameters, action);
                return;
            }
            CodeParameterDeclarationExpression parameter = obj as CodeParameterDeclarationExpression;
            if (parameter != null)
            {
                Visit(parameter.CustomAttributes, action);
                Visit(parameter.Type, action);
                return;
            }
            CodePropertyReferenceExpression propertyRef = obj as CodePropertyReferenceExpression;
            if (propertyRef != null)
            {
                Visit(propertyRef.TargetObject, action);
                return;
            }
            CodeRemoveEventStatement removeEvent = obj as CodeRemoveEventStatement;
            if (removeEvent != null)
            {
                Visit(removeEvent.Event, action);
                Visit(removeEvent.Listener, action);
                return;
            }
            CodeThrowExceptionStatement throwException = obj as CodeThrowExceptionStatement;
            if (throwException != null)
            {
                Visit(throwException.ToThrow, action);
                return;
            }
            CodeTryCatchFinallyStatement tryCatch = obj as CodeTryCatchFinallyStatement;
            if (tryCatch != null)
            {
                Visit(tryCatch.CatchClauses, action);
                Visit(tryCatch.TryStatements, action);
                Visit(tryCatch.FinallyStatements, action);
                return;
            }
            CodeTypeDelegate typeDelegate = obj as CodeTypeDelegate;
            if (typeDelegate != null)
            {
                Visit(typeDelegate.Parameters, action);
                Visit(typeDelegate.ReturnType, action);
                return;
            }
            CodeTypeOfExpression typeOf = obj as CodeTypeOfExpression;
            if (typeOf != null)
            {
                Visit(typeOf.Type, action);
                return;
            }
            CodeTypeParameter parameterType = obj as CodeTypeParameter;
            if (parameterType != null)
            {
                Visit(parameterType.Constraints, action);
                Visit(parameterType.CustomAttributes, action);
                return;
            }
            CodeTypeReferenceExpression typeReference = obj as CodeTypeReferenceExpression;
            if (typeReference != null)
            {
                Visit(typeReference.Type, action);
                return;
            }
            CodeVariableDeclarationStatement variableDecl = obj as CodeVariableDeclarationStatement;
            if (variableDecl != null)
            {
                Visit(variableDecl.InitExpression, action);
                Visit(variableDecl.Type, action);
                return;
            }

            // Collections such as CodeStatementCollection or CodeExpressionCollection reach this
            // last step; the collection itself has already been passed to the action above, and
            // each element is now walked in turn. Any other object, for example a variable
            // reference or primitive expression, gets only the action call.
            IEnumerable enumerable = obj as IEnumerable;
            if (enumerable != null)
            {
                foreach (object v in enumerable)
                {
                    Visit(v, action);
                }
            }
        }

        /// <summary>
        /// Visits the statements contained in <paramref name="statements"/>.
        /// </summary>
        public static void VisitStatements(CodeStatementCollection statements, Action<CodeStatementAndParent> action)
        {
            // The action is required; a null collection visits nothing.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            if (statements == null)
            {
                return;
            }

            // The statements are copied to a list first so the action may insert into or remove
            // from statements without breaking this loop; statements added to the collection
            // during the walk are not visited at this level.
            List<CodeStatement> list = new List<CodeStatement>();
            foreach (CodeStatement statement in statements)
            {
                list.Add(statement);
            }
            foreach (CodeStatement statement in list)
            {
                // Each statement is reported with the collection holding it, which is what lets a
                // caller find its index and insert next to it.
                CodeStatementAndParent sp = new CodeStatementAndParent();
                sp.Statement = statement;
                sp.Parent = statements;
                action(sp);

                // statement is a CodeStatement, so this resolves to the CodeObject overload, which
                // descends into nested statement collections; the outer statement is reported
                // before the statements nested in it.
                VisitStatements(statement, action);
            }
        }

        /// <summary>
        /// Visits the statements contained in <paramref name="obj"/>.
        /// </summary>
        public static void VisitStatements(CodeObject obj, Action<CodeStatementAndParent> action)
        {
            // The action is required and a null obj visits nothing. Statement kinds without a
            // branch below, such as expression or return statements, end the walk at that
            // statement.
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            if (obj == null)
            {
                return;
            }

            CodeMemberMethod member = obj as CodeMemberMethod;
            if (member != null)
            {
                VisitStatements(member.Statements, action);
                return;
            }

            CodeMemberProperty property = obj as CodeMemberProperty;
            if (property != null)
            {
                // Accessor bodies are walked only when HasGet or HasSet is true, the getter before
                // the setter.
                if (property.HasGet)
                {
                    VisitStatements(property.GetStatements, action);
                }
                if (property.HasSet)
                {
                    VisitStatements(property.SetStatements, action);
                }
                return;
            }

            CodeConditionStatement condition = obj as CodeConditionStatement;
            if (condition != null)
            {
                VisitStatements(condition.TrueStatements, action);
                VisitStatements(condition.FalseStatements, action);
                return;
            }

            CodeIterationStatement iteration = obj as CodeIterationStatement;
            if (iteration != null)
            {
                // The init and increment statements are single statements rather than members of a
                // collection, so they are reported with no Parent; a caller that inserts next to a
                // reported statement, as AddCodeBeforeReturn does, must skip those entries. They
                // are reported even when null, and their own contents are not walked.
                CodeStatementAndParent sp = new CodeStatementAndParent();
                sp.Statement = iteration.InitStatement;
                action(sp);
                sp = new CodeStatementAndParent();
                sp.Statement = iteration.IncrementStatement;
                action(sp);
                // Only the loop body is walked as a collection, so its statements keep the body as
                // their Parent.
                VisitStatements(iteration.Statements, action);
                return;
            }

            CodeTryCatchFinallyStatement tryCatchFinally = obj as CodeTryCatchFinallyStatement;
            if (tryCatchFinally != null)
            {
                // The order is the try block, then each catch clause's statements, then the
                // finally block.
                VisitStatements(tryCatchFinally.TryStatements, action);
                foreach (CodeCatchClause clause in tryCatchFinally.CatchClauses)
                {
                    VisitStatements(clause.Statements, action);
                }
                VisitStatements(tryCatchFinally.FinallyStatements, action);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="CodeTypeReference"/> is a nested type of the <paramref name="nested"/>.
        /// </summary>
        /// <returns>True if <paramref name="type"/> is a nested of <paramref name="nested"/>, false otherwise.</returns>
        public static bool IsNestedType(CodeTypeReference type, CodeTypeReference nested, LanguageCode languageCode)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (nested == null)
            {
                throw new ArgumentNullException("nested");
            }
            // Both references are turned into names by GetTypeName for languageCode, so the test
            // runs on the text each reference produces for that language.
            return IsNestedType(GetTypeName(type, languageCode), GetTypeName(nested, languageCode));
        }

        /// <summary>
        /// Determines whether the specified string is a nested type of the <paramref name="nested"/>.
        /// </summary>
        /// <returns>True if <paramref name="type"/> is a nested of <paramref name="nested"/>, false otherwise.</returns>
        public static bool IsNestedType(string type, string nested)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (nested == null)
            {
                throw new ArgumentNullException("nested");
            }
            // nested must be longer than type, so equal names are never nested in each other, and
            // the character at type.Length can then be read without going out of range.
            if (nested.Length <= type.Length)
            {
                return false;
            }
            // The character right after the prefix must be '.' or '+', the separators between an
            // outer and an inner type name; this keeps 'A.BC' from matching type 'A.B'.
            if (nested[type.Length] != '.' && nested[type.Length] != '+')
            {
                return false;
            }
            // Only the first type.Length characters are compared, ignoring case under the current
            // culture. Example: type 'Ns.Outer' and nested 'ns.outer+Inner': 14 > 8, character 8
            // is '+', and the prefixes match ignoring case, so the result is true. Deeper names
            // such as 'Ns.Outer.A.B' also return true.
            return string.Compare(nested, 0, type, 0, type.Length, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Tests for exactly two leading underscores followed by another character: '__x' gives
        /// true, while '___x', '_x' and any value shorter than three characters give false. value
        /// must not be null; CreateCSharpEscapedIdentifier checks that before calling.
        /// </summary>
        private static bool IsPrefixTwoUnderscore(string value)
        {
            if (value.Length < 3)
            {
                return false;
            }
            return value[0] == '_' && value[1] == '_' && value[2] != '_';
        }

        /// <summary>
        /// Determines whether the specified value is a keyword.
        /// </summary>    
        /// <param name="language">The compiler.</param>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the specified value is a keyword, false otherwise.</returns>
        public static bool IsKeyword(LanguageCode language, string value)
        {
            // A null value is not a keyword in either language.
            if (value == null)
            {
                return false;
            }

            // Only VisualBasic selects the Visual Basic set; every other LanguageCode value,
            // CSharp included, is checked against the C# set.
            switch (language)
            {
                case LanguageCode.VisualBasic:
                    return _vbKeywords.Contains(value);

                default:
                    return _csharpKeywords.Contains(value);
            }
        }

        /// <summary>
        /// Creates an escaped identifier.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="name">The name.</param>
        /// <returns>The identifier.</returns>
        public static string CreateEscapedIdentifier(LanguageCode language, string name)
        {
            // As in IsKeyword, any language other than VisualBasic gets C# escaping, so 'class'
            // becomes '@class' rather than '[class]'.
            if (language == LanguageCode.VisualBasic)
            {
                return CreateVisualBasicEscapedIdentifier(name);
            }

            return CreateCSharpEscapedIdentifier(name);
        }

        /// <summary>
        /// Creates an escaped Visual Basic identifier.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The identifier.</returns>
        public static string CreateVisualBasicEscapedIdentifier(string name)
        {
            // A null name passes through as null.
            if (name == null)
            {
                return null;
            }

            // Keywords are wrapped in square brackets, matched without regard to case: 'Class'
            // becomes '[Class]'. The name is tested whole, so a dotted name such as 'A.Class'
            // comes back unchanged, unlike in the C# version.
            if (IsKeyword(LanguageCode.VisualBasic, name))
            {
                return "[" + name + "]";
            }

            return name;
        }

        /// <summary>
        /// Creates an escaped C# identifier.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The identifier.</returns>
        public static string CreateCSharpEscapedIdentifier(string name)
        {
            if (name == null)
            {
                return null;
            }

            // A whole name that is a C# keyword or starts with exactly two underscores gets an @
            // prefix: 'class' becomes '@class' and '__value' becomes '@__value'.
            if (IsKeyword(LanguageCode.CSharp, name) || IsPrefixTwoUnderscore(name))
            {
                return "@" + name;
            }

            string[] parts = name.Split('.');
            if (parts.Length > 1)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string part in parts)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('.');
                    }
                    sb.Append(CreateCSharpEscapedIdentifier(part));
                }
                return sb.ToString();
            }

            return name;
        }

        /// <summary>
        /// Gets the private event text.
        /// </summary>
        /// <returns>Returns the generic part of the explicit implementation.</returns>
        public static string GetPrivateEventText(LanguageCode language, string implementationType, string returnType, string name, out string privateMemberName)
        {
            // Dispatches by language in the same way as CreateEscapedIdentifier; both versions set
            // privateMemberName by the same rule.
            if (language == LanguageCode.VisualBasic)
            {
                return GetVisualBasicPrivateEventText(implementationType, returnType, name, out privateMemberName);
            }
            return GetCSharpPrivateEventText(implementationType, returnType, name, out privateMemberName);
        }

        /// <summary>
        /// Gets the private C# event text.
        /// </summary>
        /// <returns>Returns the generic part of the explicit implementation.</returns>
        public static string GetCSharpPrivateEventText(string implementationType, string returnType, string name, out string privateMemberName)
        {
            if (implementationType == null)
            {
                throw new ArgumentNullException("implementationType");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // The backing field name is '_h' followed by Crc32.Compute of implementationType + '.'
            // + name, so it is computed from the interface type and event name alone, not from
            // returnType.
            privateMemberName = "_h" + Crc32.Compute(implementationType + '.' + name);
            // The text is a private delegate field plus an explicit interface event whose add and
            // remove accessors combine and remove handlers on that field, indented eight spaces.
            // Example: 'IFoo', 'EventHandler', 'Changed' gives 'private EventHandler _hN;', a
            // blank line, then 'event EventHandler
            // IFoo.Changed{add{_hN+=value;}remove{_hN-=value;}}', where N is the computed value.
            return "        private " + returnType + " " + privateMemberName + ";" + Environment.NewLine + Environment.NewLine + "        event " + returnType + " " + implementationType + "." + name + "{add{" + privateMemberName + "+=value;}remove{" + privateMemberName + "-=value;}}";
        }

        /// <summary>
        /// Gets the private Visual Basic event text.
        /// </summary>
        /// <returns>Returns the generic part of the explicit implementation.</returns>
        public static string GetVisualBasicPrivateEventText(string implementationType, string returnType, string name, out string privateMemberName)
        {
            if (implementationType == null)
            {
                throw new ArgumentNullException("implementationType");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // The field name follows the same '_h' rule as the C# version, so the same
            // implementationType and name yield the same privateMemberName in both languages.
            privateMemberName = "_h" + Crc32.Compute(implementationType + '.' + name);
            // Only a private field declaration, typed As Object, is produced here; no event
            // declaration is part of this text.
            return "        Private " + privateMemberName + " As Object";
        }

        /// <summary>
        /// Gets the private Visual Basic event text.
        /// </summary>
        /// <param name="implementationTypeFullName">Full name of the implementation type.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="name">The name.</param>
        /// <returns>Returns the generic part of the explicit implementation.</returns>
        public static string GetPrivateVisualBasicEventText(string implementationTypeFullName, string returnType, string eventName, string name)
        {
            if (implementationTypeFullName == null)
            {
                throw new ArgumentNullException("implementationTypeFullName");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (eventName == null)
            {
                throw new ArgumentNullException("eventName");
            }

            // eventName names the declared event and name the interface member it implements, so
            // the two can differ. Example: 'IFoo', 'EventHandler', 'FooChanged', 'Changed'
            // produces 'Private Event FooChanged As EventHandler Implements IFoo.Changed'.
            return "Private Event " + eventName + " As " + returnType + " Implements " + implementationTypeFullName + '.' + name;
        }

        /// <summary>
        /// Gets the Visual basic event text.
        /// </summary>
        /// <param name="implementationTypeFullName">Full name of the implementation type.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="name">The name.</param>
        /// <returns>The event text.</returns>
        public static string GetVisualBasicEventText(string implementationTypeFullName, string returnType, string name)
        {
            if (implementationTypeFullName == null)
            {
                throw new ArgumentNullException("implementationTypeFullName");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The event is public and takes the interface member's own name. Example: 'Ns.IFoo',
            // 'System.EventHandler', 'Changed' gives 'Public Event Changed As System.EventHandler
            // Implements Ns.IFoo.Changed'.
            return "Public Event " + name + " As " + returnType + " Implements " + implementationTypeFullName + '.' + name;
        }

        /// <summary>
        /// Gets the visual basic event text.
        /// </summary>
        /// <param name="implementationTypeFullName">Full name of the implementation type.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="name">The name.</param>
        /// <returns>The event text.</returns>
        public static string GetVisualBasicEventText(string implementationTypeFullName, Type returnType, string name)
        {
            if (implementationTypeFullName == null)
            {
                throw new ArgumentNullException("implementationTypeFullName");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Same text as the string overload, with the event type written by its Type.FullName,
            // which includes the namespace.
            return "Public Event " + name + " As " + returnType.FullName + " Implements " + implementationTypeFullName + '.' + name;
        }

        /// <summary>
        /// Gets the visual basic event text.
        /// </summary>
        /// <param name="implementationTypeFullName">Full name of the implementation type.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="name">The name.</param>
        /// <returns>The event text.</returns>
        public static string GetVisualBasicEventText(string implementationTypeFullName, CodeTypeReference returnType, string name)
        {
            if (implementationTypeFullName == null)
            {
                throw new ArgumentNullException("implementationTypeFullName");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Here the event type name is the reference's BaseType string as stored.
            return "Public Event " + name + " As " + returnType.BaseType + " Implements " + implementationTypeFullName + "." + name;
        }

        /// <summary>
        /// Gets the visual basic event text.
        /// </summary>
        /// <param name="implementationType">Full name of the implementation type.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="name">The name.</param>
        /// <returns>The event text.</returns>
        public static string GetVisualBasicEventText(Type implementationType, CodeTypeReference returnType, string name)
        {
            if (implementationType == null)
            {
                throw new ArgumentNullException("implementationType");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The implemented interface is written by its Type.FullName and the event type by the
            // reference's BaseType.
            return "Public Event " + name + " As " + returnType.BaseType + " Implements " + implementationType.FullName + "." + name;
        }

        /// <summary>
        /// Gets the visual basic event text.
        /// </summary>
        /// <param name="implementationType">Full name of the implementation type.</param>
        /// <param name="returnType">Type of the return.</param>
        /// <param name="name">The name.</param>
        /// <returns>The event text.</returns>
        public static string GetVisualBasicEventText(Type implementationType, Type returnType, string name)
        {
            if (implementationType == null)
            {
                throw new ArgumentNullException("implementationType");
            }
            if (returnType == null)
            {
                throw new ArgumentNullException("returnType");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Both the event type and the implemented interface are written by their
            // Type.FullName.
            return "Public Event " + name + " As " + returnType.FullName + " Implements " + implementationType.FullName + "." + name;
        }

        /// <summary>
        /// Gets the cast expression of the <paramref name="expression"/>.
        /// </summary>
        public static CodeExpression GetCastExpression(CodeExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            
            // Only primitive expressions are wrapped; any other expression is returned as given.
            CodePrimitiveExpression primitive = expression as CodePrimitiveExpression;
            if (primitive == null)
            {
                return expression;
            }
            // A null primitive has no runtime type to cast to, so it is returned unchanged.
            if (primitive.Value == null)
            {
                return expression;
            }
            // The cast target is the CLR type of the stored value, and the same primitive object
            // becomes the operand of the cast. Example: a primitive holding 5L becomes a cast to
            // System.Int64 around 5L, and one holding "x" becomes a cast to System.String.
            return new CodeCastExpression(primitive.Value.GetType(), primitive);
        }
    }
}
