/*
 * Generates, with System.CodeDom, the static load methods of a set class and their overloads.
 * CreateLoad builds a method that creates the result object, runs any enabled Creating and Created
 * event hooks, gets an IDataReader from a data-access call inside a using block, and passes that
 * reader to a fill method. When paging parameters exist, CreateNoPagingLoadMethod adds a copy
 * without them that forwards default paging values, and returns the "Page"-prefixed name the
 * original method then takes. CreateNoPagingDataLoadMethod does the same for methods that return a
 * reader. AddDatasourcesMethods runs later over a whole compile unit and adds overloads without
 * the page-options parameter to public static set methods.
 */
namespace GalreTo.Producers.CodeDom
{
	#region CodeDomSet

	using System;
	using System.Collections;
	using System.CodeDom;
	using System.Collections.Generic;
	using System.Globalization;
    using System.Transactions;

    using IDataReader = System.Data.IDataReader;
	using GalreTo.Model;
	using GalreTo.Model.Code;
	using GalreTo.Model.Rules;
	using GalreTo.Producers;
    using GalreTo.Runtime.Utilities;

	public sealed partial class CodeDomSet
    {
		/// <summary>
		/// Adds to codeType a copy of load's signature, minus its leading paging parameters, whose
		/// body forwards to "Page" + load.Name with default paging values and returns the result;
		/// the caller must then rename load to the returned name so the two methods do not collide.
		/// </summary>
		private static string CreateNoPagingLoadMethod(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, CodeMemberMethod load, Method method, ICollection pagingParams, Entity entity, string returnTypeName)
		{
			// The copy is not renamed here, so it keeps the signature of load; only load itself is
			// renamed by the caller to this value.
			string name = "Page" + load.Name;
			
			CodeMemberMethod ret = CodeDomUtilities.CopySignature(codeDomProducer.LanguageCode, load);
			// Reads the defaultSelectMethod attribute from the entity's XML element; when it is
			// absent, the value is true only if the entity has no descendants.
			bool selectMethodDefault = XmlUtilities.GetAttribute(entity.Element, "defaultSelectMethod", "http://www.sytara.com/codefluent/producers.model/2005/1", entity.AllDescendants.Count == 0);

			// Marks the forwarding method as a data-object Select method so data-source designers
			// can list it.
			ret.CustomAttributes.Add(
				new CodeAttributeDeclaration(typeof(System.ComponentModel.DataObjectMethodAttribute).FullName, 
										new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(System.ComponentModel.DataObjectMethodType), "Select")),
										new CodeAttributeArgument(new CodePrimitiveExpression(selectMethodDefault))
				));

			// Sized to the full parameter count of load, because every slot is either a paging
			// default or a forwarded parameter at the same position.
			CodeExpression[] argExprs = new CodeExpression[load.Parameters.Count];
			int i;
			// Paging parameters are always first in load (CreateLoad adds them before the method
			// parameters), so removing index 0 pagingParams.Count times strips exactly those.
			for(i=0; i < pagingParams.Count; i++)
			{
				ret.Parameters.RemoveAt(0);
			}

			// argCount only tracks the paging default slots; the other parameters are placed by
			// position further down.
			int argCount = 0;

			// Two or more paging parameters means a start index and a length come first;
			// int.MinValue and int.MaxValue are passed in their place.
			if(pagingParams.Count > 1)
			{
				argExprs[argCount++] = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MinValue");
				argExprs[argCount++] = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MaxValue");
			}
			
			// One paging parameter, or three or more, means a sort expression is present; it takes
			// slot 0 when it is alone and slot 2 after index and length. Example: with 3 paging
			// parameters the first three slots become MinValue, MaxValue and null.
			if(pagingParams.Count == 1 || pagingParams.Count >= 3)
			{
				argExprs[argCount] = CodeDomUtilities.CreateCodePrimitiveExpression(null);
			}

