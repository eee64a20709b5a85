namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
#if !Framework20
#endif
    using GalreTo.Model;
    using GalreTo.Model.Code;
    using GalreTo.Model.Persistence;
    using GalreTo.Model.Rules;
    using GalreTo.Runtime;
    using System.Data;
    using GalreTo.Model.Common;
    using GalreTo.Producers.CodeDom.Resources;
    using GalreTo.Runtime.BinaryServices;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.Rules;
    using Rule = GalreTo.Model.Rule;

    public sealed partial class CodeDomEntity
    {
        public static CodeMemberMethod[] CreateBlobsOnEvent(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (!entity.HasBinaryLargeObjectProperties && !entity.HasInheritedBinaryLargeObjectProperties)
            {
                return new CodeMemberMethod[0];
            }

            CodeMemberMethod codeMethod = new CodeMemberMethod();
            codeMethod.Name = codeDomProducer.BinaryLargeObjectsOnEventMethodName;
            codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "sender"));
            codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(BinaryLargeObjectActionEventArgs), "e"));
            codeMethod.Attributes = MemberAttributes.Family;
            
            // throw-if-null assert
            codeMethod.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("e"));

            // call base blobs
            if (entity.IsProjectDerived && entity.BaseEntity.HasBinaryLargeObjectProperties)
            {
                codeMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), codeMethod.Name, new CodeArgumentReferenceExpression("sender"), new CodeArgumentReferenceExpression("e")));
            }

            int done = 0;
            foreach (Property property in entity.Properties)
            {
                if (property.IsModel && property.IsBinaryLargeObject && codeDomProducer.MustAllowExternalCode)
                {
                    foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.OnDownloaded))
                    {
                        if (codeDomProducer.IsEnabled(rule.Element))
                        {
                            CodeMethodInvokeExpression mie = GetInstanceRuleInvokeExpression(property, (PropertyEventRule)rule.Instance, new CodeArgumentReferenceExpression("e"));
                            UserData.SetRule(mie, rule);
                            codeMethod.Statements.Add(mie);
                            done++;
                        }
                    }

                    foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.OnUploaded))
                    {
                        if (codeDomProducer.IsEnabled(rule.Element))
                        {
                            CodeConditionStatement condition = new CodeConditionStatement();
                            codeMethod.Statements.Add(condition);
                            condition.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "EventType"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(BinaryLargeObjectActionEventType), "Saved"));
                            CodeMethodInvokeExpression mie = GetInstanceRuleInvokeExpression(property, (PropertyEventRule)rule.Instance, new CodeArgumentReferenceExpression("e"));
                            UserData.SetRule(mie, rule);
                            condition.TrueStatements.Add(mie);
                            done++;
                        }
                    }
                }
            }

            if (done == 0)
            {
                return new CodeMemberMethod[0];
            }
            return new CodeMemberMethod[] { codeMethod };
        }

        private void CreateReloadMethod()
        {
            if (!_entity.IsPersistent)
            {
                return;
            }
            CodeMemberMethod meth = new CodeMemberMethod();
            meth.Name = _codeDomProducer.ReloadMethodName;
            AddPrincipalPermissions(_codeDomProducer, _entity.LoadByKeyMethod.Rules.GetPrincipalPermissions(), meth, new EnableNodeCallback(this.Enable));

            UserData.SetReload(_codeType, meth);

            // reload options
            meth.Parameters.Add(new CodeParameterDeclarationExpression(typeof(GalreToReloadOptions), "options"));
            meth.ReturnType = new CodeTypeReference(typeof(bool));
            if (_entity.IsProjectDerived)
            {
                meth.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            }
            else
            {
                meth.Attributes = MemberAttributes.Public;
            }

            _codeType.Members.Add(meth);

            // declare return variable
            CodeVariableDeclarationStatement ret = new CodeVariableDeclarationStatement(typeof(bool), "ret", new CodePrimitiveExpression(false));
            meth.Statements.Add(ret);

            // return converted key check
            CodeConditionStatement xkeyCheck = new CodeConditionStatement();
            xkeyCheck.Condition = CreateKeyCheckExpression(_codeDomProducer, _entity);
            xkeyCheck.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));
            
            if (xkeyCheck.Condition != null)
            {
                meth.Statements.Add(xkeyCheck);
            }

            Procedure pro = _entity.LoadByKeyMethod.GetProcedure(null, true);

            CodeVariableDeclarationStatement cmd = Helpers.AddPrepareCommand(_codeDomProducer, meth, meth.Statements, pro, _entity.Store.Name, _entity.Schema);

            // Parameters
            for (int i = 0; i < _entity.LoadByKeyMethod.Parameters.Count; i++)
            {
                MethodParameter parameter = _entity.LoadByKeyMethod.Parameters[i];

                if (parameter.ProjectEntity != null)
                {
                    ParameterCollection parameters = pro.Parameters.GetParameters(parameter);
                    if (parameters.Count > 0)
                    {
                        for (int p = 0; p < parameters.Count; p++)
                        {
                            CodeExpression[] ekeyPropertiesPath;
                            CodeExpression[] ekeyPropertiesResultAsCollection;
                            CodeExpression[] ekeyProperties;
                            CodeExpression[] ekeyPropertiesResultAsCodeExpression;
                            Helpers.CreateKeyProperties(_codeDomProducer, out ekeyPropertiesPath, out ekeyPropertiesResultAsCollection, out ekeyProperties, out ekeyPropertiesResultAsCodeExpression, parameter.ProjectEntity, new CodeThisReferenceExpression(), parameter.ProjectProperty.Name);

                            for (int k = 0; k < ekeyPropertiesPath.Length; k++)
                            {
                                Helpers.AddParameter(_codeDomProducer, cmd, meth.Statements, parameters[p + k].Name, parameters[p + k].DbType, ekeyPropertiesPath[k], null, null, ekeyPropertiesResultAsCodeExpression[k], parameters[p + k].MustUsePersistenceDefaultValue, false, false, parameter);
                            }
                            p += ekeyPropertiesPath.Length - 1;
                        }
                    }
                }
                else
                {
                    ParameterCollection parameters = pro.Parameters.GetParameters(parameter);
                    if (parameters.Count == 0)
                    {
                        throw new CodeFluentInternalException("No parameters for procedure '" + pro.Name + "'.");
                    }

                    foreach (Parameter par in parameters)
                    {
                        Property prop = null;

                        if (par.Column != null && par.Column.Property != null)
                        {
                            prop = par.Column.Property;
                        }

                        if (prop == null)
                        {
                            throw new CodeFluentCodeDomProducerException(GalreTo.Producers.CodeDom.Resources.SR.GetString("invalidLoadByKeyMethodMethod", _entity.ClrFullTypeName, par.Name));
                        }

                        Helpers.AddParameter(_codeDomProducer, cmd, meth.Statements, par.Name, par.DbType, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), prop.Name), parameter.ProjectEnumeration, prop, par.MustUsePersistenceDefaultValue, par.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), par, _codeDomProducer.MustUseLegacyStringArrayMode), par.MethodParameter);
                    }
                }
            }
            CodeDomSet.AddFunctionParameters(_codeDomProducer, cmd, _entity.ClrFullTypeName, meth.Statements, pro);
            CodeVariableDeclarationStatement reader = CodeDomUtilities.GetUniqueVariable(meth, typeof(IDataReader), "reader", CodeDomUtilities.CreateCodePrimitiveExpression(null));
            meth.Statements.Add(reader);
            CodeTryCatchFinallyStatement ctry = CodeDomUtilities.CreateUsing(reader.Name);
            Helpers.AddExecuteReader(cmd, ctry.TryStatements, reader.Name);

            CodeConditionStatement cond = new CodeConditionStatement();
            ctry.TryStatements.Add(cond);
            cond.Condition = new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(reader.Name), "Read"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));

            cond.TrueStatements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ReadRecord", new CodeVariableReferenceExpression(reader.Name), new CodeArgumentReferenceExpression("options"))));
            cond.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged")));

            cond.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), new CodePrimitiveExpression(true)));
            cond.FalseStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Deleted")));

            meth.Statements.Add(ctry);

            Helpers.AddCompleteCommand(_codeDomProducer, ctry.FinallyStatements, cmd);

            meth.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));
        }

        private void CreateModelMethods()
        {
            // create instances per rule
            CreateInstanceSharedRuleWrappers(_codeDomProducer, _codeType, _ctor, _entity.Methods);

            foreach (Method method in _entity.Methods)
            {
                if (_codeDomProducer.IsEnabled(method.Element) && _codeDomProducer.IsEnabled(method))
                {
                    bool must = _codeDomProducer.MustProduce(method, "http://www.sytara.com/codefluent/producers.model/2005/1");
                    if (must)
                    {
                        bool dataOnly = false;
                        CodeMemberMethod meth = null;
                        switch (method.MethodType)
                        {
                            case MethodType.InstanceLoadingRule:
                                meth = CreateLoadMethod(method);
                                break;

                            case MethodType.InstanceFactoryRule:
                                if (_entity.IsLightWeight && !_entity.IsExisting)
                                {
                                    CodeDomSet.CreateLoadReader(_codeDomProducer, _codeType, method, _entity, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName));
                                    meth = CodeDomSet.CreateLoad(_codeDomProducer, _codeType, method, _entity, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName), new EnableNodeCallback(this.Enable));
                                    CodeDomSet.CreateDataLoad(_codeDomProducer, _codeType, method, _entity, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName), new EnableNodeCallback(this.Enable));
                                }
                                break;

                            case MethodType.Script:
                                Body body = method.GetBody(_codeDomProducer.LanguageCode.ToString());
                                if (body != null && _codeDomProducer.MustAllowSnippets)
                                {
                                    meth = CreateRawMethod(_codeDomProducer, _codeType, method, body, new EnableNodeCallback(Enable));
                                }
                                break;

                            case MethodType.Snippet:
                                body = method.GetBody(_codeDomProducer.LanguageCode.ToString());
                                if (body != null && _codeDomProducer.MustAllowSnippets)
                                {
                                    CodeSnippetTypeMember snippet = new CodeSnippetTypeMember(body.Text);
                                    snippet.Comments.Add(new CodeCommentStatement("Snippet method '" + method.Name + "'"));
                                    _codeType.Members.Add(snippet);
                                }
                                break;

                            case MethodType.Rule:
                                if (method.RuleClrTypeName == null)
                                {
                                    throw new NotSupportedException();
                                }
                                meth = CreateExternalRuleMethod(_codeDomProducer, _codeType, _ctor, method, new EnableNodeCallback(Enable));
                                break;

                            case MethodType.Raw:
                                meth = CreateRaw(method);
                                break;
                        }
                        if (meth != null)
                        {
                            WrapTransactionScope(_codeDomProducer, method, meth, dataOnly);
                        }
                    }
                }
            }
        }

        internal static void CreateInstanceSharedRuleWrappers(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, CodeConstructor ctor, MethodCollection methods)
        {
            foreach (string ruleClrTypeName in methods.SharedInstancesPerClassTypeNames)
            {
                Guid id = ConvertUtilities.ComputeGuidHash(ruleClrTypeName);
                CodeMemberField field = new CodeMemberField(typeof(RuleWrapper), "_wrapper" + id.ToString("N"));
                field.Attributes |= MemberAttributes.Private;
                CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, field);
                codeType.Members.Add(field);
                CodeStatement assign = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodeObjectCreateExpression(typeof(RuleWrapper), CodeDomUtilities.CreateCodePrimitiveExpression(ruleClrTypeName)));
                UserData.SetCloneableMode(assign, UserData.ClonableMode.NotCloneable);
                ctor.Statements.Add(assign);
            }

            foreach (string ruleClrTypeName in methods.SharedInstancesPerTypeTypeNames)
            {
                Guid id = ConvertUtilities.ComputeGuidHash(ruleClrTypeName);
                CodeMemberField field = new CodeMemberField(typeof(RuleWrapper), "_swrapper" + id.ToString("N"));
                field.Attributes |= MemberAttributes.Static | MemberAttributes.Private;
                CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, field);
                codeType.Members.Add(field);
                field.InitExpression = new CodeObjectCreateExpression(typeof(RuleWrapper), CodeDomUtilities.CreateCodePrimitiveExpression(ruleClrTypeName));
            }
        }

        private static CodeExpression[] GetRuleWrapperConstructorArguments(Method method)
        {
            if (method.BindingType == MethodBindingType.Static || method.BindingType == MethodBindingType.Custom)
            {
                return null;
            }
            CodeExpression[] arguments = new CodeExpression[1 + method.Settings.Count];

            arguments[0] = CodeDomUtilities.CreateCodePrimitiveExpression(method.RuleClrTypeName);

            for (int i = 0; i < method.Settings.Count; i++)
            {
                arguments[i + 1] = new CodeObjectCreateExpression(CodeDomUtilities.GetGenericType(typeof(Pair<,>), typeof(string), typeof(object)), new CodePrimitiveExpression(method.Settings[i].Name), CodeDomUtilities.CreateCodePrimitiveExpression(method.Settings[i].TypedValue));
            }
            return arguments;
        }
    }
}
