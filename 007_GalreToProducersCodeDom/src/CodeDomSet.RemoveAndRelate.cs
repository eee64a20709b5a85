/*
 * Generates, through System.CodeDom, part of a set class for an item entity: list or dictionary
 * backing storage, a relations table with its Relate method, a max-count property, the public
 * constructor and a group of Remove methods. The members share instance state. _set describes the
 * items and _codeType receives every new member. CreateRuntimeProperties fills _baseList and
 * _baseTable, which the removal code later uses as call targets, so storage must be created before
 * the Remove methods. Removal emits a Relate call only when the item entity has many-to-many
 * relations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;

using System.CodeDom;

namespace GalreTo.Producers.CodeDom
{
    ///<summary>System.CodeDom extension class for Set.</summary>
    public sealed partial class CodeDomSet
    {
        /// <summary>
        /// Appends one statement that calls the producer's relate method on this, passing the item
        /// expression and either Added or Removed. For example, remove set to true with an argument
        /// customer gives a call with customer and GalreToRelationType.Removed.
        /// </summary>
        public static void AddRelateStatement(CodeDomProducer codeDomProducer, Set set, CodeStatementCollection statements,
            CodeExpression variableOrParameter, bool remove)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");

            // Without many-to-many relations nothing is appended, so callers can invoke this
            // unconditionally and the generated code then never calls the relate method.
            if (!set.ItemEntity.HasManyToManyRelations)
                return;

            string type;
            if (remove)
            {
                type = "Removed";
            }
            else
            {
                type = "Added";
            }

            //this.Relate(value, GalreToRelationType.Added);
            statements.Add(
                new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(), 
                    codeDomProducer.RelateMethodName, 
                    variableOrParameter,
                    CodeDomUtilities.GetEnumValueExpression(typeof(GalreToRelationType), type))
                    );
        }

        /// <summary>
        /// Gives the TKey of the backing Dictionary. A key property that refers to a project entity
        /// yields string; any other key property yields its own CLR type name.
        /// </summary>
        private string GetCollectionKeyPropertyTypeName()
        {
            if (_set.ItemEntity.CollectionKeyProperty.ProjectEntity != null)
            {
                return typeof(string).FullName;
            }
            return _set.ItemEntity.CollectionKeyProperty.ClrFullTypeName;
        }

        /// <summary>
        /// Builds the key read from a named item argument. An entity-typed key reads
        /// parameterName.EntityKey, and any other key reads the key property by name; for example,
        /// key property Code on parameter product gives product.Code. CreateRemoveMethods passes
        /// this to the table's Remove.
        /// </summary>
        private CodeExpression GetCollectionKeyPropertyExpression(string parameterName)
        {
            if (_set.ItemEntity.CollectionKeyProperty.ProjectEntity != null)
            {
                return new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameterName), "EntityKey");
            }
            else
            {
                return new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameterName), _set.ItemEntity.CollectionKeyProperty.Name);
            }
        }

        /// <summary>
        /// Reads from the key's own parameter rather than from an item: the bare argument, or its
        /// EntityKey when the key refers to a project entity.
        /// </summary>
        private CodeExpression GetCollectionKeyPropertyParameterExpression()
        {
            if (_set.ItemEntity.CollectionKeyProperty.ProjectEntity != null)
            {
                return new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(GetCollectionKeyPropertyParameterName()), "EntityKey");
            }
            else
            {
                return new CodeArgumentReferenceExpression(GetCollectionKeyPropertyParameterName());
            }
        }

        /// <summary>
        /// Unlike GetCollectionKeyPropertyTypeName, this never substitutes string for entity-typed
        /// keys and returns the declared CLR type.
        /// </summary>
        private string GetCollectionKeyPropertyFullTypeName()
        {
            return _set.ItemEntity.CollectionKeyProperty.ClrFullTypeName;
        }

        /// <summary>
        /// A key parameter named value becomes item, and any other name is kept, so code stays
        /// code. The IList Remove overload generated below also declares a parameter named value.
        /// </summary>
        private string GetCollectionKeyPropertyParameterName()
        {
            string parameterName = _set.ItemEntity.CollectionKeyProperty.ParameterName;
            if (parameterName == "value")
            {
                return "item";
            }
            return parameterName;
        }

        /// <summary>
        /// The explicit numbers fix each member's value, so reordering members does not change
        /// them.
        /// </summary>
        public enum CollectionChangedEventType
        {
            ListChanged = 0,

            CollectionChanged = 1,

            NotifyCollectionChanged = 2
        }

        /// <summary>
        /// Orders parameter and declaration pairs only by parameter name, using string.CompareTo,
        /// which is culture-sensitive. The declaration half plays no part, and equal names compare
        /// as 0.
        /// </summary>
        private class StateComparer : IComparer<Pair<MethodParameter, CodeVariableDeclarationStatement>>
        {
            int IComparer<Pair<MethodParameter, CodeVariableDeclarationStatement>>.Compare(Pair<MethodParameter, CodeVariableDeclarationStatement> x, Pair<MethodParameter, CodeVariableDeclarationStatement> y)
            {
                return x.First.Name.CompareTo(y.First.Name);
            }
        }

        private void CreateRemoveMethods()
        {
            // The public Remove implements ICollection<T>.Remove for the item type and only
            // returns the result of the prefixed protected method built next.
            CodeMemberMethod method = new CodeMemberMethod();
            _codeType.Members.Add(method);

            method.Name = "Remove";
            method.ReturnType = new CodeTypeReference(typeof(bool));
            method.Attributes = System.CodeDom.MemberAttributes.Final | System.CodeDom.MemberAttributes.Public;
            method.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));

            method.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));

            CodeExpression remove = new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                _codeDomProducer.BaseMethodPrefix + method.Name,
                new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName));

            method.Statements.Add(new CodeMethodReturnStatement(remove));

            // The protected worker holds all removal logic, so the public and IList entry points
            // share one path.
            CodeMemberMethod remove2 = new CodeMemberMethod();
            _codeType.Members.Add(remove2);

            remove2.ReturnType = method.ReturnType;
            remove2.Name = _codeDomProducer.BaseMethodPrefix + method.Name;
            remove2.Attributes = MemberAttributes.Family;

            remove2.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            CodeDomUtilities.AddThrowsExceptionToCollection(remove2, new CodeTypeReference(typeof(ArgumentNullException)));

            // The null check comes first, so neither IndexOf nor the key read ever receives a null
            // item.
            remove2.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull(_set.ItemEntity.ParameterName));

            CodeVariableDeclarationStatement uniqueVariable = null;
            // The index is captured before the item leaves the list, because IndexOf would no
            // longer find it afterwards. The same index feeds the Deleting notification and the
            // collection-changed event.
            if (_set.IsList)
            {
                uniqueVariable = CodeDomUtilities.GetUniqueVariable(remove2, typeof(int), "index");
                remove2.Statements.Add(uniqueVariable);

                uniqueVariable.InitExpression = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "IndexOf", new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName));
            }

            // Deleting is raised before the removal, while the item is still at the captured
            // index. The change type is a ListChangedType cast of a field on
            // SortableBindingList<T>.
            if (IsBindingList(_set))
            {
                remove2.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(), "OnListChanged",
                        new CodeObjectCreateExpression(typeof(ListChangedEventArgs),
                            new CodeCastExpression(typeof(ListChangedType), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomUtilities.GetGenericType(typeof(SortableBindingList<>), _set.ItemEntity.ClrFullTypeName)), "ListChangedTypeDeleting")),
                            new CodeVariableReferenceExpression(uniqueVariable.Name))));
            }

            // ret holds the underlying Remove result. The relate, parent-state and change
            // statements below run whether that result is true or false.
            CodeVariableDeclarationStatement ret = CodeDomUtilities.GetUniqueVariable(remove2, typeof(bool), "ret");
            remove2.Statements.Add(ret);

            CodeExpression methodInvoke2 = null;

            // If a set is both a list and a collection, both assignments are emitted, and ret ends
            // with the table's result.
            if (_set.IsList)
            {
                methodInvoke2 = new CodeMethodInvokeExpression(
                    _baseList, method.Name,
                new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName));

                remove2.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), methodInvoke2));
            }

            if (_set.IsCollection)
            {
                methodInvoke2 = new CodeMethodInvokeExpression(
                    _baseTable, method.Name,
                    GetCollectionKeyPropertyExpression(_set.ItemEntity.ParameterName));

                // The KeyChanged handler is detached before the table removal, so OnItemKeyChanged
                // is no longer subscribed to the removed item.
                remove2.Statements.Add(
                    new CodeRemoveEventStatement(
                        new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName),
                        "KeyChanged",
                        new CodeDelegateCreateExpression(
                            GetKeyChangedEventHandlerType(),
                            new CodeThisReferenceExpression(), "OnItemKeyChanged")));

                remove2.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), methodInvoke2));
            }

            // Emitted order: record Removed in the relations table, update the parent state, raise
            // the change event, then return ret.
            AddRelateStatement(_codeDomProducer, _set, remove2.Statements,
                new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), true);
            UpdateRelationParentState(remove2.Statements, _set.ItemEntity.ParameterName, true);
            // Lists pass the captured index. Collections have no index and pass null.
            AddCollectionChangedEvent(remove2.Statements,
                CollectionChangeAction.Remove,
                new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), uniqueVariable == null ? null : new CodeVariableReferenceExpression(uniqueVariable.Name));

            remove2.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));

            // Lists also get an explicit IList.Remove(object). It converts value into a local of
            // the item type, then calls the public Remove. Its return type is left at the default,
            // void, matching IList.Remove, so the bool result is dropped.
            if (_set.IsList)
            {
                CodeMemberMethod remove3 = new CodeMemberMethod();
                _codeType.Members.Add(remove3);

                remove3.Name = method.Name;

                // In Visual Basic the explicit member is marked EditorBrowsableState.Never, which
                // hides it from editor member lists.
                if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    CodeDomUtilities.AddBrowsableAttribute(remove3, false, EditorBrowsableState.Never);
                }

                remove3.PrivateImplementationType = new CodeTypeReference(typeof(IList));

                remove3.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));
                CodeVariableDeclarationStatement uniqueVar2 = CodeDomUtilities.GetUniqueVariable(remove3, _set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName);
                remove3.Statements.Add(uniqueVar2);

                // The local is assigned from the object argument value by the helper, and the call
                // below then uses that local.
                remove3.Statements.Add(Helpers.CreateVariableAsStatement(_codeDomProducer, remove3, remove3.Parameters, uniqueVar2.Name, "value", _set.ItemEntity.ClrFullTypeName, 3));

                remove3.Statements.Add(
                    new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(),
                    method.Name, new CodeVariableReferenceExpression(uniqueVar2.Name)));
            }
        }

        private void CreateConstructor()
        {
            // The constructor is kept in _ctor as well as being added to the generated type.
            _ctor = new CodeConstructor();

            AddStandardConstructorStatements(_ctor);

            // Declare the constructor
            _ctor.Attributes = System.CodeDom.MemberAttributes.Public;
            _codeType.Members.Add(_ctor);
        }

        /// <summary>
        /// Maps a configured comparer name to the expression passed to the Dictionary constructor.
        /// A null name throws ArgumentNullException.
        /// </summary>
        private CodeExpression GetCollectionKeyComparerExpression(string comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException("comparer");

            // A dotted name such as System.StringComparer.Ordinal is emitted verbatim as a
            // snippet. The snippet text is read from the item entity, not from the argument.
            if (comparer.IndexOf('.') >= 0)
            {
                return new CodeSnippetExpression(_set.ItemEntity.CollectionKeyComparer);
            }

            string key;

            // The name is lowercased with the current culture, so CaseInsensitive and
            // caseinsensitive both match. The emitted field name is the StringComparison member
            // name, for example CurrentCultureIgnoreCase, which StringComparer also exposes.
            switch (key = comparer.ToLower(CultureInfo.CurrentCulture))
            {
                case "caseinsensitive":
                    return new CodeFieldReferenceExpression(
                        new CodeTypeReferenceExpression(typeof(StringComparer)), StringComparison.CurrentCultureIgnoreCase.ToString());
                case "casesensitive":
                    return new CodeFieldReferenceExpression(
                        new CodeTypeReferenceExpression(typeof(StringComparer)), StringComparison.CurrentCulture.ToString());
                // Any other plain name is also emitted verbatim, leaving its meaning to the
                // compiler of the generated code.
                default:
                    return new CodeSnippetExpression(_set.ItemEntity.CollectionKeyComparer);
            }
        }

        /// <summary>
        /// Builds the same this-property reference that CreateRuntimeProperties stores in
        /// _baseList, without needing an instance.
        /// </summary>
        static CodePropertyReferenceExpression GetBaseList(CodeDomProducer codeDomProducer)
        {
            return new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), codeDomProducer.BaseListPropertyName);
        }

        /// <summary>
        /// The table counterpart of GetBaseList, matching what _baseTable holds.
        /// </summary>
        static CodePropertyReferenceExpression GetBaseTable(CodeDomProducer codeDomProducer)
        {
            return new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), codeDomProducer.BaseTablePropertyName);
        }

        /// <summary>
        /// Adds the storage properties, the relations table, the relate methods and the max-count
        /// property. It also sets _baseList and _baseTable for the Remove code.
        /// </summary>
        private void CreateRuntimeProperties()
        {
            PropertyDefinition def;

            if (_set.IsList)
            {
                // The list storage is a List<T> property whose backing field starts as a new empty
                // list.
                CodeTypeReference list = CodeDomUtilities.GetGenericType(typeof(List<>), _set.ItemEntity.ClrFullTypeName);
                def = Helpers.AddProperty(_codeDomProducer, _codeType, null, _codeDomProducer.BaseListPropertyName, list, null, null,
                    false, false, false, true, false, false, false, false, false, false, false, null);
                def.PrivateField.InitExpression = new CodeObjectCreateExpression(list);
                _baseList = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), _codeDomProducer.BaseListPropertyName);

                // The production event is raised only after the field initializer is set.
                _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, def, false));
            }

            if (_set.IsCollection)
            {
                // The table storage maps key to item. For example, an entity-typed key on item
                // Order gives Dictionary<string, Order>.
                CodeTypeReference dico = CodeDomUtilities.GetGenericType(typeof(Dictionary<,>),
                    GetCollectionKeyPropertyTypeName(), _set.ItemEntity.ClrFullTypeName);

                def = Helpers.AddProperty(_codeDomProducer, _codeType, null,
                    _codeDomProducer.BaseTablePropertyName, dico, null, null,
                    false, false, false, true, false, false, false, false, false, false, false, null);

                // A comparer is passed to the Dictionary constructor only when one is configured.
                // Otherwise the default constructor is used.
                if (_set.ItemEntity.CollectionKeyComparer != null)
                {
                    def.PrivateField.InitExpression =
                        new CodeObjectCreateExpression(dico,
                            GetCollectionKeyComparerExpression(_set.ItemEntity.CollectionKeyComparer));
                }
                else
                {
                    def.PrivateField.InitExpression = new CodeObjectCreateExpression(dico);
                }
                _baseTable = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), _codeDomProducer.BaseTablePropertyName);

                _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, def, false));
            }

            // The relations property is typed IDictionary, and its backing field is initialized to
            // a new Hashtable.
            def = Helpers.AddProperty(_codeDomProducer, _codeType, null,
                _codeDomProducer.RelationsPropertyName, new CodeTypeReference(typeof(IDictionary)),
                new CodeTypeReference(typeof(Hashtable)), null, false, false, false, false, false, false, false, false, false, false, false, null);

            // The relations getter implements IGalreToSet explicitly; Visual Basic expresses
            // that through an Implements clause rather than a private implementation type.
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                def.PropertyGet.ImplementationTypes.Add(new CodeTypeReference(typeof(IGalreToSet)));
            }
            else
            {
                def.PropertyGet.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToSet));
            }

            def.PrivateField.InitExpression = new CodeObjectCreateExpression(typeof(Hashtable));

            _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, def, false));

            // The relate methods are added right after the relations property that their generated
            // code indexes.
            _codeType.Members.AddRange(CreateRelateMethods(_codeDomProducer, _set));

            // MaxCount is an int property whose field starts at the item entity's MaxCount,
            // emitted as a literal.
            def = Helpers.AddProperty(_codeDomProducer, _codeType, null,
                _codeDomProducer.MaxCountPropertyName, new CodeTypeReference(typeof(Int32)), null, null, 
                true, false, true, false, false, false, true, true, false, false, false, null);
            def.PrivateField.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(_set.ItemEntity.MaxCount);

            _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, def, false));
        }

        /// <summary>
        /// Relate records the latest relation type per item in the relations table, keyed by item,
        /// so adding then removing the same item leaves only Removed. The table is reached through
        /// an IGalreToSet cast because the property is an explicit implementation.
        /// </summary>
        public static CodeMemberMethod[] CreateRelateMethods(CodeDomProducer codeDomProducer, Set set)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");

            // The returned Relate method is protected and not yet attached; the caller adds it to
            // a type.
            CodeMemberMethod relate = new CodeMemberMethod();

            relate.Attributes = MemberAttributes.Family;
            relate.Name = codeDomProducer.RelateMethodName;
            relate.Parameters.Add(new CodeParameterDeclarationExpression(Helpers.GetType(codeDomProducer, set.ItemEntity), "item"));
            relate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(GalreToRelationType), "relationType"));
            // Assigning through the indexer replaces any previous entry for the same item, using
            // the Hashtable's usual key equality.
            relate.Statements.Add(
                new CodeAssignStatement(
                    new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeCastExpression(typeof(IGalreToSet), new CodeThisReferenceExpression()), codeDomProducer.RelationsPropertyName), new CodeArgumentReferenceExpression("item")),
                    new CodeArgumentReferenceExpression("relationType"))
                );

            return new CodeMemberMethod[] { relate };
        }
    }
}
