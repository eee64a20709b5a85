/*
 * Generates CodeDOM statements that copy one model property of a generated entity class, and adds
 * them to up to three generated methods. The first copies the target object into another instance
 * passed as an argument. The second reads values from a "dict" argument into the target object.
 * The third writes the target's values into that dictionary. Which statements are emitted depends
 * on the property's clone mode, the clone mode of the entity or set it refers to, and whether the
 * property has a setter; any method passed as null gets nothing. The method calls itself for key
 * properties and for members of referenced entities, building a name prefix that serves as both
 * the dictionary key and the member name. The generated code refers to names "deep" and "dict" and
 * to an argument named after the entity's ParameterName, which the receiving methods must declare.
 */
using System;
using System.CodeDom;
using System.Resources;
using System.Xml.XPath;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// targetObject is the expression read from in copyTo and copyToDict and written to in
        /// copyFromDict. setVar, when not null, is a generated boolean set to true each time a
        /// value is read from the dictionary. propertyName is a prefix placed before property.Name
        /// for nested members. allowPrivateAccess only matters for clone mode None.
        /// </summary>
        private static void AddCopyProperty(CodeDomProducer codeDomProducer, Entity entity, CodeTypeDeclaration codeType, CodeMemberMethod copyTo, CodeMemberMethod copyFromDict, CodeMemberMethod copyToDict, CodeExpression targetObject, CodeVariableReferenceExpression setVar, Property property, TranslateClrFullTypeNameCallback translateType, string propertyName, bool allowPrivateAccess)
        {
            // A property already present on codeType under the prefixed name takes precedence over
            // the model, so its HasSet decides whether generated code assigns the property or the
            // private field.
            CodeMemberProperty existingProperty = CodeDomUtilities.GetExistingProperty(codeType, propertyName + property.Name);

            // possibly passed before
            bool propertyHasSet = existingProperty == null ? property.HasSet : existingProperty.HasSet;
            // The private field name is derived from the same prefixed name used for the lookup,
            // so nested members get distinct fields.
            string privateField = ConvertUtilities.PrivateMemberCamel(propertyName + property.Name);

            // A local copy, so the downgrade below changes how this call emits code without
            // touching the model property.
            PropertyCloneMode cloneMode = property.CloneMode;

            // A deep-copy property whose referenced entity does not itself clone by reference is
            // treated as CopyReference. Its members are read from the dictionary one by one here,
            // and the property then continues into the CopyReference branch further down.
            if (property.ProjectEntity != null && property.ProjectEntity.CloneMode != EntityCloneMode.CopyReference && property.CloneMode == PropertyCloneMode.DeepCopy)
            {
                cloneMode = PropertyCloneMode.CopyReference;

                // Only the dictionary-reading method gets per-member statements; the recursive
                // call passes null for copyTo and copyToDict, so those methods still copy the
                // property as a whole.
                if (copyFromDict != null) // for struct
                {
                    CodeVariableReferenceExpression localRef;
                    CodeExpression copyExpr;

                    // Writing members back is possible only if the property has a setter or the
                    // target is this, where a private field can be assigned instead.
                    bool setLocal = propertyHasSet || targetObject is CodeThisReferenceExpression;
                    if (IsStruct(property.ProjectEntity) == true)
                    {
                        // For a struct, members are read into a local taken from
                        // UserData.GetStructLightWeightVariable. First is the struct local. Second
                        // is the boolean flag that the member reads set to true.
                        Pair<CodeVariableDeclarationStatement, CodeVariableDeclarationStatement> vars = UserData.GetStructLightWeightVariable(copyFromDict, property, propertyName + property.Name, setLocal);
                        localRef = new CodeVariableReferenceExpression(vars.First.Name);
                        copyExpr = localRef;
                        
                        // When nothing will be written back, the incoming setVar is kept and
                        // passed on unchanged.
                        if (setLocal == true)
                        {
                            // if no set there is no need to track
                            setVar = new CodeVariableReferenceExpression(vars.Second.Name);
                        }
                    }
                    else
                    {
                        // For a non-struct entity, members are written directly on this under
                        // their dotted names.
                        copyExpr = new CodeThisReferenceExpression();
                        localRef = null; // not required
                    }

                    foreach (Property subProperty in property.ProjectEntity.Properties)
                    {
                        // The prefix gains a dot, so member "City" of property "Address" uses key
                        // "Address.City"; deeper nesting keeps extending the prefix.
                        AddCopyProperty(codeDomProducer, entity, codeType, null, copyFromDict, null, copyExpr, setVar, subProperty, translateType, propertyName + property.Name + ".", allowPrivateAccess);
                    }

                    // Returning here skips the copyFromExpression lookup and every branch below,
                    // so this property then has no copyTo, copyToDict or whole-property dictionary
                    // statements.
                    if (setLocal == false)
                    {
                        return;
                    }

                    // After the member reads, the filled struct local is assigned back only when
                    // the flag is true, so a dictionary containing none of the members leaves the
                    // property as it was.
                    if (IsStruct(property.ProjectEntity) == true)
                    {
                        CodeConditionStatement copyCondition = new CodeConditionStatement();
                        copyFromDict.Statements.Add(copyCondition);

                        copyCondition.Condition = new CodeBinaryOperatorExpression(setVar, CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(true));
                        if (propertyHasSet == true)
                        {
                            copyCondition.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, property.Name), localRef));
                        }
                        else
                        {
                            copyCondition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField), localRef));
                        }

                        // Clearing setVar stops the CopyReference branch below from emitting a
                        // flag assignment for the whole property.
                        setVar = null;
                    }
                }
            }

            // Reads the copyFromExpression attribute for the producer's language from the
            // property's element, falling back to the referenced entity's element. When found,
            // CreateCopyFromSnippet replaces the default dictionary-reading statements in every
            // branch below.
            string copyFrom = Helpers.GetLanguageAttribute<string>(property.Element, codeDomProducer.LanguageCode, "copyFromExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);
            if (copyFrom == null && property.ProjectEntity != null)
            {
                copyFrom = Helpers.GetLanguageAttribute<string>(property.ProjectEntity.Element, codeDomProducer.LanguageCode, "copyFromExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);
            }

            // CopyKeys on an entity reference copies only the referenced entity's key properties,
            // each handled as a property in its own right.
            if (property.ProjectEntity != null && cloneMode == PropertyCloneMode.CopyKeys)
            {
                foreach (Property subProperty in property.ProjectEntity.KeyProperties)
                {
                    // The prefix is joined without a dot, so key property "Id" under property
                    // "Customer" becomes "CustomerId" for the dictionary key, the member and the
                    // private field.
                    AddCopyProperty(codeDomProducer, entity, codeType, copyTo, copyFromDict, copyToDict, targetObject, setVar, subProperty, translateType, propertyName + property.Name, allowPrivateAccess);
                }
            }
            else if (property.ProjectEntity != null && cloneMode == PropertyCloneMode.DeepCopy
                && property.ProjectEntity.CloneMode == EntityCloneMode.CopyReference
                && property.ProjectEntity.IsLightWeight == false) // deep copy does not translate type, hence no dictionary => no impact on light weight
            {
                CodeConditionStatement copyCondition = new CodeConditionStatement();
                // Generated condition: deep == true && target.X != null. When deep is false or the
                // value is null, the other instance keeps its current value. The condition is
                // built even without copyTo because the copyToDict statement is cloned from it.
                copyCondition.Condition = new CodeBinaryOperatorExpression(
                    new CodeBinaryOperatorExpression(
                        new CodeArgumentReferenceExpression("deep"),
                        CodeBinaryOperatorType.ValueEquality,
                        new CodePrimitiveExpression(true)),
                    CodeBinaryOperatorType.BooleanAnd,
                    new CodeBinaryOperatorExpression(
                        new CodePropertyReferenceExpression(targetObject, propertyName + property.Name),
                        CodeBinaryOperatorType.IdentityInequality,
                        new CodePrimitiveExpression(null)));
                if (copyTo != null)
                {
                    copyTo.Statements.Add(copyCondition);
                }

                // Without a setter, the clone is stored in the other instance's private field;
                // otherwise it goes through the other instance's property.
                if (propertyHasSet == false)
                {
                    copyCondition.TrueStatements.Add(new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                            new CodeArgumentReferenceExpression(entity.ParameterName),
                            privateField),
                        new CodeMethodInvokeExpression(
                            new CodePropertyReferenceExpression(targetObject, propertyName + property.Name),
                            "Clone")));
                }
                else
                {
                    copyCondition.TrueStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                            new CodeArgumentReferenceExpression(entity.ParameterName),
                            propertyName + property.Name),
                        new CodeMethodInvokeExpression(
                            new CodePropertyReferenceExpression(targetObject, propertyName + property.Name),
                            "Clone")));
                }

                if (copyToDict != null)
                {
                    // same but in writes to dictionary
                    CodeConditionStatement copyConditionDict = (CodeConditionStatement)CodeDomUtilities.Clone(codeDomProducer.LanguageCode, copyCondition, CodeDomUtilities.CodeCloneMode.Statements);
                    // The cloned statement keeps the same condition and Clone call, and only its
                    // assignment target is replaced with dict[key]. The dictionary therefore
                    // receives a copy, and nothing is written when deep is false or the value is
                    // null.
                    CodeAssignStatement assignDict = ((CodeAssignStatement)(copyConditionDict.TrueStatements[0]));
                    assignDict.Left = new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name));
                    copyToDict.Statements.Add(copyConditionDict);
                }

                if (copyFromDict != null)
                {
                    if (copyFromDict != null)
                    {
                        // Reading back needs both deep == true and the key being present in dict;
                        // otherwise the target is left untouched.
                        CodeConditionStatement copyConditionDict = new CodeConditionStatement();
                        copyConditionDict.Condition =
                            new CodeBinaryOperatorExpression(
                                new CodeBinaryOperatorExpression(
                                    new CodeArgumentReferenceExpression("deep"),
                                    CodeBinaryOperatorType.ValueEquality,
                                    new CodePrimitiveExpression(true)),
                                CodeBinaryOperatorType.BooleanAnd,
                                new CodeBinaryOperatorExpression(
                                new CodeMethodInvokeExpression(
                                        new CodeVariableReferenceExpression("dict"),
                                        "Contains",
                                        new CodePrimitiveExpression(propertyName + property.Name)),
                                    CodeBinaryOperatorType.ValueEquality,
                                    new CodePrimitiveExpression(true)));
                        copyFromDict.Statements.Add(copyConditionDict);

                        if (copyFrom != null)
                        {
                            copyConditionDict.TrueStatements.Add(CreateCopyFromSnippet(copyFrom, propertyName, property));
                        }
                        else
                        {
                            // Declares a local of the referenced entity type, named from the
                            // property's ParameterName through GetUniqueVariable, and initialized
                            // by casting dict[key].
                            CodeVariableDeclarationStatement newEntity = CodeDomUtilities.GetUniqueVariable(copyFromDict, property.ProjectEntity.ClrFullTypeName, property.ParameterName);
                            CodeCastExpression initExpression = new CodeCastExpression(property.ProjectEntity.ClrFullTypeName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)));
                            // The cast type is tagged NoTypeTranslation, in line with the note on
                            // this branch that deep copy does not translate the type.
                            UserData.SetCloneableMode(initExpression.TargetType, UserData.ClonableMode.NoTypeTranslation);
                            newEntity.InitExpression = initExpression;
                            copyConditionDict.TrueStatements.Add(newEntity);

                            // A null dictionary value clears the target's private field, even when
                            // a setter exists. Otherwise a Clone of the value is stored, never the
                            // dictionary's instance itself.
                            CodeConditionStatement condition = new CodeConditionStatement();
                            condition.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(newEntity.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
                            copyConditionDict.TrueStatements.Add(condition);

                            condition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField), new CodePrimitiveExpression(null)));

                            if (propertyHasSet == false)
                            {
                                condition.FalseStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(newEntity.Name), "Clone")));
                            }
                            else
                            {
                                condition.FalseStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, propertyName + property.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(newEntity.Name), "Clone")));
                            }
                        }
                    }
                }
            }
            else if (property.ProjectSet != null && cloneMode == PropertyCloneMode.DeepCopy
                && property.ProjectSet.ItemEntity.CloneMode == EntityCloneMode.CopyReference)
            {
                // For a set of reference-cloned items, every copyTo statement is nested inside
                // deep == true, so a shallow call does not copy the set at all.
                CodeConditionStatement copyConditionDeep = new CodeConditionStatement();
                copyConditionDeep.Condition = new CodeBinaryOperatorExpression(
                        new CodeArgumentReferenceExpression("deep"),
                        CodeBinaryOperatorType.ValueEquality,
                        new CodePrimitiveExpression(true));
                if (copyTo != null)
                {
                    copyTo.Statements.Add(copyConditionDeep);
                }

                // A null set on the target gives the other instance a null field. Otherwise it
                // receives Clone(true) of the set.
                CodeConditionStatement copyCondition = new CodeConditionStatement();
                copyCondition.Condition = new CodeBinaryOperatorExpression(
                    new CodeFieldReferenceExpression(targetObject, privateField),
                    CodeBinaryOperatorType.IdentityEquality,
                    new CodePrimitiveExpression(null));
                copyCondition.TrueStatements.Add(new CodeAssignStatement(
                            new CodeFieldReferenceExpression(
                        new CodeArgumentReferenceExpression(entity.ParameterName),
                        privateField),
                            new CodePrimitiveExpression(null)));

                copyConditionDeep.TrueStatements.Add(copyCondition);

                // Without a setter, the copy goes field to field. With one, it goes property to
                // property, reading the target's property instead of its field.
                if (propertyHasSet == false)
                {
                    copyCondition.FalseStatements.Add(new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                        new CodeArgumentReferenceExpression(entity.ParameterName),
                        privateField),
                        new CodeMethodInvokeExpression(
                            new CodeFieldReferenceExpression(targetObject, privateField),
                            "Clone", new CodePrimitiveExpression(true))));
                }
                else
                {
                    copyCondition.FalseStatements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                            new CodeArgumentReferenceExpression(entity.ParameterName),
                            propertyName + property.Name),
                        new CodeMethodInvokeExpression(
                            new CodePropertyReferenceExpression(targetObject, propertyName + property.Name),
                            "Clone", new CodePrimitiveExpression(true))));
                }

                // Same shape as the entity deep-copy read above, except the dictionary value is
                // cloned with Clone(true).
                if (copyFromDict != null)
                {
                    CodeConditionStatement copyConditionDict = new CodeConditionStatement();
                    copyConditionDict.Condition =
                        new CodeBinaryOperatorExpression(
                            new CodeBinaryOperatorExpression(
                                new CodeArgumentReferenceExpression("deep"),
                                CodeBinaryOperatorType.ValueEquality,
                                new CodePrimitiveExpression(true)),
                            CodeBinaryOperatorType.BooleanAnd,
                            new CodeBinaryOperatorExpression(
                        new CodeMethodInvokeExpression(
                                new CodeVariableReferenceExpression("dict"),
                                "Contains",
                                new CodePrimitiveExpression(propertyName + property.Name)),
                            CodeBinaryOperatorType.ValueEquality,
                            new CodePrimitiveExpression(true)));
                    copyFromDict.Statements.Add(copyConditionDict);

                    if (copyFrom != null)
                    {
                        copyConditionDict.TrueStatements.Add(CreateCopyFromSnippet(copyFrom, propertyName, property));
                    }
                    else
                    {
                        CodeVariableDeclarationStatement newEntity = CodeDomUtilities.GetUniqueVariable(copyFromDict, property.ProjectSet.ClrFullTypeName, property.ParameterName);
                        CodeCastExpression initExpression = new CodeCastExpression(property.ProjectSet.ClrFullTypeName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)));
                        newEntity.InitExpression = initExpression;
                        UserData.SetCloneableMode(initExpression.TargetType, UserData.ClonableMode.NoTypeTranslation);
                        copyConditionDict.TrueStatements.Add(newEntity);

                        CodeConditionStatement condition = new CodeConditionStatement();
                        condition.Condition =
                            new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(newEntity.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
                        copyConditionDict.TrueStatements.Add(condition);

                        condition.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField), new CodePrimitiveExpression(null)));

                        if (propertyHasSet == false)
                        {
                            condition.FalseStatements.Add(
                                new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField),
                                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(newEntity.Name), "Clone", new CodePrimitiveExpression(true))));
                        }
                        else
                        {
                            condition.FalseStatements.Add(
                                new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, propertyName + property.Name),
                                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(newEntity.Name), "Clone", new CodePrimitiveExpression(true))));

                        }
                    }
                }

                // Writing to the dictionary is also limited to deep == true. Inside it, a null
                // field stores null under the key, and any other value stores Clone(true) of the
                // property.
                if (copyToDict != null)
                {
                    CodeConditionStatement deepCopy = new CodeConditionStatement();
                    copyToDict.Statements.Add(deepCopy);
                    deepCopy.Condition = new CodeBinaryOperatorExpression(
                                new CodeArgumentReferenceExpression("deep"),
                                CodeBinaryOperatorType.ValueEquality,
                                new CodePrimitiveExpression(true));

                    CodeConditionStatement copyConditionDict = new CodeConditionStatement();
                    deepCopy.TrueStatements.Add(copyConditionDict);
                    copyConditionDict.Condition = new CodeBinaryOperatorExpression(
                        new CodeFieldReferenceExpression(targetObject, privateField),
                        CodeBinaryOperatorType.IdentityEquality,
                        new CodePrimitiveExpression(null));
                    copyConditionDict.TrueStatements.Add(new CodeAssignStatement(
                                new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)),
                                new CodePrimitiveExpression(null)));

                    copyConditionDict.FalseStatements.Add(new CodeAssignStatement(
                        new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)),
                        new CodeMethodInvokeExpression(
                            new CodePropertyReferenceExpression(targetObject, propertyName + property.Name),
                            "Clone", new CodePrimitiveExpression(true))));
                }
            }
            else if (cloneMode == PropertyCloneMode.CopyReference)
            {
                // shallow copy, dic impacted
                CodeConditionStatement conditionDict = null;
                // By-reference reads are guarded only by dict.Contains(key), with no deep check.
                if (copyFromDict != null)
                {
                    conditionDict = new CodeConditionStatement();
                    conditionDict.Condition =
                        new CodeBinaryOperatorExpression(
                        new CodeMethodInvokeExpression(
                            new CodeVariableReferenceExpression("dict"),
                            "Contains",
                            new CodePrimitiveExpression(propertyName + property.Name)),
                        CodeBinaryOperatorType.ValueEquality,
                        new CodePrimitiveExpression(true));
                    copyFromDict.Statements.Add(conditionDict);
                }
                // The current property value is written under the key unconditionally, so the key
                // exists even when the value is null.
                if (copyToDict != null)
                {
                    copyToDict.Statements.Add(new CodeAssignStatement(
                        new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)),
                        new CodePropertyReferenceExpression(targetObject, propertyName + property.Name)));
                }

                // copyTo shares the same reference, through the field or through the property
                // depending on the setter.
                if (copyTo != null)
                {
                    if (propertyHasSet == false)
                    {
                        copyTo.Statements.Add(new CodeAssignStatement(
                            new CodeFieldReferenceExpression(
                                     new CodeArgumentReferenceExpression(entity.ParameterName),
                                     privateField),
                            new CodeFieldReferenceExpression(targetObject, privateField)));
                    }
                    else
                    {
                        copyTo.Statements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(
                                     new CodeArgumentReferenceExpression(entity.ParameterName),
                                     propertyName + property.Name),
                            new CodePropertyReferenceExpression(targetObject, propertyName + property.Name)));
                    }
                }

                // conditionDict exists only when copyFromDict was given, so nothing below runs
                // without a dictionary-reading method.
                if (conditionDict != null)
                {
                    if (copyFrom != null)
                    {
                        conditionDict.TrueStatements.Add(CreateCopyFromSnippet(copyFrom, propertyName, property));
                    }
                    else
                    {
                        string fieldName = propertyName + property.Name;
                        int lastDot = fieldName.LastIndexOf('.');
                        // When the property belongs to a struct entity, the target is the struct
                        // local, so only the last segment is used as the member name:
                        // "Address.City" becomes "City". The dictionary key keeps the full name.
                        if (lastDot >= 0 && IsStruct(property.Entity) == true)
                        {
                            fieldName = fieldName.Substring(lastDot + 1);
                        }

                        CodeCastExpression cast = null;
                        // Entity and set references are cast and stored as they are, with no
                        // clone. Without a setter, the private field derived from the full
                        // prefixed name is assigned.
                        if (property.ProjectEntity != null)
                        {
                            if (propertyHasSet == false)
                            {
                                cast = new CodeCastExpression(property.ProjectEntity.ClrFullTypeName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)));
                                conditionDict.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField), cast));
                            }
                            else
                            {
                                cast = new CodeCastExpression(property.ProjectEntity.ClrFullTypeName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)));
                                conditionDict.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, fieldName), cast));
                            }
                        }
                        else if (property.ProjectSet != null)
                        {
                            if (propertyHasSet == false)
                            {
                                cast = new CodeCastExpression(property.ProjectSet.ClrFullTypeName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)));
                                conditionDict.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(targetObject, privateField), cast));
                            }
                            else
                            {
                                cast = new CodeCastExpression(property.ProjectSet.ClrFullTypeName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)));
                                conditionDict.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, fieldName), cast));
                            }
                        }
                        else if (property.IsBinaryLargeObject == true)
                        {
                            // A binary large object is not assigned. Generated code calls
                            // SavePostedFile on the target's property and passes it the dictionary
                            // value.
                            conditionDict.TrueStatements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(targetObject, fieldName), "SavePostedFile", new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name))));
                        }
                        else
                        {
                            // Any other value is converted to the property's type through
                            // Helpers.CreateChangeType, using translateType for the type name.
                            conditionDict.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(targetObject, fieldName), Helpers.CreateChangeType(codeDomProducer, property, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)), translateType)));
                        }

                        // Each successful read sets the struct flag, which drives the conditional
                        // write-back generated in the struct path above.
                        if (setVar != null)
                        {
                            conditionDict.TrueStatements.Add(new CodeAssignStatement(setVar, new CodePrimitiveExpression(true)));
                        }

                        // Only the entity and set casts are tagged. The scalar conversion and the
                        // SavePostedFile call leave cast null.
                        if (cast != null)
                        {
                            UserData.SetCloneableMode(cast.TargetType, UserData.ClonableMode.NoTypeTranslation);
                        }
                    }
                }
            }
            else
            {
                // Clone mode None copies only in copyTo, and only when allowPrivateAccess is true;
                // otherwise no statement is emitted for the property.
                if (cloneMode == PropertyCloneMode.None)
                {
                    // copy the field - dangerous but we have no express right to change the property
                    if (allowPrivateAccess == true)
                    {
                        CodeAssignStatement copyStatement = new CodeAssignStatement(
                            new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression(entity.ParameterName), ConvertUtilities.PrivateMemberCamel(propertyName + property.Name)),
                            new CodeFieldReferenceExpression(targetObject, ConvertUtilities.PrivateMemberCamel(propertyName + property.Name)));

                        // The field-to-field statement is tagged NotCloneable in UserData before
                        // being added.
                        UserData.SetCloneableMode(copyStatement, UserData.ClonableMode.NotCloneable);
                        if (copyTo != null)
                        {
                            copyTo.Statements.Add(copyStatement);
                        }
                    }
                }
                else if (property.ProjectSet != null && cloneMode == PropertyCloneMode.CopyKeys &&
                    property.ProjectSet.ItemEntity.CloneMode == EntityCloneMode.CopyReference && copyFromDict != null)
                {
                    // CopyKeys on a set is handled only for dictionary reading, and only when the
                    // set's item entity clones by reference. Other combinations reaching this else
                    // emit nothing.
                    CodeConditionStatement copyConditionDict = new CodeConditionStatement();
                    copyConditionDict.Condition =
                        new CodeBinaryOperatorExpression(
                            new CodeMethodInvokeExpression(
                                new CodeVariableReferenceExpression("dict"),
                                "Contains",
                                new CodePrimitiveExpression(propertyName + property.Name)),
                            CodeBinaryOperatorType.ValueEquality,
                            new CodePrimitiveExpression(true));
                    copyFromDict.Statements.Add(copyConditionDict);

                    if (copyFrom != null)
                    {
                        copyConditionDict.TrueStatements.Add(CreateCopyFromSnippet(copyFrom, propertyName, property));
                    }
                    else
                    {
                        // Separator and case sensitivity come from XML attributes on the property
                        // element, defaulting to ',' and true.
                        char cloneSeparator = XmlUtilities.GetAttribute(property.Element, "cloneSeparator", "http://www.sytara.com/codefluent/producers.model/2005/1", ',');
                        bool cloneCaseInsensitive = XmlUtilities.GetAttribute(property.Element, "cloneCaseInsensitive", "http://www.sytara.com/codefluent/producers.model/2005/1", true);
                        // The dictionary value is converted to string through
                        // Helpers.CreateChangeType and cast, then split by
                        // ConvertUtilities.SplitToDictionary using the separator and case flag.
                        CodeExpression expr = new CodeCastExpression(typeof(string), Helpers.CreateChangeType(codeDomProducer, typeof(string).FullName, new CodeIndexerExpression(new CodeArgumentReferenceExpression("dict"), new CodePrimitiveExpression(propertyName + property.Name)), new CodePrimitiveExpression(null)));
                        CodeMethodInvokeExpression split = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)),
                                     "SplitToDictionary", expr, CodeDomUtilities.CreateCodePrimitiveExpression(cloneSeparator), new CodePrimitiveExpression(cloneCaseInsensitive));
                        // The result is passed to a method named "Set" plus the unprefixed
                        // property name, called on this rather than on targetObject. For property
                        // "Orders" the generated call is SetOrders(...).
                        copyConditionDict.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Set" + property.Name, split));
                    }
                }
            }
        }
    }
}
