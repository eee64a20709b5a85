/*
 * Generates at runtime, through Reflection.Emit, an interface that exposes a Begin/End method pair
 * for each operation-contract method of a synchronous service contract interface, marked for the
 * WCF asynchronous pattern. GetAsyncInterface is the entry point: it checks its argument, then,
 * under a shared lock, either returns a cached result or creates a builder. That builder's
 * BuildAsyncInterface filters methods with IsSyncOperationContractMethod, emits the Begin and End
 * signatures, copies the contract attributes and bakes the type. Every generated interface lives
 * in one module of one run-only dynamic assembly, created lazily and shared by all builders.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace GalreTo.Runtime.ServiceModel
{
    /// <summary>
    /// Each instance builds one async interface for one sync interface and is then discarded; only
    /// the static assembly, module, lock and cache outlive it.
    /// </summary>
    public sealed class AsyncInterfaceBuilder
    {
        #region Fields

        /// <summary>
        /// Name given to the dynamic assembly; the module takes the same name with a ".dll" suffix.
        /// </summary>
        public const string AssemblyName = "CodeFluent.AsyncProxy";

        /// <summary>
        /// Lock object for GetAsyncInterface, created on first use by SyncObject.
        /// </summary>
        static object _syncObject = null;

        /// <summary>
        /// Static and shared by all builders, so every generated interface lands in the same
        /// dynamic assembly and module.
        /// </summary>
        static AssemblyBuilder _assemblyBuilder = null;
        static ModuleBuilder _moduleBuilder = null;
        /// <summary>
        /// Set by BuildAsyncInterface before the Begin, End and attribute helpers run, since they
        /// all write to it.
        /// </summary>
        TypeBuilder _typeBuilder = null;
        Type _syncInterfaceType = null;

        #endregion

        #region Constructors

        AsyncInterfaceBuilder(Type syncInterfaceType)
        {
            _syncInterfaceType = syncInterfaceType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access with AssemblyBuilderAccess.Run, so the generated types can be
        /// used in memory but not saved. The lazy creation has no lock of its own;
        /// GetAsyncInterface reaches it while holding SyncObject.
        /// </summary>
        internal static AssemblyBuilder AssemblyBuilder
        {
            get
            {
                if (_assemblyBuilder == null)
                {
                    AssemblyName assemblyName = new AssemblyName(AssemblyName);
                    _assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
                }
                return _assemblyBuilder;
            }
        }

        /// <summary>
        /// Defined once inside AssemblyBuilder on first access; every generated interface is
        /// defined in this single module.
        /// </summary>
        internal static ModuleBuilder ModuleBuilder
        {
            get
            {
                if (_moduleBuilder == null)
                    _moduleBuilder = AssemblyBuilder.DefineDynamicModule(AssemblyName + ".dll");
                return _moduleBuilder;
            }
        }

        /// <summary>
        /// If two threads race here, CompareExchange stores only the first new object and both then
        /// return the stored one, so all callers lock the same instance.
        /// </summary>
        static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    object syncObject = new object();
                    Interlocked.CompareExchange<object>(ref _syncObject, syncObject, null);
                }
                return _syncObject;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Maps each sync interface to its generated async interface and is touched only inside the
        /// lock. The cache matters because defining a second type with the same full name in one
        /// module throws.
        /// </summary>
        static Dictionary<Type, Type> _cache = new Dictionary<Type, Type>();

        /// <summary>
        /// Returns the async interface for a sync interface and builds it at most once per type. A
        /// null argument throws ArgumentNullException; a class or any other non-interface type
        /// throws ArgumentException.
        /// </summary>
        public static Type GetAsyncInterface(Type syncInterfaceType)
        {
            if (syncInterfaceType == null)
                throw new ArgumentNullException("syncInterfaceType");

            if (!syncInterfaceType.IsInterface)
                throw new ArgumentException(null, "syncInterfaceType");

            // Lookup, build and insert happen in one locked block, so two threads asking for the
            // same type cannot both build it.
            lock (SyncObject)
            {
                Type asyncInterface;
                if (_cache.TryGetValue(syncInterfaceType, out asyncInterface))
                    return asyncInterface;

                asyncInterface = new AsyncInterfaceBuilder(syncInterfaceType).BuildAsyncInterface();
                _cache.Add(syncInterfaceType, asyncInterface);
                return asyncInterface;
            }
        }

        /// <summary>
        /// Example: "IOrders" in namespace "Shop" gives "Shop.IAsyncOrders", and "Orders" also
        /// gives "Shop.IAsyncOrders", because a leading "I" is dropped before the "IAsync" prefix
        /// is added.
        /// </summary>
        static string GetAsyncInterfaceName(Type interfaceType)
        {
            if (interfaceType.Name.StartsWith("I"))
                return interfaceType.Namespace + ".IAsync" + interfaceType.Name.Substring(1);
            else
                return interfaceType.Namespace + ".IAsync" + interfaceType.Name;
        }

        /// <summary>
        /// Qualifies the method with its declaring type's full name, e.g. "Shop.IOrders.Get", so
        /// the generated Begin and End names carry the contract's full type name.
        /// </summary>
        internal static string GetSyncMethodName(MethodBase method)
        {
            return method.DeclaringType.FullName + "." + method.Name;
        }

        /// <summary>
        /// Example: "BeginShop.IOrders.Get"; the End variant below gives "EndShop.IOrders.Get".
        /// </summary>
        internal static string GetAsyncBeginMethodName(MethodBase method)
        {
            return "Begin" + GetSyncMethodName(method);
        }

        internal static string GetAsyncEndMethodName(MethodBase method)
        {
            return "End" + GetSyncMethodName(method);
        }

        /// <summary>
        /// Signature: every parameter except out ones (ref parameters stay), followed by
        /// AsyncCallback callback and object state, returning IAsyncResult. Example: int Get(int
        /// id, out string note) becomes IAsyncResult Begin…(int id, AsyncCallback callback, object
        /// state).
        /// </summary>
        MethodBuilder BuildBeginMethod(MethodInfo syncMethod)
        {
            ParameterInfo[] syncParameterInfos = syncMethod.GetParameters();

            List<Type> parameterTypes = new List<Type>();
            foreach (ParameterInfo syncParameterInfo in syncParameterInfos)
            {
                if (!syncParameterInfo.IsOut)
                    parameterTypes.Add(syncParameterInfo.ParameterType);
            }
            parameterTypes.Add(typeof(AsyncCallback));
            parameterTypes.Add(typeof(object));

            MethodBuilder builder = _typeBuilder.DefineMethod(AsyncInterfaceBuilder.GetAsyncBeginMethodName(syncMethod), MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Abstract, typeof(System.IAsyncResult), parameterTypes.ToArray());
            // Parameter positions start at 1 because position 0 is the return value; the counter
            // skips out parameters so the names line up with the type list built above.
            int index = 1;
            foreach (ParameterInfo syncParameterInfo in syncParameterInfos)
            {
                if (!syncParameterInfo.IsOut)
                {
                    builder.DefineParameter(index, ParameterAttributes.None, syncParameterInfo.Name);
                    index++;
                }
            }
            builder.DefineParameter(index++, ParameterAttributes.None, "callback");
            builder.DefineParameter(index++, ParameterAttributes.None, "state");
            return builder;
        }

        /// <summary>
        /// Signature: the out and ref parameters in their original order, then IAsyncResult result,
        /// returning the sync return type; for the Get example above this is int End…(out string
        /// note, IAsyncResult result).
        /// </summary>
        MethodBuilder BuildEndMethod(MethodInfo syncMethod)
        {
            ParameterInfo[] syncParameterInfos = syncMethod.GetParameters();

            List<Type> parameterTypes = new List<Type>();
            foreach (ParameterInfo syncParameterInfo in syncParameterInfos)
            {
                // ParameterType is still the by-ref type here, so both out and ref parameters stay
                // by reference in the End method.
                if (syncParameterInfo.IsOut || syncParameterInfo.ParameterType.IsByRef)
                    parameterTypes.Add(syncParameterInfo.ParameterType);
            }
            parameterTypes.Add(typeof(System.IAsyncResult));

            MethodBuilder builder = _typeBuilder.DefineMethod(AsyncInterfaceBuilder.GetAsyncEndMethodName(syncMethod), MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Abstract, syncMethod.ReturnType, parameterTypes.ToArray());
            int index = 1;
            foreach (ParameterInfo syncParameterInfo in syncParameterInfos)
            {
                if (syncParameterInfo.IsOut || syncParameterInfo.ParameterType.IsByRef)
                {
                    // Only true out parameters get ParameterAttributes.Out; ref parameters are
                    // by-ref without it.
                    if (syncParameterInfo.IsOut)
                    {
                        builder.DefineParameter(index, ParameterAttributes.Out, syncParameterInfo.Name);
                    }
                    else
                    {
                        builder.DefineParameter(index, ParameterAttributes.None, syncParameterInfo.Name);
                    }
                    index++;
                }
            }
            builder.DefineParameter(index++, ParameterAttributes.None, "result");
            return builder;
        }

        /// <summary>
        /// Puts two attributes on the generated interface: an AsyncOfAttribute pointing back at the
        /// sync interface, and a ServiceContractAttribute that copies ConfigurationName, Name and
        /// Namespace where they are non-null. The ServiceContract is added even when the sync
        /// interface has none; it then carries no properties.
        /// </summary>
        void AddTypeCustomAttributes()
        {
            ConstructorInfo constructorInfo = typeof(AsyncOfAttribute).GetConstructor(Type.EmptyTypes);
            CustomAttributeBuilder builder = new CustomAttributeBuilder(constructorInfo, new object[0], new PropertyInfo[] { typeof(AsyncOfAttribute).GetProperty("SyncInterface") }, new object[] { _syncInterfaceType });
            _typeBuilder.SetCustomAttribute(builder);

            List<PropertyInfo> properties = new List<PropertyInfo>();
            List<object> propertyValues = new List<object>();

            // Properties that are null on the sync contract are not passed, so the new attribute
            // keeps its own defaults for them.
            ServiceContractAttribute serviceContractAttribute = GetServiceContractAttribute(_syncInterfaceType);
            if (serviceContractAttribute != null)
            {
                if (serviceContractAttribute.ConfigurationName != null)
                {
                    properties.Add(serviceContractAttribute.GetType().GetProperty("ConfigurationName"));
                    propertyValues.Add(serviceContractAttribute.ConfigurationName);
                }

                if (serviceContractAttribute.Name != null)
                {
                    properties.Add(serviceContractAttribute.GetType().GetProperty("Name"));
                    propertyValues.Add(serviceContractAttribute.Name);
                }

                if (serviceContractAttribute.Namespace != null)
                {
                    properties.Add(serviceContractAttribute.GetType().GetProperty("Namespace"));
                    propertyValues.Add(serviceContractAttribute.Namespace);
                }
            }

            CustomAttributeBuilder builderService = new CustomAttributeBuilder(typeof(ServiceContractAttribute).GetConstructor(Type.EmptyTypes), new object[0], properties.ToArray(), propertyValues.ToArray());
            _typeBuilder.SetCustomAttribute(builderService);
        }

        /// <summary>
        /// Builds the OperationContract for a Begin method. AsyncPattern is always true; Name,
        /// Action and ReplyAction are always set explicitly; IsOneWay is set only when true. The
        /// explicit Name keeps the operation named after the sync method rather than deriving it
        /// from the generated method name.
        /// </summary>
        void AddBeginMethodCustomAttributes(MethodBase syncMethod, MethodBuilder builder, OperationContractAttribute opc)
        {
            List<PropertyInfo> properties = new List<PropertyInfo>();
            List<object> propertyValues = new List<object>();

            ServiceContractAttribute serviceContractAttribute = GetServiceContractAttribute(_syncInterfaceType);

            properties.Add(opc.GetType().GetProperty("AsyncPattern"));
            propertyValues.Add(true);

            string name;
            // Both branches add the Name property and differ only in the value: the sync
            // contract's Name if it is set, otherwise the CLR method name.
            if (opc.Name != null)
            {
                properties.Add(opc.GetType().GetProperty("Name"));
                name = opc.Name;
                propertyValues.Add(opc.Name);
            }
            else
            {
                properties.Add(opc.GetType().GetProperty("Name"));
                name = syncMethod.Name;
                propertyValues.Add(name);
            }

            // The default action joins namespace, contract name and operation name with slashes.
            string action;
            if (opc.Action != null)
            {
                action = opc.Action;
            }
            else
            {
                string ns;
                if ((serviceContractAttribute != null) && serviceContractAttribute.Namespace != null)
                {
                    ns = serviceContractAttribute.Namespace;
                }
                else
                {
                    // Fallback namespace used when the service contract has none.
                    ns = "http://tempuri.org";
                }

                string type;
                if ((serviceContractAttribute != null) && serviceContractAttribute.Name != null)
                {
                    type = serviceContractAttribute.Name;
                }
                else
                {
                    type = _syncInterfaceType.Name;
                }

                // A slash is inserted only when ns lacks a trailing one. Example: ns "urn:shop",
                // contract "IOrders" and operation "Get" give "urn:shop/IOrders/Get", and ns
                // "urn:shop/" gives the same result.
                action = ns + (ns.EndsWith("/") ? "" : "/") + type + "/" + name;
            }

            properties.Add(opc.GetType().GetProperty("Action"));
            propertyValues.Add(action);

            properties.Add(opc.GetType().GetProperty("ReplyAction"));
            // The default reply action is the action plus "Response", e.g.
            // "urn:shop/IOrders/GetResponse".
            if (opc.ReplyAction != null)
            {
                propertyValues.Add(opc.ReplyAction);
            }
            else
            {
                propertyValues.Add(action + "Response");
            }

            // IsOneWay is copied only when true; false is already the attribute's default.
            if (opc.IsOneWay)
            {
                properties.Add(opc.GetType().GetProperty("IsOneWay"));
                propertyValues.Add(opc.IsOneWay);
            }
            CustomAttributeBuilder oca = new CustomAttributeBuilder(typeof(OperationContractAttribute).GetConstructor(Type.EmptyTypes), new object[0], properties.ToArray(), propertyValues.ToArray());
            builder.SetCustomAttribute(oca);
        }

        /// <summary>
        /// Returns the first OperationContractAttribute found (inherited ones included), or null
        /// when the method has none.
        /// </summary>
        internal static OperationContractAttribute GetOperationContractAttribute(MethodBase method)
        {
            object[] attributes = method.GetCustomAttributes(typeof(OperationContractAttribute), true);
            if (attributes == null || attributes.Length == 0)
                return null;

            return (OperationContractAttribute)attributes[0];
        }

        /// <summary>
        /// Same lookup for ServiceContractAttribute on a type; returns null when the attribute is
        /// absent.
        /// </summary>
        internal static ServiceContractAttribute GetServiceContractAttribute(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(ServiceContractAttribute), true);
            if (attributes == null || attributes.Length == 0)
                return null;

            return (ServiceContractAttribute)attributes[0];
        }

        /// <summary>
        /// Decides whether a method gets a Begin/End pair. It must be a public, non-static,
        /// non-special-name method with an OperationContract, and must not already be half of an
        /// async pair.
        /// </summary>
        internal static bool IsSyncOperationContractMethod(Type syncInterfaceType, MethodBase syncMethod)
        {
            // Special names cover property and event accessors, which are excluded.
            if (syncMethod.IsSpecialName)
                return false;

            if ((syncMethod.Attributes & MethodAttributes.Public) != MethodAttributes.Public)
                return false;

            if ((syncMethod.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                return false;

            OperationContractAttribute opc = GetOperationContractAttribute(syncMethod);
            if (opc == null)
                return false;

            // A method named End… (any case) is skipped when the interface has a matching Begin…
            // method that either lacks an OperationContract or is marked AsyncPattern, e.g. EndGet
            // next to an asynchronous BeginGet.
            if (syncMethod.Name.StartsWith("end", StringComparison.OrdinalIgnoreCase))
            {
                MethodInfo mib = syncInterfaceType.GetMethod("Begin" + syncMethod.Name.Substring(3), System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod);
                if (mib != null)
                {
                    OperationContractAttribute opcb = GetOperationContractAttribute(mib);
                    if (opcb == null || opcb.AsyncPattern)
                        return false;
                }
            }
            else if (syncMethod.Name.StartsWith("begin", StringComparison.OrdinalIgnoreCase) && opc.AsyncPattern)
            {
                // A Begin… method is skipped only when its own contract is marked AsyncPattern.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Defines a public abstract interface type, adds a Begin/End pair for each qualifying
        /// method, attaches the type attributes and then bakes the type with CreateType. Every
        /// attribute must be set before CreateType, because the type cannot change afterwards.
        /// </summary>
        Type BuildAsyncInterface()
        {
            _typeBuilder = ModuleBuilder.DefineType(GetAsyncInterfaceName(_syncInterfaceType), TypeAttributes.Interface | TypeAttributes.Public | TypeAttributes.Abstract);
            foreach (MethodInfo syncMethod in _syncInterfaceType.GetMethods())
            {
                if (AsyncInterfaceBuilder.IsSyncOperationContractMethod(_syncInterfaceType, syncMethod))
                {
                    MethodBuilder beginMethodBuilder = BuildBeginMethod(syncMethod);
                    // Only the Begin method carries an OperationContract; the End method gets
                    // none, as the async pattern expects.
                    AddBeginMethodCustomAttributes(syncMethod, beginMethodBuilder, GetOperationContractAttribute(syncMethod));
                    BuildEndMethod(syncMethod);
                }
            }

            AddTypeCustomAttributes();

            Type type = _typeBuilder.CreateType();

            return type;
        }

        #endregion
    }
}
