/*
 * Presents a CodeDom method parameter as a typed model object, so code that consumes ITypedObject
 * and its related interfaces can treat the parameter like the model member it stands for. Only
 * Name and ClrFullTypeName are read from the parameter declaration. Every other member forwards to
 * the wrapped typed object. Several getters cast that object to a further interface, so it must
 * implement all of them.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Data;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Model.Common.Naming;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Packaging;
using GalreTo.Model.UI;
using GalreTo.Runtime.UI;
using GalreTo.Model.Common;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Holds no state of its own beyond the two references, so every value reflects the current
    /// state of the parameter and the wrapped object at the time it is read.
    /// </summary>
    public class TypedCodeObject : ITypedObject, IPartTypedObject, IClrFullTypeNamedObject, INamedObject, IClrAssemblyName, IDisplayNamedObject, IUniqueNamedObject, IRuleCollectionNode, IRendererCollectionNode, IProjectNode
    {
        readonly CodeParameterDeclarationExpression _parameter;
        readonly ITypedObject _typedObject;

        /// <summary>
        /// Both arguments are checked here so that no getter needs a null check. The interface
        /// casts are not checked here, so a missing interface only fails later, when the matching
        /// property is read.
        /// </summary>
        public TypedCodeObject(CodeParameterDeclarationExpression parameter, ITypedObject typedObject)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            if (typedObject == null)
            {
                throw new ArgumentNullException("typedObject");
            }
            _parameter = parameter;
            _typedObject = typedObject;
        }

        #region IProjectNode

        /// <summary>
        /// Throws InvalidCastException if the wrapped object does not implement IProjectNode. The
        /// other cast getters below behave the same way for their interfaces.
        /// </summary>
        public Project Project { get { return ((IProjectNode)_typedObject).Project; } }

        #endregion

        public UnknownBoolean IsValueType { get { return _typedObject.IsValueType; } }

        #region ITypedObject

        public Entity Entity { get { return _typedObject.Entity; } }

        public ProjectPart Part { get { return ((IPartTypedObject)_typedObject).Part; } }

        public Method ChoiceMethod { get { return _typedObject.ChoiceMethod; } }

        public View TypeView { get { return _typedObject.TypeView; } }

        public string ContentType { get { return _typedObject.ContentType; } }

        #endregion

        public string UniqueName { get { return ((IUniqueNamedObject)_typedObject).UniqueName; } }

        public string Format { get { return _typedObject.Format; } }

        public XmlElement Element { get { return _typedObject.Element; } }

        public string DisplayName { get { return ((IDisplayNamedObject)_typedObject).DisplayName; } }

        #region ITypedObject

        public bool IsModelNullable { get { return _typedObject.IsModelNullable; } }

        public bool IsNullable { get { return _typedObject.IsNullable; } }

        public bool IsGenerated { get { return _typedObject.IsGenerated; } }

        public bool IsSortable { get { return _typedObject.IsSortable; } }

        public bool IsReadOnly { get { return _typedObject.IsReadOnly; } }

        public bool IsKey { get { return _typedObject.IsKey; } }

        public int MaxLength { get { return _typedObject.MaxLength; } }

        public bool IsEnumeration { get { return ((IPartTypedObject)_typedObject).IsEnumeration; } }

        public bool IsSet { get { return ((IPartTypedObject)_typedObject).IsSet; } }

        public bool IsEntity { get { return ((IPartTypedObject)_typedObject).IsEntity; } }

        public object TypedDefaultValue { get { return _typedObject.TypedDefaultValue; } }

        public DbType DbType { get { return _typedObject.DbType; } }

        #endregion

        public string ClrAssemblyName { get { return ((IClrAssemblyName)_typedObject).ClrAssemblyName; } }

        /// <summary>
        /// Reads the CodeTypeReference's BaseType rather than the wrapped object's type name. For a
        /// generic parameter such as List&lt;int&gt;, this gives
        /// "System.Collections.Generic.List`1" without the type arguments.
        /// </summary>
        public string ClrFullTypeName { get { return _parameter.Type.BaseType; } }

        /// <summary>
        /// Uses the parameter's own name. UniqueName and DisplayName still come from the wrapped
        /// object, so they can differ from this value.
        /// </summary>
        public string Name { get { return _parameter.Name; } }

        public string DefaultValue { get { return _typedObject.DefaultValue; } }

        public UserType UserType { get { return _typedObject.UserType; } }

        public UIType UIType { get { return ((IPartTypedObject)_typedObject).UIType; } }

        public RendererCollection Renderers { get { return ((IRendererCollectionNode)_typedObject).Renderers; } }

        public MessageCollection Messages { get { return _typedObject.Messages; } }

        public RuleCollection Rules { get { return ((IRuleCollectionNode)_typedObject).Rules; } }

        public FieldCollection Fields { get { return _typedObject.Fields; } }

        public bool UIEnabled { get { return _typedObject.UIEnabled; } }
    }
}
