using System;
using System.Runtime.Serialization;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Defines the host that runs services and writes their log.
    /// </summary>
    public interface IServiceHost
    {
        /// <summary>Writes a value to the host log.</summary>
        void Log(object value);
    }

    /// <summary>
    /// Defines a boolean that may be unknown.
    /// </summary>
    public enum UnknownBoolean
    {
        Unknown = 0,
        None = Unknown,
        True = 1,
        Yes = True,
        False = 2,
        No = False,
    }

    /// <summary>
    /// Represents a licensing failure.
    /// </summary>
    [Serializable]
    public class GalreToLicenseException : GalreToRuntimeException
    {
        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToLicenseException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with a message and an inner exception.</summary>
        public GalreToLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Names the background transfer server type that runs beside a service type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BitsServerAttribute : Attribute
    {
        /// <summary>Initializes a new instance with the server type.</summary>
        public BitsServerAttribute(Type serverType)
        {
            ServerType = serverType;
        }

        /// <summary>Gets the server type.</summary>
        public Type ServerType { get; private set; }

        /// <summary>Gets the server type named on a service type, or null.</summary>
        public static Type GetServerType(Type type)
        {
            if (type == null)
                return null;

            BitsServerAttribute att = (BitsServerAttribute)Attribute.GetCustomAttribute(type, typeof(BitsServerAttribute), true);
            return att != null ? att.ServerType : null;
        }

        /// <summary>Calls the static "Start" method of the server type named on a service type; does nothing when there is none.</summary>
        public static void StartServer(Type type)
        {
            Invoke(type, "Start");
        }

        /// <summary>Calls the static "Stop" method of the server type named on a service type; does nothing when there is none.</summary>
        public static void StopServer(Type type)
        {
            Invoke(type, "Stop");
        }

        private static void Invoke(Type type, string methodName)
        {
            Type serverType = GetServerType(type);
            if (serverType == null)
                return;

            System.Reflection.MethodInfo method = serverType.GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(null, null);
            }
        }
    }
}