			// Forwards each remaining parameter to the same position in the call. Example: with 3
			// paging parameters and 5 in load, loop indexes 0 and 1 fill slots 3 and 4.
			for(i=0; i < load.Parameters.Count - pagingParams.Count; i++)
			{
				// In parameters are passed as plain argument references.
				if(load.Parameters[pagingParams.Count + i].Direction == FieldDirection.In)
				{
					argExprs[i + pagingParams.Count] = new CodeArgumentReferenceExpression(load.Parameters[pagingParams.Count + i].Name);
				}
				else
				{
					// Out and ref parameters must be forwarded with the same direction, or the
					// generated call would not compile.
					argExprs[i + pagingParams.Count] = new CodeDirectionExpression(load.Parameters[pagingParams.Count + i].Direction, new CodeArgumentReferenceExpression(load.Parameters[pagingParams.Count + i].Name));
				}
			}
			
			// Takes the access and static modifiers of load, so the forwarding overload is exposed
			// the same way.
			ret.Attributes = load.Attributes;
			

			codeType.Members.Add(ret);

			// Declares the result variable that receives the forwarded call's value.
			CodeVariableDeclarationStatement result = CodeDomUtilities.GetUniqueVariable(ret, returnTypeName, "ret");
			ret.Statements.Add(result);
			CodeTypeReferenceExpression typeOfReturn;

			// Lightweight lists are produced by a static method on the entity type when the entity
			// itself is lightweight, and otherwise on its set type; every other case calls the
			// return type.
			if(method.ReturnsLightWeightList)
			{
				if(entity.IsLightWeight)
				{
					typeOfReturn = new CodeTypeReferenceExpression(entity.ClrFullTypeName);
				}
				else
				{
					typeOfReturn = new CodeTypeReferenceExpression(entity.Set.ClrFullTypeName);
				}
			}
			else
			{
				typeOfReturn = new CodeTypeReferenceExpression(returnTypeName);
			}

