using System;
using System.Globalization;
using System.Reflection;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Model
{
    /// <summary>
    /// Describes a method of an entity or of its collection.
    /// </summary>
    public class MethodDescriptor
    {
        /// <summary>Initializes a new instance of the <see cref="MethodDescriptor"/> class.</summary>
        public MethodDescriptor(EntityDescriptor entity, MethodInfo method, MethodDescriptorOptions options)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (method == null)
                throw new ArgumentNullException("method");

            Entity = entity;
            Method = method;
            Options = options;
            Parameters = method.GetParameters();
            IsPaged = IsPagedMethod(Parameters);
        }

        /// <summary>Gets the entity.</summary>
        public EntityDescriptor Entity { get; private set; }

        /// <summary>Gets the method.</summary>
        public MethodInfo Method { get; private set; }

        /// <summary>Gets the options.</summary>
        public MethodDescriptorOptions Options { get; private set; }

        /// <summary>Gets the method parameters.</summary>
        public ParameterInfo[] Parameters { get; private set; }

        /// <summary>Gets a value indicating whether the method takes a page index, a page size and page options first.</summary>
        public bool IsPaged { get; private set; }

        /// <summary>Gets a value indicating whether the method is static.</summary>
        public bool IsStatic
        {
            get { return Method.IsStatic; }
        }

        /// <summary>
        /// Invokes the method with arguments matched to parameters by name (case-insensitive); missing ones take the parameter default.
        /// When <paramref name="coerce"/> is true, values are converted to the parameter types.
        /// </summary>
        public virtual object Invoke(object target, System.Collections.IDictionary parameters, bool coerce)
        {
            object[] values = new object[Parameters.Length];
            for (int i = 0; i < Parameters.Length; i++)
            {
                object value = Parameters[i].IsOptional ? Parameters[i].DefaultValue : null;
                if (parameters != null)
                {
                    foreach (System.Collections.DictionaryEntry entry in parameters)
                    {
                        if (string.Compare(string.Format(CultureInfo.InvariantCulture, "{0}", entry.Key), Parameters[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            value = entry.Value;
                            break;
                        }
                    }
                }
                values[i] = value;
            }
            return Invoke(target, values, coerce);
        }

        /// <summary>Gets the method name.</summary>
        public string Name
        {
            get { return Method.Name; }
        }

        /// <summary>
        /// Determines whether parameters start with a page index, a page size and page options.
        /// </summary>
        public static bool IsPagedMethod(ParameterInfo[] parameters)
        {
            if (parameters == null || parameters.Length < 3)
                return false;

            return parameters[0].ParameterType == typeof(int) && parameters[1].ParameterType == typeof(int) && parameters[2].ParameterType == typeof(PageOptions);
        }

        /// <summary>Invokes the method; parameters are converted to their declared types.</summary>
        public object Invoke(object target, object[] parameters)
        {
            return Invoke(target, parameters, true);
        }

        /// <summary>
        /// Invokes the method. When <paramref name="convertParameters"/> is true, a value that is not of the declared type is converted to it; missing values take the declared default.
        /// </summary>
        public virtual object Invoke(object target, object[] parameters, bool convertParameters)
        {
            object[] values = new object[Parameters.Length];
            for (int i = 0; i < Parameters.Length; i++)
            {
                Type type = Parameters[i].ParameterType;
                object value = parameters != null && i < parameters.Length ? parameters[i] : (Parameters[i].IsOptional ? Parameters[i].DefaultValue : null);
                if (convertParameters && !type.IsInstanceOfType(value))
                {
                    value = ConvertUtilities.ChangeType(value, type, null, CultureInfo.InvariantCulture);
                }
                values[i] = value;
            }

            try
            {
                return Method.Invoke(Method.IsStatic ? null : target, values);
            }
            catch (TargetInvocationException e)
            {
                throw GalreToRuntimeException.GetInterestingException(e);
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Entity + "." + Name;
        }
    }
}
