/*
 * Adds LINQ to SQL mapping attributes to entity classes that a parent CodeDom producer generates.
 * Initialize must run first: it stores the parent producer and subscribes to its production event,
 * and all later work happens in that handler. When an entity class is created, the handler checks
 * that the entity and each property are enabled. It then puts a Table attribute on the class, a
 * Column or Association attribute on each enabled property, and a version Column on the row
 * version property. When compilation references are gathered, it adds the LINQ assembly.
 * Attributes in the producer's XML namespace on model elements can override most computed
 * defaults.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.Linq.Resources;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;

using System.Data.Linq.Mapping;
using SubProducer = GalreTo.Producers.CodeDom.SubProducer;

namespace GalreTo.Producers.Linq
{
    /// <summary>
    /// Generates mapping attributes as used by a LINQ provider to define database.
    /// </summary>
    [DisplayName("Linq-To-Sql")]
    [Category("Business Layer Producers")]
    [ProducerAttribute(Constants.LinqProducerNamespaceUri, Constants.LinqProducerNamespacePrefix)]
    public class LinqMappingProducer : ICodeDomSubProducer, IDescribable, IHelpProvider
    {
        /// <summary>
        /// Private member.
        /// </summary>
        private CodeDomProducer _baseProducer;

        /// <summary>
        /// Private member.
        /// </summary>
        private readonly List<Descriptor> _descriptors;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinqMappingProducer"/> class.
        /// </summary>
        public LinqMappingProducer()
        {
            // Descriptors exposes this list, and no member of this class adds to it, so it stays
            // empty.
            _descriptors = new List<Descriptor>();
        }

        /// <summary>
        /// Determines whether the specified property is enabled.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>
        /// <c>true</c> if the specified property is enabled; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">property</exception>
        public virtual bool IsEnabled(Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // A property that is not persistent never gets mapping attributes, whatever its XML
            // element says.
            if (!property.IsPersistent)
            {
                return false;
            }

            // A property with no collection set and no columns has nothing to map to.
            if ((property.ProjectSet == null) && (property.Columns.Count == 0))
            {
                return false;
            }

            // This value is only the default for the "enabled" lookup at the end. An explicit
            // enabled attribute on the property's element wins, so a BLOB property marked
            // enabled="true" is still mapped.
            bool enabled = true;

            // Binary large object properties are left out unless the XML turns them back on.
            if (property.IsBinaryLargeObject)
            {
                enabled = false;
            }

            if (enabled)
            {
                // One variable-length column whose size equals int.MaxValue is enough to disable
                // the property, so the loop stops at the first one. An example is a string column
                // with maximum length.
                foreach (Column column in property.Columns)
                {
                    if (Property.HasTypeVariableLength(column.DbType))
                    {
                        if (column.Size == int.MaxValue)
                        {
                            enabled = false;
                            break;
                        }
                    }
                }
            }

            // Passes the computed value as the default. A null Element makes the static overload
            // throw ArgumentNullException.
            return IsEnabled(property.Element, enabled);
        }

        /// <summary>
        /// Determines whether the specified entity is enabled.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// <c>true</c> if the specified entity is enabled; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">entity</exception>
        public virtual bool IsEnabled(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // The XML check runs before the persistence check, and a missing attribute means
            // enabled. An enabled attribute can only turn an entity off, because a non-persistent
            // entity returns false either way.
            if (!IsEnabled(entity.Element, true))
            {
                return false;
            }

            if (!entity.IsPersistent)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified node is enabled.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="def">The default value.</param>
        /// <returns>
        /// <c>true</c> if the specified node is enabled; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">node</exception>
        public static bool IsEnabled(XmlNode node, bool def)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Reads "enabled" in the LINQ producer namespace and falls back to def when the node
            // does not set it.
            return XmlUtilities.GetAttribute(node, "enabled", Constants.LinqProducerNamespaceUri, def);
        }

        #region ICodeDomSubProducer Members

        /// <summary>
        /// Initializes a Sub Producer.
        /// </summary>
        /// <param name="baseProducer">Parent Producer.</param>
        /// <param name="subProducer">Sub Producer element.</param>
        /// <param name="context">A context that can be used ot store data during the production.</param>
        public virtual void Initialize(CodeDomBaseProducer baseProducer, SubProducer subProducer, IDictionary context)
        {
            if (baseProducer == null)
            {
                throw new ArgumentNullException("baseProducer");
            }

            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }

            // Only a CodeDomProducer is accepted. Any other parent type raises the localized
            // producer exception.
            _baseProducer = baseProducer as CodeDomProducer;

            if (_baseProducer == null)
            {
                throw new CodeFluentLinqProducerException(SR.GetString("parentNotCodeDomProducer"));
            }

            // The handler subscribed here is the only path to the attribute-adding methods and to
            // AddReferencedAssemblies.
            baseProducer.CodeDomProduction += OnCodeDomProduction;
        }

        /// <summary>
        /// Called when the code DOM has been produced.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeFluent.Producers.CodeDom.CodeDomProductionEventArgs"/> instance containing the event data.</param>
        private void OnCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            // Only entity creation and compilation-reference events are handled. Every other event
            // type falls through and is ignored.
            switch (e.EventType)
            {
                case CodeDomProductionEventType.EntityCreated:
                    {
                        // An EntityCreated event whose argument is not a type declaration is skipped
                        // silently.
                        CodeTypeDeclaration typeDeclaration = e.Argument as CodeTypeDeclaration;
                        if (typeDeclaration != null)
                        {
                            // This is a direct cast, so user data holding some other type throws
                            // InvalidCastException. A null entity makes IsEnabled throw
                            // ArgumentNullException.
                            Entity entity = (Entity)UserData.GetBaseType(typeDeclaration);
                            if (!IsEnabled(entity))
                            {
                                // Leaves the switch. A disabled entity gets no Table, Column,
                                // Association or version attributes at all.
                                break;
                            }

                            // The Table attribute is added first, then property attributes one
                            // property at a time, in the order of entity.Properties.
                            AddEntityAttributes(typeDeclaration, entity);

                            foreach (Property property in entity.Properties)
                            {
                                if (IsEnabled(property))
                                {
                                    // The definitions are the generated members for this property
                                    // inside this type declaration. A single property can yield
                                    // several.
                                    AddPropertyAttributes(typeDeclaration, property, UserData.GetPropertyDefinitions(typeDeclaration, property));
                                }
                            }

                            // The row version member comes from a separate lookup on the type
                            // declaration. When that lookup returns null, no version column is
                            // mapped.
                            PropertyDefinition rowVersionProperty = UserData.GetRowVersionProperty(typeDeclaration);
                            if (rowVersionProperty != null)
                            {
                                AddRowVersionPropertyAttributes(typeDeclaration, entity, rowVersionProperty);
                            }
                        }
                        break;
                    }

                case CodeDomProductionEventType.AddCompilationReferences:
                    // Adds the assembly that defines the mapping attribute types used in the
                    // generated code.
                    AddReferencedAssemblies();
                    break;
            }
        }

        /// <summary>
        /// Gets the base producer.
        /// </summary>
        /// <value>The base producer.</value>
        protected CodeDomBaseProducer BaseProducer
        {
            get
            {
                // This is null until Initialize has succeeded.
                return _baseProducer;
            }
        }

        /// <summary>
        /// Adds the referenced assemblies.
        /// </summary>
        protected virtual void AddReferencedAssemblies()
        {
            // Needs Initialize to have run, because BaseProducer is dereferenced here.
            BaseProducer.AddReferencedAssembly("System.Data.Linq.dll");
        }

        /// <summary>
        /// Adds the row version property attributes.
        /// </summary>
        /// <param name="entityType">Constructed type.</param>
        /// <param name="entity">Entity.</param>
        /// <param name="propertyDefinition">Row version property definition.</param>
        protected virtual void AddRowVersionPropertyAttributes(CodeTypeDeclaration entityType, Entity entity, PropertyDefinition propertyDefinition)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            // Builds the version column mapping. For a row version column named "rowVersion", Name
            // becomes "[rowVersion]".
            CodeAttributeDeclaration ca = new CodeAttributeDeclaration(new CodeTypeReference(typeof(ColumnAttribute)));
            ca.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression("[" + entity.Table.RowVersionColumn.Name + "]")));
            // Storage names the private backing field, so LINQ to SQL reads and writes the field
            // directly instead of going through the property.
            ca.Arguments.Add(new CodeAttributeArgument("Storage", new CodePrimitiveExpression(propertyDefinition.PrivateField.Name)));
            ca.Arguments.Add(new CodeAttributeArgument("IsVersion", new CodePrimitiveExpression(true)));
            // LINQ to SQL treats an IsVersion column as the row version and never writes it. With
            // AutoSync.Always, the database value is read back after every insert and update.
            ca.Arguments.Add(new CodeAttributeArgument("IsDbGenerated", new CodePrimitiveExpression(true)));
            ca.Arguments.Add(new CodeAttributeArgument("AutoSync", CodeDomUtilities.CreateCodePrimitiveExpression(AutoSync.Always)));
            // Nullability is taken from the table's row version column itself.
            ca.Arguments.Add(new CodeAttributeArgument("CanBeNull", new CodePrimitiveExpression(entity.Table.RowVersionColumn.IsNullable)));

            CodeDomUtilities.EnsureAttribute(propertyDefinition.PropertyGet, ca, true);
        }

        /// <summary>
        /// Adds the property attributes.
        /// </summary>
        /// <param name="entityType">Constructed type.</param>
        /// <param name="property">The property.</param>
        /// <param name="propertyDefinitions">Constructed property definitions.</param>
        protected virtual void AddPropertyAttributes(CodeTypeDeclaration entityType, Property property, PropertyDefinition[] propertyDefinitions)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (propertyDefinitions == null)
            {
                throw new ArgumentNullException("propertyDefinitions");
            }

            // This branch handles collection properties, which have both a relation and a
            // collection set. All other properties go to the else branch.
            if ((property.ProjectRelation != null) && (property.ProjectSet != null))
            {
                // Many-to-many relations get no Association attribute and are left unmapped here.
                if (property.ProjectRelation.RelationType == RelationType.ManyToMany)
                {
                    return;
                }

                foreach (PropertyDefinition pd in propertyDefinitions)
                {
                    CodeAttributeDeclaration ca = new CodeAttributeDeclaration(new CodeTypeReference(typeof(AssociationAttribute)));

                    // The association name joins the owning entity and the collection's item
                    // entity. For example, Customer owning a set of Order gives "Customer_Order".
                    ca.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(property.Entity.Name + "_" + property.ProjectSet.ItemEntity.Name)));
                    ca.Arguments.Add(new CodeAttributeArgument("Storage", new CodePrimitiveExpression(pd.PrivateField.Name)));

                    StringBuilder sb = new StringBuilder();

                    // The default OtherKey joins the related property's name to each key property
                    // name of the relation's entity, separated by commas. For related property
                    // "Customer" and key names "Id" and "Code", this gives
                    // "CustomerId,CustomerCode".
                    foreach (string name in property.ProjectRelation.Entity.AllKeyPropertiesNames)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(',');
                        }

                        sb.Append(property.ProjectRelation.RelatedProperty.Name);
                        sb.Append(name);
                    }

                    // An otherKey attribute on the property's element replaces the computed list.
                    string otherKey = GetXmlAttribute(property.Element, "otherKey", sb.ToString());
                    ca.Arguments.Add(new CodeAttributeArgument("OtherKey", new CodePrimitiveExpression(otherKey)));

                    // ThisKey has no computed default. It is searched across all of the relation's
                    // elements and is added only when one of them sets a non-empty value.
                    string thisKey = GetXmlAttribute(property.ProjectRelation.Elements, "thisKey", (string)null);

                    if (!string.IsNullOrEmpty(thisKey))
                    {
                        ca.Arguments.Add(new CodeAttributeArgument("ThisKey", new CodePrimitiveExpression(thisKey)));
                    }

                    CodeDomUtilities.EnsureAttribute(pd.PropertyGet, ca, true);
                }
            }
            else
            {
                foreach (PropertyDefinition pd in propertyDefinitions)
                {
                    // A definition with key definitions stands for a reference to another entity
                    // through key members. It gets an Association attribute, and its key members
                    // get Column attributes.
                    if (pd.KeyDefinitions.Count > 0)  // dependency stuff
                    {
                        // If the property has no relation, this definition gets no attribute at
                        // all.
                        if (pd.Property.ProjectRelation != null)
                        {
                            CodeAttributeDeclaration ca = new CodeAttributeDeclaration(new CodeTypeReference(typeof(AssociationAttribute)));

                            // The name here uses the property name, not the target entity. For
                            // example, property Customer on Order gives "Order_Customer".
                            ca.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(property.Entity.Name + "_" + property.Name)));
                            ca.Arguments.Add(new CodeAttributeArgument("Storage", new CodePrimitiveExpression(pd.PrivateField.Name)));

                            CodeDomUtilities.EnsureAttribute(pd.PropertyGet, ca, true);

                            StringBuilder sb = new StringBuilder();

                            foreach (PropertyDefinition kpd in pd.KeyDefinitions)
                            {
                                Column column = null;

                                // Finds the first column of the property whose key property is the
                                // key definition's property.
                                foreach (Column c in property.Columns)
                                {
                                    if (c.KeyProperty == kpd.Property)
                                    {
                                        column = c;
                                        break;
                                    }
                                }

                                // A key definition with no matching column gets no Column
                                // attribute and is left out of the ThisKey list.
                                if (column != null)
                                {
                                    CodeAttributeDeclaration cac = new CodeAttributeDeclaration(new CodeTypeReference(typeof(ColumnAttribute)));

                                    // Brackets quote the column name for SQL. For example,
                                    // CustomerId becomes "[CustomerId]".
                                    cac.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression("[" + column.Name + "]")));
                                    cac.Arguments.Add(new CodeAttributeArgument("Storage", new CodePrimitiveExpression(kpd.PrivateField.Name)));

                                    // Nullability defaults to the matched foreign key column and
                                    // can be changed with canBeNull on the key property's element.
                                    cac.Arguments.Add(new CodeAttributeArgument("CanBeNull", new CodePrimitiveExpression(XmlUtilities.GetAttribute(kpd.Property.Element, "canBeNull", Constants.LinqProducerNamespaceUri, column.IsNullable))));

                                    // Key columns default to UpdateCheck.Never, which leaves them
                                    // out of optimistic concurrency checks. An updateCheck
                                    // attribute on the key property's element overrides this.
                                    cac.Arguments.Add(new CodeAttributeArgument("UpdateCheck", CodeDomUtilities.CreateCodePrimitiveExpression(XmlUtilities.GetAttribute(kpd.Property.Element, "updateCheck", Constants.LinqProducerNamespaceUri, UpdateCheck.Never))));

                                    // The test is on the outer property, so every matched key
                                    // column is marked as primary key when the referencing
                                    // property is itself part of the entity key.
                                    if (property.IsKey)
                                    {
                                        cac.Arguments.Add(new CodeAttributeArgument("IsPrimaryKey", new CodePrimitiveExpression(true)));
                                    }

                                    CodeDomUtilities.EnsureAttribute(kpd.PropertyGet, cac, true);

                                    if (sb.Length > 0)
                                    {
                                        sb.Append(',');
                                    }

                                    // ThisKey lists the generated key member names in
                                    // key-definition order, separated by commas, for example
                                    // "CustomerId,CustomerCode". Skipped key definitions leave no
                                    // gap.
                                    sb.Append(kpd.PropertyGet.Name);
                                }
                            }

                            // A thisKey attribute on the property's element replaces the built
                            // list, including when that list is empty.
                            string thisKey = GetXmlAttribute(property.Element, "thisKey", sb.ToString());

                            ca.Arguments.Add(new CodeAttributeArgument("ThisKey", new CodePrimitiveExpression(thisKey)));

                            // IsForeignKey is set for one-to-one and many-to-one relations.
                            if (pd.Property.ProjectRelation.RelationType == RelationType.OneToOne || pd.Property.ProjectRelation.RelationType == RelationType.ManyToOne)
                            {
                                ca.Arguments.Add(new CodeAttributeArgument("IsForeignKey", new CodePrimitiveExpression(true)));
                            }
                        }
                    }
                    else
                    {
                        // A plain scalar property is mapped to its first column only.
                        CodeAttributeDeclaration ca = new CodeAttributeDeclaration(new CodeTypeReference(typeof(ColumnAttribute)));

                        ca.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression("[" + property.Columns[0].Name + "]")));
                        if (property.IsKey)
                        {
                            ca.Arguments.Add(new CodeAttributeArgument("IsPrimaryKey", new CodePrimitiveExpression(true)));
                        }
                        ca.Arguments.Add(new CodeAttributeArgument("Storage", new CodePrimitiveExpression(pd.PrivateField.Name)));

                        // The value is nullable only when both the model and the column allow
                        // null. For example, a model-nullable property on a NOT NULL column gives
                        // false, and then canBeNull on the element can still override it.
                        bool isNullable = property.IsModelNullable && property.Columns[0].IsNullable;
                        isNullable = XmlUtilities.GetAttribute(property.Element, "canBeNull", Constants.LinqProducerNamespaceUri, isNullable);

                        ca.Arguments.Add(new CodeAttributeArgument("CanBeNull", new CodePrimitiveExpression(isNullable)));

                        // Plain columns also default to UpdateCheck.Never unless the element sets
                        // updateCheck.
                        ca.Arguments.Add(new CodeAttributeArgument("UpdateCheck", CodeDomUtilities.CreateCodePrimitiveExpression(XmlUtilities.GetAttribute(property.Element, "updateCheck", Constants.LinqProducerNamespaceUri, UpdateCheck.Never))));

                        // The mapping attribute goes on the generated property member, not on its
                        // backing field.
                        CodeDomUtilities.EnsureAttribute(pd.PropertyGet, ca, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the XML attribute value in the specified owner.
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="owner">The owner.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The attribute value of type T.</returns>
        /// <exception cref="ArgumentNullException">owner</exception>
        public static T GetXmlAttribute<T>(IXmlElementOwner owner, string name, T defaultValue)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            // Searches all of the owner's elements using the array overload's first-non-default
            // rule.
            return GetXmlAttribute(owner.Elements, name, defaultValue);
        }

        /// <summary>
        /// Gets the XML attribute value in the specified element.
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="elements">The elements.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The attribute value of type T.</returns>
        /// <exception cref="ArgumentNullException">elements</exception>
        public static T GetXmlAttribute<T>(XmlElement[] elements, string name, T defaultValue)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Values are compared with the default comparer for T. For strings, the comparison
            // ignores case under the current culture.
            IEqualityComparer comparer = ConvertUtilities.GetDefaultEqualityComparer(typeof(T), StringComparison.CurrentCultureIgnoreCase);

            // The first element whose value differs from the default wins. A value equal to the
            // default counts as not set, so it cannot stop a later element from supplying another
            // value. For example, with a default of false, elements giving false and then true
            // return true. An empty array returns the default.
            foreach (XmlElement element in elements)
            {
                T value = GetXmlAttribute(element, name, defaultValue);

                if (!comparer.Equals(value, defaultValue))
                {
                    return value;
                }
            }

            // Reached when no element is set or every element gives the default.
            return defaultValue;
        }

        /// <summary>
        /// Gets the XML attribute value in the specified element.
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="element">The element.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The attribute value of type T.</returns>
        /// <exception cref="ArgumentNullException">element</exception>
        public static T GetXmlAttribute<T>(XmlElement element, string name, T defaultValue)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The attribute is always looked up in the LINQ producer namespace, never unqualified.
            return XmlUtilities.GetAttribute<T>(element, name, Constants.LinqProducerNamespaceUri, defaultValue, null);
        }

        /// <summary>
        /// Adds the entity attributes.
        /// </summary>
        /// <param name="entityType">Constructed type.</param>
        /// <param name="entity">The entity.</param>
        protected virtual void AddEntityAttributes(CodeTypeDeclaration entityType, Entity entity)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CodeAttributeDeclaration ca = new CodeAttributeDeclaration(new CodeTypeReference(typeof(TableAttribute)));

            // The table name is bracket-quoted, and a schema is added when one is set. Table
            // Orders gives "[Orders]", and with schema dbo it gives "[dbo].[Orders]".
            if (string.IsNullOrEmpty(entity.Schema))
            {
                ca.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression("[" + entity.Table.Name + "]")));
            }
            else
            {
                ca.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression("[" + entity.Schema + "].[" + entity.Table.Name + "]")));
            }

            // The Table attribute goes on the generated class itself.
            CodeDomUtilities.EnsureAttribute(entityType, ca, true);
        }

        #endregion

        #region IProducer Members

        /// <summary>
        /// Produces a Code DOM at a specified production stage.
        /// </summary>
        /// <param name="context">A context that can be used ot store data during the production.</param>
        /// <param name="unit">The code unit.</param>
        /// <exception cref="System.ArgumentNullException">unit</exception>
        public virtual void Produce(IDictionary context, CodeCompileUnit unit)
        {
            // Only validates its argument. All mapping work is done in the production event
            // handler.
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }
        }

        /// <summary>
        /// Terminates the production.
        /// </summary>
        /// <param name="context">A context that can be used ot store data during the production.</param>
        public virtual void Terminate(IDictionary context)
        {
        }

        #endregion

        #region IDescribable Members

        /// <summary>
        /// Gets the descriptors.
        /// </summary>
        /// <value>The descriptors.</value>
        public IEnumerable<Descriptor> Descriptors
        {
            get 
            {
                // Returns the internal list itself, typed as IEnumerable.
                return _descriptors;
            }
        }

        /// <summary>
        /// Gets the renderer descriptors.
        /// </summary>
        /// <value>The renderer descriptors.</value>
        IEnumerable<RendererDescriptor> IDescribable.RendererDescriptors
        {
            get 
            {
                // The yield break produces an empty sequence, so no renderer descriptors are ever
                // reported.
                yield break;
            }
        }

        #endregion

        #region IHelpProvider Members

        /// <summary>
        /// Gets the help URL.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The help url.</returns>
        string IHelpProvider.GetHelpUrl(object node)
        {
            // The same help page name is returned for every node.
            return "StandardProducers_LINQtoSQLProducer.html";
        }

        #endregion
    }
}