			// The call goes to name, which is the paged method once the caller has renamed load.
			result.InitExpression = new CodeMethodInvokeExpression(typeOfReturn, name, argExprs);
			ret.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(result.Name)));
			// UserData carries generator metadata between the two methods; these three calls link
			// the copy and load to the model method.
			UserData.TransferMethod(codeType, load, ret, method);
			
			UserData.SetPageMethod(codeType, load, method);
			UserData.SetMethod(load, method);

			// The caller assigns this name to load.
			return name;

		}

		
		/// <summary>
		/// Builds the public static load method for method and adds it to codeType; returns null,
		/// adding nothing, when the entity is neither persistent nor lightweight. The body creates
		/// the result, calls the data-access method to get a reader, returns the empty result if
		/// the reader is null, and otherwise passes the reader to method.Name to fill the result.
		/// </summary>
		internal static CodeMemberMethod CreateLoad(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Method method, Entity entity, string returnTypeName, CodeDomEntity.EnableNodeCallback enable)
		{
			if(!entity.IsPersistent && !entity.IsLightWeight)
			{
				return null;
			}

			// The method is added to codeType before parameters and body are set; the rest of the
			// method fills the same instance.
			CodeMemberMethod ret = new CodeMemberMethod();
            CodeDomEntity.AddPrincipalPermissions(codeDomProducer, method.Rules.GetPrincipalPermissions(), ret, enable);
            Helpers.AddCodeDoc(codeDomProducer, method, ret);
			
			codeType.Members.Add(ret);

			// A return project type takes precedence over the plain return type name of the model
			// method.
			if(method.ReturnProjectType != null)
			{
                ret.ReturnType = Helpers.GetType(codeDomProducer, method.ReturnProjectType);
			}
			else
			{
                ret.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(codeDomProducer.LanguageCode, method.ReturnTypeName));
			}

			ret.Name = method.Name;

			UserData.SetLoadBy(codeType, ret);
			UserData.SetMethod(codeType, ret, method);

			// Model modifiers are kept and Static is always added, so the loader is invoked on the
			// type and not on an instance.
			ret.Attributes = method.MemberAttributes | MemberAttributes.Static;
			// Paging parameters are added first, which is the order CreateNoPagingLoadMethod and
			// the argument building below rely on.
			CodeParameterDeclarationExpressionCollection pagingParams = AddPagingParameters(codeDomProducer, ret, PagingMode.None, entity);

            CodeTypeReference typeReference;
		    CodeParameterDeclarationExpression parameter;

            string typeName;

			// Parameters with the UseStartIndex option are left out of the signature here and out
			// of both argument lists below.
			foreach(MethodParameter p in method.Parameters)
			{
				// The bitwise test checks only the UseStartIndex flag, so other options on the
				// same parameter do not matter.
				if((p.Options & MethodParameterOptions.UseStartIndex) != MethodParameterOptions.UseStartIndex)
				{
					if(p.ProjectEntity != null)
					{
                        typeReference = Helpers.GetType(codeDomProducer, p.ProjectEntity);
					}
					else
					{
                        typeReference = Helpers.GetType(codeDomProducer, p);
					}

                    // A typeName attribute in the model XML replaces the resolved type reference
                    // with a raw type name.
                    typeName = XmlUtilities.GetAttribute<string>(p.Element, "typeName", "http://www.sytara.com/codefluent/producers.model/2005/1", (string)null, null);

                    if (string.IsNullOrEmpty(typeName))
                        parameter = new CodeParameterDeclarationExpression(typeReference, p.ParameterName);
                    else
                        parameter = new CodeParameterDeclarationExpression(typeName, p.ParameterName);

					// Keeps the model's in, out or ref direction on the generated parameter.
					parameter.Direction = Helpers.FieldDirectionFromParameterDirection(p.Direction);
					Helpers.AddCustomAttributes(codeDomProducer, parameter.CustomAttributes, p, AttributeContext.Load);
					ret.Parameters.Add(parameter);
					UserData.SetParameter(parameter, p);
				}
			}
			
			// Only when paging parameters exist is a forwarding overload added and this method
			// renamed to "Page" + its name.
			if(pagingParams.Count > 0)
			{
				ret.Name = CreateNoPagingLoadMethod(codeDomProducer, codeType, ret, method, pagingParams, entity, returnTypeName);
			}

			// The result object is created with a parameterless constructor of returnTypeName
			// before anything else runs.
			CodeVariableDeclarationStatement loadedReturn = CodeDomUtilities.GetUniqueVariable(ret, returnTypeName, "ret", new CodeObjectCreateExpression(returnTypeName));    
			ret.Statements.Add(loadedReturn);

			// Creating event hooks are emitted only when the producer allows external code and the
			// rule element is enabled.
			if(codeDomProducer.MustAllowExternalCode)
			{
				foreach(Rule e in method.Rules.GetMethodEvents(MethodEventType.Creating))
				{
					if(codeDomProducer.IsEnabled(e.Element))
					{
						// Each hook receives the new result object first, followed by every
						// parameter of the generated method, paging ones included.
						CodeExpression[] argExprs = new CodeExpression[ret.Parameters.Count + 1];
						argExprs[0] = new CodeArgumentReferenceExpression(loadedReturn.Name);
						for(int i=0; i < ret.Parameters.Count; i++)
						{
							argExprs[i + 1] = new CodeArgumentReferenceExpression(ret.Parameters[i].Name);
						}
						// The rule's MethodName is a format string; the model method name is
						// inserted into it to build the hook name called on the entity's type.
						CodeMethodInvokeExpression expr = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.Namespace + "." + codeType.Name), String.Format(CultureInfo.CurrentCulture, ((MethodEventRule)e.Instance).MethodName, method.Name), argExprs);
						UserData.SetCloneableMode(expr, UserData.ClonableMode.NotCloneable);
						UserData.SetRule(expr, e);
						ret.Statements.Add(expr);
					}
				}
			}

			// The reader starts as null so the using block can be generated around it.
			CodeVariableDeclarationStatement reader = CodeDomUtilities.GetUniqueVariable(ret, typeof(IDataReader), "reader", CodeDomUtilities.CreateCodePrimitiveExpression(null));
			ret.Statements.Add(reader);

			// The finally part runs after the reader is used, which is where out and ref values
			// are read back and the command completed for the entity's store.
			CodeTryCatchFinallyStatement tryCatch = CodeDomUtilities.CreateUsing(reader.Name);
            CodeDomEntity.AddGetOutAndRefParametersValuesAndCompleteCommand(codeDomProducer, ret, tryCatch.FinallyStatements, entity.Store.Name);

			ret.Statements.Add(tryCatch);

			// i2 is the index of the sort expression in pagingParams: 0 when it is alone and 2
			// after start index and length.
			int i2 = 0;
			// argExprs2 holds the arguments of the data-access call; defaultArgExprs holds those
			// of the fill call.
			ArrayList argExprs2 = new ArrayList();

			#region Paging args

			// start index and length
			ArrayList defaultArgExprs = new ArrayList();
			// Start index and length go to the data-access call when paging is Required and to the
			// fill call when it is Optional or OnlyDefault. Example with index, size and sort plus
			// parameter a: Required gives [index, size, sort, a] and [sort, reader, a], while
			// Optional gives [sort, a] and [index, size, sort, reader, a].
			if(pagingParams.Count > 1)
			{
				if(entity.PagingMode == PagingMode.Required)
				{
					argExprs2.Add(new CodeVariableReferenceExpression(pagingParams[0].Name));
					argExprs2.Add(new CodeVariableReferenceExpression(pagingParams[1].Name));
				}

				if(entity.PagingMode == PagingMode.Optional || entity.PagingMode == PagingMode.OnlyDefault)
				{
					defaultArgExprs.Add(new CodeVariableReferenceExpression(pagingParams[0].Name));
					defaultArgExprs.Add(new CodeVariableReferenceExpression(pagingParams[1].Name));
				}

				i2 = 2;
			}

			// SortExpression
            if (pagingParams.Count == 1 || pagingParams.Count >= 3)
            {
                // The sort expression goes to both calls.
                argExprs2.Add(new CodeVariableReferenceExpression(pagingParams[i2].Name));
                defaultArgExprs.Add(new CodeVariableReferenceExpression(pagingParams[i2].Name));
            }

            // The reader is passed to the fill call after the paging arguments and before the
            // model parameters.
            defaultArgExprs.Add(new CodeVariableReferenceExpression(reader.Name));

			#endregion

			#region Other args

			// Other parameters.
			foreach(MethodParameter p in method.Parameters)
			{
                // Uses the same UseStartIndex test as the signature loop so parameter positions
                // line up.
                if ((p.Options & MethodParameterOptions.UseStartIndex) != MethodParameterOptions.UseStartIndex)
				{
					FieldDirection direction = Helpers.FieldDirectionFromParameterDirection(p.Direction);

					if(direction == FieldDirection.In)
					{
						// Out and ref parameters keep their direction in the data-access call.
						argExprs2.Add(new CodeArgumentReferenceExpression(p.ParameterName));
					}
					else
					{
						argExprs2.Add(new CodeDirectionExpression(direction, new CodeArgumentReferenceExpression(p.ParameterName)));
					}

					// The fill call always gets plain argument references, with no direction.
					defaultArgExprs.Add(new CodeArgumentReferenceExpression(p.ParameterName));
				}
			}
			#endregion

			CodeExpression[] args2 = new CodeExpression[argExprs2.Count];
			// For lightweight lists the result object is appended as the last fill argument,
			// because the fill method is static and needs a target.
			CodeExpression[] go = method.ReturnsLightWeightList 
                                ? new CodeExpression[defaultArgExprs.Count + 1] 
                                : new CodeExpression[defaultArgExprs.Count];
            defaultArgExprs.CopyTo(go);

			if(method.ReturnsLightWeightList)
			{
				go[defaultArgExprs.Count] = new CodeVariableReferenceExpression(loadedReturn.Name);
			}

			argExprs2.CopyTo(args2);

			// The data-access method name is the producer's DataPrefix plus the model method name.
			string mustCallMethodName = codeDomProducer.DataPrefix + method.Name;

			// Required paging or any sorting mode selects the "Page"-prefixed data-access method,
			// which takes the paging and sort arguments.
			if(entity.PagingMode == PagingMode.Required || entity.SortingMode != SortingMode.None)
			{
				mustCallMethodName = "Page" + mustCallMethodName;
			}
			
			// get data
			CodeTypeReferenceExpression typeRef;
			// Same type choice as in CreateNoPagingLoadMethod, used here for the data-access call.
			if(method.ReturnsLightWeightList)
			{
				if(entity.IsLightWeight)
				{
					typeRef = new CodeTypeReferenceExpression(entity.ClrFullTypeName);
				}
				else
				{
					typeRef = new CodeTypeReferenceExpression(entity.Set.ClrFullTypeName);
				}
			}
			else
			{
				typeRef = new CodeTypeReferenceExpression(returnTypeName);
			}
			// Inside the using block the reader is assigned from the data-access call.
			tryCatch.TryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(reader.Name), new CodeMethodInvokeExpression(typeRef, mustCallMethodName, args2)));

		    // Holds the Created hook call; it stays null when none is enabled.
		    CodeMethodInvokeExpression exc = null;

			if(codeDomProducer.MustAllowExternalCode)
			{
				foreach(Rule e in method.Rules.GetMethodEvents(MethodEventType.Created))
				{
					if(codeDomProducer.IsEnabled(e.Element))
					{
						CodeExpression[] argExprs = new CodeExpression[ret.Parameters.Count + 1];
						argExprs[0] = new CodeVariableReferenceExpression(loadedReturn.Name);
						for(int i=0; i < ret.Parameters.Count; i++)
						{
							argExprs[i + 1] = new CodeArgumentReferenceExpression(ret.Parameters[i].Name);
						}
						// Each enabled Created rule builds a new expression and assigns it to exc;
						// it is not added to the statements here.
						exc = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.Namespace + "." + codeType.Name), String.Format(CultureInfo.CurrentCulture, ((MethodEventRule)e.Instance).MethodName, method.Name), argExprs);
						UserData.SetCloneableMode(exc, UserData.ClonableMode.NotCloneable);
						UserData.SetRule(exc, e);
					}
				}
			}

            // A null reader means there is nothing to fill, so the empty result is returned.
            CodeConditionStatement ifReader = new CodeConditionStatement();
            ifReader.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(reader.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            // The Created hook also runs on this early return, so it fires whether or not data was
            // read.
            if(exc != null)
            {
                ifReader.TrueStatements.Add(exc);
            }
            ifReader.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(loadedReturn.Name)));
			tryCatch.TryStatements.Add(ifReader);

			// Lightweight lists are filled by a static call on the entity or set type, with the
			// result passed last; other results fill themselves through an instance call.
			if(method.ReturnsLightWeightList)
			{
				if(entity.IsLightWeight)
				{
					tryCatch.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ClrFullTypeName), method.Name, go));
				}
				else
				{
					tryCatch.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.Set.ClrFullTypeName), method.Name, go));
				}
			}
			else
			{
				tryCatch.TryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(loadedReturn.Name), method.Name, go));
			}


            // After the using block the Created hook runs once more before the normal return.
            if (exc != null)
            {
                ret.Statements.Add(exc);
            }
            // return New();
            ret.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(loadedReturn.Name)));

			return ret;
		}

		/// <summary>
		/// Instance wrapper that feeds CreateLoad from this set's producer, type declaration and
		/// item entity, with the normalized return type name.
		/// </summary>
		private CodeMemberMethod CreateLoad(Method method)
		{
            return CreateLoad(this._codeDomProducer, this._codeType, method, this._set.ItemEntity, Helpers.NormalizeTypeName(this._codeDomProducer.LanguageCode, method.ReturnTypeName), new CodeDomEntity.EnableNodeCallback(this.Enable));
		}

        /// <summary>
        /// Same forwarding scheme as CreateNoPagingLoadMethod for a data-load method: adds a copy
        /// without paging parameters that returns the reader of "Page" + dataLoad.Name called with
        /// default paging values, and returns that name for the caller to use.
        /// </summary>
        private static string CreateNoPagingDataLoadMethod(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Entity entity, Method method, string returnTypeName, CodeMemberMethod dataLoad, ICollection pagingParams)
        {
            string name = "Page" + dataLoad.Name;

            // Unlike the load version, no DataObjectMethod attribute is added to this copy.
            CodeMemberMethod ret = CodeDomUtilities.CopySignature(codeDomProducer.LanguageCode, dataLoad);

            
            // Filled in the same order as in CreateNoPagingLoadMethod: paging defaults first, then
            // the remaining parameters at their own positions.
            CodeExpression[] argExprs = new CodeExpression[dataLoad.Parameters.Count];
            int i;
            // Relies on paging parameters being the first parameters of dataLoad.
            for (i = 0; i < pagingParams.Count; i++)
            {
                ret.Parameters.RemoveAt(0);
            }

            int argCount = 0;

            // Start index and length are replaced by int.MinValue and int.MaxValue.
            if (pagingParams.Count > 1)
            {
                argExprs[argCount++] = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MinValue");
                argExprs[argCount++] = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MaxValue");
            }

            // The sort expression slot is passed null.
            if (pagingParams.Count == 1 || pagingParams.Count >= 3)
            {
                argExprs[argCount] = CodeDomUtilities.CreateCodePrimitiveExpression(null);
            }

            // Forwards the remaining parameters, keeping out and ref directions.
            for (i = 0; i < dataLoad.Parameters.Count - pagingParams.Count; i++)
            {
                if (dataLoad.Parameters[pagingParams.Count + i].Direction == FieldDirection.In)
                {
                    argExprs[i + pagingParams.Count] = new CodeArgumentReferenceExpression(dataLoad.Parameters[pagingParams.Count + i].Name);
                }
                else
                {
                    argExprs[i + pagingParams.Count] = new CodeDirectionExpression(dataLoad.Parameters[pagingParams.Count + i].Direction, new CodeArgumentReferenceExpression(dataLoad.Parameters[pagingParams.Count + i].Name));
                }
            }
            
            ret.Attributes = dataLoad.Attributes;

            codeType.Members.Add(ret);

            // The reader is declared with the forwarded call as its initializer, so no null
            // default is needed.
            CodeVariableDeclarationStatement reader = CodeDomUtilities.GetUniqueVariable(ret, typeof(IDataReader), "reader");
            ret.Statements.Add(reader);

            CodeTypeReferenceExpression typeOfReturn;
            // Same target type choice as the load forwarding method.
            if (method.ReturnsLightWeightList)
            {
                if (entity.IsLightWeight)
                {
                    typeOfReturn = new CodeTypeReferenceExpression(entity.ClrFullTypeName);
                }
                else
                {
                    typeOfReturn = new CodeTypeReferenceExpression(entity.Set.ClrFullTypeName);
                }
            }
            else
            {
                typeOfReturn = new CodeTypeReferenceExpression(returnTypeName);
            }

            reader.InitExpression = new CodeMethodInvokeExpression(typeOfReturn, name, argExprs);
            ret.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(reader.Name)));

            return name;
        }

        /// <summary>
        /// For each type in the unit that UserData links to a Set, adds an overload of every public
        /// static method that has consecutive index, size and page-options parameters; the overload
        /// drops the page-options parameter and passes null for it. It then adds the set's
        /// data-source methods.
        /// </summary>
        internal static void AddDatasourcesMethods(CodeDomProducer producer, CodeCompileUnit unit)
        {
            foreach (CodeNamespace ns in unit.Namespaces)
            {
                foreach (CodeTypeDeclaration codeType in ns.Types)
                {
                    Set set = UserData.GetBaseType(codeType) as Set;

                    // Types not linked to a Set are skipped.
                    if (set != null)
                    {
                        // New methods are gathered here and added after the loop, since adding to
                        // codeType.Members while enumerating it would invalidate the enumerator.
                        ArrayList newMethods = new ArrayList();

                        foreach (CodeTypeMember member in codeType.Members)
                        {
                            CodeMemberMethod method = member as CodeMemberMethod;

                            // At least three parameters are needed to hold the index, size and
                            // page-options triple.
                            if (method != null &&
                                CodeDomUtilities.IsPublic(method.Attributes) &&
                                CodeDomUtilities.IsStatic(method.Attributes)
                                && method.Parameters.Count >= 3)
                            {
                                // Stays -1 when no triple is found.
                                int argIndexIndex = -1;
                                // Stopping at Count - 2 keeps i + 2 within range. Example: with 5
                                // parameters, i runs from 0 to 2.
                                for (int i = 0; i < method.Parameters.Count - 2; i++)
                                {
                                    // The triple is matched by the producer's configured parameter
                                    // names and by the types int, int and PageOptions, in that
                                    // order.
                                    if (method.Parameters[i].Name == producer.IndexParameterName &&
                                        method.Parameters[i].Type.BaseType == typeof(int).FullName &&
                                        method.Parameters[i + 1].Name == producer.SizeParameterName &&
                                        method.Parameters[i + 1].Type.BaseType == typeof(int).FullName &&
                                        method.Parameters[i + 2].Name == producer.PageOptionsParameterName &&
                                        method.Parameters[i + 2].Type.BaseType == typeof(GalreTo.Runtime.PageOptions).FullName)
                                    {
                                        argIndexIndex = i;
                                        break;
                                    }
                                }

                                // Only the first matching triple is used, because of the break
                                // above.
                                if (argIndexIndex >= 0)
                                {
                                    // The overload has the same name, modifiers and return type,
                                    // and differs only by lacking the page-options parameter.
                                    CodeMemberMethod newMethod = new CodeMemberMethod();

                                    newMethod.Attributes = method.Attributes;
                                    newMethod.Name = method.Name;
                                    newMethod.ReturnType = method.ReturnType;
                                    newMethods.Add(newMethod);

                                    ArrayList argExprs = new ArrayList();

                                    #region Parameters before object position

                                    // Parameters before the triple are copied and forwarded
                                    // through AddDatasourcesParameter.
                                    for (int i = 0; i < argIndexIndex; i++)
                                    {
                                        AddDatasourcesParameter(producer, newMethod, method.Parameters[i], argExprs);
                                    }

                                    #endregion

                                    #region Index and Size

                                    // Index and size are copied by type and name and forwarded in
                                    // their own positions.
                                    for (int i = argIndexIndex; i < argIndexIndex + 2; i++)
                                    {
                                        CodeParameterDeclarationExpression p = new CodeParameterDeclarationExpression(method.Parameters[i].Type, method.Parameters[i].Name);
                                        p.Direction = p.Direction;

                                        if (p.Direction == FieldDirection.In)
                                        {
                                            argExprs.Add(new CodeArgumentReferenceExpression(p.Name));
                                        }
                                        else
                                        {
                                            argExprs.Add(new CodeDirectionExpression(p.Direction, new CodeArgumentReferenceExpression(p.Name)));
                                        }

                                        newMethod.Parameters.Add(p);
                                    }

                                    #endregion

                                    // add Sort Expression

                                    argExprs.Add(new CodePrimitiveExpression(null));

                                    #region Parameters after object position

                                    // Skips the page-options parameter at argIndexIndex + 2 and
                                    // copies the ones after it.
                                    for (int i = argIndexIndex + 3; i < method.Parameters.Count; i++)
                                    {
                                        AddDatasourcesParameter(producer, newMethod, method.Parameters[i], argExprs);
                                    }

                                    #endregion

                                    CodeExpression[] args = new CodeExpression[argExprs.Count];
                                    argExprs.CopyTo(args);

                                    #region Statements

                                    // The body returns the result of calling the original method
                                    // on the set's type with the rebuilt arguments.
                                    newMethod.Statements.Add
                                    (
                                        new CodeMethodReturnStatement
                                        (
                                            new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(set.ClrFullTypeName), method.Name, args)
                                        )
                                    );

                                    // Same default rule as in CreateNoPagingLoadMethod, read from
                                    // the set's item entity.
                                    bool selectMethodDefault = XmlUtilities.GetAttribute(set.ItemEntity.Element, "defaultSelectMethod", "http://www.sytara.com/codefluent/producers.model/2005/1", set.ItemEntity.AllDescendants.Count == 0);

                                    newMethod.CustomAttributes.Add(
				                        new CodeAttributeDeclaration(typeof(System.ComponentModel.DataObjectMethodAttribute).FullName, 
										                        new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(System.ComponentModel.DataObjectMethodType), "Select")),
										                        new CodeAttributeArgument(new CodePrimitiveExpression(selectMethodDefault))
				                        ));

                                    // The original paged method is tagged as well, so both
                                    // overloads appear as Select methods.
                                    method.CustomAttributes.Add(
				                        new CodeAttributeDeclaration(typeof(System.ComponentModel.DataObjectMethodAttribute).FullName, 
										                        new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(System.ComponentModel.DataObjectMethodType), "Select")),
										                        new CodeAttributeArgument(new CodePrimitiveExpression(selectMethodDefault))
				                        ));

                                    #endregion
                                }
                            }
                        }

                        foreach (CodeTypeMember member in newMethods)
                        {
                            codeType.Members.Add(member);
                        }
                        
                        // Runs once per Set type, after the new overloads have been added.
                        CodeDomEntity.CreateDataSourceMethods(producer, codeType, set.ItemEntity);
                    }
                }
            }
        }
	}

	#endregion
}
