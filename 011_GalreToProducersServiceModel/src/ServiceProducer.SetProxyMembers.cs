/*
 * Generates CodeDOM members for service proxy set and entity types, filling a supplied
 * CodeTypeDeclaration in place. For binding-list sets, it adds explicit IBindingList members that
 * mostly forward to the proxy's BindingListManager property. It also adds an AddNew body that runs
 * enabled AddNew entity rules, a GetUserMessage override that calls the manager proxy type, and a
 * typed Clone built on CopyTo. Other members are a paged constructor that passes its parameters to
 * the base and an explicitly implemented relations dictionary. Finally, it copies field
 * initializers and constructor field assignments into an OnDeserializing method, because
 * deserialization can skip both.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.XPath;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Rules;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.ServiceModel;

namespace GalreTo.Producers.ServiceModel
{
	public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
	{
		/// <summary>
		/// Creates the binding list implementation.
		/// </summary>
		/// <param name="proxyType">Type of the proxy.</param>
		/// <param name="setType">Type of the set.</param>
		/// <param name="set">The data set.</param>
		protected virtual void CreateBindingListImplementation(CodeTypeDeclaration proxyType, CodeTypeDeclaration setType, Set set)
		{
			// When the set is not a binding list, nothing is added, so none of the IBindingList
			// members below exist on the proxy.
			if (!IsBindingList(set))
				return;

			// Builds the expression this.BindingListManager, which most generated members below
			// forward their calls and property reads to.
			CodePropertyReferenceExpression proxy = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "BindingListManager");
			CodeTypeMember[] cancelAddNew = CodeDomSet.CreateICancelAddNewMethods(ParentProducer, set);
			proxyType.Members.AddRange(cancelAddNew);
			// The cast assumes the first member returned by CreateICancelAddNewMethods is a field;
			// its name is used when AddNew records the index of the pending item.
			CodeMemberField added = (CodeMemberField)cancelAddNew[0];

			CodeMemberMethod cmm = new CodeMemberMethod();
			proxyType.Members.Add(cmm);
			cmm.Name = "AddIndex";

			cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
			// Setting PrivateImplementationType makes this an explicit IBindingList
			// implementation, so callers reach it only through an IBindingList reference.
			cmm.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			// The generated body calls a manager method with the same name ("AddIndex") and passes
			// the property through, and every forwarding member below follows this pattern.
			cmm.Statements.Add(new CodeMethodInvokeExpression(proxy, cmm.Name, new CodeArgumentReferenceExpression("property")));

			cmm = new CodeMemberMethod();
			proxyType.Members.Add(cmm);
			cmm.Name = "AddNew";

			cmm.ReturnType = new CodeTypeReference(typeof(object));
			cmm.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			CodeVariableDeclarationStatement var = new CodeVariableDeclarationStatement(set.ItemEntity.ProxyClrFullTypeName, "add");
			cmm.Statements.Add(var);
			// The same create expression object is attached again as the fallback assignment when
			// handlers leave NewObject null.
			var.InitExpression = CodeDomEntity.CreateEntityCreateExpression(ParentProducer, set.ItemEntity, false, true, true);

			CodeVariableDeclarationStatement ev = new CodeVariableDeclarationStatement(typeof(AddingNewEventArgs), "e", new CodeObjectCreateExpression(typeof(AddingNewEventArgs), new CodeVariableReferenceExpression(var.Name)));
			cmm.Statements.Add(ev);
			// OnAddingNew lets handlers replace e.NewObject; the next statement casts it back to
			// the item type, so the generated code throws on a handler-supplied object of another
			// type.
			cmm.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnAddingNew", new CodeVariableReferenceExpression(ev.Name)));

			cmm.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(var.Name), new CodeCastExpression(set.ItemEntity.ProxyClrFullTypeName, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(ev.Name), "NewObject"))));

            CodeConditionStatement ifs = new CodeConditionStatement();
            cmm.Statements.Add(ifs);
            // A CodePrimitiveExpression with no value emits null, so the generated condition is
            // add == null.
            ifs.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(var.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression());

            ifs.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(var.Name), var.InitExpression));

			CodeVariableDeclarationStatement raiseListChangedEvents = new CodeVariableDeclarationStatement(typeof(bool), "b", new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RaiseListChangedEvents"));
			cmm.Statements.Add(raiseListChangedEvents);
			// Saves RaiseListChangedEvents in local b and turns it off while rules run and the
			// item is added; the saved value is put back just before returning.
			cmm.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RaiseListChangedEvents"), new CodePrimitiveExpression(false)));

			foreach(Rule rule in set.ItemEntity.Rules.GetEntityEvents(EntityEventType.AddNew))
			{
				if (IsEnabled(rule))
				{
					// Each enabled AddNew rule becomes a call to its method on the set, with the
					// new item as argument, in the order GetEntityEvents yields them.
					// rule.Instance must be an EntityEventRule or the cast throws at generation
					// time.
					CodeMethodInvokeExpression mie = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),  ((GalreTo.Model.Rules.EntityEventRule)rule.Instance).MethodName, new CodeVariableReferenceExpression(var.Name));
					UserData.SetRule(mie, rule);
					cmm.Statements.Add(mie);
				}
			}

			// Count is read before Add, so the field holds the index the new item will take. For
			// example, with 3 items the field becomes 3 and the item lands at index 3.
			cmm.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), added.Name), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Count")));
			cmm.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Add", new CodeVariableReferenceExpression(var.Name)));
			cmm.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RaiseListChangedEvents"), new CodeVariableReferenceExpression(raiseListChangedEvents.Name)));
			cmm.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(var.Name)));

			cmm = new CodeMemberMethod();
			proxyType.Members.Add(cmm);
			cmm.Name = "ApplySort";

			cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
			cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ListSortDirection), "direction"));
			cmm.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmm.Statements.Add(new CodeMethodInvokeExpression(proxy, cmm.Name, new CodeArgumentReferenceExpression("property"), new CodeArgumentReferenceExpression("direction")));

			cmm = new CodeMemberMethod();
			proxyType.Members.Add(cmm);
			cmm.Name = "Find";

			cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
			cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "key"));
			cmm.ReturnType = new CodeTypeReference(typeof(int));
			cmm.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			// Find returns whatever index the manager's Find returns for the property and key.
			cmm.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(proxy, cmm.Name, new CodeArgumentReferenceExpression("property"), new CodeArgumentReferenceExpression("key"))));

			cmm = new CodeMemberMethod();
			proxyType.Members.Add(cmm);
			cmm.Name = "RemoveIndex";

			cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
			cmm.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmm.Statements.Add(new CodeMethodInvokeExpression(proxy, cmm.Name, new CodeArgumentReferenceExpression("property")));

			cmm = new CodeMemberMethod();
			proxyType.Members.Add(cmm);
			cmm.Name = "RemoveSort";

			cmm.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
			cmm.Statements.Add(new CodeMethodInvokeExpression(proxy, cmm.Name));

			CodeMemberProperty cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "AllowEdit";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			// Each read-only IBindingList property below emits only a getter that returns the
			// manager's property of the same name.
			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "AllowNew";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "AllowRemove";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "IsSorted";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "SortDirection";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(ListSortDirection));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "SortProperty";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(PropertyDescriptor));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "SupportsChangeNotification";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			// Unlike its neighbours, SupportsChangeNotification returns a constant true instead of
			// reading the manager.
			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "SupportsSearching";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));

			cmp = new CodeMemberProperty();
			proxyType.Members.Add(cmp);
			cmp.Name = "SupportsSorting";
			cmp.HasSet = false;
			cmp.Type = new CodeTypeReference(typeof(bool));
			cmp.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));

			cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(proxy, cmp.Name)));
		}

        /// <summary>
        /// Emits a protected override that returns the result of a static GetUserMessage call on
        /// the manager proxy type, passing culture, type, name and args through unchanged.
        /// </summary>
        private void CreateGetUserMessage(CodeTypeDeclaration proxyType, CodeTypeDeclaration setType, Set set)
        {
            CodeMemberMethod cmm = new CodeMemberMethod();
            proxyType.Members.Add(cmm);
            cmm.ReturnType = new CodeTypeReference(typeof(string));
            cmm.Name = "GetUserMessage";
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Family | MemberAttributes.Overloaded;
            cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(UserExceptionType), "type"));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object[]), "args"));
            
            cmm.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetManagerProxyTypeName(ParentProducer)), "GetUserMessage", new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("type"), new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("args"))));
        }


        /// <summary>
        /// Builds an OnAddingNew override whose body calls each enabled AddNew rule method with
        /// e.NewObject cast to the item proxy type. The body has no base call and no other
        /// statements.
        /// </summary>
        private void CreateAddNewRules(CodeTypeDeclaration proxyType, CodeTypeDeclaration setType, Set set)
        {
            CodeMemberMethod cmm = new CodeMemberMethod();
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Family | MemberAttributes.Overloaded;
            cmm.Name = "OnAddingNew";
            cmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(AddingNewEventArgs), "e"));

            foreach (Rule rule in set.ItemEntity.Rules.GetEntityEvents(EntityEventType.AddNew))
            {
                if (IsEnabled(rule))
                {
					cmm.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), ((GalreTo.Model.Rules.EntityEventRule)rule.Instance).MethodName, new CodeCastExpression(set.ItemEntity.ProxyClrFullTypeName, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("e"), "NewObject"))));
                }
            }
        }

        /// <summary>
        /// Emits a public Clone(bool deep) marked new so it hides an inherited Clone and returns
        /// the concrete set type. The set type must have a parameterless constructor for the
        /// generated code to compile.
        /// </summary>
        private static void CreateSetCloneMethods(CodeTypeDeclaration proxyType, CodeTypeDeclaration setType, Set set)
        {
            CodeMemberMethod method = new CodeMemberMethod();
            proxyType.Members.Add(method);
            method.Name = "Clone";
            method.Attributes = MemberAttributes.New | MemberAttributes.Public;
            method.ReturnType = new CodeTypeReference(set.ProxyClrFullTypeName);
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

            CodeVariableDeclarationStatement ret = new CodeVariableDeclarationStatement(set.ProxyClrFullTypeName, "ret", new CodeObjectCreateExpression(set.ProxyClrFullTypeName));
            method.Statements.Add(ret);
            // CopyTo fills the fresh set from this one, and the deep flag is passed through
            // unchanged.
            method.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "CopyTo", new CodeVariableReferenceExpression(ret.Name), new CodeArgumentReferenceExpression("deep")));
            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));
        }

        /// <summary>
        /// Creates the paged constructor.
        /// </summary>
        protected virtual void CreatePagedConstructor(Set set, CodeTypeDeclaration proxyType)
        {
            // The generated constructor takes contextName, channel, pageMethodName, pageOptions
            // and a params arguments array.
            CodeConstructor pagedConstructor = new CodeConstructor();
            proxyType.Members.Add(pagedConstructor);
            pagedConstructor.Attributes = MemberAttributes.Public;

            pagedConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "contextName"));
            pagedConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IChannel), "channel"));
            pagedConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "pageMethodName"));
            pagedConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PageOptions), "pageOptions"));

            CodeParameterDeclarationExpression para = new CodeParameterDeclarationExpression(typeof(object[]), "arguments");
            // ParamArrayAttribute is emitted as the params modifier, so callers can list the page
            // method arguments directly.
            para.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(ParamArrayAttribute))));

            pagedConstructor.Parameters.Add(para);

            // Every parameter, arguments included, is passed to the base constructor in declared
            // order, so the base type needs a constructor with that exact signature.
            foreach (CodeParameterDeclarationExpression par in pagedConstructor.Parameters)
                pagedConstructor.BaseConstructorArgs.Add(new CodeArgumentReferenceExpression(par.Name));
        }

        /// <summary>
        /// Adds the relations property.
        /// </summary>
        /// <param name="set">The data set.</param>
        /// <param name="proxyType">Type of the proxy.</param>
        protected virtual void AddRelationsProperty(Set set, CodeTypeDeclaration proxyType)
        {
            // The relations dictionary is exposed only through the explicit IGalreToSet getter.
            // Clearing its attributes removes the ones AddProperty put on the getter.
            PropertyDefinition pd = Helpers.AddProperty(ParentProducer, proxyType, ((CodeDomBaseProducer)ParentProducer).RelationsPropertyName, new CodeTypeReference(typeof(IDictionary)), new CodeTypeReference(typeof(Hashtable)), false, false, false, null);
            pd.PropertyGet.CustomAttributes.Clear();
            pd.PropertyGet.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToSet));

            // The backing field starts as an empty Hashtable, so the explicit getter returns a
            // dictionary even before anything is stored.
            pd.PrivateField.InitExpression = new CodeObjectCreateExpression(typeof(Hashtable));
        }

        /// <summary>
        /// Copy constructor implementation
        /// </summary>
        /// <param name="entity">The entity</param>
        /// <param name="entityType">The corresponding entity CodeTypeDeclaration</param>
        /// <param name="onDeserializing">The OnDeserializing (CodeMemberMethod)</param>
        /// <remarks>You have to duplicate the INIT scope of the constructor you do not want to be called by the deserialization process</remarks>
        protected virtual void CopyConstructor(Entity entity, CodeTypeDeclaration entityType, CodeMemberMethod onDeserializing)
        {
            // Holds the first parameterless constructor found among the members, or stays null if
            // there is none.
            CodeConstructor fullConstructor = null;
            foreach (CodeTypeMember ictm in entityType.Members)
            {
                CodeMemberField cmf = ictm as CodeMemberField;
                // Non-static fields with initializers have their initializer replayed as an
                // assignment in OnDeserializing, because data contract deserialization runs
                // neither constructors nor field initializers. Static fields are left out, since
                // they are set up once per type.
                if (cmf != null &&
                    cmf.InitExpression != null &&
                    (cmf.Attributes & MemberAttributes.Static) != MemberAttributes.Static)
                    onDeserializing.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), cmf.Name), cmf.InitExpression));
                else if (fullConstructor == null)
                {
                    // The constructor search runs only for members that are not initialized
                    // instance fields. A constructor with parameters is discarded and the search
                    // goes on, and the first parameterless one found ends the search.
                    fullConstructor = ictm as CodeConstructor;
                    if (fullConstructor != null)
                    {
                        if (fullConstructor.Parameters.Count > 0)
                            fullConstructor = null;
                    }
                }
            }
            if (fullConstructor != null)
            {
                foreach (CodeStatement cs in fullConstructor.Statements)
                {
                    CodeAssignStatement cas = cs as CodeAssignStatement;
                    if (cas != null)
                    {
                        // Only assignments whose target is a field are copied; other statements of
                        // the constructor are not replayed during deserialization. The statement
                        // objects themselves are shared between the constructor and
                        // OnDeserializing.
                        CodeFieldReferenceExpression cfre = cas.Left as CodeFieldReferenceExpression;
                        if (cfre != null)
                            onDeserializing.Statements.Add(cs);
                    }
                }
                // Derived entities are skipped because the base part of the generated code sets
                // this flag. The flag is also left alone for lightweight entities whose tracking
                // modes include NoPropertyChanged.
                if (!entity.IsProjectDerived)
                {
                    if (!(entity.IsLightWeight && (entity.TrackingModes & EntityTrackingModes.NoPropertyChanged) == EntityTrackingModes.NoPropertyChanged))
                        onDeserializing.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), ConvertUtilities.PrivateMemberCamel(ParentProducer.RaisePropertyChangedEventsPropertyName)), new CodePrimitiveExpression(true)));
                }
            }

            // Statements appended here reset the serializing and deserializing flag fields to
            // false in the constructor that UserData returns. The field names come from the
            // camel-cased private member forms of the producer's property names.
            CodeConstructor copyConstructor = UserData.GetFullConstructor(entityType);
            if (copyConstructor != null)
            {
                copyConstructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), ConvertUtilities.PrivateMemberCamel(ParentProducer.IsSerializingPropertyName)), new CodePrimitiveExpression(false)));
				copyConstructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), ConvertUtilities.PrivateMemberCamel(ParentProducer.IsDeserializingPropertyName)), new CodePrimitiveExpression(false)));
            }
        }
    }
}
