/*
 * Deep-copies System.CodeDom graphs of attributes, type members, statements and expressions, with
 * a CodeCloneMode bit set deciding which parts come along. The Clone overloads test the runtime
 * type of a node and rebuild it as a new CodeDom object, passing its child expressions, statements
 * and type references to the matching overloads. Private Copy helpers append into an existing
 * target collection, while the array-returning Clone helpers feed CodeDom constructors that take
 * arrays. Per-node flags read through UserData.GetCloneableMode let a statement or expression be
 * dropped, kept whole, or, for a condition, replaced by the contents of its branches. Expression
 * and statement kinds outside the dispatch lists come back as the same instance, while unknown
 * type member kinds raise NotSupportedException.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using GalreTo.Model.Code;
    using System.Collections;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Reflection;

    public sealed partial class CodeDomUtilities
    {
        /// <summary>
        /// Builds a new collection from the clone of each attribute that the mode admits, in source
        /// order. An empty source gives an empty collection, and a null source throws.
        /// </summary>
        public static CodeAttributeDeclarationCollection Clone(LanguageCode language, CodeAttributeDeclarationCollection attributes, CodeCloneMode cloneMode)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            // Null results from attributes filtered out by the mode are skipped; every other
            // source item is added.
            CodeAttributeDeclarationCollection result = new CodeAttributeDeclarationCollection();
            foreach (CodeAttributeDeclaration decl in attributes)
            {
                CodeAttributeDeclaration newDecl = Clone(language, decl, cloneMode);
                if (newDecl != null)
                {
                    result.Add(newDecl);
                }
            }
            return result;
        }

        /// <summary>
        /// Decides from two flags whether the attribute survives. With DataObjectAttributes set,
        /// attributes that IsDataObjectAttribute accepts are kept, and any other attribute also
        /// needs CustomAttributes. Without DataObjectAttributes, CustomAttributes alone decides for
        /// every attribute. For example, a mode holding only DataObjectAttributes keeps a
        /// data-object attribute and returns null for all others, while a mode with neither flag
        /// returns null for every attribute. A surviving attribute gets a cloned AttributeType, the
        /// source Name and a clone of each argument.
        /// </summary>
        public static CodeAttributeDeclaration Clone(LanguageCode language, CodeAttributeDeclaration attribute, CodeCloneMode cloneMode)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }
            if ((cloneMode & CodeCloneMode.DataObjectAttributes) == CodeCloneMode.DataObjectAttributes)
            {
                if (!IsDataObjectAttribute(attribute) && (cloneMode & CodeCloneMode.CustomAttributes) == 0)
                {
                    return null;
                }
            }
            else if ((cloneMode & CodeCloneMode.CustomAttributes) == 0)
            {
                return null;
            }
            CodeAttributeDeclaration newAttribute = new CodeAttributeDeclaration(Clone(language, attribute.AttributeType, cloneMode));
            // Name is set from the source after construction, so the clone carries the source's
            // exact name whatever the constructor derived from the type reference.
            newAttribute.Name = attribute.Name;
            foreach (CodeAttributeArgument arg in attribute.Arguments)
            {
                newAttribute.Arguments.Add(Clone(language, arg, cloneMode));
            }
            return newAttribute;
        }

        /// <summary>
        /// Appends admitted attribute clones to an existing target without clearing it first.
        /// Attributes that the mode rejects are skipped, using the same filter as the public
        /// collection overload.
        /// </summary>
        private static void Copy(LanguageCode language, CodeAttributeDeclarationCollection source, CodeAttributeDeclarationCollection target, CodeCloneMode cloneMode)
        {
            foreach (CodeAttributeDeclaration attribute in source)
            {
                CodeAttributeDeclaration newAttribute = Clone(language, attribute, cloneMode);
                if (newAttribute != null)
                {
                    target.Add(newAttribute);
                }
            }
        }

        /// <summary>
        /// Appends one clone per source reference, so target grows by exactly source.Count. No
        /// filtering applies to type references.
        /// </summary>
        private static void Copy(LanguageCode language, CodeTypeReferenceCollection source, CodeTypeReferenceCollection target, CodeCloneMode cloneMode)
        {
            foreach (CodeTypeReference r in source)
            {
                target.Add(Clone(language, r, cloneMode));
            }
        }

        /// <summary>
        /// Rebuilds each parameter as a new object with the same Name, Type and Direction. Its
        /// custom attributes pass through the attribute filter above, so the new parameter can
        /// carry fewer of them than the source.
        /// </summary>
        private static void Copy(LanguageCode language, CodeParameterDeclarationExpressionCollection source, CodeParameterDeclarationExpressionCollection target, CodeCloneMode cloneMode)
        {
            foreach (CodeParameterDeclarationExpression exp in source)
            {
                CodeParameterDeclarationExpression newExp = new CodeParameterDeclarationExpression();
                newExp.Name = exp.Name;
                newExp.Type = exp.Type;
                newExp.Direction = exp.Direction;
                Copy(language, exp.CustomAttributes, newExp.CustomAttributes, cloneMode);
                target.Add(newExp);
            }
        }

        /// <summary>
        /// Rebuilds each generic parameter with its name, its new() constraint flag, its filtered
        /// attributes and its cloned constraint references, and appends it to target in source
        /// order.
        /// </summary>
        private static void Copy(LanguageCode language, CodeTypeParameterCollection source, CodeTypeParameterCollection target, CodeCloneMode cloneMode)
        {
            foreach (CodeTypeParameter tp in source)
            {
                CodeTypeParameter newTp = new CodeTypeParameter();
                newTp.Name = tp.Name;
                newTp.HasConstructorConstraint = tp.HasConstructorConstraint;
                Copy(language, tp.CustomAttributes, newTp.CustomAttributes, cloneMode);
                Copy(language, tp.Constraints, newTp.Constraints, cloneMode);
                target.Add(newTp);
            }
        }

        /// <summary>
        /// Tests the runtime type of member and builds a new member of that kind, carrying over
        /// signature parts such as types, parameters and type parameters. Bodies and nested members
        /// depend on mode flags. Statements admits method, constructor and property bodies and
        /// field initializers, and TypeMembers admits nested members.
        /// DontClonePrivateImplementationType leaves PrivateImplementationType unassigned. Any kind
        /// not tested here throws NotSupportedException.
        /// </summary>
        private static CodeTypeMember CloneMember(LanguageCode language, CodeTypeMember member, CodeCloneMode cloneMode)
        {
            // Constructors are tested before CodeMemberMethod because CodeConstructor derives from
            // it. Testing for a method first would turn a constructor into a plain method.
            CodeConstructor constructor = member as CodeConstructor;
            if (constructor != null)
            {
                CodeConstructor newConstructor = new CodeConstructor();
                Copy(language, constructor.Parameters, newConstructor.Parameters, cloneMode);
                Copy(language, constructor.TypeParameters, newConstructor.TypeParameters, cloneMode);
                if ((cloneMode & CodeCloneMode.Statements) == CodeCloneMode.Statements)
                {
                    // The overload that fills a target populates the constructor's own Statements
                    // collection. It clears that new, empty collection first unless DontClearFirst
                    // is in the mode.
                    Clone(language, constructor.Statements, newConstructor.Statements, cloneMode);
                }
                return newConstructor;
            }
            CodeMemberEvent codeEvent = member as CodeMemberEvent;
            if (codeEvent != null)
            {
                CodeMemberEvent newEvent = new CodeMemberEvent();
                // When the flag is set, the new event keeps whatever PrivateImplementationType the
                // CodeMemberEvent constructor gives it.
                if ((cloneMode & CodeCloneMode.DontClonePrivateImplementationType) == 0)
                {
                    newEvent.PrivateImplementationType = Clone(language, codeEvent.PrivateImplementationType, cloneMode);
                }
                newEvent.Type = Clone(language, codeEvent.Type, cloneMode);
                Copy(language, codeEvent.ImplementationTypes, newEvent.ImplementationTypes, cloneMode);
                return newEvent;
            }
            CodeMemberField field = member as CodeMemberField;
            if (field != null)
            {
                CodeMemberField newField = new CodeMemberField();
                // Without the Statements flag the new field gets no InitExpression, so a field
                // with an initializer comes out as a bare declaration of the cloned type.
                if ((cloneMode & CodeCloneMode.Statements) == CodeCloneMode.Statements)
                {
                    newField.InitExpression = Clone(language, field.InitExpression, cloneMode);
                }
                newField.Type = Clone(language, field.Type, cloneMode);
                return newField;
            }
            CodeMemberMethod method = member as CodeMemberMethod;
            if (method != null)
            {
                CodeMemberMethod newMethod = new CodeMemberMethod();
                if ((cloneMode & CodeCloneMode.DontClonePrivateImplementationType) == 0)
                {
                    newMethod.PrivateImplementationType = Clone(language, method.PrivateImplementationType, cloneMode);
                }
                newMethod.ReturnType = Clone(language, method.ReturnType, cloneMode);
                Copy(language, method.ImplementationTypes, newMethod.ImplementationTypes, cloneMode);
                Copy(language, method.ReturnTypeCustomAttributes, newMethod.ReturnTypeCustomAttributes, cloneMode);
                Copy(language, method.Parameters, newMethod.Parameters, cloneMode);
                Copy(language, method.TypeParameters, newMethod.TypeParameters, cloneMode);
                if ((cloneMode & CodeCloneMode.Statements) == CodeCloneMode.Statements)
                {
                    Clone(language, method.Statements, newMethod.Statements, cloneMode);
                }
                return newMethod;
            }
            CodeMemberProperty pr = member as CodeMemberProperty;
            if (pr != null)
            {
                CodeMemberProperty newProperty = new CodeMemberProperty();
                // HasGet and HasSet are copied whatever the mode. Without the Statements flag, the
                // accessors still exist but their statement collections stay empty.
                newProperty.HasGet = pr.HasGet;
                newProperty.HasSet = pr.HasSet;
                if ((cloneMode & CodeCloneMode.DontClonePrivateImplementationType) == 0)
                {
                    newProperty.PrivateImplementationType = Clone(language, pr.PrivateImplementationType, cloneMode);
                }
                newProperty.Type = Clone(language, pr.Type, cloneMode);
                Copy(language, pr.Parameters, newProperty.Parameters, cloneMode);
                Copy(language, pr.ImplementationTypes, newProperty.ImplementationTypes, cloneMode);
                if ((cloneMode & CodeCloneMode.Statements) == CodeCloneMode.Statements)
                {
                    // The get body is filled before the set body. Each one clears its own new,
                    // empty target first unless DontClearFirst is in the mode.
                    Clone(language, pr.GetStatements, newProperty.GetStatements, cloneMode);
                    Clone(language, pr.SetStatements, newProperty.SetStatements, cloneMode);
                }
                return newProperty;
            }
            CodeSnippetTypeMember snippet = member as CodeSnippetTypeMember;
            if (snippet != null)
            {
                // A snippet member is rebuilt from its raw Text only.
                return new CodeSnippetTypeMember(snippet.Text);
            }
            CodeTypeDeclaration type = member as CodeTypeDeclaration;
            if (type != null)
            {
                // Type declarations copy their kind flags, TypeAttributes, base types and type
                // parameters. Nested members pass through this same method, so nested types
                // recurse to any depth when TypeMembers is set.
                CodeTypeDeclaration newType = new CodeTypeDeclaration();
                newType.IsClass = type.IsClass;
                newType.IsEnum = type.IsEnum;
                newType.IsInterface = type.IsInterface;
                newType.IsPartial = type.IsPartial;
                newType.IsStruct = type.IsStruct;
                newType.TypeAttributes = type.TypeAttributes;
                Copy(language, type.BaseTypes, newType.BaseTypes, cloneMode);
                Copy(language, type.TypeParameters, newType.TypeParameters, cloneMode);
                if ((cloneMode & CodeCloneMode.TypeMembers) == CodeCloneMode.TypeMembers)
                {
                    foreach (CodeTypeMember currentMemberMember in type.Members)
                    {
                        newType.Members.Add(Clone(language, currentMemberMember, cloneMode));
                    }
                }
                return newType;
            }
            // Reached for any member kind not tested above.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Array form for CodeDom constructors that take CodeTypeReference[]. A null collection
        /// passes through as null. Every slot is filled, so the result length always equals
        /// types.Count.
        /// </summary>
        private static CodeTypeReference[] Clone(LanguageCode language, CodeTypeReferenceCollection types, CodeCloneMode cloneMode)
        {
            if (types == null)
            {
                return null;
            }
            CodeTypeReference[] newTypes = new CodeTypeReference[types.Count];
            for (int i = 0; i < types.Count; i++)
            {
                newTypes[i] = Clone(language, types[i], cloneMode);
            }
            return newTypes;
        }

        /// <summary>
        /// Array form for expression lists. Items flagged NotCloneable in their UserData are
        /// dropped, as are items whose clone is null, so the result can be shorter than the source.
        /// For example, a source of a, b, c with b flagged NotCloneable yields clones of a and c
        /// only. A null collection yields null.
        /// </summary>
        private static CodeExpression[] Clone(LanguageCode language, CodeExpressionCollection expressions, CodeCloneMode cloneMode)
        {
            if (expressions == null)
            {
                return null;
            }
            List<CodeExpression> newExpressions = new List<CodeExpression>();
            foreach (CodeExpression exp in expressions)
            {
                UserData.ClonableMode mode = UserData.GetCloneableMode(exp);
                if ((mode & UserData.ClonableMode.NotCloneable) != UserData.ClonableMode.NotCloneable)
                {
                    // Clone returns null only for a null item. Unknown kinds come back as the same
                    // instance and are kept.
                    CodeExpression c = Clone(language, exp, cloneMode);
                    if (c != null)
                    {
                        newExpressions.Add(c);
                    }
                }
            }
            return newExpressions.ToArray();
        }

        /// <summary>
        /// Clones an expression with everything it holds.
        /// </summary>
        public static CodeExpression Clone(LanguageCode language, CodeExpression expression)
        {
            return Clone(language, expression, CodeCloneMode.Clone);
        }

        /// <summary>
        /// Rebuilds expression according to its runtime type, cloning child expressions and type
        /// references through the matching overloads and reusing names, operators and literal
        /// values as they are. A null expression, or a kind not listed, falls to the final else and
        /// is returned unchanged. This is also how a null child, such as a missing TargetObject,
        /// stays null in the copy. A new node receives the source's Rule whatever the mode, and
        /// gets the other UserData entries only with the UserData flag.
        /// </summary>
        public static CodeExpression Clone(LanguageCode language, CodeExpression expression, CodeCloneMode cloneMode)
        {
            CodeExpression newExpression;
            if (expression is CodeArgumentReferenceExpression)
            {
                CodeArgumentReferenceExpression e = (CodeArgumentReferenceExpression)expression;
                newExpression = new CodeArgumentReferenceExpression(e.ParameterName);
            }
            else if (expression is CodeArrayCreateExpression)
            {
                CodeArrayCreateExpression e = (CodeArrayCreateExpression)expression;
                // Initializers go through the filtering array helper, so initializers flagged
                // NotCloneable vanish from the new array literal. Size and SizeExpression are set
                // after construction.
                newExpression = new CodeArrayCreateExpression(Clone(language, e.CreateType, cloneMode), Clone(language, e.Initializers, cloneMode));
                ((CodeArrayCreateExpression)newExpression).Size = e.Size;
                ((CodeArrayCreateExpression)newExpression).SizeExpression = Clone(language, e.SizeExpression, cloneMode);
            }
            else if (expression is CodeArrayIndexerExpression)
            {
                CodeArrayIndexerExpression e = (CodeArrayIndexerExpression)expression;
                newExpression = new CodeArrayIndexerExpression(Clone(language, e.TargetObject, cloneMode), Clone(language, e.Indices, cloneMode));
            }
            else if (expression is CodeBinaryOperatorExpression)
            {
                CodeBinaryOperatorExpression e = (CodeBinaryOperatorExpression)expression;
                newExpression = new CodeBinaryOperatorExpression(Clone(language, e.Left, cloneMode), e.Operator, Clone(language, e.Right, cloneMode));
            }
            else if (expression is CodeCastExpression)
            {
                CodeCastExpression e = (CodeCastExpression)expression;
                newExpression = new CodeCastExpression(Clone(language, e.TargetType, cloneMode), Clone(language, e.Expression, cloneMode));
            }
            else if (expression is CodeDelegateCreateExpression)
            {
                CodeDelegateCreateExpression e = (CodeDelegateCreateExpression)expression;
                newExpression = new CodeDelegateCreateExpression(Clone(language, e.DelegateType, cloneMode), Clone(language, e.TargetObject, cloneMode), e.MethodName);
            }
            else if (expression is CodeDelegateInvokeExpression)
            {
                CodeDelegateInvokeExpression e = (CodeDelegateInvokeExpression)expression;
                newExpression = new CodeDelegateInvokeExpression(Clone(language, e.TargetObject, cloneMode), Clone(language, e.Parameters, cloneMode));
            }
            else if (expression is CodeDirectionExpression)
            {
                CodeDirectionExpression e = (CodeDirectionExpression)expression;
                newExpression = new CodeDirectionExpression(e.Direction, Clone(language, e.Expression, cloneMode));
            }
            else if (expression is CodeEventReferenceExpression)
            {
                CodeEventReferenceExpression e = (CodeEventReferenceExpression)expression;
                newExpression = new CodeEventReferenceExpression(Clone(language, e.TargetObject, cloneMode), e.EventName);
            }
            else if (expression is CodeFieldReferenceExpression)
            {
                CodeFieldReferenceExpression e = (CodeFieldReferenceExpression)expression;
                newExpression = new CodeFieldReferenceExpression(Clone(language, e.TargetObject, cloneMode), e.FieldName);
            }
            else if (expression is CodeIndexerExpression)
            {
                CodeIndexerExpression e = (CodeIndexerExpression)expression;
                newExpression = new CodeIndexerExpression(Clone(language, e.TargetObject, cloneMode), Clone(language, e.Indices, cloneMode));
            }
            else if (expression is CodeMethodInvokeExpression)
            {
                CodeMethodInvokeExpression e = (CodeMethodInvokeExpression)expression;
                // Clone of a CodeMethodReferenceExpression returns a new node of that same type,
                // or null for a null Method, so the cast holds in both cases.
                newExpression = new CodeMethodInvokeExpression((CodeMethodReferenceExpression)Clone(language, e.Method, cloneMode), Clone(language, e.Parameters, cloneMode));
            }
            else if (expression is CodeMethodReferenceExpression)
            {
                CodeMethodReferenceExpression e = (CodeMethodReferenceExpression)expression;
                // TypeArguments keep their count, since the type reference array helper never
                // drops items.
                newExpression = new CodeMethodReferenceExpression(Clone(language, e.TargetObject, cloneMode), e.MethodName, Clone(language, e.TypeArguments, cloneMode));
            }
            else if (expression is CodeObjectCreateExpression)
            {
                CodeObjectCreateExpression e = (CodeObjectCreateExpression)expression;
                newExpression = new CodeObjectCreateExpression(Clone(language, e.CreateType, cloneMode), Clone(language, e.Parameters, cloneMode));
            }
            else if (expression is CodeParameterDeclarationExpression)
            {
                CodeParameterDeclarationExpression e = (CodeParameterDeclarationExpression)expression;
                CodeParameterDeclarationExpression newPde = new CodeParameterDeclarationExpression(Clone(language, e.Type, cloneMode), e.Name);
                newPde.Direction = e.Direction;
                Copy(language, e.CustomAttributes, newPde.CustomAttributes, cloneMode);
                newExpression = newPde;
            }
            else if (expression is CodePrimitiveExpression)
            {
                newExpression = new CodePrimitiveExpression(((CodePrimitiveExpression)expression).Value);
            }
            else if (expression is CodePropertyReferenceExpression)
            {
                newExpression = new CodePropertyReferenceExpression(Clone(language, ((CodePropertyReferenceExpression)expression).TargetObject, cloneMode), ((CodePropertyReferenceExpression)expression).PropertyName);
            }

            else if (expression is CodeSnippetExpression)
            {
                CodeSnippetExpression e = (CodeSnippetExpression)expression;
                CodeSnippetExpression newSnippetExpression = new CodeSnippetExpression(e.Value);
                // Forcing the UserData flag here makes a snippet's UserData entries follow it
                // whatever mode the caller passed. cloneMode is a by-value parameter, so the
                // caller's mode and sibling clones are unaffected.
                cloneMode = cloneMode | CodeCloneMode.UserData;
                newExpression = newSnippetExpression;
            }
            else if (expression is CodeTypeOfExpression)
            {
                newExpression = new CodeTypeOfExpression(Clone(language, ((CodeTypeOfExpression)expression).Type, cloneMode));
            }
            else if (expression is CodeTypeReferenceExpression)
            {
                newExpression = new CodeTypeReferenceExpression(Clone(language, ((CodeTypeReferenceExpression)expression).Type, cloneMode));
            }
            else if (expression is CodeVariableReferenceExpression)
            {
                newExpression = new CodeVariableReferenceExpression(((CodeVariableReferenceExpression)expression).VariableName);
            }
            else if (expression is CodeDefaultValueExpression)
            {
                // Built with an object initializer, because the type is assigned through the Type
                // property after the parameterless constructor runs.
                newExpression = new CodeDefaultValueExpression() { Type= Clone(language, ((CodeDefaultValueExpression)expression).Type, cloneMode) } ;
            }
            else
            {
                // Returning before the UserData steps leaves null and unknown kinds untouched, so
                // no Rule or entries are written onto the shared instance.
                return expression;
            }
            // The Rule tied to the source node is re-attached to the new node, so the clone keeps
            // that association even when the UserData flag is off.
            GalreTo.Model.Rule r = UserData.GetRule(expression);
            if (r != null)
            {
                UserData.SetRule(newExpression, r);
            }
            if ((cloneMode & CodeCloneMode.UserData) == CodeCloneMode.UserData)
            {
                // Entries are written through the indexer, so a key already on the new node is
                // overwritten instead of raising an error. Keys and values are the same objects as
                // on the source.
                foreach (DictionaryEntry e in expression.UserData)
                {
                    newExpression.UserData[e.Key] = e.Value;
                }
            }
            return newExpression;
        }

        /// <summary>
        /// Fills an existing target from source, applying each statement's cloneable mode.
        /// NotCloneable drops the statement, and Cloneable clones it whole. Otherwise a
        /// CodeConditionStatement contributes the contents of its true branch, its false branch or
        /// both, as chosen by CloneTrueStatements and CloneFalseStatements, in place of itself. Any
        /// other statement with none of these flags adds nothing. For example, with if (c) { A; }
        /// else { B; } marked CloneTrueStatements only, A lands in the target if its own mode
        /// admits it, and neither the condition nor B does.
        /// </summary>
        private static void Clone(LanguageCode language, CodeStatementCollection sourceStatements, CodeStatementCollection targetStatements, CodeCloneMode cloneMode)
        {
            if (sourceStatements == null)
            {
                // A null source returns before the clear, so target keeps its contents.
                return;
            }
            // Without DontClearFirst the target is emptied before filling. The true and false
            // branches of a condition are copied into the same target further down, so those
            // recursive calls pass DontClearFirst and keep what came before them.
            if ((cloneMode & CodeCloneMode.DontClearFirst) == 0)
            {
                targetStatements.Clear();
            }
            foreach (CodeStatement st in sourceStatements)
            {
                UserData.ClonableMode mode = UserData.GetCloneableMode(st);
                if ((mode & UserData.ClonableMode.NotCloneable) != UserData.ClonableMode.NotCloneable)
                {
                    if ((mode & UserData.ClonableMode.Cloneable) == UserData.ClonableMode.Cloneable)
                    {
                        targetStatements.Add(Clone(language, st, cloneMode));
                    }
                    else
                    {
                        CodeConditionStatement cs = st as CodeConditionStatement;
                        if (cs != null)
                        {
                            if ((mode & UserData.ClonableMode.CloneTrueStatements) == UserData.ClonableMode.CloneTrueStatements)
                            {
                                Clone(language, cs.TrueStatements, targetStatements, cloneMode | CodeCloneMode.DontClearFirst);
                            }
                            if ((mode & UserData.ClonableMode.CloneFalseStatements) == UserData.ClonableMode.CloneFalseStatements)
                            {
                                // The false branch is processed after the true one, so when both
                                // flags are set their statements appear in that order.
                                Clone(language, cs.FalseStatements, targetStatements, cloneMode | CodeCloneMode.DontClearFirst);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Array form of the same filtering, for constructors that take CodeStatement[]. It applies
        /// the same NotCloneable, Cloneable and branch rules but collects into a fresh list, so it
        /// has nothing to clear and ignores DontClearFirst. A null collection gives null, and
        /// branch results are appended with AddRange in true-then-false order.
        /// </summary>
        private static CodeStatement[] Clone(LanguageCode language, CodeStatementCollection statements, CodeCloneMode cloneMode)
        {
            if (statements == null)
            {
                return null;
            }
            List<CodeStatement> newStatements = new List<CodeStatement>();
            foreach (CodeStatement st in statements)
            {
                UserData.ClonableMode mode = UserData.GetCloneableMode(st);
                if ((mode & UserData.ClonableMode.NotCloneable) != UserData.ClonableMode.NotCloneable)
                {
                    if ((mode & UserData.ClonableMode.Cloneable) == UserData.ClonableMode.Cloneable)
                    {
                        newStatements.Add(Clone(language, st, cloneMode));
                    }
                    else
                    {
                        CodeConditionStatement cs = st as CodeConditionStatement;
                        if (cs != null)
                        {
                            if ((mode & UserData.ClonableMode.CloneTrueStatements) == UserData.ClonableMode.CloneTrueStatements)
                            {
                                newStatements.AddRange(Clone(language, cs.TrueStatements, cloneMode));
                            }
                            if ((mode & UserData.ClonableMode.CloneFalseStatements) == UserData.ClonableMode.CloneFalseStatements)
                            {
                                newStatements.AddRange(Clone(language, cs.FalseStatements, cloneMode));
                            }
                        }
                    }
                }
            }
            return newStatements.ToArray();
        }

        /// <summary>
        /// Copies Text and the DocComment flag into a new comment. statement must not be null,
        /// because its properties are read directly.
        /// </summary>
        private static CodeComment Clone(LanguageCode language, CodeComment statement, CodeCloneMode cloneMode)
        {
            return new CodeComment(statement.Text, statement.DocComment);
        }

        /// <summary>
        /// One clone per catch clause, keeping both order and count. A null collection gives null.
        /// </summary>
        private static CodeCatchClause[] Clone(LanguageCode language, CodeCatchClauseCollection clauses, CodeCloneMode cloneMode)
        {
            if (clauses == null)
            {
                return null;
            }
            CodeCatchClause[] newClauses = new CodeCatchClause[clauses.Count];
            for (int i = 0; i < clauses.Count; i++)
            {
                newClauses[i] = Clone(language, clauses[i], cloneMode);
            }
            return newClauses;
        }

        /// <summary>
        /// Rebuilds a catch clause from its local variable name, its cloned exception type and its
        /// body. The body passes through the filtering statement array helper.
        /// </summary>
        public static CodeCatchClause Clone(LanguageCode language, CodeCatchClause clause, CodeCloneMode cloneMode)
        {
            if (clause == null)
            {
                throw new ArgumentNullException("clause");
            }
            return new CodeCatchClause(clause.LocalName, Clone(language, clause.CatchExceptionType, cloneMode), Clone(language, clause.Statements, cloneMode));
        }

        /// <summary>
        /// Rebuilds statement according to its runtime type and passes child expressions,
        /// statements and type references to the matching overloads. A null statement throws. A
        /// kind not listed is returned as the same instance, and its UserData is left untouched.
        /// Nested statement lists go through the array helper, so statements flagged NotCloneable
        /// also disappear from the bodies of loops, conditions and try blocks.
        /// </summary>
        public static CodeStatement Clone(LanguageCode language, CodeStatement statement, CodeCloneMode cloneMode)
        {
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }
            CodeStatement newStatement;
            if (statement is CodeAssignStatement)
            {
                newStatement = new CodeAssignStatement(Clone(language, ((CodeAssignStatement)statement).Left, cloneMode), Clone(language, ((CodeAssignStatement)statement).Right, cloneMode));
            }
            else if (statement is CodeAttachEventStatement)
            {
                CodeAttachEventStatement s = (CodeAttachEventStatement)statement;
                // The cast back holds because Clone returns a new CodeEventReferenceExpression for
                // one, or null for a null Event.
                newStatement = new CodeAttachEventStatement((CodeEventReferenceExpression)Clone(language, s.Event, cloneMode), Clone(language, s.Listener, cloneMode));
            }
            else if (statement is CodeCommentStatement)
            {
                newStatement = new CodeCommentStatement(Clone(language, ((CodeCommentStatement)statement).Comment, cloneMode));
            }
            else if (statement is CodeConditionStatement)
            {
                CodeConditionStatement s = (CodeConditionStatement)statement;
                newStatement = new CodeConditionStatement(Clone(language, s.Condition, cloneMode), Clone(language, s.TrueStatements, cloneMode), Clone(language, s.FalseStatements, cloneMode));
            }
            else if (statement is CodeExpressionStatement)
            {
                newStatement = new CodeExpressionStatement(Clone(language, ((CodeExpressionStatement)statement).Expression, cloneMode));
            }
            else if (statement is CodeGotoStatement)
            {
                newStatement = new CodeGotoStatement(((CodeGotoStatement)statement).Label);
            }
            else if (statement is CodeIterationStatement)
            {
                CodeIterationStatement s = (CodeIterationStatement)statement;
                // InitStatement and IncrementStatement go through the overload that throws on
                // null, so each must be non-null here. The test expression may be null and then
                // stays null.
                newStatement = new CodeIterationStatement(Clone(language, s.InitStatement, cloneMode), Clone(language, s.TestExpression, cloneMode), Clone(language, s.IncrementStatement, cloneMode), Clone(language, s.Statements, cloneMode));
            }
            else if (statement is CodeLabeledStatement)
            {
                newStatement = new CodeLabeledStatement(((CodeLabeledStatement)statement).Label, ((CodeLabeledStatement)statement).Statement);
            }
            else if (statement is CodeMethodReturnStatement)
            {
                newStatement = new CodeMethodReturnStatement(Clone(language, ((CodeMethodReturnStatement)statement).Expression, cloneMode));
            }
            else if (statement is CodeRemoveEventStatement)
            {
                CodeRemoveEventStatement s = (CodeRemoveEventStatement)statement;
                // The event reference is rebuilt from its target object and event name, so s.Event
                // must be non-null here.
                newStatement = new CodeRemoveEventStatement(Clone(language, s.Event.TargetObject, cloneMode), s.Event.EventName, Clone(language, s.Listener, cloneMode));
            }
            else if (statement is CodeSnippetStatement)
            {
                CodeSnippetStatement s = (CodeSnippetStatement)statement;
                CodeSnippetStatement newSnippet = new CodeSnippetStatement(s.Value);
                // Snippet statements copy their UserData with Add whatever the mode. The new
                // snippet's dictionary starts empty, so no key collides. When the UserData flag is
                // also set, the later loop rewrites the same entries through the indexer.
                foreach (DictionaryEntry e in s.UserData)
                {
                    newSnippet.UserData.Add(e.Key, e.Value);
                }
                newStatement = newSnippet;
            }
            else if (statement is CodeThrowExceptionStatement)
            {
                newStatement = new CodeThrowExceptionStatement(((CodeThrowExceptionStatement)statement).ToThrow);
            }
            else if (statement is CodeTryCatchFinallyStatement)
            {
                CodeTryCatchFinallyStatement s = (CodeTryCatchFinallyStatement)statement;
                newStatement = new CodeTryCatchFinallyStatement(Clone(language, s.TryStatements, cloneMode), Clone(language, s.CatchClauses, cloneMode), Clone(language, s.FinallyStatements, cloneMode));
            }
            else if (statement is CodeVariableDeclarationStatement)
            {
                CodeVariableDeclarationStatement s = (CodeVariableDeclarationStatement)statement;
                // A null InitExpression stays null, because Clone returns null for it.
                newStatement = new CodeVariableDeclarationStatement() { InitExpression = Clone(language, s.InitExpression, cloneMode), Name = s.Name, Type = Clone(language, s.Type, cloneMode) };
            }
            else
            {
                return statement;
            }
            // The Rule is carried over for every newly built statement, independent of the
            // UserData flag.
            GalreTo.Model.Rule r = UserData.GetRule(statement);
            if (r != null)
            {
                UserData.SetRule(newStatement, r);
            }
            if ((cloneMode & CodeCloneMode.UserData) == CodeCloneMode.UserData)
            {
                foreach (DictionaryEntry e in statement.UserData)
                {
                    newStatement.UserData[e.Key] = e.Value;
                }
            }
            return newStatement;
        }

        /// <summary>
        /// Builds a generic type reference whose type arguments are the given names. A name ending
        /// in [] becomes a one-dimensional array of the name without that suffix. For example,
        /// GetGenericType("System.Collections.Generic.List`1", "int[]") gives one argument with
        /// element type int and rank 1. Only the final [] is removed, so "int[][]" becomes a rank-1
        /// array over "int[]". A null baseType, a null argument array or an empty one throws, and a
        /// null element fails at EndsWith.
        /// </summary>
        public static CodeTypeReference GetGenericType(string baseType, params string[] arguments)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            if (arguments.Length == 0)
            {
                throw new ArgumentException(null, "arguments");
            }
            CodeTypeReference ctr = new CodeTypeReference(baseType);
            foreach (string arg in arguments)
            {
                CodeTypeReference e;
                if (arg.EndsWith("[]"))
                {
                    e = new CodeTypeReference(arg.Substring(0, arg.Length - 2), 1);
                }
                else
                {
                    e = new CodeTypeReference(arg);
                }
                ctr.TypeArguments.Add(e);
            }
            return ctr;
        }

    }
}
