/*
 * Holds the rules attached to a model node and keeps a second index that groups them by rule type
 * name, so queries by type read one list instead of the whole collection. Unless the project
 * disables inference, the constructor reads inline event attributes from the XML element of an
 * Entity, Property or Method parent and adds an automatic rule for each one it finds. Insertions
 * pass through InsertItem, which files the rule under its TypeName and then hands it its parent
 * and index. RemoveItem and ClearItems keep that index in step with the collection. The Get
 * methods look a type name up in the index, sort the matching list and can filter it by reflecting
 * over each rule's Instance.
 */
#undef DEBUG



using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Rules;
using GalreTo.Model.Security;
using GalreTo.Model.Code;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model
{
    /// <summary>
    /// RuleCollection
    /// </summary>
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class RuleCollection : ChildNodeList<Rule>
    {
        /// <summary>
        /// Maps a rule's TypeName to the rules that carry it. Each list stays in insertion order
        /// until a query sorts it in place. Rules whose TypeName is null never enter this map, so
        /// no Get method returns them, even though they are still in the collection.
        /// </summary>
        private Dictionary<string, List<Rule>> _ruleByTypeDictionary;

        /// <summary>
        /// Builds the collection for a node and turns the parent's inline event attributes into
        /// automatic rules. A null parent, or a parent that is not an Entity, Property or Method,
        /// yields an empty collection.
        /// </summary>
        internal RuleCollection(Node parent)
            : base(parent)
        {
            // The map must exist before any Add below, because each Add reaches InsertItem, which
            // writes to it.
            _ruleByTypeDictionary = new Dictionary<string, List<Rule>>();

            // public bool DisableInference { get; }
            if (parent != null
                && parent.Project != null
                && parent.Project.DisableInference == true)
                return;

            // Reached only when inference is enabled or there is no project to ask. With inference
            // off, the constructor has already returned, leaving the collection empty but usable.
            Entity entity = parent as Entity;
            // Each check below reads one attribute from the entity's XML element, using a name
            // fetched through Handler.GetValue. When the attribute is present, its text becomes
            // the inline body of a rule for the matching entity event. The index passed is
            // this.Count, so found rules are numbered in the order the checks run: if only the
            // first and third attributes exist, they receive 0 and 1.
            if (entity != null)
            {
                // void Entity.OnAdd(EntityEventArgs e)
                string inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1678, Assembly.GetExecutingAssembly()));
                // Only a null result skips the rule. Any non-null text, including an empty one, is
                // passed on to CreateAutoRule.
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAdd.ToString(), this.Count, inline));

                // void Entity.OnAddDelete(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(2367, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddDelete.ToString(), this.Count, inline));

                // void Entity.OnAddLoad(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1182, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddLoad.ToString(), this.Count, inline));

                // void Entity.OnAddSave(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(438, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddSave.ToString(), this.Count, inline));

                // void Entity.OnAddChecksum(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(2832, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddChecksum.ToString(), this.Count, inline));

                // void Entity.OnAddDeleteParameters(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1351, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddDeleteParameters.ToString(), this.Count, inline));

                // void Entity.OnAddLoadParameters(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(810, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddLoadParameters.ToString(), this.Count, inline));

                // void Entity.OnAddSaveParameters(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(935, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAddSaveParameters.ToString(), this.Count, inline));

                // void Entity.OnAfterSave(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(527, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterSave.ToString(), this.Count, inline));

                // void Entity.OnAfterCreate(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1841, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterCreate.ToString(), this.Count, inline));

                // void Entity.OnAfterInsert(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(2555, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterInsert.ToString(), this.Count, inline));

                // void Entity.OnAfterLoad(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(128, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterLoad.ToString(), this.Count, inline));

                // void Entity.OnAfterDelete(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(720, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterDelete.ToString(), this.Count, inline));

                // void Entity.OnAfterDelete(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1362, Assembly.GetExecutingAssembly()));
                // This check reads a different attribute key from the previous one but targets the
                // same event type, so when both attributes are present the collection gains two
                // OnAfterDelete rules.
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterDelete.ToString(), this.Count, inline));

                // void Entity.OnAfterFill(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1789, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterFill.ToString(), this.Count, inline));

                // void Entity.OnAfterCopyTo(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(42, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterCopyTo.ToString(), this.Count, inline));

                // void Entity.OnAfterCopyTo(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                // As with OnAfterDelete above, two distinct attribute keys both produce
                // OnAfterCopyTo rules.
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterCopyTo.ToString(), this.Count, inline));

                // void Entity.OnAfterCopyFrom(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(2437, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAfterCopyFrom.ToString(), this.Count, inline));

                // void Entity.OnCopy(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(539, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnCopy.ToString(), this.Count, inline));

                // void Entity.OnCopyFrom(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(2815, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnCopyFrom.ToString(), this.Count, inline));

                // void Entity.OnAction(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(entity.Element, Handler.GetValue<string>(182, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(entity, EntityEventType.OnAction.ToString(), this.Count, inline));

                // Returning here keeps an Entity parent from also being tested as a Property or a
                // Method.
                return;
            }

            Property property = parent as Property;
            // Property parents are handled the same way, reading from the property's element and
            // creating rules for PropertyEventType values.
            if (property != null)
            {
                // void Entity.OnBeforeSet(EntityEventArgs e)
                string inline = XmlUtilities.GetAttribute(property.Element, Handler.GetValue<string>(25, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(property, PropertyEventType.OnBeforeSet.ToString(), this.Count, inline));

                // void Entity.OnAfterSet(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(property.Element, Handler.GetValue<string>(129, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(property, PropertyEventType.OnAfterSet.ToString(), this.Count, inline));

                // void Entity.OnGet(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(property.Element, Handler.GetValue<string>(3396, Assembly.GetExecutingAssembly()));
                // A computed property always gets an OnGet rule, even without the attribute; in
                // that case inline is null. The rule is marked IsAutoGenerated whenever the
                // property is computed, whether or not the attribute supplied text.
                if (inline != null || property.IsComputed)
                {
                    Rule rule = Rule.CreateAutoRule(property, PropertyEventType.OnGet.ToString(), this.Count, inline);
                    if (property.IsComputed)
                        rule.IsAutoGenerated = true;

                    this.Add(rule);
                }

                // void Entity.OnAction(EntityEventArgs e)
                inline = XmlUtilities.GetAttribute(property.Element, Handler.GetValue<string>(182, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(property, PropertyEventType.OnAction.ToString(), this.Count, inline));

                // void Entity.OnCreate(PropertyEventArgs e)
                inline = XmlUtilities.GetAttribute(property.Element, Handler.GetValue<string>(2555, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(property, PropertyEventType.OnCreate.ToString(), this.Count, inline));

                // Returning here keeps a Property parent from also being tested as a Method.
                return;
            }

            Method method = parent as Method;
            // Method parents get rules for MethodEventType values. This branch is last, so it
            // needs no return of its own.
            if (method != null)
            {
                // void CodeFluent.Model.Code.Method.OnAddParameters(MethodEventArgs e)
                string inline = XmlUtilities.GetAttribute(method.Element, Handler.GetValue<string>(679, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(method, MethodEventType.OnAddParameters.ToString(), this.Count, inline));

                // void CodeFluent.Model.Code.Method.OnAfter(MethodEventArgs e)
                inline = XmlUtilities.GetAttribute(method.Element, Handler.GetValue<string>(1496, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(method, MethodEventType.OnAfter.ToString(), this.Count, inline));

                // void CodeFluent.Model.Code.Method.OnBefore(MethodEventArgs e)
                inline = XmlUtilities.GetAttribute(method.Element, Handler.GetValue<string>(379, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(method, MethodEventType.OnBefore.ToString(), this.Count, inline));

                // void CodeFluent.Model.Code.Method.OnAfterRead(MethodEventArgs e)
                inline = XmlUtilities.GetAttribute(method.Element, Handler.GetValue<string>(2798, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(method, MethodEventType.OnAfterRead.ToString(), this.Count, inline));

                // void CodeFluent.Model.Code.Method.OnBeforeRead(MethodEventArgs e)
                inline = XmlUtilities.GetAttribute(method.Element, Handler.GetValue<string>(1140, Assembly.GetExecutingAssembly()));
                if (inline != null)
                    this.Add(Rule.CreateAutoRule(method, MethodEventType.OnBeforeRead.ToString(), this.Count, inline));
            }
        }

        #region Get[...] methods
        /// <summary>
        /// Gets the entity events.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetEntityEvents(EntityEventType type)
        {
            // Narrows the EntityEventRule list to rules whose Instance has a property, named
            // through Handler key 492, equal to the given event type. GetMethodEvents and
            // GetPropertyEvents use the same key with their own enums.
            return this.GetByClrFullTypeName(typeof(EntityEventRule),
                new KeyValuePair<string, object>(Handler.GetValue<string>(492, Assembly.GetExecutingAssembly()), type));
        }

        /// <summary>
        /// Gets the method events.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetMethodEvents(MethodEventType type)
        {
            // This is the same lookup as GetEntityEvents, but over MethodEventRule rules and a
            // MethodEventType value.
            return this.GetByClrFullTypeName(typeof(MethodEventRule),
                new KeyValuePair<string, object>(Handler.GetValue<string>(492, Assembly.GetExecutingAssembly()), type));
        }

        /// <summary>
        /// Gets the transactions.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetTransactions()
        {
            // No filter pairs are passed, so every rule filed under TransactionRule's
            // assembly-qualified name is returned, sorted.
            return this.GetByClrFullTypeName(typeof(TransactionRule));
        }

        /// <summary>
        /// Gets the principal permissions.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetPrincipalPermissions()
        {
            // This is an unfiltered lookup: all PrincipalPermissionRule rules, sorted.
            return this.GetByClrFullTypeName(typeof(PrincipalPermissionRule));
        }

        /// <summary>
        /// Gets the implements.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetSetImplements()
        {
            // This is an unfiltered lookup over SetImplementsRule, which has a separate key from
            // ImplementsRule below.
            return this.GetByClrFullTypeName(typeof(SetImplementsRule));
        }

        /// <summary>
        /// Gets the implements.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetImplements()
        {
            return this.GetByClrFullTypeName(typeof(ImplementsRule));
        }

        /// <summary>
        /// Gets the property events.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetPropertyEvents(PropertyEventType type)
        {
            // This is the same single-pair filter as the other event getters, applied to
            // PropertyEventRule rules.
            return this.GetByClrFullTypeName(typeof(PropertyEventRule),
                new KeyValuePair<string, object>(Handler.GetValue<string>(492, Assembly.GetExecutingAssembly()), type));
        }

        /// <summary>
        /// Gets the type object validations.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetTypedObjectValidations(TypedObjectValidationType type)
        {
            // The filter property name comes from a different Handler key than the event getters
            // use, compared against a TypedObjectValidationType value.
            return this.GetByClrFullTypeName(typeof(TypedObjectValidateRule),
                new KeyValuePair<string, object>(Handler.GetValue<string>(2285, Assembly.GetExecutingAssembly()), type));
        }

        /// <summary>
        /// Gets the type object validations.
        /// </summary>
        /// <returns></returns>
        public Rule[] GetTypedObjectValidations()
        {
            // Without a filter, this returns every TypedObjectValidateRule regardless of its
            // validation type.
            return this.GetByClrFullTypeName(typeof(TypedObjectValidateRule));
        }

        /// <summary>
        /// Gets the rules by CLR full type name.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Rule[] GetByClrFullTypeName(Type type, params KeyValuePair<string, object>[] filterProperties)
        {
            // The type is checked here because its AssemblyQualifiedName is read on the next line.
            if (type == null)
                throw new ArgumentNullException("type");

            // The lookup key is the assembly-qualified name. A rule is found here only when its
            // TypeName holds exactly that string; a TypeName spelled differently for the same type
            // is filed under a separate key.
            return this.GetByClrFullTypeName(type.AssemblyQualifiedName, filterProperties);
        }

        /// <summary>
        /// Gets the rules by CLR full type name.
        /// </summary>
        /// <param name="clrFullTypeName">Name of the type.</param>
        /// <returns></returns>
        public Rule[] GetByClrFullTypeName(string clrFullTypeName, params KeyValuePair<string, object>[] filterProperties)
        {
            // A null name is rejected before it reaches Dictionary.TryGetValue.
            if (clrFullTypeName == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1750, Assembly.GetExecutingAssembly()));

            List<Rule> rules;

            // An unknown type name falls through to an empty array, never null.
            if (_ruleByTypeDictionary.TryGetValue(clrFullTypeName, out rules))
            {
                // Sorts the stored list itself, so the index keeps this order for later calls.
                // With no filter, the caller receives a copy of the sorted list, not the list
                // itself.
                rules.Sort();

                if (filterProperties == null || filterProperties.Length == 0)
                    return rules.ToArray();

                // Filtering builds a fresh list, so the stored index is not changed beyond the
                // sort above.
                List<Rule> filteredRules = new List<Rule>();

                // here we will filter rules
                foreach (Rule rule in rules)
                {
                    // A rule without an Instance never passes a filter.
                    if (rule.Instance != null)
                    {
                        // Each pair is tested on its own, and the rule is added every time a pair
                        // matches: with two matching pairs, the rule appears twice in the result.
                        // A pair naming a property that the Instance's type lacks adds nothing.
                        foreach (KeyValuePair<string, object> asg in filterProperties)
                        {
                            // The property is looked up by name on the Instance's runtime type,
                            // with binding flags read through Handler.GetValue.
                            PropertyInfo pi = rule.Instance.GetType().GetProperty(asg.Key, (BindingFlags)Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));
                            if (pi != null)
                            {
                                object value = pi.GetValue(rule.Instance, null);
                                // The filter value is converted to the property's type before
                                // comparing, so an enum passed by the Get methods can match a
                                // property of that type. For example, an Instance whose property
                                // holds OnAfterSave, filtered by OnAfterSave, compares equal and
                                // is added.
                                object value2 = ConvertUtilities.ChangeType(asg.Value, pi.PropertyType);
                                // When the converted filter is null, only a null property value
                                // matches. When the converted filter is non-null, a null property
                                // value never matches.
                                if (value2 == null)
                                {
                                    if (value == null)
                                        filteredRules.Add(rule);
                                }
                                else if (value != null)
                                {
                                    // The comparison uses the property value's own Equals, called
                                    // with the converted filter value.
                                    if (value.Equals(value2))
                                        filteredRules.Add(rule);
                                }
                            }
                        }
                    }
                }

                return filteredRules.ToArray();
            }
            else
            {
                // The result is a new empty array, so callers can iterate it without a null check.
                return new Rule[0];
            }
        }
        #endregion

        /// <summary>
        /// Clears the items.
        /// </summary>
        protected override void ClearItems()
        {
            // The base list is cleared first, then the type index, so neither keeps rules the
            // other has dropped.
            base.ClearItems();

            // The guard lets clearing work even when the map has not been assigned yet.
            if (_ruleByTypeDictionary != null)
                _ruleByTypeDictionary.Clear();
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The rule is read before the base removal, because afterwards the index points at
            // another rule or past the end.
            Rule removedRule = null;
            // For an index at or past Count, no rule is captured, and the base call alone decides
            // what happens.
            if (index < this.Count)
                removedRule = this[index];

            base.RemoveItem(index);

            // A rule with a null TypeName was never filed in the index, so there is nothing to
            // remove.
            if (removedRule != null && removedRule.TypeName != null)
            {
                List<Rule> rules4type;

                if (_ruleByTypeDictionary.TryGetValue(removedRule.TypeName, out rules4type))
                {
                    // List.Remove drops only the first entry equal to the removed rule; other
                    // rules of the same type stay filed.
                    rules4type.Remove(removedRule);
                }
            }
        }


        /// <summary>
        /// Inserts an element into the <see cref="T:System.Collections.ObjectModel.Collection`1"></see> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="rule">rule</paramref> should be inserted.</param>
        /// <param name="rule">The object to insert.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<paramref name="index">index</paramref> is less than zero.
        /// -or-
        /// <paramref name="index">index</paramref> is greater than <see cref="P:System.Collections.ObjectModel.Collection`1.Count"></see>.</exception>
        protected override void InsertItem(int index, Rule rule)
        {
            // The base insert runs first, so if it throws, the index is left untouched.
            base.InsertItem(index, rule);

            // Rules with a null TypeName are stored in the collection but kept out of the index.
            if(rule.TypeName != null)
            {
                List<Rule> rules4type;

                // A type's list is created on its first rule, so the index never holds an empty
                // list for a type that was never added.
                if (!_ruleByTypeDictionary.TryGetValue(rule.TypeName, out rules4type))
                {
                    rules4type = new List<Rule>();
                    _ruleByTypeDictionary.Add(rule.TypeName, rules4type);
                }

                // The rule is appended to the end of its type's list whatever the insert index
                // was; the order is fixed later by the sort in GetByClrFullTypeName.
                rules4type.Add(rule);
            }

            // This runs for every inserted rule, including those without a TypeName. It needs
            // Parent to be non-null, and the parent's GetNextIndex supplies the index given to the
            // rule.
            rule.SetParent(this.Parent, this.Parent.GetNextIndex(rule));
        }
    }
}
