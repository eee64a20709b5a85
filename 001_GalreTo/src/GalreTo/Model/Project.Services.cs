using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Xml;

namespace GalreTo.Model
{
	/// <summary>
	/// Holds the main GalreTo Model object: a project.
	/// </summary>
	public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode, IServiceProvider
	{
        public delegate void OnImportEventHandler(object sender, ImportEventArgs e);

        public delegate void OnLoadEventHandler(object sender, LoadEventArgs e);

        public delegate void OnLoadNodeEventHandler(object sender, LoadNodeEventArgs e);

        public delegate void OnStepChangeEventHandler(object sender, StepChangeEventArgs e);

        #region SubProducer

        /// <summary>
        /// Gets a sub-producer using its unique identifier from the list of producers found in the project.
        /// </summary>
        /// <param name="producerUniqueId">Unique identifier of the sub-producer to search.</param>
        public SubProducer GetSubProducer(string producerUniqueId)
        {
            // A null id is rejected up front rather than simply failing to match any sub-producer.
            if (producerUniqueId == null)
            {
                throw new ArgumentNullException("producerUniqueId");
            }

            // Producers are scanned in order and the first sub-producer with an equal id wins, so
            // a duplicate id in a later producer is never returned; a missing id yields null.
            foreach (Producer producer in Producers)
            {
                foreach (SubProducer subProducer in producer.SubProducers)
                {
                    // Ordinal, case-sensitive string comparison.
                    if (subProducer.UniqueId == producerUniqueId)
                    {
                        return subProducer;
                    }
                }
            }

            return null;
        }

        #endregion

        #region NodeById

        /// <summary>
        /// Gets the node with the provided permanent identifier.
        /// </summary>
        /// <param name="permanentModelId">Permanent model identifier to search in this project instance.</param>
        public Node GetNode(Guid permanentModelId)
        {
            // Missing ids yield null rather than throwing.
            return this._modelsById.TryGetValue(permanentModelId, out var value) ? value : null;
        }

        #endregion

        #region ResolveType 

        /// <summary>
        /// The name is passed by reference into Property.ComputeType and the rewritten value is
        /// returned; the computed DbType, UIType, UserType and native-type flag are discarded.
        /// </summary>
        public string ResolveClrFullTypeName(string typeName)
        {
            // Copied so the caller's string is not the one rewritten; a name that ComputeType
            // leaves unchanged comes back as given.
            string typeName2 = typeName;

            DbType dbType;
            UIType uiType;
            UserType userType;
            bool? isDbTypeNativeClrType;

            Property.ComputeTypeCache(this, null, true, ref typeName2, out dbType, out uiType, out userType, out isDbTypeNativeClrType);

            return typeName2;
        }

        /// <summary>
        /// Same resolution as ResolveClrFullTypeName, but the caller's name is rewritten in place
        /// and the UI type and native-type flag are handed back.
        /// </summary>
        internal void ComputeType(ref string typeName, out UIType uiType, out bool? isDbTypeNativeClrType)
        {
            UserType userType;
            DbType dbType;
            Property.ComputeTypeCache(this, null, true, ref typeName, out dbType, out uiType, out userType, out isDbTypeNativeClrType);
        }

        #endregion

        #region Naming

        /// <summary>
        /// Converts the provided string to camel case.
        /// </summary>
        /// <param name="name">The value to convert.</param>
        /// <remarks>
        /// camelCase is a way of writing words to make the writing both easier and faster:
        /// the idea is to write the beginning of each inner word in upper case. It is used
        /// very often in software where well formatted variable names are part of the code
        /// documentation process.
        /// </remarks>
        public static string Camel(string name)
        {
            return ConvertUtilities.Camel(name);
        }

        /// <summary>
        /// Converts the provided string to uncamel case.
        /// </summary>
        /// <param name="name">The value to convert.</param>
        public static string Uncamel(string name)
        {
            return ConvertUtilities.Uncamel(name);
        }

        /// <summary>
        /// Converts the provided string to private member camel case (starts with _camelCase)
        /// </summary>
        /// <param name="name">The value to convert.</param>
        public static string PrivateMemberCamel(string name)
        {
            return ConvertUtilities.PrivateMemberCamel(name);
        }

        #endregion

        #region IServiceContainer

        /// <summary>
        /// The container is created lazily on the first AddService, so a project that never
        /// registers a service holds none; all four AddService overloads share this rule.
        /// </summary>
        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            if (serviceContainer == null)
            {
                // We don't need to pass declaring node since the service is added in a limited scope. The service will be removed at the end of the step.
                serviceContainer = new System.ComponentModel.Design.ServiceContainer();
            }

            serviceContainer.AddService(serviceType, callback, promote);
        }

        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            if (serviceContainer == null)
            {
                // We don't need to pass declaring node since the service is added in a limited scope. The service will be removed at the end of the step.
                serviceContainer = new System.ComponentModel.Design.ServiceContainer();
            }

            serviceContainer.AddService(serviceType, callback);
        }

        void IServiceContainer.AddService(Type serviceType, object serviceInstance, bool promote)
        {
            if (serviceContainer == null)
            {
                // We don't need to pass declaring node since the service is added in a limited scope. The service will be removed at the end of the step.
                serviceContainer = new System.ComponentModel.Design.ServiceContainer();
            }

            serviceContainer.AddService(serviceType, serviceInstance, promote);
        }

        void IServiceContainer.AddService(Type serviceType, object serviceInstance)
        {
            if (serviceContainer == null)
            {
                // We don't need to pass declaring node since the service is added in a limited scope. The service will be removed at the end of the step.
                serviceContainer = new System.ComponentModel.Design.ServiceContainer();
            }

            serviceContainer.AddService(serviceType, serviceInstance);
        }

        /// <summary>
        /// Removing from a project that never created its container is a silent no-op rather than
        /// an error, matching GetService returning null in the same state.
        /// </summary>
        void IServiceContainer.RemoveService(Type serviceType, bool promote)
        {
            if (serviceContainer == null)
            {
                return;
            }

            serviceContainer.RemoveService(serviceType, promote);
        }

        void IServiceContainer.RemoveService(Type serviceType)
        {
            if (serviceContainer == null)
            {
                return;
            }

            serviceContainer.RemoveService(serviceType);
        }

        /// <summary>
        /// Returns null both when no container exists yet and when the container has no entry for
        /// the type, so callers cannot tell the two apart.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return serviceContainer == null ? null : serviceContainer.GetService(serviceType);
        }

        #endregion

        #region IDescribable

        IEnumerable<Descriptor> IDescribable.Descriptors => Descriptors;

        IEnumerable<RendererDescriptor> IDescribable.RendererDescriptors => RendererDescriptors;

        #endregion

        /// <summary>
        /// Orders entity pairs by the integer in Second only; the entity itself plays no part, so
        /// pairs with equal numbers compare as equal.
        /// </summary>
        private class EntityPairComparer : IComparer<Pair<Entity, int>>
        {
            public int Compare(Pair<Entity, int> x, Pair<Entity, int> y)
            {
                return x.Second.CompareTo(y.Second);
            }
        }
    }
}
