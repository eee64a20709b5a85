/*
 * Generates CodeDOM methods for model entity methods, plus the expression an entity-returning
 * method yields when it has no entity to return. CreateExternalRuleMethod emits a body that loads
 * the call's input values into an "arguments" dictionary and, unless the wrapper takes its
 * settings through its constructor, a "settings" dictionary. It then calls Invoke on a RuleWrapper
 * whose storage (local, instance field or static field) follows the method's binding type, copies
 * out values back from the dictionary, and returns the result. When external code is allowed,
 * enabled Executing rule calls are inserted just before the Invoke statement and Executed rule
 * calls are appended after it, so the recorded start index must be taken before Invoke is added.
 * CreateRawMethod builds the same kind of signature but uses the model's body text verbatim.
 */
using System;
using System.CodeDom;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;

using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Rules;
using GalreTo.Runtime.Utilities;
using Rule = GalreTo.Model.Rule;
using RuleWrapper = GalreTo.Runtime.RuleWrapper;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// CodeDOM producer extension for entities.
    /// </summary>
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Builds and adds to codeType a method whose generated body forwards its inputs to
        /// RuleWrapper.Invoke. ctor receives the wrapper initialisation only for Instance binding.
        /// enable is passed only to AddPrincipalPermissions. The returned CodeMemberMethod is the
        /// same object already placed in codeType.Members, so later changes by the caller show up
        /// in the type.
        /// </summary>
        internal static CodeMemberMethod CreateExternalRuleMethod(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, CodeConstructor ctor, Method method, EnableNodeCallback enable)
        {
            CodeMemberMethod codeMethod = new CodeMemberMethod();
            // Permission attributes taken from the method's rules go on first, ahead of the
            // documentation and the custom attributes.
            AddPrincipalPermissions(codeDomProducer, method.Rules.GetPrincipalPermissions(), codeMethod, enable);

            Helpers.AddCodeDoc(codeDomProducer, method, codeMethod);
            Helpers.AddCustomAttributes(codeDomProducer, codeMethod, method, AttributeContext.SummaryMethods);
          
            // The member is added and mapped to its model method through UserData before its name,
            // attributes and signature are set, so anything reading that mapping in between sees
            // an unfinished method.
            codeType.Members.Add(codeMethod);
            UserData.SetMethod(codeType, codeMethod, method);

            codeMethod.Name = method.Name;

            // A model method with a base method becomes an override, with Overloaded added as
            // well; otherwise the model's own attributes are used unchanged.
            if (method.BaseMethod != null)
            {
                codeMethod.Attributes = method.MemberAttributes | MemberAttributes.Override | MemberAttributes.Overloaded;
            }
            else
            {
                codeMethod.Attributes = method.MemberAttributes;
            }
            // Abstract and Final are cleared on both branches, so the emitted method always
            // carries a body and is never marked final.
            codeMethod.Attributes &= ~(MemberAttributes.Abstract | MemberAttributes.Final);

            codeMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName));

            // params
            foreach (MethodParameter parameter in method.Parameters)
            {
                // "this" parameters and parameters flagged with the Return option are left out of
                // the signature; "this" is supplied later from the instance itself.
                if (!parameter.IsThis && (parameter.Options & MethodParameterOptions.Return) != MethodParameterOptions.Return)
                {
                    CodeTypeReference type;
                    // A parameter bound to a project entity takes that entity's type, and any
                    // other parameter takes its own type.
                    if (parameter.ProjectEntity != null)
                    {
                        type = Helpers.GetType(codeDomProducer, parameter.ProjectEntity);
                    }
                    else
                    {
                        type = Helpers.GetType(codeDomProducer, parameter);
                    }

                    // A typeName attribute on the parameter's XML element, when present and
                    // non-empty, replaces the computed type reference with that raw type name.
                    string typeName = XmlUtilities.GetAttribute<string>(parameter.Element, "typeName", "http://www.sytara.com/codefluent/producers.model/2005/1", null, null);
                    CodeParameterDeclarationExpression p;
                    if (string.IsNullOrEmpty(typeName))
                    {
                        p = new CodeParameterDeclarationExpression(type, parameter.ParameterName);
                    }
                    else
                    {
                        p = new CodeParameterDeclarationExpression(typeName, parameter.ParameterName);
                    }
                    // The loop that copies out values at the end of the method acts only on
                    // parameters whose mapped direction is FieldDirection.Out.
                    p.Direction = Helpers.FieldDirectionFromParameterDirection(parameter.Direction);
                    Helpers.AddCustomAttributes(codeDomProducer, p.CustomAttributes, parameter, AttributeContext.SummaryActionArguments);
                    // This link lets the out-value loop recover the model parameter, and its
                    // default value and CLR type, from the emitted declaration.
                    UserData.SetParameter(p, parameter);
                    codeMethod.Parameters.Add(p);
                }
            }

            AddOutParametersDefaultValues(codeDomProducer, codeMethod, codeMethod.Statements);

            // local arguments dictionary
            CodeVariableDeclarationStatement arguments = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(OrderedDictionary), "arguments", new CodeObjectCreateExpression(typeof(OrderedDictionary), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(StringComparer)), StringComparison.CurrentCultureIgnoreCase.ToString())));
            codeMethod.Statements.Add(arguments);

            // local settings dictionary
            CodeExpression[] ctorSettings = GetRuleWrapperConstructorArguments(method);
            CodeVariableDeclarationStatement settings = null;
            if (ctorSettings == null)
            {
                settings = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(OrderedDictionary), "settings", new CodeObjectCreateExpression(typeof(OrderedDictionary), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(StringComparer)), StringComparison.CurrentCultureIgnoreCase.ToString())));
                codeMethod.Statements.Add(settings);

                foreach (Setting setting in method.Settings)
                {
                    // Each setting becomes one Add call with its name and typed value. Two
                    // settings whose names match ignoring case make the generated Add throw when
                    // the method runs.
                    codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(settings.Name), "Add", CodeDomUtilities.CreateCodePrimitiveExpression(setting.Name), CodeDomUtilities.CreateCodePrimitiveExpression(setting.TypedValue)));
                }
            }

            // parameterIndex walks codeMethod.Parameters, which leave out "this" and return
            // parameters, so it moves forward for every declared parameter. This keeps model
            // parameters and emitted parameters aligned.
            int parameterIndex = 0;
            for (int i = 0; i < method.Parameters.Count; i++)
            {
                // Only Input and InputOutput parameters are put into the arguments dictionary;
                // output-only parameters receive their values afterwards from it.
                if (method.Parameters[i].Direction == ParameterDirection.Input || method.Parameters[i].Direction == ParameterDirection.InputOutput)
                {
                    if (method.Parameters[i].IsThis)
                    {
                        // A "this" parameter is stored under the entity's name with the current
                        // instance as its value. It does not advance parameterIndex because it was
                        // never declared.
                        codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(arguments.Name), "Add", CodeDomUtilities.CreateCodePrimitiveExpression(method.Entity.Name), new CodeThisReferenceExpression()));
                    }
                    else
                    {
                        codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(arguments.Name), "Add", CodeDomUtilities.CreateCodePrimitiveExpression(method.Parameters[i].Name), new CodeArgumentReferenceExpression(codeMethod.Parameters[parameterIndex++].Name)));
                    }
                }
                else if (!method.Parameters[i].IsThis && (method.Parameters[i].Options & MethodParameterOptions.Return) != MethodParameterOptions.Return)
                {
                    parameterIndex++;
                }
            }

            // call
            CodeExpression wrapper;
            CodeVariableDeclarationStatement ret = null;

            CodeExpression[] wrapperArgs;
            int argIndex = 0;
            // Layout with conversion: [settings?] arguments, typeof(return type), null, default of
            // the return type, giving 5 entries or 4 without settings. Layout without conversion:
            // [settings?] arguments, giving 2 or 1. argIndex is the write cursor, so the settings
            // slot shifts everything after it by one.
            if (method.MustConvertReturnType && method.ReturnTypeName != null)
            {
                if (ctorSettings == null)
                {
                    wrapperArgs = new CodeExpression[5];
                    wrapperArgs[argIndex++] = new CodeVariableReferenceExpression(settings.Name);
                }
                else
                {
                    wrapperArgs = new CodeExpression[4];
                }
                wrapperArgs[argIndex++] = new CodeVariableReferenceExpression(arguments.Name);
                wrapperArgs[argIndex++] = new CodeTypeOfExpression(Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName));
                wrapperArgs[argIndex++] = CodeDomUtilities.CreateCodePrimitiveExpression(null);
                wrapperArgs[argIndex++] = Helpers.GetDefaultValue(codeDomProducer, Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName));
            }
            else
            {
                if (ctorSettings == null)
                {
                    wrapperArgs = new CodeExpression[2];
                    wrapperArgs[argIndex++] = new CodeVariableReferenceExpression(settings.Name);
                }
                else
                {
                    wrapperArgs = new CodeExpression[1];
                }
                wrapperArgs[argIndex++] = new CodeVariableReferenceExpression(arguments.Name);
            }

            // ret is declared only when there is a return type. Its presence decides whether
            // Invoke's result is assigned, whether Executed rules get and replace it, and whether
            // a return statement closes the body.
            if (method.ReturnTypeName != null)
            {
                ret = CodeDomUtilities.GetUniqueVariable(codeMethod, Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName), "ret");
                codeMethod.Statements.Add(ret);
            }

            int methodSourceStartIndex;
            switch (method.BindingType)
            {
                // A fresh local wrapper is created on every call, so no wrapper state survives
                // between calls.
                case MethodBindingType.Static: // new static instance on each call
                    CodeVariableDeclarationStatement wrapperVariable;
                    if (ctorSettings == null)
                    {
                        wrapperVariable = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(RuleWrapper), "wrapper", new CodeObjectCreateExpression(typeof(RuleWrapper)));
                    }
                    else
                    {
                        wrapperVariable = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(RuleWrapper), "wrapper", new CodeObjectCreateExpression(typeof(RuleWrapper), ctorSettings));
                    }
                    wrapper = new CodeVariableReferenceExpression(wrapperVariable.Name);
                    codeMethod.Statements.Add(wrapperVariable);

                    // The statement count at this point is where Invoke will go. Executing rule
                    // calls are inserted at this index so they run after the dictionaries are
                    // filled and the wrapper exists, but before Invoke.
                    methodSourceStartIndex = codeMethod.Statements.Count;

                    if (ret != null)
                    {
                        // The result is cast to the return type unless that type's name is exactly
                        // System.Object's full name, in which case it is assigned without a cast.
                        if (method.ReturnTypeName != typeof(object).FullName)
                        {
                            codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeCastExpression(Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(wrapperVariable.Name), "Invoke", wrapperArgs))));
                        }
                        else
                        {
                            codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(wrapperVariable.Name), "Invoke", wrapperArgs)));
                        }
                    }
                    else
                    {
                        codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(wrapperVariable.Name), "Invoke", wrapperArgs));
                    }
                    break;

                case MethodBindingType.Instance:
                case MethodBindingType.InstanceClass:
                    CodeMemberField memberField;
                    // Instance binding gives each method its own field, named from
                    // PermanentModelId in "N" form (32 hex digits, no hyphens), and its
                    // initialisation goes into the given constructor. It is flagged not cloneable
                    // through UserData, like the rule calls below.
                    if (method.BindingType == MethodBindingType.Instance)
                    {
                        memberField = new CodeMemberField(typeof(RuleWrapper), "_wrapper" + method.PermanentModelId.ToString("N"));
                        codeType.Members.Add(memberField);

                        CodeStatement wrapperInit;
                        if (ctorSettings == null)
                        {
                            wrapperInit = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), memberField.Name), new CodeObjectCreateExpression(typeof(RuleWrapper)));
                        }
                        else
                        {
                            wrapperInit = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), memberField.Name), new CodeObjectCreateExpression(typeof(RuleWrapper), ctorSettings));
                        }
                        UserData.SetCloneableMode(wrapperInit, UserData.ClonableMode.NotCloneable);
                        ctor.Statements.Add(wrapperInit);
                    }
                    else
                    {
                        // InstanceClass names the field from a hash of RuleClrTypeName, so methods
                        // that share a rule type resolve to the same name. This branch neither
                        // adds the field to codeType nor initialises it.
                        memberField = new CodeMemberField(typeof(RuleWrapper), "_wrapper" + ConvertUtilities.ComputeGuidHash(method.RuleClrTypeName).ToString("N"));
                    }
                    wrapper = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), memberField.Name);

                    // Adds the NonSerialized attribute to the field.
                    CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, memberField);

                    methodSourceStartIndex = codeMethod.Statements.Count;
                    if (ret != null)
                    {
                        if (method.ReturnTypeName != typeof(object).FullName)
                        {
                            codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeCastExpression(Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName), new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), memberField.Name), "Invoke", wrapperArgs))));
                        }
                        else
                        {
                            codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), memberField.Name), "Invoke", wrapperArgs)));
                        }
                    }
                    else
                    {
                        codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), memberField.Name), "Invoke", wrapperArgs));
                    }
                    break;

                case MethodBindingType.Type:
                case MethodBindingType.TypeClass:
                    // Type binding needs a static field created inline because there is no
                    // per-type constructor here. TypeClass, like InstanceClass, only derives a
                    // name from the hashed rule type and adds no field.
                    if (method.BindingType == MethodBindingType.Type)
                    {
                        // must be a static instance
                        // non ctor at type level, we need to create it right away
                        memberField = new CodeMemberField(typeof(RuleWrapper), "_swrapper" + method.PermanentModelId.ToString("N"));

                        memberField.Attributes = memberField.Attributes | MemberAttributes.Static;
                        codeType.Members.Add(memberField);

                        if (ctorSettings == null)
                        {
                            memberField.InitExpression = new CodeObjectCreateExpression(typeof(RuleWrapper));
                        }
                        else
                        {
                            memberField.InitExpression = new CodeObjectCreateExpression(typeof(RuleWrapper), ctorSettings);
                        }
                    }
                    else
                    {
                        memberField = new CodeMemberField(typeof(RuleWrapper), "_swrapper" + ConvertUtilities.ComputeGuidHash(method.RuleClrTypeName).ToString("N"));
                    }

                    // The static field is reached through the entity's full CLR type name rather
                    // than through this.
                    wrapper = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(method.Entity.ClrFullTypeName), memberField.Name);
                    CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, memberField);

                    methodSourceStartIndex = codeMethod.Statements.Count;
                    if (ret != null)
                    {
                        if (method.ReturnTypeName != typeof(object).FullName)
                        {
                            codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeCastExpression(Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName), new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(method.Entity.ClrFullTypeName), memberField.Name), "Invoke", wrapperArgs))));
                        }
                        else
                        {
                            codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(method.Entity.ClrFullTypeName), memberField.Name), "Invoke", wrapperArgs)));
                        }
                    }
                    else
                    {
                        codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(method.Entity.ClrFullTypeName), memberField.Name), "Invoke", wrapperArgs));
                    }
                    break;
                default:
                    // Any other binding type stops generation with NotSupportedException.
                    throw new NotSupportedException();
            }

            // propagate out arguments
            foreach (CodeParameterDeclarationExpression p in codeMethod.Parameters)
            {
                if (p.Direction == FieldDirection.Out)
                {
                    MethodParameter parameter = UserData.GetParameter(p);
                    if (parameter != null)
                    {
                        CodeExpression defaultExpression = Helpers.GetDefaultValue(codeDomProducer, parameter);
                        CodeIndexerExpression indexedArgument = new CodeIndexerExpression(new CodeArgumentReferenceExpression(arguments.Name), new CodeExpression[] { CodeDomUtilities.CreateCodePrimitiveExpression(p.Name) });
                        CodeMethodReferenceExpression changeType = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression("ConvertUtilities"), "ChangeType");
                        changeType.TypeArguments.Add(parameter.ClrFullTypeName);
                        codeMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(p.Name), new CodeMethodInvokeExpression(changeType, indexedArgument, defaultExpression)));
                    }
                }
            }

            // Rule-event calls are emitted only when the producer allows external code. rargcount
            // is 1 when a settings dictionary exists and 0 otherwise.
            if (codeDomProducer.MustAllowExternalCode)
            {
                int rargcount;
                if (settings == null)
                {
                    rargcount = 0;
                }
                else
                {
                    rargcount = 1;
                }

                // Every enabled Executing rule is inserted at the same index. Each insert
                // therefore lands ahead of the earlier ones, so these calls run in the reverse of
                // the order GetMethodEvents returns.
                foreach (Rule ruleTmp in method.Rules.GetMethodEvents(MethodEventType.Executing))
                {
                    if (codeDomProducer.IsEnabled(ruleTmp.Element))
                    {
                        // Size = Parameters.Count + 1 + rargcount: wrapper, optional settings and
                        // arguments, then parameters from index 1 on. Example: 3 parameters with
                        // settings give 5 slots: wrapper, settings, arguments, parameter 1 at [3]
                        // and parameter 2 at [4].
                        CodeExpression[] rargs = new CodeExpression[method.Parameters.Count + 1 + rargcount];

                        int rargIndex = 0;
                        rargs[rargIndex++] = wrapper;
                        if (settings != null)
                        {
                            rargs[rargIndex++] = new CodeVariableReferenceExpression(settings.Name);
                        }
                        rargs[rargIndex++] = new CodeVariableReferenceExpression(arguments.Name);

                        for (int j = 1; j < method.Parameters.Count; j++)
                        {
                            rargs[j + rargIndex - 1] = new CodeArgumentReferenceExpression(method.Parameters[j].Name);
                        }
                        // The rule's MethodName is used as a format string with the method name as
                        // {0}, and the resulting method is called on this.
                        CodeMethodInvokeExpression rule = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)ruleTmp.Instance).MethodName, method.Name), rargs);
                        UserData.SetCloneableMode(rule, UserData.ClonableMode.NotCloneable);
                        UserData.SetRule(rule, ruleTmp);
                        codeMethod.Statements.Insert(methodSourceStartIndex, new CodeExpressionStatement(rule));
                    }
                }

                // Enabled Executed rules are appended in order after Invoke and the out-value
                // copy, each one running after the one before it.
                foreach (Rule ruleTmp in method.Rules.GetMethodEvents(MethodEventType.Executed))
                {
                    if (codeDomProducer.IsEnabled(ruleTmp.Element))
                    {
                        CodeExpression[] rargs;
                        if (ret != null)
                        {
                            // With a return value there is one more slot, holding ret right after
                            // arguments, and the call's result is assigned back to ret, so each
                            // Executed rule can replace what the method returns.
                            rargs = new CodeExpression[method.Parameters.Count + 2 + rargcount];
                        }
                        else
                        {
                            rargs = new CodeExpression[method.Parameters.Count + 1 + rargcount];
                        }

                        int rargIndex = 0;
                        rargs[rargIndex++] = wrapper;
                        if (settings != null)
                        {
                            rargs[rargIndex++] = new CodeVariableReferenceExpression(settings.Name);
                        }
                        rargs[rargIndex++] = new CodeVariableReferenceExpression(arguments.Name);
                        if (ret != null)
                        {
                            rargs[rargIndex++] = new CodeVariableReferenceExpression(ret.Name);
                        }

                        for (int j = 1; j < method.Parameters.Count; j++)
                        {
                            rargs[j + rargIndex - 1] = new CodeArgumentReferenceExpression(method.Parameters[j].Name);
                        }
                        CodeStatement rule;
                        if (ret != null)
                        {
                            rule = new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)ruleTmp.Instance).MethodName, method.Name), rargs));
                        }
                        else
                        {
                            rule = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)ruleTmp.Instance).MethodName, method.Name), rargs));
                        }

                        UserData.SetCloneableMode(rule, UserData.ClonableMode.NotCloneable);
                        UserData.SetRule(rule, ruleTmp);
                        codeMethod.Statements.Add(rule);
                    }
                }
            }

            if (ret != null)
            {
                // The return comes last so that it yields ret as left by any Executed rules.
                codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression((ret.Name))));
            }

            return codeMethod;
        }
        
        /// <summary>
        /// Emits a method whose body is the model's raw text, with no wrapper, dictionaries or rule
        /// calls. Unlike CreateExternalRuleMethod, it declares "this" parameters too, skipping only
        /// Return-option ones. It never marks constructors as overrides, and it keeps Abstract and
        /// Final as the model sets them.
        /// </summary>
        internal static CodeMemberMethod CreateRawMethod(CodeDomProducer producer, CodeTypeDeclaration codeType, Method method, Body body, EnableNodeCallback enable)
        {
            CodeMemberMethod codeMethod = new CodeMemberMethod();
            AddPrincipalPermissions(producer, method.Rules.GetPrincipalPermissions(), codeMethod, enable);

            Helpers.AddCodeDoc(producer, method, codeMethod);
            Helpers.AddCustomAttributes(producer, codeMethod, method, AttributeContext.SummaryMethods);
           
            codeType.Members.Add(codeMethod);
            
            codeMethod.Name = method.Name;
            UserData.SetMethod(codeType, codeMethod, method);

            if (method.BaseMethod != null && method.MethodType != MethodType.Constructor)
            {
                codeMethod.Attributes = method.MemberAttributes | MemberAttributes.Override | MemberAttributes.Overloaded;
            }
            else
            {
                codeMethod.Attributes = method.MemberAttributes;
            }

            codeMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(producer.LanguageCode, method.ReturnTypeName));

            // params
            foreach (MethodParameter parameter in method.Parameters)
            {
                if ((parameter.Options & MethodParameterOptions.Return) != MethodParameterOptions.Return)
                {
                    CodeTypeReference type;
                    if (parameter.ProjectEntity != null)
                    {
                        type = Helpers.GetType(producer, parameter.ProjectEntity);
                    }
                    else
                    {
                        type = Helpers.GetType(producer, parameter);
                    }

                    string typeName = XmlUtilities.GetAttribute<string>(parameter.Element, "typeName", "http://www.sytara.com/codefluent/producers.model/2005/1", null, null);
                    CodeParameterDeclarationExpression p;
                    if (string.IsNullOrEmpty(typeName))
                    {
                        p = new CodeParameterDeclarationExpression(type, parameter.ParameterName);
                    }
                    else
                    {
                        p = new CodeParameterDeclarationExpression(typeName, parameter.ParameterName);
                    }
                    p.Direction = Helpers.FieldDirectionFromParameterDirection(parameter.Direction);
                    Helpers.AddCustomAttributes(producer, p.CustomAttributes, parameter, AttributeContext.SummaryActionArguments);
                    UserData.SetParameter(p, parameter);
                    codeMethod.Parameters.Add(p);
                }
            }

            // The body text is emitted as one snippet without any parsing or checking, so it must
            // already be valid in the target language and must use the emitted parameter names.
            codeMethod.Statements.Add(new CodeSnippetStatement(body.Text));

            return codeMethod;
        }

        /// <summary>
        /// Gets the entity return expression.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM producer.</param>
        /// <param name="entity">The entity.</param>
        /// <exception cref="ArgumentNullException">
        ///         if <paramref name="codeDomProducer"/> is <see langword="null"/> (Nothing in Visutal Basic).
        ///</exception>
        /// <exception cref="ArgumentNullException">
        ///         if <paramref name="entity"/> is <see langword="null"/> (Nothing in Visutal Basic).
        ///</exception>
        public static CodeExpression GetEntityReturnExpression(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Struct entities cannot be null, so they get an entity creation expression; every
            // other entity gets a null literal.
            if (IsStruct(entity))
            {
                return CreateEntityCreateExpression(codeDomProducer, entity, true, false, false);
            }

            return new CodePrimitiveExpression(null);
        }
    }
}
