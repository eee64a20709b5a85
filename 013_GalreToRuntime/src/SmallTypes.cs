using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Defines an object configured from an XML element.
    /// </summary>
    public interface IConfigurable
    {
        /// <summary>Gets or sets the configuration element.</summary>
        XmlElement Element { get; set; }
    }

    /// <summary>Defines how generated code was built.</summary>
    [Flags]
    public enum GalreToGeneratedAttributeOptions
    {
        None = 0x0,
        Compiled = 0x1,
        VisualStudio = 0x2,
        CompiledWithTemplateEngine = 0x4,
    }

    /// <summary>
    /// Marks an assembly of generated code with the product version, a message, build options and the checksum of its model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class GalreToGeneratedAttribute : Attribute
    {
        /// <summary>Initializes a new instance with no model checksum.</summary>
        public GalreToGeneratedAttribute(string version, string message, GalreToGeneratedAttributeOptions options)
            : this(version, message, options, 0)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="GalreToGeneratedAttribute"/> class.</summary>
        [CLSCompliant(false)]
        public GalreToGeneratedAttribute(string version, string message, GalreToGeneratedAttributeOptions options, uint modelCheckSum)
        {
            Version = version;
            Message = message;
            Options = options;
            ModelCheckSum = modelCheckSum;
        }

        /// <summary>Gets the product version.</summary>
        public string Version { get; private set; }

        /// <summary>Gets the message.</summary>
        public string Message { get; private set; }

        /// <summary>Gets the build options.</summary>
        public GalreToGeneratedAttributeOptions Options { get; private set; }

        /// <summary>Gets the checksum of the model.</summary>
        [CLSCompliant(false)]
        public uint ModelCheckSum { get; private set; }

        /// <summary>Determines whether an assembly holds generated code.</summary>
        public static bool IsGalreToGeneratedAssembly(System.Reflection.Assembly assembly)
        {
            return assembly != null && assembly.IsDefined(typeof(GalreToGeneratedAttribute), false);
        }
    }

    /// <summary>
    /// Defines the user errors of keyed lists.
    /// </summary>
    public enum UserExceptionType
    {
        KeyNull,
        KeyAlreadyExists,
        ItemAlreadyAdded,
    }
}

namespace GalreTo.Runtime.ServiceModel
{
    /// <summary>
    /// Marks an asynchronous service interface with the synchronous one it was built from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class AsyncOfAttribute : Attribute
    {
        /// <summary>Gets or sets the synchronous interface.</summary>
        public Type SyncInterface { get; set; }
    }
}

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Evaluates data binding expressions ("Customer.Address.City", "Items[0]") on objects.
    /// </summary>
    public static class DataBindingEvaluator
    {
        /// <summary>Evaluates an expression on an object.</summary>
        public static object Eval(object container, string expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            return System.Web.UI.DataBinder.Eval(container, expression);
        }
    }

    /// <summary>
    /// Describes a property whose value is stored in the descriptor itself.
    /// </summary>
    public class ObjectPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type _type;
        private readonly bool _readOnly;
        private object _value;

        /// <summary>Initializes a new instance of the <see cref="ObjectPropertyDescriptor"/> class.</summary>
        public ObjectPropertyDescriptor(string name, Type type, object value, bool readOnly, int sortOrder, Attribute[] attributes)
            : base(name, attributes)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            _type = type;
            _value = value;
            _readOnly = readOnly;
            SortOrder = sortOrder;
        }

        /// <summary>Gets the sort order, or -1.</summary>
        public int SortOrder { get; private set; }

        /// <inheritdoc/>
        public override Type ComponentType
        {
            get { return typeof(object); }
        }

        /// <inheritdoc/>
        public override bool IsReadOnly
        {
            get { return _readOnly; }
        }

        /// <inheritdoc/>
        public override Type PropertyType
        {
            get { return _type; }
        }

        /// <inheritdoc/>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <inheritdoc/>
        public override object GetValue(object component)
        {
            return _value;
        }

        /// <inheritdoc/>
        public override void ResetValue(object component)
        {
        }

        /// <inheritdoc/>
        public override void SetValue(object component, object value)
        {
            if (_readOnly)
                throw new InvalidOperationException();

            _value = value;
            OnValueChanged(component, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
