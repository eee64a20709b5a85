/*
 * Uses CodeDOM to generate an entity's ReadRecord method, the code that copies one data reader row
 * into the entity's private fields under control of the reload options flags.
 * CreateReadRecordMethods builds the generated body in a fixed order: pre-read rule calls, a base
 * call for derived entities, a Properties-guarded block filled property by property, a
 * RowVersion-guarded block, a history commit, an action raise, and post-read rule calls.
 * Properties whose related entity is lightweight go to AddLightWeightReadRecord. That method
 * either calls a matching constructor of an existing type, expands an inline expression template,
 * or delegates to the runtime lightweight reader with column-name mapping pairs. One persistence
 * variable declaration starts null and is passed by ref to every reader-value helper, so a single
 * declaration can be shared by all reads generated into one method.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Naming;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using Rule = GalreTo.Model.Rule;
using SR=GalreTo.Producers.CodeDom.Resources.SR;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Builds the ReadRecord(reader, options) method and, for root entities only, an explicit
        /// interface ReadRecord(reader) that forwards with Default options. The order of generated
        /// statements matters. Pre-read rules run before any field is assigned. The history commit,
        /// the action raise and post-read rules run after all fields are loaded. They sit outside
        /// the Properties block, so they run even when options exclude properties.
        /// </summary>
        private void CreateReadRecordMethods()
        {
            CodeMemberMethod readRecord = new CodeMemberMethod();
            _codeType.Members.Add(readRecord);
            readRecord.Name = "ReadRecord";
            
            // The names "reader" and "options" are referenced by string through
            // CodeArgumentReferenceExpression everywhere below, so renaming a parameter here means
            // renaming every reference.
            readRecord.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDataReader), "reader"));
            readRecord.Parameters.Add(new CodeParameterDeclarationExpression(typeof(GalreToReloadOptions), "options"));
            // Added first, so the null check precedes every rule invocation and every read in the
            // generated body.
            readRecord.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("reader"));

            // Rule calls are emitted only when external code is allowed, and then only for rules
            // whose element is enabled. Each call receives the reader and options arguments.
            if (_codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in _entity.Rules.GetEntityEvents(EntityEventType.ReadRecord))
                {
                    if (_codeDomProducer.IsEnabled(rule.Element))
                        readRecord.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, _entity, new CodeArgumentReferenceExpression("reader"), new CodeArgumentReferenceExpression("options")));
                }
            }

            // A derived entity overrides the method and calls the base version before its own
            // Properties block, so inherited fields are loaded first.
            if (_entity.IsProjectDerived)
            {
                readRecord.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
                
                readRecord.Statements.Add(new CodeExpressionStatement(
                    new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), readRecord.Name,
                                                   new CodeArgumentReferenceExpression("reader"), new CodeArgumentReferenceExpression("options"))));
            }
            else
            {
                // Root entities get a protected method; outside callers reach it through the
                // explicit interface implementation generated below.
                readRecord.Attributes = MemberAttributes.Family;
            }

            // These locals are reassigned in whichever loop branch uses them; nothing is meant to
            // carry over between properties.
            ColumnCollection columns;
            CodeExpression propertyExpression;
            CodeExpression defaultValue;
            List<CodeExpression> list;
            string name2;
            string mapsTo;
            bool cast;
            CodeMethodInvokeExpression method;

            // Every per-property read goes inside this condition, a flags test of options against
            // the Properties value, so a reload without that flag leaves all property fields
            // untouched.
            CodeConditionStatement cond = new CodeConditionStatement();
            cond.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("options"), typeof(GalreToReloadOptions), "Properties", true);
            readRecord.Statements.Add(cond);

            // Stays null until a reader helper needs it; the same reference is then reused for
            // every later read in this method.
            CodeVariableDeclarationStatement persistenceStatement = null;

            // Generated reads follow the declaration order of the entity's properties.
            foreach (Property property in _entity.Properties)
            {
                // Properties pointing to a lightweight entity are handled completely by the
                // helper, which bypasses the IsModel and MustReadOnLoad checks below.
                if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)
                {
                    AddLightWeightReadRecord(property, readRecord, cond.TrueStatements, ref persistenceStatement);
                    continue;
                }
                if (!property.IsModel || !property.MustReadOnLoad)
                    continue;
                
                // Only the blob's metadata is loaded here, by calling LoadMetaData on the property
                // object with the reader. The blob content itself is not read in this method.
                if (property.IsBinaryLargeObject)
                {
                    cond.TrueStatements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name), "LoadMetaData", new CodeArgumentReferenceExpression("reader")));
                    continue;
                }

                if (property.ProjectRelation != null)
                {
                    // no check on property.IsRelation because some relation are not persistent (they are markes as NotPersistent = true)
                    if (!property.ProjectRelation.IsPersistent)
                        continue; // no value to read

                    // Only OneToMany and ManyToOne relations read key columns; any other relation
                    // type emits nothing in this branch.
                    RelationType type = property.ProjectRelation.RelationType;

                    if (type == RelationType.OneToMany || type == RelationType.ManyToOne)
                    {
                        // A OneToMany relation whose related property is a key is skipped
                        // entirely.
                        if (type == RelationType.OneToMany && property.ProjectRelation.RelatedProperty.IsKey)
                            continue; // we handle this with the type name property and freeing cache

                        // One column per component of the related key; a composite key yields
                        // several columns, and each one gets its own reader read.
                        columns = this.Table.Columns.GetRelatedEntityColumns(property.ProjectRelation);

                        // An empty column set is treated as a model inconsistency and aborts
                        // generation with an internal exception naming the property and entity.
                        if (columns.Count == 0)
                            throw new CodeFluentInternalException("No columns were found for property '" + property.Name + "' of entity '" + this.Entity.ClrFullTypeName + "'.");

                        foreach (Column col in columns)
                        {
                            // The target expression and its default value are derived from the
                            // column. The cast flag is set only when the column's key property is
                            // an enumeration.
                            propertyExpression = Helpers.GetPropertyExpression(this._codeDomProducer, null, col, out defaultValue);
                            this.AddReaderGetValue(cond.TrueStatements, propertyExpression, col.Name, col.KeyProperty.ClrFullTypeName, defaultValue,
                                (col.KeyProperty.ProjectEnumeration != null),
                                col.KeyProperty.PersistenceSerializationMode, null, col.KeyProperty, ref persistenceStatement);
                        }
                    }
                }
                else
                {
                    // This covers a property of a lightweight entity that references another
                    // entity. A new instance is assigned to the field first, and then the runtime
                    // lightweight ReadRecord fills that instance from the reader.
                    if (property.Entity.IsLightWeight && property.ProjectEntity != null)
                    {
                        cond.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName), CreateEntityCreateExpression(_codeDomProducer, property.ProjectEntity, false, false, false)));
                        list = new List<CodeExpression>();
                        list.Add(new CodeArgumentReferenceExpression("reader"));
                        list.Add(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName));
                        // An explicit transposeFormat attribute overrides the property's default
                        // transpose format.
                        name2 = XmlUtilities.GetAttribute(property.Element, "transposeFormat", "http://www.sytara.com/codefluent/producers.model/2005/1", (string)null);
                        if (String.IsNullOrEmpty(name2))
                        {
                            name2 = property.PersistenceLightWeightTransposeFormat;
                        }
                        else
                        {
                            // "{0}" is passed as the first format argument so the placeholder
                            // survives for the runtime. For example, "Ship{0}" formats to
                            // "Ship{0}" again.
                            name2 = String.Format(name2, "{0}", property);
                        }
                        list.Add(new CodePrimitiveExpression(name2));
                        // Appends a name pair for each auto view column whose name differs from
                        // the matching primary key column.
                        AddLightWeightEntityPropertyMappings(list, property);
                        cond.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToLightWeightPersistence)), "ReadRecord", list.ToArray()));
                    }
                    else
                    {
                        // A language-specific readValueExpression attribute is inserted verbatim
                        // as a snippet assigned to the field, and no reader helper is involved.
                        mapsTo = Helpers.GetLanguageAttribute<string>(property.Element, this._codeDomProducer.LanguageCode, "readValueExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);
                        if (mapsTo != null)
                        {
                            cond.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName),
                                new CodeSnippetExpression(mapsTo)));
                        }
                        else
                        {
                            // Enumeration-typed properties need a cast from the stored value.
                            cast = (property.ProjectEnumeration != null);
                            // A null name means a persistent, non-lightweight property that does
                            // not map to exactly one column; no read is generated for it.
                            name2 = GetSimpleOrLightWeigthColumnName(property);
                            if (name2 != null)
                            {
                                // A nullable type reference is passed only for model-nullable
                                // properties; otherwise null is passed.
                                this.AddReaderGetValue(cond.TrueStatements, property.PrivateMemberName, name2, property.ClrFullTypeName,
                                    Helpers.GetDefaultValue(_codeDomProducer, property), cast, property.PersistenceSerializationMode, property.IsModelNullable ? Helpers.GetType(_codeDomProducer, property, false) : null, property, ref persistenceStatement);   
                            }
                        }
                    }
                    // The producer-named blob reset call is emitted after the key read, so it runs
                    // once the key field holds the new value. For a composite key it is emitted
                    // once per key property.
                    if (property.IsKey)
                    {
                        if (_entity.HasInheritedBinaryLargeObjectProperties || _entity.HasBinaryLargeObjectProperties)
                        {
                            method = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), _codeDomProducer.BinaryLargeObjectsResetMethodName);

                            // The call is marked not cloneable when neither this entity nor its
                            // ancestors expose public blob properties.
                            if (!_entity.HasPublicBinaryLargeObjectProperties && !_entity.HasInheritedPublicBinaryLargeObjectProperties)
                                UserData.SetCloneableMode(method, UserData.ClonableMode.NotCloneable);

                            cond.TrueStatements.Add(method);
                        }
                    }
                }
            }

            // Only a persistent root entity with descendants reads the type name column. The
            // fallback default is the current value of the TypeName property.
            if (!_entity.IsProjectDerived && _entity.Descendants.Count > 0 && _entity.IsPersistent)
            {
                AddReaderGetValue(cond.TrueStatements, ConvertUtilities.PrivateMemberCamel("TypeName"), this.Table.TypeNameColumn.Name, typeof(string).FullName,
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "TypeName"), false, PersistenceSerializationMode.None, null, null, ref persistenceStatement);
            }

            // For optimistic concurrency on a persistent root, the row version gets its own block
            // guarded by the RowVersion flag. It sits outside the Properties block, so it can be
            // reloaded on its own, and its default is null.
            if (!_entity.IsProjectDerived && _entity.ConcurrencyMode == ConcurrencyMode.Optimistic && _entity.IsPersistent)
            {
                CodeConditionStatement rrv = new CodeConditionStatement();
                rrv.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("options"), typeof(GalreToReloadOptions), "RowVersion", true);

                AddReaderGetValue(rrv.TrueStatements, ConvertUtilities.PrivateMemberCamel("RowVersion"), this.Table.RowVersionColumn.Name, typeof(byte[]).FullName,
                    CodeDomUtilities.CreateCodePrimitiveExpression(null), false, PersistenceSerializationMode.None, null, null, ref persistenceStatement);

                readRecord.Statements.Add(rrv);
            }
            // The explicit interface method exists only on the root. It calls the protected
            // method, so a call through the interface reaches a derived override.
            if (!_entity.IsProjectDerived)
            {
                CodeMemberMethod readRecordExplicit = new CodeMemberMethod();
                _codeType.Members.Add(readRecordExplicit);
                readRecordExplicit.Name = "ReadRecord";
                readRecordExplicit.PrivateImplementationType = Helpers.GetReadRecordInterfaceType(_entity, null); // not null !

                readRecordExplicit.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDataReader), "reader"));
                
                readRecordExplicit.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), readRecord.Name,
                                                                                 new CodeArgumentReferenceExpression("reader"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToReloadOptions), "Default")));
            }

            // With model history tracking, the shadow Commit method is called after the reads. Its
            // name comes from ShadowMethodFormat with "Commit" as the argument.
            if ((_entity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory)
            {
                readRecord.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), 
                    String.Format(_codeDomProducer.ShadowMethodFormat, "Commit")));
            }

            // Raises the ReadRecord entity action after the fields, row version and history commit
            // are handled.
            Helpers.AddRaiseAction(_codeDomProducer, _entity, readRecord.Statements, GalreToEntityAction.ReadRecord, false);

            // Post-read rules are added last, so they observe every value loaded above.
            if (_codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in _entity.Rules.GetEntityEvents(EntityEventType.PostReadRecord))
                {
                    if (_codeDomProducer.IsEnabled(rule.Element))
                        readRecord.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, _entity, new CodeArgumentReferenceExpression("reader"), new CodeArgumentReferenceExpression("options")));
                }
            }
        }

        /// <summary>
        /// For each column of the property's auto lightweight view, finds the related table's
        /// primary key column that matches it and appends a Pair(pkName, viewName) when the names
        /// differ, ignoring case. For example, PK "Id" with view column "Customer_Id" adds
        /// Pair("Id", "Customer_Id"), but "ID" against "Id" adds nothing. With no table or no auto
        /// view property, args is left unchanged.
        /// </summary>
        internal static void AddLightWeightEntityPropertyMappings(List<CodeExpression> args, Property property)
        {
            if (property.ProjectEntity.Table != null && property.AutoLightWeightViewProperty != null)
            {
                string name;
                CodeObjectCreateExpression pair;

                foreach (ViewColumn viewColumn in property.AutoLightWeightViewProperty.Columns)
                {
                    // Reset for each view column, so a failed match cannot reuse the previous
                    // column's name.
                    name = null;

                    foreach (Column col in property.ProjectEntity.Table.PrimaryKey.Columns)
                    {
                        // Two match paths are tried: the view column's own key property, or the
                        // key property of the column its expression refers to. The first matching
                        // primary key column wins.
                        if (viewColumn.KeyProperty != null && viewColumn.KeyProperty.IsEquivalent(col.KeyProperty))
                        {
                            name = col.Name;
                            break;
                        }
                        if (viewColumn.Expression != null && viewColumn.Expression.RefColumn != null && Property.IsEquivalent(viewColumn.Expression.RefColumn.Column.KeyProperty, col.KeyProperty))
                        {
                            name = col.Name;
                            break;
                        }
                    }

                    // Every view column must map to a primary key column; otherwise generation
                    // fails with an internal exception.
                    if (name == null)
                        throw new CodeFluentInternalException("Cannot find primary key column in table '" + property.ProjectEntity.Table.Name + "' for property '" + property.Name + "'.");
                    
                    if (String.Compare(name, viewColumn.Name, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        pair = new CodeObjectCreateExpression(typeof(Pair<string, string>), new CodePrimitiveExpression(name), new CodePrimitiveExpression(viewColumn.Name));
                        args.Add(pair);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the reader column name for a simple property. A single mapped column gives its
        /// own name. A persistent, non-lightweight property with zero or several columns returns
        /// null. Otherwise the name comes from a single-column auto lightweight view property, or
        /// else from the persistenceName attribute (defaulting to PersistenceName) passed through
        /// the project naming convention.
        /// </summary>
        private static string GetSimpleOrLightWeigthColumnName(Property property)
        {
            string name;

            if (property.Columns.Count != 1)
            {
                // if entity is not lightweight, we should have a table & foreign keys & columns
                if (property.IsPersistent && !property.Entity.IsLightWeight)
                    return null; 

                name = null;

                if (property.AutoLightWeightViewProperty != null && property.AutoLightWeightViewProperty.Columns.Count == 1)
                    name = property.AutoLightWeightViewProperty.Columns[0].Name;

                if (name == null)
                    name = BaseNamingConvention.GetName(property.Project.NamingConvention, XmlUtilities.GetAttribute(property.Element, "persistenceName", "http://www.sytara.com/codefluent/producers.model/2005/1", property.PersistenceName));
            }
            else
            {
                name = property.Columns[0].Name;
            }

            return name;
        }

        /// <summary>
        /// Looks in this entity's table for the column tied to both the lightweight property and
        /// the given inner property, and returns the first match. With no table or no match, the
        /// inner property's PersistenceName is used.
        /// </summary>
        private string GetExistingLightWeightPersistenceName(Property lwProperty, Property property)
        {
            if (_entity.Table != null)
            {
                foreach (Column col in _entity.Table.Columns)
                {
                    if (lwProperty.IsEquivalent(col.LightWeightProperty) && property.IsEquivalent(col.Property))
                        return col.Name;
                }
            }
            return property.PersistenceName;
        }

        /// <summary>
        /// Emits the read for a property whose related entity is lightweight. An existing type uses
        /// either an inline readRecordExpression template or a public constructor whose parameters
        /// all match entity properties. A generated type is filled by the runtime lightweight
        /// reader: reference types are created first and then filled, while structs are returned by
        /// the reader, cast and assigned.
        /// </summary>
        private void AddLightWeightReadRecord(Property property, CodeTypeMember member, CodeStatementCollection statements, ref CodeVariableDeclarationStatement persistence)
        {
            if (property.ProjectEntity.IsExisting)
            {
                List<CodeExpression> args = new List<CodeExpression>();
                string inline = Helpers.GetLanguageAttribute<string>(property.ProjectEntity.Element, this._codeDomProducer.LanguageCode, "readRecordExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);
                ConstructorInfo[] constructors;

                if (String.IsNullOrEmpty(inline))
                {
                    // Constructors come back in reflection order. The first one whose parameter
                    // names all match properties (ignoring case) and that yields at least one
                    // argument is chosen.
                    constructors = property.ProjectEntity.ExistingType.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    ParameterInfo[] parameters;
                    Property argProp;
                    bool ok;

                    foreach(ConstructorInfo ctor in constructors)
                    {
                        parameters = ctor.GetParameters();

                        // A constructor with more parameters than the entity has properties cannot
                        // be satisfied, so it is skipped before any name lookup.
                        if (parameters.Length <= property.ProjectEntity.Properties.Count)
                        {
                            ok = true;

                            foreach (ParameterInfo parameter in parameters)
                            {
                                argProp = property.ProjectEntity.Properties.Find(parameter.Name, StringComparison.OrdinalIgnoreCase);
                                
                                if (argProp == null)
                                {
                                    ok = false;
                                    break;
                                }
                            }

                            if (ok)
                            {
                                // Arguments are read in parameter order so they line up with the
                                // constructor signature. When several constructors qualify, the
                                // first one that takes arguments is used.
                                foreach (ParameterInfo parameter in parameters)
                                {
                                    argProp = property.ProjectEntity.Properties.Find(parameter.Name, StringComparison.OrdinalIgnoreCase);

                                    var getValueStatement = GetReaderGetValue(GetExistingLightWeightPersistenceName(property, argProp), argProp.ClrFullTypeName, Helpers.GetDefaultValue(_codeDomProducer, argProp),
                                        (argProp.ProjectEnumeration != null),
                                        argProp.PersistenceSerializationMode, argProp.IsModelNullable ? Helpers.GetType(_codeDomProducer, argProp, false) : null,
                                        argProp, ref persistence);

                                    args.Add(getValueStatement);
                                }

                                // A parameterless constructor passes the name check but yields no
                                // arguments, so the search keeps going.
                                if (args.Count > 0)
                                    break;
                            }
                        }
                    }

                    // With no usable constructor and no inline expression, generation fails and
                    // asks for a readRecordExpression.
                    if (args.Count == 0)
                        throw new CodeFluentCodeDomProducerException(SR.GetString("needReadRecordExpression", property.ProjectEntity.ClrFullTypeName));
                }
                
                // Reached with an empty args list only when an inline expression was supplied,
                // because the constructor path either fills args or throws.
                if (args.Count == 0)
                {
                    // resolve parameters
                    Pair<int, int>[] pairs = ConvertUtilities.Extract(inline);
                    StringBuilder sb = new StringBuilder();
                    int start = 0;
                    Pair<int, int> pair;
                    string notfunction;
                    int length;
                    Property param;
                    CodeExpression propertyReferenceExpression;
                    CodeVariableDeclarationStatement var;
                    
                    for (int i = 0; i < pairs.Length; i++)
                    {
                        pair = pairs[i];
                        notfunction = inline.Substring(pair.First, pair.Second);

                        // A numeric token is not replaced. Its text stays inside the next copied
                        // segment and later acts as a format placeholder.
                        if (!int.TryParse(notfunction, out length))
                        {
                            // append non function part
                            if (pair.First > start)
                                sb.Append(inline.Substring(start, pair.First - start - 1));

                            // A non-numeric token must name a property of the related entity;
                            // otherwise generation fails with an exception naming the token and
                            // type.
                            param = property.ProjectEntity.Properties.Find(notfunction, StringComparison.OrdinalIgnoreCase);

                            if (param == null)
                                throw new CodeFluentCodeDomProducerException(SR.GetString("noPropertyArgument", notfunction, property.ProjectEntity.ClrFullTypeName));

                            propertyReferenceExpression = GetReaderGetValue(GetExistingLightWeightPersistenceName(property, param), param.ClrFullTypeName, Helpers.GetDefaultValue(_codeDomProducer, param),
                                (param.ProjectEnumeration != null),
                                param.PersistenceSerializationMode, param.IsModelNullable ? Helpers.GetType(_codeDomProducer, param, false) : null,
                                param, ref persistence);

                            // A local variable unique within the generated method, named from the
                            // camel-cased property and parameter names, holds the reader value. It
                            // is declared in the block before the final snippet.
                            var = CodeDomUtilities.GetUniqueVariable(member, new CodeTypeReference(param.ClrFullTypeName), ConvertUtilities.Camel(property.Name + param.Name));
                            var.InitExpression = propertyReferenceExpression;

                            statements.Add(var);
                            sb.Append(var.Name);
                            start = pair.First + pair.Second + 1;
                        }
                    }

                    // append remaining
                    sb.Append(inline.Substring(start, inline.Length - start));

                    inline = sb.ToString();
                    // Placeholder 0 becomes the private field name, 1 the persistence name and 2
                    // the property, formatted with the project culture. The example above becomes
                    // "_field = new X(localVar);".
                    statements.Add(new CodeSnippetStatement(
                                       String.Format(_entity.Project.Culture, inline, property.PrivateMemberName, property.PersistenceName, property)));
                    return;
                }

                // Constructor path: the field is assigned a new instance built from the reader
                // values, in parameter order.
                statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName),
                                                       new CodeObjectCreateExpression(property.ProjectEntity.ClrFullTypeName, args.ToArray())));
                return;
            }

            bool isStruct = IsStruct(property.ProjectEntity);

            if (!isStruct)
                statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName), CreateEntityCreateExpression(_codeDomProducer, property.ProjectEntity, false, false, false)));

            // The explicit transposeFormat attribute wins; otherwise the property's default format
            // is used, and that default may be null.
            string format = XmlUtilities.GetAttribute(property.Element, "transposeFormat", "http://www.sytara.com/codefluent/producers.model/2005/1", (string)null);

            if (String.IsNullOrEmpty(format))
                format = property.PersistenceLightWeightTransposeFormat;

            List<CodeExpression> list = new List<CodeExpression>();
            list.Add(new CodeArgumentReferenceExpression("reader"));
            list.Add(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName));
            list.Add(new CodePrimitiveExpression(format));
            
            string persistenceName, persistenceName2;
            CodeObjectCreateExpression pair2;
            
            // Each inner property's expected column name is the format applied to the property
            // name, and a pair is added only when it differs from the actual column. For example,
            // format "Address_{0}" with property City against column "AddrCity" adds
            // Pair("Address_City", "AddrCity").
            foreach (Property prop in property.ProjectEntity.Properties)
            {
                persistenceName = GetExistingLightWeightPersistenceName(property, prop);
                // A null format falls back to "{0}", so the expected name is the bare property
                // name.
                persistenceName2 = String.Format(format ?? "{0}", prop.Name);

                if (persistenceName2 != persistenceName)
                {
                    pair2 = new CodeObjectCreateExpression(typeof(Pair<string, string>), new CodePrimitiveExpression(persistenceName2), new CodePrimitiveExpression(persistenceName));
                    list.Add(pair2);
                }
            }

            CodeMethodInvokeExpression readRecords = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToLightWeightPersistence)), "ReadRecord", list.ToArray());
            // The struct result is cast to the property's CLR type because the runtime call's
            // return value is assigned directly.
            if (isStruct)
                statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName), new CodeCastExpression(new CodeTypeReference(property.ClrFullTypeName), readRecords)));
            else
                statements.Add(readRecords);
        }

        /// <summary>
        /// Wraps the private member name in a this.field reference and delegates to the
        /// expression-based overload, sharing the same persistence variable.
        /// </summary>
        private void AddReaderGetValue(CodeStatementCollection statements, string privateMemberName, string persistenceName, string fullTypeName, CodeExpression defaultValue, bool cast, PersistenceSerializationMode serializationMode, CodeTypeReference modelNullableType, Property property, ref CodeVariableDeclarationStatement persistence)
        {
            AddReaderGetValue(statements, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), privateMemberName), persistenceName, fullTypeName, defaultValue, cast, serializationMode, modelNullableType, property, ref persistence);
        }

        /// <summary>
        /// True when the type name is System.Object, compared case-insensitively with the invariant
        /// culture, or when the runtime persistence layer does not handle the type.
        /// </summary>
        private static bool IsAddReaderGetValueObject(string fullTypeName)
        {
            return (String.Compare(fullTypeName, typeof(object).FullName, true, CultureInfo.InvariantCulture) == 0 || !GalreToPersistence.IsTypeHandled(fullTypeName));
        }

        /// <summary>
        /// Builds the reader-value expression through the other overload and wraps it in an
        /// assignment to the given target expression.
        /// </summary>
        private CodeStatement GetReaderGetValue(CodeExpression parameter, string persistenceName, string fullTypeName, CodeExpression defaultValue, bool cast, PersistenceSerializationMode serializationMode, CodeTypeReference modelNullableType, Property property, ref CodeVariableDeclarationStatement persistence)
        {
            var expression = GetReaderGetValue(persistenceName, fullTypeName, defaultValue, cast, serializationMode, modelNullableType, property, ref persistence);
            return cast ? new CodeAssignStatement(parameter, expression) : new CodeAssignStatement(parameter, expression);
        }
    }
}
