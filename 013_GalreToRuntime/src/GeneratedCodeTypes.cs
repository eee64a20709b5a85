using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime
{
    /// <summary>Defines what an entity reloads from a record.</summary>
    [Flags]
    public enum GalreToReloadOptions
    {
        None = 0x0,
        Properties = 0x1,
        RowVersion = 0x2,
        Default = Properties | RowVersion,
        Everything = Default,
    }

    /// <summary>Defines how an entity is related to a set.</summary>
    public enum GalreToRelationType
    {
        None,
        Added,
        Removed,
    }

    /// <summary>
    /// Calls a rule (an <see cref="IMethod"/>, by default a <see cref="Rules.ScriptingRule"/>) from generated code, with settings and arguments,
    /// and converts its result.
    /// </summary>
    public class RuleWrapper
    {
        private readonly IMethod _rule;
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Initializes a wrapper of a scripting rule.</summary>
        public RuleWrapper()
            : this(typeof(Rules.ScriptingRule).AssemblyQualifiedName)
        {
        }

        /// <summary>Initializes a wrapper of a rule type, with settings given to every call.</summary>
        public RuleWrapper(string ruleClrTypeName, params Pair<string, object>[] settings)
        {
            if (ruleClrTypeName == null)
                throw new ArgumentNullException("ruleClrTypeName");

            Type type = AssemblyUtilities.GetType(ruleClrTypeName, true);
            _rule = Activator.CreateInstance(type) as IMethod;
            if (_rule == null)
                throw new GalreToRuntimeException(Resources.SR.GetString("ruleNotAMethod", type.FullName));

            if (settings != null)
            {
                foreach (Pair<string, object> setting in settings)
                {
                    _settings[setting.First] = setting.Second;
                }
            }
        }

        /// <summary>Calls the rule.</summary>
        public object Invoke(IDictionary arguments)
        {
            return Invoke(null, arguments);
        }

        /// <summary>Calls the rule with settings added to those of the wrapper.</summary>
        public object Invoke(IDictionary settings, IDictionary arguments)
        {
            Hashtable all = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> setting in _settings)
            {
                all[setting.Key] = setting.Value;
            }
            if (settings != null)
            {
                foreach (DictionaryEntry setting in settings)
                {
                    all[setting.Key] = setting.Value;
                }
            }
            return _rule.Invoke(all, arguments);
        }

        /// <summary>Calls the rule and converts its result to a type, or returns a default value.</summary>
        public object Invoke(IDictionary arguments, Type returnType, IFormatProvider provider, object defaultValue)
        {
            return Invoke(null, arguments, returnType, provider, defaultValue);
        }

        /// <summary>Calls the rule with settings and converts its result to a type, or returns a default value.</summary>
        public object Invoke(IDictionary settings, IDictionary arguments, Type returnType, IFormatProvider provider, object defaultValue)
        {
            object result = Invoke(settings, arguments);
            if (returnType == null || returnType == typeof(void))
                return result;

            return ConvertUtilities.ChangeType(result, returnType, defaultValue, provider);
        }
    }

    /// <summary>
    /// Provides data for a collection change at an index.
    /// </summary>
    public class IndexedCollectionChangeEventArgs : CollectionChangeEventArgs
    {
        /// <summary>Initializes a new instance with no index.</summary>
        public IndexedCollectionChangeEventArgs(CollectionChangeAction action, object element)
            : this(action, element, -1)
        {
        }

        /// <summary>Initializes a new instance.</summary>
        public IndexedCollectionChangeEventArgs(CollectionChangeAction action, object element, int index)
            : base(action, element)
        {
            Index = index;
        }

        /// <summary>Gets the index of the change, or -1.</summary>
        public int Index { get; private set; }
    }
}

namespace GalreTo.Runtime.ServiceModel
{
    /// <summary>
    /// Raises the collection changed event of a generated collection.
    /// </summary>
    public static class CollectionChangeNotifier
    {
        /// <summary>Raises a collection changed handler, if any.</summary>
        public static void Notify(object sender, NotifyCollectionChangedEventArgs e, NotifyCollectionChangedEventHandler handler)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }

    /// <summary>
    /// Serves binary large objects for a generated WCF service: it answers the load and save messages of <see cref="IGalreToBinaryService"/>.
    /// </summary>
    public class WcfServer
    {
        /// <summary>Initializes a new instance for a service.</summary>
        public WcfServer(string serviceName)
        {
            ServiceName = serviceName;
        }

        /// <summary>Gets the name of the service.</summary>
        public string ServiceName { get; private set; }

        /// <summary>
        /// Answers a load message: with <see cref="BinaryLargeObjectMessageType.LoadMetaData"/> only the meta datas, else the content
        /// (the requested range when one is given).
        /// </summary>
        public virtual BinaryLargeObjectMessage Load(BaseBinaryLargeObject blob, BinaryLargeObjectMessage request)
        {
            if (blob == null)
                throw new ArgumentNullException("blob");

            if (request == null)
                throw new ArgumentNullException("request");

            blob.LoadMetaData(blob.ConfigurationContext, true);
            BinaryLargeObjectMessage response = new BinaryLargeObjectMessage(request.MessageType, blob);
            if (request.MessageType != BinaryLargeObjectMessageType.LoadMetaData)
            {
                response.Stream = blob.GetInputStream(blob.ConfigurationContext, request.RangeStart, request.RangeEnd);
            }
            return response;
        }

        /// <summary>Answers a save message: the content and meta datas are saved; the answer carries the saved meta datas.</summary>
        public virtual BinaryLargeObjectMessage Save(BaseBinaryLargeObject blob, BinaryLargeObjectMessage request)
        {
            if (blob == null)
                throw new ArgumentNullException("blob");

            if (request == null)
                throw new ArgumentNullException("request");

            blob.Save(request);
            return new BinaryLargeObjectMessage(request.MessageType, blob);
        }
    }
}
