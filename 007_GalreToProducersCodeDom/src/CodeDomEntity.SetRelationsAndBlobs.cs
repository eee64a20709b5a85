/*
 * Builds CodeDOM members for the generated type `_codeType` from the model entity `_entity`. One
 * member is a static method that turns a string key into a loaded entity by calling the
 * load-by-key method recorded earlier in UserData. Another pair, both named Set<Property>, fill
 * set-typed relation properties from a dictionary or from another object. The last group are
 * protected methods that copy or reset binary large object fields. Each blob member has a static
 * builder that returns an array, empty when the entity has nothing to emit, and an instance
 * wrapper that adds that array with AddRange.
 */
using System;
using System.Collections;
using System.CodeDom;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
	public sealed partial class CodeDomEntity
	{
        /// <summary>
        /// Emits a static method whose generated body returns null for an empty key, declares a
        /// result local, fills it through one of three branches (composite key, single string key,
        /// single converted key) and returns it. It emits nothing unless a load-by-key method for
        /// this type was recorded in UserData first.
        /// </summary>
        private void CreateLoadByEntityKey()
        {
            // The generated body delegates to this method by its Name, so without it there is
            // nothing to call.
            CodeMemberMethod createMethod = UserData.GetLoadByKey(_codeType);
            if (createMethod == null)
            {
                return;
            }

            CodeMemberMethod method = new CodeMemberMethod();

            // Principal-permission attributes come from the rules of the model's LoadByKeyMethod
            // and are attached to the new method before any other setup.
            AddPrincipalPermissions(
            _codeDomProducer,
            _entity.LoadByKeyMethod.Rules.GetPrincipalPermissions(),
            method,
            new EnableNodeCallback(Enable));

            // The method is added to the type and recorded in UserData while still empty; the rest
            // of this method fills in that same instance.
            _codeType.Members.Add(method);

            UserData.SetLoadByEntityKey(_codeType, method);

            method.Name = _codeDomProducer.LoadByEntityKeyMethodName;

            // For a derived entity the method is also marked New, so it hides any inherited static
            // member of the same name.
            if (_entity.IsProjectDerived)
            {
                method.Attributes = MemberAttributes.Static | MemberAttributes.New | MemberAttributes.Public;
            }
            else
            {
                method.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            }

            // The isDefault flag of DataObjectMethodAttribute comes from an XML attribute on the
            // entity's element. When that attribute is absent, the flag is true only if the entity
            // has no descendants (AllDescendants.Count == 0).
            bool defaultSelect = XmlUtilities.GetAttribute(((GalreTo.Model.Node)_entity).Element, "defaultSelectByEntityKeyMethod", "http://www.sytara.com/codefluent/producers.model/2005/1", _entity.AllDescendants.Count == 0);
            method.CustomAttributes.Add(new CodeAttributeDeclaration(
                typeof(System.ComponentModel.DataObjectMethodAttribute).FullName, new CodeAttributeArgument[] 
				{ 
                    new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(System.ComponentModel.DataObjectMethodType), "Select")),
                    new CodeAttributeArgument(new CodePrimitiveExpression(defaultSelect)),
				}));
            method.ReturnType = new CodeTypeReference(_entity.ClrFullTypeName);
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "key"));

            // The generated code returns null at once when key equals string.Empty, before any
            // parsing or conversion.
            CodeConditionStatement stringNullStatement = new CodeConditionStatement();
            method.Statements.Add(stringNullStatement);
            stringNullStatement.Condition = new CodeBinaryOperatorExpression(
                new CodeArgumentReferenceExpression("key"),
                CodeBinaryOperatorType.IdentityEquality,
                CodeDomUtilities.GetStringEmpty());
            stringNullStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));

            // The result local is named after the entity's ParameterName and is assigned by
            // whichever branch below applies.
            CodeVariableDeclarationStatement valueVar = new CodeVariableDeclarationStatement(_entity.ClrFullTypeName, _entity.ParameterName);
            method.Statements.Add(valueVar);

            // Set when any key property refers to another entity; such keys take the composite
            // parsing path even if there is only one of them.
            bool hasProjectEntity = false;
            foreach(Property p in _entity.KeyProperties)
            {
                if (p.ProjectEntity != null)
                {
                    hasProjectEntity = true;
                    break;
                }
            }
            // Composite path: the generated code builds a Type[] and an object[] of default values
            // and passes them with the key to the persistence ParseEntityKey. It then casts each
            // element of the resulting object[] to its type and calls load-by-key with those
            // values. Example: two key properties of types int and Guid give var0 = (int)v[0];
            // var1 = (Guid)v[1]; then Entity.LoadByKey(var0, var1).
            if (_entity.KeyProperties.Count > 1 || hasProjectEntity)
            {
                CodeExpression[] arguments;
                CodeExpression[] types;
                CodeExpression[] pkTypes;
                CodeExpression[] defaultValues;
                Helpers.CreateKeyProperties(
                _codeDomProducer,
                out arguments,
                out pkTypes,
                out types,
                out defaultValues,
                _entity,
                null,
                null);

                // Later statements refer to these locals through the Name returned by
                // GetUniqueVariable, not the literal "types", so whatever name it picks is used
                // consistently.
                CodeVariableDeclarationStatement typesVar = CodeDomUtilities.GetUniqueVariable(method, typeof(Type[]), "types",
                    new CodeArrayCreateExpression(typeof(Type), types));
                method.Statements.Add(typesVar);
                CodeVariableDeclarationStatement defaultValuesVar = CodeDomUtilities.GetUniqueVariable(method, typeof(object[]), "defaultValues",
                    new CodeArrayCreateExpression(typeof(object), defaultValues));
                method.Statements.Add(defaultValuesVar);

                CodeVariableDeclarationStatement valuesVar = CodeDomUtilities.GetUniqueVariable(method, typeof(object[]), "v",
                    new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(),
                    "ParseEntityKey",
                    new CodeArgumentReferenceExpression("key"),
                    new CodeArgumentReferenceExpression(typesVar.Name),
                    new CodeArgumentReferenceExpression(defaultValuesVar.Name)));
                method.Statements.Add(valuesVar);

                // The loop runs pkTypes.Length times but takes each local's type from types[i].
                // Every element of types it reaches must be a CodeTypeOfExpression, or the cast
                // throws InvalidCastException while generating.
                CodeExpression[] loadByPkArguments = new CodeExpression[pkTypes.Length];
                for (int i = 0; i < pkTypes.Length; i++)
                {
                    // These locals are named var0, var1, … directly, not through
                    // GetUniqueVariable.
                    CodeVariableDeclarationStatement var = new CodeVariableDeclarationStatement(((CodeTypeOfExpression)types[i]).Type, "var" + i);
                    method.Statements.Add(var);
                    loadByPkArguments[i] = new CodeVariableReferenceExpression(var.Name);

                    method.Statements.Add(new CodeAssignStatement(loadByPkArguments[i],
                        new CodeCastExpression(((CodeTypeOfExpression)types[i]).Type,
                        new CodeIndexerExpression(new CodeArgumentReferenceExpression(valuesVar.Name), CodeDomUtilities.CreateCodePrimitiveExpression(i)))));
                }

                // The cast locals are passed positionally, so their order must match the parameter
                // order of the load-by-key method.
                method.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(valueVar.Name),
                    new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(_entity.ClrFullTypeName), createMethod.Name, loadByPkArguments)));
            }
            else if (_entity.KeyProperties[0].ClrFullTypeName == typeof(string).FullName)
            {
                // A single string key needs no parsing and is passed straight to load-by-key.
                method.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(valueVar.Name),
                    new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(_entity.ClrFullTypeName), createMethod.Name, new CodeArgumentReferenceExpression("key"))));
            }
            else
            {
                // A single non-string key is converted from the string by the expression
                // CreateChangeType builds, using TranslateClrFullTypeName for type names. The
                // result goes into a local named "var" that is then passed to load-by-key.
                CodeVariableDeclarationStatement varValue = new CodeVariableDeclarationStatement(_entity.KeyProperties[0].ClrFullTypeName, "var",
                    Helpers.CreateChangeType(
                    _codeDomProducer,
                    _entity.KeyProperties[0],
                    new CodeArgumentReferenceExpression("key"),
                    TranslateClrFullTypeName));
                method.Statements.Add(varValue);

                method.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(valueVar.Name),
                    new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(_entity.ClrFullTypeName), createMethod.Name, new CodeVariableReferenceExpression(varValue.Name))));
            }
            // All three branches assign the result local, so this single return covers them.
            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(valueVar.Name)));
        }

        /// <summary>
        /// Decides whether Set&lt;Name&gt; methods are emitted for a property: true for a bucket
        /// relation, or for a set-typed property whose CloneMode is SetRelation; false otherwise.
        /// </summary>
        private bool CreateSetRelation(Property property)
        {
            if (property.ProjectRelation != null &&
                property.ProjectRelation.RelationType == RelationType.Bucket)
            {
                return true;
            }

            if (property.ProjectSet != null &&
                property.CloneMode == PropertyCloneMode.SetRelation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For each model property that passes CreateSetRelation, emits two public overloads named
        /// Set&lt;Name&gt;, one taking IDictionary and one taking object. The object overload
        /// forwards to the IDictionary overload when it can.
        /// </summary>
        private void CreateSetRelations()
        {
            foreach (Property p in _entity.Properties)
            {
                if (p.IsModel)
                {
                    if (CreateSetRelation(p))
                    {
                        CodeMemberMethod method = new CodeMemberMethod();
                        method.Name = "Set" + p.Name;
                        method.Attributes = MemberAttributes.Public;
                        method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "values"));
                        _codeType.Members.Add(method);

                        // The IDictionary overload throws ArgumentNullException on a null
                        // argument. It then clears the collection property and re-adds one item
                        // per dictionary entry.
                        CodeConditionStatement ifNull = new CodeConditionStatement();
                        ifNull.Condition = new CodeBinaryOperatorExpression(
                            new CodeArgumentReferenceExpression("values"),
                            CodeBinaryOperatorType.IdentityEquality,
                            new CodePrimitiveExpression(null));
                        method.Statements.Add(ifNull);
                        ifNull.TrueStatements.Add(CodeDomUtilities.CreateThrow(typeof(ArgumentNullException), "values"));
                        method.Statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), p.Name), "Clear"));

                        CodeVariableDeclarationStatement enumerator = new CodeVariableDeclarationStatement(typeof(IEnumerator), "enumerator",
                            new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("values"), "GetEnumerator"));
                        method.Statements.Add(enumerator);

                        CodeVariableDeclarationStatement b = new CodeVariableDeclarationStatement(typeof(bool), "b");
                        method.Statements.Add(b);

                        // The loop is emitted as a for statement whose init and increment are the
                        // same statement object, b = enumerator.MoveNext(), with b as the test.
                        // CodeDOM has no foreach statement.
                        CodeIterationStatement iteration = new CodeIterationStatement();
                        method.Statements.Add(iteration);
                        iteration.InitStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(b.Name), new CodeMethodInvokeExpression(
                            new CodeVariableReferenceExpression(enumerator.Name),
                            "MoveNext"));
                        iteration.TestExpression = new CodeVariableReferenceExpression(b.Name);
                        iteration.IncrementStatement = iteration.InitStatement;

                        // Each Current is cast to DictionaryEntry, so the dictionary's enumerator
                        // must yield DictionaryEntry values.
                        CodeVariableDeclarationStatement entry = new CodeVariableDeclarationStatement(typeof(DictionaryEntry), "entry",
                            new CodeCastExpression(typeof(DictionaryEntry), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(enumerator.Name), "Current")));
                        iteration.Statements.Add(entry);

                        // Entries with a null Key are skipped. The entry values are never read;
                        // only Key.ToString() is passed to AddByEntityKey. Example: keys 1 and "A"
                        // give AddByEntityKey("1") then AddByEntityKey("A").
                        CodeConditionStatement ifNotNull = new CodeConditionStatement();
                        ifNotNull.Condition = new CodeBinaryOperatorExpression(
                            new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entry.Name), "Key"),
                            CodeBinaryOperatorType.IdentityInequality,
                            new CodePrimitiveExpression(null));
                        iteration.Statements.Add(ifNotNull);
                        ifNotNull.TrueStatements.Add(new CodeMethodInvokeExpression(
                            new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), p.Name), "AddByEntityKey",
                            new CodeMethodInvokeExpression(
                            new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entry.Name), "Key"), "ToString")));

                        // The object overload returns silently on null, unlike the dictionary
                        // overload, which throws. It tries IDictionary first and recurses into
                        // that overload. It then tries the property's set type and, on success,
                        // replaces the backing field outright instead of clearing and re-adding.
                        // For any other type it returns without changing anything.
                        method = new CodeMemberMethod();
                        method.Name = "Set" + p.Name;
                        method.Attributes = MemberAttributes.Public;
                        method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "values"));
                        _codeType.Members.Add(method);

                        ifNull = new CodeConditionStatement();
                        ifNull.Condition = new CodeBinaryOperatorExpression(
                            new CodeArgumentReferenceExpression("values"),
                            CodeBinaryOperatorType.IdentityEquality,
                            new CodePrimitiveExpression(null));
                        method.Statements.Add(ifNull);
                        ifNull.TrueStatements.Add(new CodeMethodReturnStatement());

                        CodeVariableDeclarationStatement dvar = new CodeVariableDeclarationStatement(typeof(IDictionary), "dictionary",
                            new CodePrimitiveExpression(null));
                        method.Statements.Add(dvar);

                        // CreateAsStatement builds a type-test-and-assign into the dictionary
                        // local. Because this test comes first, a set type that also implements
                        // IDictionary would take the dictionary path.
                        method.Statements.Add(Helpers.CreateAsStatement(_codeDomProducer,
                            method,
                            method.Parameters,
                            new CodeVariableReferenceExpression(dvar.Name),
                            new CodeArgumentReferenceExpression("values"),
                            new CodeTypeReference(typeof(IDictionary))));

                        CodeConditionStatement sif = new CodeConditionStatement();
                        sif.Condition = new CodeBinaryOperatorExpression(
                            new CodeVariableReferenceExpression(dvar.Name),
                            CodeBinaryOperatorType.IdentityInequality,
                            new CodePrimitiveExpression(null));
                        sif.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Set" + p.Name,
                            new CodeVariableReferenceExpression(dvar.Name)));
                        sif.TrueStatements.Add(new CodeMethodReturnStatement());
                        method.Statements.Add(sif);

                        // The local is typed as the property's set type and named after its
                        // ParameterName, with a name from GetUniqueVariable that does not collide
                        // with the method's parameter.
                        CodeVariableDeclarationStatement var = CodeDomUtilities.GetUniqueVariable(method, p.ProjectSet.ClrFullTypeName, p.ParameterName,
                            new CodePrimitiveExpression(null));
                        method.Statements.Add(var);

                        method.Statements.Add(Helpers.CreateAsStatement(_codeDomProducer,
                            method,
                            method.Parameters,
                            new CodeVariableReferenceExpression(var.Name),
                            new CodeArgumentReferenceExpression("values"),
                            new CodeTypeReference(p.ProjectSet.ClrFullTypeName)));

                        CodeConditionStatement cif = new CodeConditionStatement();
                        cif.Condition = new CodeBinaryOperatorExpression(
                            new CodeVariableReferenceExpression(var.Name),
                            CodeBinaryOperatorType.IdentityInequality,
                            new CodePrimitiveExpression(null));
                        // The assignment goes to the private backing field, not the property, so
                        // it stores the given set object itself.
                        cif.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName),
                            new CodeVariableReferenceExpression(var.Name)));
                        cif.TrueStatements.Add(new CodeMethodReturnStatement());
                        method.Statements.Add(cif);
                    }
                }
            }
        }

        /// <summary>
        /// Adds whatever the static builder returns; an empty array adds nothing.
        /// </summary>
        private void CreateBlobsCopy()
        {
            _codeType.Members.AddRange(
            CreateBlobsCopy(_codeDomProducer, _entity));
        }

        /// <summary>
        /// Returns an empty array when the entity neither has nor inherits blob properties.
        /// Otherwise it returns one protected method that takes another instance of the entity type
        /// and throws if that instance is null. The method calls the base version when the base
        /// entity has blobs, then copies each own non-null blob field onto the target.
        /// </summary>
        public static CodeMemberMethod[] CreateBlobsCopy(CodeDomProducer codeDomProducer, Entity entity)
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

            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = codeDomProducer.BinaryLargeObjectsCopyToMethodName;
            method.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));
            method.Attributes = MemberAttributes.Family;
            // The Overloaded attribute is added only when generating C# and only for derived
            // entities.
            if (codeDomProducer.LanguageCode == GalreTo.Model.Code.LanguageCode.CSharp && entity.IsProjectDerived)
            {
                method.Attributes |= MemberAttributes.Overloaded;
            }
            method.Statements.Add(
                CodeDomUtilities.CreateParameterThrowIfNull(entity.ParameterName));

            // The base call is emitted only when the direct base entity has blob properties of its
            // own.
            if (entity.IsProjectDerived && entity.BaseEntity.HasBinaryLargeObjectProperties)
            {
                method.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeBaseReferenceExpression(),
                    method.Name,
                    new CodeVariableReferenceExpression(entity.ParameterName)));
            }

            // For an entity that only inherits blobs, this loop adds nothing, and the method just
            // validates its argument and calls the base version.
            foreach (Property p in entity.Properties)
            {
                if (p.IsModel && p.IsBinaryLargeObject)
                {
                    CodeConditionStatement ifNull = new CodeConditionStatement();
                    method.Statements.Add(ifNull);
                    ifNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName),
                        CodeBinaryOperatorType.IdentityInequality,
                        CodeDomUtilities.CreateCodePrimitiveExpression(null));
                    // The target is the same generated type, so its private blob member is written
                    // directly by name; a null field on this instance leaves the target's member
                    // as it is.
                    ifNull.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entity.ParameterName), p.PrivateMemberName),
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName)));
                }
            }
            return new CodeMemberMethod[]{method};
        }

        private void CreateBlobsReset()
        {
            _codeType.Members.AddRange(
            CreateBlobsReset(_codeDomProducer, _entity));
        }

        /// <summary>
        /// Returns an empty array unless the entity itself has blob properties. Otherwise it
        /// returns one protected method that, for each non-null own blob field, clears the stored
        /// identifier values and re-adds the current key values of this instance.
        /// </summary>
        public static CodeMemberMethod[] CreateBlobsReset(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
        
            if (!entity.HasBinaryLargeObjectProperties)
            {
                return new CodeMemberMethod[0];
            }

            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = codeDomProducer.BinaryLargeObjectsResetMethodName;

            // The method is an override that calls the base version first only for a derived
            // entity that also inherits blob properties; otherwise it is a plain protected method.
            bool mustOverride = false;
            if (entity.IsProjectDerived && entity.HasInheritedBinaryLargeObjectProperties)
            {
                mustOverride = true;
            }
            if (mustOverride)
            {
                method.Attributes = MemberAttributes.Override | MemberAttributes.Family | MemberAttributes.Overloaded;
            }
            else
            {
                method.Attributes = MemberAttributes.Family;
            }

            if (mustOverride)
            {
                // Calling the base version first resets the inherited blob fields before this
                // type's own fields.
                method.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeBaseReferenceExpression(),
                    method.Name));
            }

            foreach (Property p in entity.Properties)
            {
                if (p.IsModel && p.IsBinaryLargeObject)
                {
                    CodeConditionStatement ifNull = new CodeConditionStatement();
                    method.Statements.Add(ifNull);
                    ifNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName),
                        CodeBinaryOperatorType.IdentityInequality,
                        CodeDomUtilities.CreateCodePrimitiveExpression(null));
                    // Identifier values are cleared before the new ones are added, so a second
                    // reset does not leave stale or doubled keys.
                    ifNull.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName),
                        "ClearIdentifiersValues"));

                    CodeExpression[] arguments;
                    CodeExpression[] pkTypes;
                    CodeExpression[] types;
                    CodeExpression[] defaultValues;
                    // Key expressions are rebuilt for every blob property, with this as the
                    // target, so each if statement gets its own expression objects.
                    Helpers.CreateKeyProperties(
                    codeDomProducer,
                    out arguments,
                    out pkTypes,
                    out types,
                    out defaultValues,
                    entity,
                    new CodeThisReferenceExpression(),
                    null);

                    // One AddIdentifierValue call is emitted per element of arguments, in the same
                    // order; an entity with two key properties gets two calls per blob field.
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        ifNull.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName),
                            "AddIdentifierValue", arguments[i]));
                    }
                }
            }

            return new CodeMemberMethod[] { method };
		}

		/// <summary>
		/// Adds the members returned by the static CreateBlobsOnEvent overload for this producer
		/// and entity, in the same way as the copy and reset wrappers.
		/// </summary>
		private void CreateBlobsOnEvent()
		{
			_codeType.Members.AddRange(
				CreateBlobsOnEvent(_codeDomProducer, _entity));
		}
	}
}
