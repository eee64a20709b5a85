using System;

using System.CodeDom;

using GalreTo.Model;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// <see cref="CodeDom.CodeObject.UserData"/> user data helper class.
    /// </summary>
    public sealed class ServiceModelUserData
    {
        /// <summary>
        /// The private constructor stops instances from being created; all members are static
        /// helpers over CodeObject.UserData.
        /// </summary>
        private ServiceModelUserData()
        {
        }

        private static void Set(CodeObject obj, string name, object value)
        {
            // Every key is prefixed with this class's full name and a colon, so entries cannot
            // collide with user data that other code stores under the same short name on the same
            // CodeDOM object. For example, "path" is stored as
            // "GalreTo.Producers.ServiceModel.ServiceModelUserData:path". A getter only finds a
            // value written with the same short name through this method.
            obj.UserData[typeof(ServiceModelUserData).FullName + ":" + name] = value;
        }

        private static object Get(CodeObject obj, string name)
        {
            // UserData is an IDictionary, whose indexer returns null for a key that was never set.
            // Every getter here therefore returns null, or false for the flags, when nothing was
            // stored, instead of throwing.
            return obj.UserData[typeof(ServiceModelUserData).FullName + ":" + name];
        }

        /// <summary>
        /// Sets the <see cref="CodeParameterDeclarationExpression"/> <see cref="Entity"/>.
        /// </summary>
        /// <param name="parameter">The <see cref="CodeParameterDeclarationExpression"/> instance.</param>
        /// <param name="entity">The associated <see cref="Entity"/>.</param>
        public static void SetParameterEntity(CodeParameterDeclarationExpression parameter, Entity entity)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (entity == null)
                throw new ArgumentNullException("entity");
            // Setting again replaces the earlier entity, because each CodeObject holds at most one
            // value per key.
            Set(parameter, "parameterEntity", entity);
        }

        /// <summary>
        /// Gets the <see cref="CodeParameterDeclarationExpression"/> <see cref="Entity"/>.
        /// </summary>
        /// <param name="parameter">The <see cref="CodeParameterDeclarationExpression"/> instance.</param>
        /// <returns>The associated <see cref="Entity"/>.</returns>
        public static Entity GetParameterEntity(CodeParameterDeclarationExpression parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            // This returns null when no entity was attached. The entity itself is never null,
            // because SetParameterEntity rejects null.
            return (Entity)Get(parameter, "parameterEntity");
        }

        /// <summary>
        /// Sets the <see cref="CodeCompileUnit"/> <see langword="string"/> path.
        /// </summary>
        /// <param name="unit">The <see cref="CodeCompileUnit"/> instance.</param>
        /// <param name="path">The associated <see langword="string"/> path.</param>
        public static void SetPath(CodeCompileUnit unit, string path)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            if (path == null)
                throw new ArgumentNullException("path");
            // A null path is rejected, but an empty string is stored as given. A second call
            // overwrites the earlier path.
            Set(unit, "path", path);
        }

        /// <summary>
        /// Gets the <see cref="CodeCompileUnit"/> <see langword="string"/> path.
        /// </summary>
        /// <param name="unit">The <see cref="CodeCompileUnit"/> instance.</param>
        /// <returns>The associated <see langword="string"/> path.</returns>
        public static string GetPath(CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            // This returns null only when SetPath was never called on this unit.
            return (string)Get(unit, "path");
        }

        /// <summary>
        /// Sets the translated original <see cref="Type"/> for a <see cref="CodeTypeReference"/>.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeReference"/> instance.</param>
        /// <param name="originalType">The original <see cref="Type"/> that generated the <see cref="CodeTypeReference"/>.</param>
        /// <remarks>
        /// This allows to get the original .Net type for complex types.
        /// </remarks>
        public static void SetTranslatedType(CodeTypeReference type, Type originalType)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (type == null)
                throw new ArgumentNullException("type");
            // originalType is not checked, so null can be stored. GetTranslatedType then returns
            // null whether the type was never set or was set to null.
            Set(type, "translatedType", originalType);
        }

        /// <summary>
        /// Gets the translated original <see cref="Type"/> for a <see cref="CodeTypeReference"/>.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeReference"/> instance.</param>
        /// <returns>The original <see cref="Type"/> that generated the <see cref="CodeTypeReference"/>.</returns>
        public static Type GetTranslatedType(CodeTypeReference type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // The result is null for any reference that had no original type recorded. Callers
            // must handle that case before using the Type.
            return (Type)Get(type, "translatedType");
        }        

        /// <summary>
        /// Sets the <see cref="CodeDom.CodeTypeDeclaration"/> for an <see cref="Entity"/>.
        /// </summary>
        /// <param name="unit">The <see cref="CodeDom.CodeCompileUnit"/> instance.</param>
        /// <param name="entityTypeDeclaration">The <see cref="CodeDom.CodeTypeDeclaration"/> for an <see cref="Entity"/>.</param>
        public static void SetEntityDeclaration(CodeCompileUnit unit, CodeTypeDeclaration entityTypeDeclaration)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            if (entityTypeDeclaration == null)
                throw new ArgumentNullException("entityTypeDeclaration");
            // Only one declaration is kept per compile unit, so a later call replaces the earlier
            // one.
            Set(unit, "entityDeclaration", entityTypeDeclaration);
        }

        /// <summary>
        /// Gets the <see cref="CodeDom.CodeTypeDeclaration"/> for an <see cref="Entity"/>.
        /// </summary>
        /// <param name="unit">The <see cref="CodeDom.CodeCompileUnit"/> instance.</param>
        /// <returns>The <see cref="CodeDom.CodeTypeDeclaration"/> for an <see cref="Entity"/>.</returns>
        public static CodeTypeDeclaration GetEntityDeclaration(CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            return (CodeTypeDeclaration)Get(unit, "entityDeclaration");
        }

        /// <summary>
        /// Sets a specified <see cref="CodeTypeDeclaration"/> as a proxy type.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/>.</param>
        public static void SetProxyType(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // Only true is ever stored, so marking a type as a proxy cannot be undone through this
            // class.
            Set(type, "proxyType", true);
        }

        /// <summary>
        /// Indicates whether a <see cref="CodeTypeDeclaration"/> is a proxy type.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> to check.</param>
        /// <returns><see langword="true"/> if the specified <see cref="CodeTypeDeclaration"/> is a proxy type; otherwise <see langword="false"/> .</returns>
        public static bool GetProxyType(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            object o = Get(type, "proxyType");
            // The "is bool" test turns both a missing entry and any non-boolean value into false,
            // so the cast can never throw.
            return o is bool && (bool)o;
        }

        /// <summary>
        /// Sets a specified <see cref="CodeTypeDeclaration"/> as having checked duplicate members.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/>.</param>
        public static void SetDuplicateMemberChecked(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // This stores true so that a later pass can skip a type already checked, by reading
            // IsDuplicateMemberChecked.
            Set(type, "duplicateMemberChecked", true);
        }

        /// <summary>
        /// Indicates whether a <see cref="CodeTypeDeclaration"/> has duplicate members checked.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> to check.</param>
        /// <returns><see langword="true"/> if the specified <see cref="CodeTypeDeclaration"/> has duplicate members checked; otherwise <see langword="false"/> .</returns>
        public static bool IsDuplicateMemberChecked(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            object o = Get(type, "duplicateMemberChecked");
            // A type that was never marked reads as false here. Because SetDuplicateMemberChecked
            // only ever stores true, the flag cannot be cleared through this class once it is set.
            return o is bool && (bool)o;
        }

        /// <summary>
        /// Sets the <see cref="CodeTypeDeclaration"/> of the associated interface on a type.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <param name="ifaceType">The <see cref="CodeTypeDeclaration"/> of the associated interface.</param>
        public static void SetServiceInterfaceType(CodeTypeDeclaration type, CodeTypeDeclaration ifaceType)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (ifaceType == null)
                throw new ArgumentNullException("ifaceType");
            // This key is written directly to UserData without the class-name prefix that Set
            // adds. GetServiceInterfaceType must read the same unprefixed key, and a value set
            // through Set under this name would not be found.
            type.UserData["serviceInterfaceType"] = ifaceType;
        }

        /// <summary>
        /// Gets the <see cref="CodeTypeDeclaration"/> of the associated interface on a type.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <returns>The <see cref="CodeTypeDeclaration"/> of the associated interface.</returns>
        public static CodeTypeDeclaration GetServiceInterfaceType(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // This reads the unprefixed key written by SetServiceInterfaceType. It returns null if
            // no interface was attached.
            return (CodeTypeDeclaration)type.UserData["serviceInterfaceType"];
        }

        /// <summary>
        /// Sets the <see cref="CodeTypeDeclaration"/> of the associated proxy interface on a type.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <param name="ifaceType">The <see cref="CodeTypeDeclaration"/> of the associated proxy interface.</param>
        public static void SetProxyServiceInterfaceType(CodeTypeDeclaration type, CodeTypeDeclaration ifaceType)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (ifaceType == null)
                throw new ArgumentNullException("ifaceType");
            // The same unprefixed-key rule as SetServiceInterfaceType applies here. The setter and
            // GetProxyServiceInterfaceType must stay in step.
            type.UserData["proxyServiceInterfaceType"] = ifaceType;
        }

        /// <summary>
        /// Gets the <see cref="CodeTypeDeclaration"/> of the associated proxy interface on a type.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <returns>The <see cref="CodeTypeDeclaration"/> of the associated proxy interface.</returns>
        public static CodeTypeDeclaration GetProxyServiceInterfaceType(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // This reads the unprefixed key written by SetProxyServiceInterfaceType. It returns
            // null when none was attached.
            return (CodeTypeDeclaration)type.UserData["proxyServiceInterfaceType"];
        }

        /// <summary>
        /// Sets the <see cref="Interface"/> of the <see cref="CodeCompileUnit"/>.
        /// </summary>
        /// <param name="unit">The <see cref="CodeCompileUnit"/> instance.</param>
        /// <param name="iface">The <see cref="Interface"/> of the <see cref="CodeCompileUnit"/> instance.</param>
        public static void SetInterface(CodeCompileUnit unit, Interface iface)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            if (iface == null)
                throw new ArgumentNullException("iface");
            // The interface and the service interface (set below) are kept under separate keys, so
            // one unit can carry both without either overwriting the other.
            Set(unit, "interface", iface);
        }

        /// <summary>
        /// Gets the <see cref="Interface"/> of the <see cref="CodeCompileUnit"/>.
        /// </summary>
        /// <param name="unit">The <see cref="CodeCompileUnit"/> instance.</param>
        /// <returns>The <see cref="Interface"/> of the <see cref="CodeCompileUnit"/> instance.</returns>
        public static Interface GetInterface(CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            return (Interface)Get(unit, "interface");
        }

        /// <summary>
        /// Sets the service <see cref="Interface"/> of the <see cref="CodeCompileUnit"/>.
        /// </summary>
        /// <param name="unit">The <see cref="CodeCompileUnit"/> instance.</param>
        /// <param name="iface">The service <see cref="Interface"/> of the <see cref="CodeCompileUnit"/> instance.</param>
        public static void SetServiceInterface(CodeCompileUnit unit, Interface iface)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            if (iface == null)
                throw new ArgumentNullException("iface");
            // The key is separate from "interface", and GetServiceInterface returns null unless
            // this method was called for the unit.
            Set(unit, "serviceInterface", iface);
        }

        /// <summary>
        /// Gets the service <see cref="Interface"/> of the <see cref="CodeCompileUnit"/>.
        /// </summary>
        /// <param name="unit">The <see cref="CodeCompileUnit"/> instance.</param>
        /// <returns>The service <see cref="Interface"/> of the <see cref="CodeCompileUnit"/> instance.</returns>
        public static Interface GetServiceInterface(CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            return (Interface)Get(unit, "serviceInterface");
        }

        /// <summary>
        /// Sets the flag indicating that the first parameter of a <see cref="CodeMemberMethod"/> is an instance parameter.
        /// </summary>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static void SetFirstParamInstance(CodeMemberMethod method)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            // Only true is ever stored, so the flag cannot be reset through this class.
            Set(method, "firstParamInstance", true);
        }

        /// <summary>
        /// Gets the flag indicating that the first parameter of a <see cref="CodeMemberMethod"/> is an instance parameter.
        /// </summary>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static bool GetFirstParamInstance(CodeMemberMethod method)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            object o = Get(method, "firstParamInstance");
            // Unlike GetProxyType, this only tests for null before the cast. It returns false when
            // the flag is unset, and it relies on the entry being a bool, which
            // SetFirstParamInstance always stores.
            return o != null && ((bool)o);
        }

        /// <summary>
        /// Sets the flag indicating that this <see cref="CodeMemberMethod"/> is an entity method.
        /// </summary>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static void SetEntityMethod(CodeMemberMethod method)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            // Only true is ever stored, which is what lets GetEntityMethod cast without an "is"
            // check.
            Set(method, "entityMethod", true);
        }

        /// <summary>
        /// Gets the flag indicating that this <see cref="CodeMemberMethod"/> is an entity method.
        /// </summary>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static bool GetEntityMethod(CodeMemberMethod method)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            object o = Get(method, "entityMethod");
            // A missing entry gives false. The cast assumes that only SetEntityMethod writes this
            // key, and that method always stores a bool.
            return o != null && ((bool)o);
        }        

        /// <summary>
        /// Sets the associated <see cref="CodeMemberMethod"/> returning all ref parameters.
        /// </summary>
        /// <param name="entityType">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static void SetSaveByRef(CodeTypeDeclaration entityType, CodeMemberMethod method)
        {
            if (entityType == null)
                throw new ArgumentNullException("entityType");
            if (method == null)
                throw new ArgumentNullException("method");
            // This is keyed on the type declaration, so each type holds one save-by-ref method,
            // and a later call replaces it.
            Set(entityType, "saveByRef", method);
        }

        /// <summary>
        /// Gets the associated <see cref="CodeMemberMethod"/> returning all ref parameters.
        /// </summary>
        /// <param name="entityType">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <returns>The <see cref="CodeMemberMethod"/> instance.</returns>
        public static CodeMemberMethod GetSaveByRef(CodeTypeDeclaration entityType)
        {
            if (entityType == null)
                throw new ArgumentNullException("entityType");
            // This returns null when no save-by-ref method was recorded for the type.
            return (CodeMemberMethod)Get(entityType, "saveByRef");
        }

        /// <summary>
        /// Sets the associated <see cref="CodeMemberMethod"/> deleting by key.
        /// </summary>
        /// <param name="entityType">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static void SetDeleteByKey(CodeTypeDeclaration entityType, CodeMemberMethod method)
        {
            if (entityType == null)
                throw new ArgumentNullException("entityType");
            if (method == null)
                throw new ArgumentNullException("method");
            // There is one delete-by-key method per type declaration, and a later call overwrites
            // the earlier one.
            Set(entityType, "deleteByKey", method);
        }

        /// <summary>
        /// Gets the associated <see cref="CodeMemberMethod"/> deleting by key.
        /// </summary>
        /// <param name="entityType">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <returns>The <see cref="CodeMemberMethod"/> instance.</returns>
        public static CodeMemberMethod GetDeleteByKey(CodeTypeDeclaration entityType)
        {
            if (entityType == null)
                throw new ArgumentNullException("entityType");
            // This returns null when no delete-by-key method was recorded.
            return (CodeMemberMethod)Get(entityType, "deleteByKey");
        }

        /// <summary>
        /// Sets the associated <see cref="CodeMemberMethod"/> copying from an <see cref="Entity"/> instance.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static void SetCopyFrom(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (method == null)
                throw new ArgumentNullException("method");
            // The "copyFrom" and "copyFromArray" keys are distinct, so a type can hold both
            // methods at once.
            Set(type, "copyFrom", method);
        }

        /// <summary>
        /// Gets the associated <see cref="CodeMemberMethod"/> copying from an <see cref="Entity"/> instance.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <returns>The <see cref="CodeMemberMethod"/> instance.</returns>
        public static CodeMemberMethod GetCopyFrom(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // This returns null when no copy method was recorded for the type.
            return (CodeMemberMethod)Get(type, "copyFrom");
        }

        /// <summary>
        /// Sets the associated <see cref="CodeMemberMethod"/> copying from an array.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <param name="method">The <see cref="CodeMemberMethod"/> instance.</param>
        public static void SetCopyFromArray(CodeTypeDeclaration type, CodeMemberMethod method)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (method == null)
                throw new ArgumentNullException("method");
            // This is stored separately from the single-instance copy method set by SetCopyFrom.
            Set(type, "copyFromArray", method);
        }

        /// <summary>
        /// Gets the associated <see cref="CodeMemberMethod"/> copying from an array.
        /// </summary>
        /// <param name="type">The <see cref="CodeTypeDeclaration"/> instance.</param>
        /// <returns>The <see cref="CodeMemberMethod"/> instance.</returns>
        public static CodeMemberMethod GetCopyFromArray(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // This returns null when no array copy method was recorded.
            return (CodeMemberMethod)Get(type, "copyFromArray");
        }
    }
}
