/*
 * Serves JSON, jqGrid and in-process requests described by ProjectInvokeOptions. Each request
 * becomes an entity method call, a save, a delete, a blob upload or an enumeration listing, and
 * the result is serialized back. The public entry points (JsonGet, JsonPost, UnstreamedJsonPost,
 * DynamicLoad) switch the thread culture for the call and restore it in a finally block. Most
 * requests go through CallMethod, which resolves an EntityDescriptor and invokes the requested
 * operation, and then through Project, which reshapes the result through a named or dynamic view.
 * Serialization always goes through the virtual JsonSerialize on the Current instance, optionally
 * inside a jqGrid envelope with paging counts. Entity and enumeration descriptors are cached in
 * static dictionaries keyed by type full name and guarded by the lazily created SyncObject lock.
 */
using System;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.Compilation;
using System.Collections;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Security;
using System.Security.Cryptography;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Collections.Specialized;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using System.ServiceModel;
using System.Net.Mail;
using System.Data.Common;
using GalreTo.Runtime.ServiceModel;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Globalization;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Model
{
    public class ProjectDescriptor
    {
        /// <summary>
        /// Backing field for SyncObject; it starts null and is only assigned through the
        /// CompareExchange there, so read it through the property.
        /// </summary>
        private static object _syncObject;
        /// <summary>
        /// Process-wide instance built on first use by Current from the configured type name and
        /// reused afterwards.
        /// </summary>
        private static ProjectDescriptor _current;

        /// <summary>
        /// Shared lock for the descriptor caches, created on first access without taking a lock
        /// itself.
        /// </summary>
        internal static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    // CompareExchange installs the new object only if the field is still null, so
                    // threads racing on first access all return the same instance and the losers'
                    // objects are dropped.
                    Interlocked.CompareExchange(ref _syncObject, new object(), null);
                }
                return _syncObject;
            }
        }

        /// <summary>
        /// String form of the jqGrid envelope, used by DynamicLoad; it buffers the streaming
        /// overload's output in a StringWriter.
        /// </summary>
        private static string JqGridSerialize(ProjectInvokeOptions options, object obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                JqGridSerialize(options, sw, obj);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Returns the items of one page and reports in total how many items the sequence holds.
        /// Items are kept when their zero-based ordinal falls in [PageSize*PageIndex,
        /// PageSize*PageIndex+PageSize). Example: PageSize 10, PageIndex 2 keeps items 20 to 29.
        /// For a 95-item List, enumeration stops at item 30 and total becomes the Count, 95. A lazy
        /// sequence of 95 items is enumerated to the end, counting to 95.
        /// </summary>
        private static List<object> GetCountAndPage(ProjectInvokeOptions options, object obj, out int total)
        {
            // -1 tells the caller that obj was not enumerable at all; an enumerable whose
            // enumerator is null reports 0.
            total = -1;
            List<object> result = new List<object>();
            // Stays -1 for sequences without a Count, which disables the early exit below and
            // forces a full count.
            int count = -1;
            ICollection c = obj as ICollection;
            if (c != null)
            {
                count = c.Count;
            }

            IEnumerable en = obj as IEnumerable;
            if (en != null)
            {
                total = 0;
                IEnumerator em = en.GetEnumerator();
                if (em != null)
                {
                    // Ordinal of the first item on the requested page; PageIndex is zero-based
                    // here, while the envelope reports it plus one.
                    int index = options.PageSize * options.PageIndex;
                    while (em.MoveNext())
                    {
                        if (total >= index && total < index + options.PageSize)
                        {
                            result.Add(em.Current);
                        }
                        else if (total >= index + options.PageSize && count >= 0)
                        {
                            // Once the page is filled and the collection's size is already known,
                            // the rest of the enumeration is skipped and the count is taken from
                            // Count.
                            total = count;
                            break;
                        }
                        // Counts every item seen, including those before the page, so after a full
                        // walk total equals the sequence length.
                        total++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes {"total":…,"page":…,"records":…,"rows":…}, with the three counts written as
        /// quoted strings. When the method pages itself, or PageSize is not positive, no slicing
        /// happens and pages and records go out as int.MaxValue.
        /// </summary>
        private static void JqGridSerialize(ProjectInvokeOptions options, TextWriter writer, object obj)
        {
            int pageIndex = options.PageIndex;
            int pages = int.MaxValue;
            int records = int.MaxValue;
            // the method invoked might already support paging
            bool paged = options.Method != null && options.Method.IsPaged;
            // Only a result the method did not page itself is sliced here, and only when a
            // positive page size was given.
            if (!paged && options.PageSize > 0)
            {
                // because we must know total records...
                List<object> list = GetCountAndPage(options, obj, out records);
                // A non-negative count means obj was enumerable, so the page slice replaces the
                // full result for serialization.
                if (records >= 0)
                {
                    obj = list;
                    // Ceiling of records / PageSize: 95 records at 10 per page gives 9, and the
                    // remainder 5 raises it to 10. Exactly 100 gives 10. Zero records still report
                    // one page.
                    pages = records / options.PageSize;
                    if (records == 0 || (records % options.PageSize != 0))
                    {
                        pages++;
                    }
                }
                else
                {
                    // Not enumerable: undo the -1 from GetCountAndPage so the envelope keeps the
                    // "unknown" maximum.
                    records = int.MaxValue;
                }
            }
            if (obj != null)
            {
                // A single non-enumerable result is wrapped as a one-element array and reported as
                // one page holding one record; a null result is left as null.
                IEnumerable en = obj as IEnumerable;
                if (en == null)
                {
                    pages = 1;
                    pageIndex = 0;
                    records = 1;
                    obj = new object[] { obj };
                }
            }

            writer.Write("{\"total\":\"");
            writer.Write(pages);
            writer.Write("\",\"page\":\"");
            // Converted to the one-based page number the envelope carries.
            writer.Write(pageIndex + 1);
            writer.Write("\",\"records\":\"");
            writer.Write(records);
            writer.Write("\",\"rows\":");

            // Rows go through the virtual serializer of Current so a derived ProjectDescriptor's
            // JSON handling also applies inside the envelope.
            Current.JsonSerialize(options, writer, obj);
            writer.Write('}');
        }

        /// <summary>
        /// GET entry point. Without WrapExceptionsAsJson, exceptions propagate to the host. With
        /// it, the exception is optionally traced and logged, the web operation status is set to
        /// 500 with all nested messages, and a JSON description of the exception is returned as the
        /// body.
        /// </summary>
        public static Stream JsonGet(ProjectInvokeOptions options)
        {
            if ((options.ResultOptions & ProjectInvokeResultOptions.WrapExceptionsAsJson) != ProjectInvokeResultOptions.WrapExceptionsAsJson)
            {
                return InternalJsonGet(options);
            }

            try
            {
                return InternalJsonGet(options);
            }
            catch (Exception e)
            {
                if ((options.ResultOptions & ProjectInvokeResultOptions.TraceExceptions) == ProjectInvokeResultOptions.TraceExceptions)
                {
                    Trace.Write(typeof(ProjectDescriptor).FullName + " error: " + e);
                }
                if ((options.ResultOptions & ProjectInvokeResultOptions.WriteExceptionsToLog) == ProjectInvokeResultOptions.WriteExceptionsToLog)
                {
                    WriteToLog(e);
                }
                ServiceModelUtilities.SetWebOperationStatus(HttpStatusCode.InternalServerError, GalreToRuntimeException.GetAllMessages(e));
                return JsonExceptionObject.GetReturnStream(e);
            }
        }

        /// <summary>
        /// Writes the exception to the Application event log under a fixed event id. A failure to
        /// write is caught and reported through Trace, so the calling catch block still returns its
        /// JSON error.
        /// </summary>
        private static void WriteToLog(Exception e)
        {
            try
            {
                string message = "An error occurred trying to process JSON request: " + e;
                EventLog.WriteEntry("Application", message, EventLogEntryType.Error, 1975, 0);
            }
            catch (Exception ex)
            {
                Trace.Write(typeof(ProjectDescriptor).FullName + " cannot write to Windows Journal. Error: " + ex.Message + ", original error: " + e);
            }
        }

        /// <summary>
        /// Runs the request under the requested culture and returns its JSON as a stream the caller
        /// owns. EnumerationDefinition requests list an enumeration; every other invoke type is
        /// turned into a MethodCall, so this path never saves or deletes.
        /// </summary>
        private static Stream InternalJsonGet(ProjectInvokeOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            CultureInfo oldUICulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            string cultureName = options.CultureName;
            if (cultureName != null)
            {
                ConvertUtilities.SetCurrentThreadCulture(cultureName, true);
            }
            try
            {
                // ORed into the caller's options, which then stay changed. EnsureEntityKey and
                // EnsureRowVersion make Project add the EntityKey and row-version columns that a
                // later save or delete needs.
                options.ResultOptions |= ProjectInvokeResultOptions.JsonFormat | ProjectInvokeResultOptions.EnsureRowVersion | ProjectInvokeResultOptions.EnsureEntityKey;
                object result;
                if (options.InvokeType == ProjectInvokeType.EnumerationDefinition)
                {
                    result = GetEnumerationDefinition(options);
                }
                else
                {
                    options.InvokeType = ProjectInvokeType.MethodCall;
                    result = CallMethod(options);
                }

                // Output is buffered entirely in memory before the stream is returned.
                ChunkedMemoryStream ms = new ChunkedMemoryStream();
                // UTF8Encoding(false) writes no byte-order mark. The writer is not disposed here,
                // because disposing it would close the memory stream being returned.
                StreamWriter sw = new StreamWriter(ms, new UTF8Encoding(false));

                if ((options.ResultOptions & ProjectInvokeResultOptions.JqGridFormat) == ProjectInvokeResultOptions.JqGridFormat)
                {
                    JqGridSerialize(options, sw, result);
                }
                else
                {
                    // external JSON serialization integration
                    Current.JsonSerialize(options, sw, result);
                }

                // Without the flush, bytes still buffered in the StreamWriter would be missing
                // from the stream.
                sw.Flush();
                // Rewound so the caller reads the JSON from its first byte.
                ms.Position = 0;

                return ms;
            }
            finally
            {
                // Restores both cultures even when the call threw, since the thread may serve
                // later requests.
                Thread.CurrentThread.CurrentUICulture = oldUICulture;
                Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }

        /// <summary>
        /// Default JSON writer, overridable by a derived project. It passes null options to
        /// JsonUtilities.Serialize unless related-entity keys are wanted or non-default
        /// serialization options are set. In the first case it also hooks OnAfterWriteEntity to run
        /// after each object is written.
        /// </summary>
        protected virtual void JsonSerialize(ProjectInvokeOptions options, TextWriter writer, object obj)
        {
            JsonUtilitiesOptions jsonOptions = null;
            if ((options.ResultOptions & ProjectInvokeResultOptions.EnsureRelatedEntitiesKeys) == ProjectInvokeResultOptions.EnsureRelatedEntitiesKeys)
            {
                jsonOptions = new JsonUtilitiesOptions();
                jsonOptions.AfterWriteObjectCallback = OnAfterWriteEntity;
            }
            if (options.JsonSerializationOptions != JsonSerializationOptions.Default)
            {
                if (jsonOptions == null)
                {
                    jsonOptions = new JsonUtilitiesOptions();
                }
                jsonOptions.SerializationOptions = options.JsonSerializationOptions;
            }
            JsonUtilities.Serialize(writer, obj, jsonOptions);
        }

        /// <summary>
        /// Appends a "key":"value" string pair for each related-entity key the entity's descriptor
        /// reports. Each pair is preceded by a comma so it continues the member list just written.
        /// Values that are not IGalreToEntity, or whose descriptor comes back null, get nothing
        /// extra.
        /// </summary>
        private void OnAfterWriteEntity(JsonUtilitiesEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (e.Writer == null)
            {
                throw new ArgumentException(null, "e");
            }

            IGalreToEntity entity = e.Value as IGalreToEntity;
            if (entity == null)
            {
                return;
            }

            // Looks the descriptor up by the runtime type's full name through the shared cache,
            // with throwIfNotFound false.
            EntityDescriptor ed = GetEntityDescriptor(entity.GetType().FullName, false);
            if (ed == null)
            {
                return;
            }

            IEnumerable<KeyValuePair<string, string>> pairs = ed.ReadRelatedEntityPropertyKeys(entity);
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                e.Writer.Write(',');
                JsonUtilities.WriteString(e.Writer, pair.Key, e.Options);
                e.Writer.Write(':');
                JsonUtilities.WriteString(e.Writer, pair.Value, e.Options);
            }
        }

        /// <summary>
        /// String form used by DynamicLoad; it calls the virtual overload, so overrides apply here
        /// as well.
        /// </summary>
        private string JsonSerialize(ProjectInvokeOptions options, object obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                JsonSerialize(options, sw, obj);
                return sw.ToString();
            }
        }

        /// <summary>
        /// POST entry point, with the same exception wrapping, tracing, logging and 500 status as
        /// JsonGet around StreamedJsonPost.
        /// </summary>
        public static Stream JsonPost(ProjectInvokeOptions options, Stream data)
        {
            if ((options.ResultOptions & ProjectInvokeResultOptions.WrapExceptionsAsJson) != ProjectInvokeResultOptions.WrapExceptionsAsJson)
            {
                return StreamedJsonPost(options, data);
            }

            try
            {
                return StreamedJsonPost(options, data);
            }
            catch (Exception e)
            {
                if ((options.ResultOptions & ProjectInvokeResultOptions.TraceExceptions) == ProjectInvokeResultOptions.TraceExceptions)
                {
                    Trace.Write(typeof(ProjectDescriptor).FullName + " error: " + e);
                }
                if ((options.ResultOptions & ProjectInvokeResultOptions.WriteExceptionsToLog) == ProjectInvokeResultOptions.WriteExceptionsToLog)
                {
                    WriteToLog(e);
                }
                ServiceModelUtilities.SetWebOperationStatus(HttpStatusCode.InternalServerError, GalreToRuntimeException.GetAllMessages(e));
                return JsonExceptionObject.GetReturnStream(e);
            }
        }

        /// <summary>
        /// Serializes the POST result to a rewound, BOM-less UTF-8 memory stream. A null result
        /// yields a null stream rather than a JSON null. A boxed false from a blob upload is not
        /// null and is serialized.
        /// </summary>
        private static Stream StreamedJsonPost(ProjectInvokeOptions options, Stream data)
        {
            object result = UnstreamedJsonPost(options, data);
            if (result == null)
            {
                return null;
            }

            ChunkedMemoryStream ms = new ChunkedMemoryStream();
            StreamWriter sw = new StreamWriter(ms, new UTF8Encoding(false));

            // external JSON serialization integration
            Current.JsonSerialize(options, sw, result);

            sw.Flush();
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Handles a POST body according to the request content type. URL-encoded forms only serve
        /// jqGrid delete operations. Multipart bodies upload a blob into the first listed property
        /// of a loaded entity. Any other body is parsed as JSON and must target a save or delete. A
        /// null body returns null before the culture is touched.
        /// </summary>
        public static object UnstreamedJsonPost(ProjectInvokeOptions options, Stream data)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (data == null)
            {
                return null;
            }

            CultureInfo oldUICulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            string cultureName = options.CultureName;
            if (cultureName != null)
            {
                ConvertUtilities.SetCurrentThreadCulture(cultureName, true);
            }
            try
            {
                string contentType = ServiceModelUtilities.GetRequestContentType();
                // Matched as a case-insensitive substring, so a content type carrying parameters
                // such as a charset still matches.
                if (contentType != null && (contentType.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    NameValueCollection values = ServiceModelUtilities.GetFormVariables(data, ServiceModelUtilities.GetRequestContentEncoding());
                    // Only a jqGrid post with oper=del and a non-empty id is served; every other
                    // form post, jqGrid or not, falls through to the exception below.
                    if ((options.ResultOptions & ProjectInvokeResultOptions.JqGridFormat) == ProjectInvokeResultOptions.JqGridFormat)
                    {
                        string oper = values["oper"];
                        if (!string.IsNullOrEmpty(oper) && string.Compare(oper, "del", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The row id falls back to _rowid, the column Project adds to jqGrid
                            // views.
                            string id = values["id"];
                            if (string.IsNullOrEmpty(id))
                            {
                                id = values["_rowid"];
                            }
                            if (!string.IsNullOrEmpty(id))
                            {
                                options.InvokeType = ProjectInvokeType.EntityDeleteCall;
                                string entityKey;
                                byte[] rowVersion;
                                // The row id carries both the entity key and an optional row
                                // version, which are split out here.
                                ViewPropertyDescriptor.ParseRowId(id, out entityKey, out rowVersion);
                                if (entityKey != null)
                                {
                                    // Stored as parameters so DeleteEntity can read them back
                                    // through GetParameter; an empty row version is not added.
                                    options.AddParameterIfMissing("EntityKey", entityKey);
                                    if (rowVersion != null && rowVersion.Length > 0)
                                    {
                                        options.AddParameterIfMissing("RowVersion", rowVersion);
                                    }
                                }

                                // If no key was parsed and none was supplied otherwise,
                                // DeleteEntity finds no EntityKey and returns false without
                                // deleting.
                                return CallMethod(options);
                            }
                        }
                    }
                    throw new GalreToRuntimeException(SR.GetString("unhandledJqGridCall"));
                }
                else if (contentType != null && (contentType.IndexOf("multipart/form-data", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    object postedFile;
                    // The file already parsed by ASP.NET is used when an HttpContext with files
                    // exists; otherwise the first file is read from the raw multipart stream. In
                    // both cases only the first file is used.
                    if (HttpContext.Current != null && HttpContext.Current.Request.Files.Count > 0)
                    {
                        postedFile = HttpContext.Current.Request.Files[0];
                    }
                    else
                    {
                        postedFile = MultipartStream.GetFirstMultipartFile(contentType, data);
                    }

                    // Upload needs an entity type (a Type takes precedence over a name) and at
                    // least one property, whose first entry names the blob property.
                    if (options.EntityTypeName == null && options.EntityType == null)
                    {
                        throw new GalreToRuntimeException(SR.GetString("dynLoadMissingEntityTypeName"));
                    }
                    if (options.Properties.Length == 0)
                    {
                        throw new GalreToRuntimeException(SR.GetString("dynLoadMissingBlobProperty"));
                    }

                    EntityDescriptor entity;
                    if (options.EntityType == null)
                    {
                        entity = Current.GetEntityDescriptor(options.EntityTypeName, true);
                    }
                    else
                    {
                        entity = Current.GetEntityDescriptor(options.EntityType, true);
                    }
                    if (string.IsNullOrEmpty(options.MethodName))
                    {
                        // Without an explicit method, the target instance is loaded with
                        // LoadByEntityKey from the supplied parameters.
                        options.MethodName = "LoadByEntityKey";
                    }

                    options.Method = entity.FindMethodDescriptor(options.MethodName, options.MethodOptions, true);
                    // coerce is true unless the ForceParameterConversion flag is set; the same
                    // rule is used in CallMethod.
                    bool coerce = (options.MethodCallOptions & MethodCallOptions.ForceParameterConversion) != MethodCallOptions.ForceParameterConversion;
                    // The method is invoked with a null target, and its return value is converted
                    // to an entity instance.
                    IGalreToEntity instance = EntityDescriptor.CoerceEntity(options.Method.Invoke(null, options.Parameters, coerce));

                    if (instance == null)
                    {
                        // No matching entity: the POST reports a boxed false instead of throwing.
                        return false;
                    }

                    return entity.SaveBlob(instance, options.Properties[0].Name, postedFile);
                }
                else
                {
                    object root;
                    using (StreamReader sr = new StreamReader(data))
                    {
                        // Disposing the reader also closes the request stream.
                        root = JsonUtilities.Deserialize(sr, null, options.JsonSerializationOptions);
                    }

                    // Only a JSON object becomes the input dictionary; an array or scalar root
                    // leaves InputDictionary null.
                    options.InputDictionary = root as Dictionary<string, object>;

                    // The invoke type must already be set to save or delete by the caller; any
                    // other type is rejected.
                    switch (options.InvokeType)
                    {
                        case ProjectInvokeType.EntityDeleteCall:
                        case ProjectInvokeType.EntitySaveCall:
                            {
                                return CallMethod(options);
                            }
                        default:
                            {
                                throw new GalreToRuntimeException(SR.GetString("unhandledJsonCall"));
                            }
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = oldUICulture;
                Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }

        /// <summary>
        /// In-process entry point; a null options object is replaced by a default one. None returns
        /// null, ModelDefinition throws through GetModelDefinition, MethodCall runs CallMethod, and
        /// any other type throws. With JsonFormat the result is returned as a JSON string, or as a
        /// jqGrid envelope when JqGridFormat is also set.
        /// </summary>
        public static object DynamicLoad(ProjectInvokeOptions options)
        {
            if (options == null)
            {
                options = new ProjectInvokeOptions();
            }

            CultureInfo oldUICulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            string cultureName = options.CultureName;
            if (cultureName != null)
            {
                ConvertUtilities.SetCurrentThreadCulture(cultureName, true);
            }
            try
            {
                object result;
                switch (options.InvokeType)
                {
                    case ProjectInvokeType.None:
                        {
                            result = null;
                            break;
                        }
                    case ProjectInvokeType.ModelDefinition:
                        {
                            result = GetModelDefinition(options);
                            break;
                        }
                    case ProjectInvokeType.MethodCall:
                        {
                            result = CallMethod(options);
                            break;
                        }
                    default:
                        {
                            throw new NotSupportedException();
                        }
                }

                // JsonFormat is checked first, so it wins when XmlFormat is also set; XmlFormat
                // alone throws. With neither flag, the projected object is returned as is.
                if ((options.ResultOptions & ProjectInvokeResultOptions.JsonFormat) == ProjectInvokeResultOptions.JsonFormat)
                {
                    if ((options.ResultOptions & ProjectInvokeResultOptions.JqGridFormat) == ProjectInvokeResultOptions.JqGridFormat)
                    {
                        return JqGridSerialize(options, result);
                    }
                    else
                    {
                        // external JSON serialization integration
                        return Current.JsonSerialize(options, result);
                    }
                }
                else if ((options.ResultOptions & ProjectInvokeResultOptions.XmlFormat) == ProjectInvokeResultOptions.XmlFormat)
                {
                    throw new NotSupportedException();
                }
                return result;
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = oldUICulture;
                Thread.CurrentThread.CurrentCulture = oldCulture;
            }

        }

        /// <summary>
        /// Every ModelDefinition request ends here with NotSupportedException.
        /// </summary>
        private static object GetModelDefinition(ProjectInvokeOptions options)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletes by entity key and returns false without calling the descriptor when the key is
        /// null or empty. The row version is optional and passed through as null when absent.
        /// </summary>
        private static bool DeleteEntity(ProjectInvokeOptions options, EntityDescriptor entity)
        {
            string entityKey = options.GetParameter("EntityKey", (string)null);

            if (string.IsNullOrEmpty(entityKey))
            {
                return false;
            }

            byte[] rowVersion = options.GetParameter<byte[]>("RowVersion", null);
            return entity.DeleteByEntityKey(entityKey, rowVersion, false);
        }

        /// <summary>
        /// Saves the JSON body's dictionary through the descriptor. Unlike delete, a missing key is
        /// passed on as null rather than rejected.
        /// </summary>
        private static IGalreToEntity SaveEntity(ProjectInvokeOptions options, EntityDescriptor entity)
        {
            string entityKey = options.GetParameter<string>("EntityKey", null);
            byte[] rowVersion = options.GetParameter<byte[]>("RowVersion", null);
            return entity.SaveByEntityKey(entityKey, rowVersion, options.InputDictionary);
        }

        /// <summary>
        /// Lists an enumeration as name/value KeyValuePairs in the order ed.Values.Values
        /// enumerates them. A supplied Type takes precedence over the type name, and an unresolved
        /// type throws because the lookups pass throwIfNotFound true.
        /// </summary>
        private static object GetEnumerationDefinition(ProjectInvokeOptions options)
        {
            if (options.EnumerationTypeName == null && options.EnumerationType == null)
            {
                throw new GalreToRuntimeException(SR.GetString("dynLoadMissingEnumerationTypeName"));
            }

            EnumerationDescriptor ed;
            if (options.EnumerationType == null)
            {
                ed = Current.GetEnumerationDescriptor(options.EnumerationTypeName, true);
            }
            else
            {
                ed = Current.GetEnumerationDescriptor(options.EnumerationType, true);
            }

            List<object> list = new List<object>();
            foreach (EnumerationValueDescriptor evd in ed.Values.Values)
            {
                KeyValuePair<string, object> tmp = new KeyValuePair<string, object>(evd.Name, evd.Value);
                list.Add(tmp);
            }

            return list;
        }

        /// <summary>
        /// Core dispatcher. It validates the options and resolves the entity descriptor, preferring
        /// the Type over the name. Delete and save are short-circuited; otherwise it finds the
        /// method, adds paging parameters, invokes it and projects the result.
        /// </summary>
        private static object CallMethod(ProjectInvokeOptions options)
        {
            if (options.EntityTypeName == null && options.EntityType == null)
            {
                throw new GalreToRuntimeException(SR.GetString("dynLoadMissingEntityTypeName"));
            }

            // A method name is required except for save and delete, which do not use one.
            if ((options.InvokeType != ProjectInvokeType.EntityDeleteCall && options.InvokeType != ProjectInvokeType.EntitySaveCall) && options.MethodName == null)
            {
                throw new GalreToRuntimeException(SR.GetString("dynLoadMissingMethodName"));
            }

            EntityDescriptor entity;
            if (options.EntityType == null)
            {
                entity = Current.GetEntityDescriptor(options.EntityTypeName, true);
            }
            else
            {
                entity = Current.GetEntityDescriptor(options.EntityType, true);
            }

            if (options.InvokeType == ProjectInvokeType.EntityDeleteCall)
            {
                // The delete's bool is returned directly, without projection.
                return DeleteEntity(options, entity);
            }

            if (options.InvokeType == ProjectInvokeType.EntitySaveCall)
            {
                // The saved entity is projected like a method result, so the client gets the same
                // view shape back.
                return Project(options, entity, SaveEntity(options, entity));
            }

            options.Method = entity.FindMethodDescriptor(options.MethodName, options.MethodOptions, true);

            // Negative page values are treated as absent and not added as parameters.
            if (options.PageIndex >= 0)
            {
                options.AddParameterIfMissing("pageIndex", options.PageIndex);
            }

            if (options.PageSize >= 0)
            {
                options.AddParameterIfMissing("pageSize", options.PageSize);
            }

            // A PageOptions parameter is supplied if any one holds: row-index mode is requested,
            // order-by arguments exist, or the method is declared paged.
            bool paged = (options.MethodCallOptions & MethodCallOptions.IndexIsRowIndex) == MethodCallOptions.IndexIsRowIndex;
            paged |= options.OrderByArguments != null && options.OrderByArguments.Count > 0;
            paged |= options.Method.IsPaged;
            if (paged)
            {
                PageOptions pageOptions = new PageOptions();
                pageOptions.IndexParameterIsRowIndex = ((options.MethodCallOptions & MethodCallOptions.IndexIsRowIndex) == MethodCallOptions.IndexIsRowIndex);
                if (options.OrderByArguments != null)
                {
                    // Null entries in the caller's order-by list are skipped.
                    foreach (OrderByArgument oba in options.OrderByArguments)
                    {
                        if (oba != null)
                        {
                            pageOptions.OrderByArguments.Add(oba);
                        }
                    }
                }
                options.AddParameterIfMissing("pageOptions", pageOptions);
            }

            bool coerce = (options.MethodCallOptions & MethodCallOptions.ForceParameterConversion) != MethodCallOptions.ForceParameterConversion;
            // Invoked with a null target, so the entity methods reached here are called without an
            // instance.
            object result = options.Method.Invoke(null, options.Parameters, coerce);

            return Project(options, entity, result);
        }

        /// <summary>
        /// Shapes a result through a view. A named view is used if ViewName is set. Otherwise a
        /// dynamic view is built from Properties when PropertiesDefineView is set or any properties
        /// are given. Each dynamic property is typed as string and marked IsDynamic.
        /// </summary>
        private static object Project(ProjectInvokeOptions options, EntityDescriptor entity, object result)
        {
            if (result == null)
            {
                return null;
            }

            ViewDescriptor view = null;
            if (!string.IsNullOrEmpty(options.ViewName))
            {
                view = entity.GetViewDescriptor(options.ViewName, true);
            }
            else if ((options.ResultOptions & ProjectInvokeResultOptions.PropertiesDefineView) == ProjectInvokeResultOptions.PropertiesDefineView
              || (options.Properties != null && options.Properties.Length > 0))
            {
                view = new ViewDescriptor(entity, string.Empty, ViewDescriptorOptions.Dynamic);
                if (options.Properties != null)
                {
                    foreach (ProjectInvokeProperty property in options.Properties)
                    {
                        if (property != null)
                        {
                            ViewPropertyDescriptor p = new ViewPropertyDescriptor(view, property.Name, typeof(string), property.Options | ViewPropertyDescriptorOptions.IsDynamic);
                            p.Format = property.Format;
                            p.Expression = property.Expression;
                            // -1 means "no sort order given", leaving the descriptor's own
                            // default.
                            if (property.SortOrder != -1)
                            {
                                p.SortOrder = property.SortOrder;
                            }
                        }
                    }
                }
            }

            // Without a view the raw result is returned unchanged.
            if (view == null)
            {
                return result;
            }

            // Strings are returned untouched; otherwise they would reach the IEnumerable branch
            // below and be projected character by character.
            if (result is string)
            {
                return result;
            }

            // The flags below add bookkeeping columns. EntityKey and the row version support later
            // saves and deletes. In jqGrid mode, _rowid is added, which a delete post parses back
            // with ParseRowId.
            if ((options.ResultOptions & ProjectInvokeResultOptions.EnsureEntityKey) == ProjectInvokeResultOptions.EnsureEntityKey)
            {
                view.EnsurePropertyDescriptor(view, "EntityKey", typeof(string), ViewPropertyDescriptorOptions.None);
            }
            if ((options.ResultOptions & ProjectInvokeResultOptions.EnsureEntityDisplayName) == ProjectInvokeResultOptions.EnsureEntityDisplayName)
            {
                view.EnsurePropertyDescriptor(view, "EntityDisplayName", typeof(string), ViewPropertyDescriptorOptions.None);
            }
            if ((options.ResultOptions & ProjectInvokeResultOptions.EnsureRowVersion) == ProjectInvokeResultOptions.EnsureRowVersion && entity.RowVersionPropertyInfo != null)
            {
                view.EnsurePropertyDescriptor(view, entity.RowVersionPropertyInfo.Name, entity.RowVersionPropertyInfo.PropertyType, ViewPropertyDescriptorOptions.None);
            }
            if ((options.ResultOptions & ProjectInvokeResultOptions.JqGridFormat) == ProjectInvokeResultOptions.JqGridFormat)
            {
                view.EnsurePropertyDescriptor(view, "_rowid", typeof(string), ViewPropertyDescriptorOptions.IsRowId);
            }

            ViewProjection vp = new ViewProjection();
            if ((options.ResultOptions & ProjectInvokeResultOptions.ViewUsesFormat) == ProjectInvokeResultOptions.ViewUsesFormat)
            {
                vp.Options |= ViewProjectionOptions.UsesFormat;
            }
            if ((options.ResultOptions & ProjectInvokeResultOptions.ViewContinueOnEvaluateException) == ProjectInvokeResultOptions.ViewContinueOnEvaluateException)
            {
                vp.Options |= ViewProjectionOptions.ContinueOnEvaluateException;
            }
            vp.BlobDefaultFormat = options.BlobDefaultFormat;
            // An explicit BlobDefaultFormat wins. Otherwise JSON gets UrlSmallExt, and jqGrid
            // overrides it with HtmlThumbBlank because that check runs second.
            if (vp.BlobDefaultFormat == null)
            {
                if ((options.ResultOptions & ProjectInvokeResultOptions.JsonFormat) == ProjectInvokeResultOptions.JsonFormat)
                {
                    vp.BlobDefaultFormat = "UrlSmallExt";
                }
                if ((options.ResultOptions & ProjectInvokeResultOptions.JqGridFormat) == ProjectInvokeResultOptions.JqGridFormat)
                {
                    vp.BlobDefaultFormat = "HtmlThumbBlank";
                }
            }
            // Sequences are projected item by item; any other object is projected as a single row.
            IEnumerable en = result as IEnumerable;
            if (en != null)
            {
                return view.Project(en, vp);
            }

            return view.Project(result, vp);
        }

        /// <summary>
        /// Gets a type through the web build manager, else by its assembly-qualified name (the build manager of Mono does not resolve those).
        /// </summary>
        internal static Type GetType(string typeName, bool throwOnError)
        {
            // Exceptions from the build manager are swallowed, so only the fallback's throwOnError
            // decides whether a failed lookup throws.
            Type type = null;
            try
            {
                type = BuildManager.GetType(typeName, false);
            }
            catch (Exception)
            {
                // not found by the build manager
            }
            return type ?? AssemblyUtilities.GetType(typeName, throwOnError);
        }

        /// <summary>
        /// Configuration-backed setting that a derived project may override.
        /// </summary>
        public virtual bool OutputsPasswords
        {
            get { return GalreToConfiguration.ProjectDescriptorOutputsPasswords; }
        }

        /// <summary>
        /// Builds the project instance from the configured type name on first use. The type must
        /// derive from ProjectDescriptor, or a GalreToRuntimeException names the type.
        /// </summary>
        public static ProjectDescriptor Current
        {
            get
            {
                if (_current == null)
                {
                    Type projectType = GetType(GalreToConfiguration.ProjectDescriptorTypeName, true);
                    _current = Activator.CreateInstance(projectType) as ProjectDescriptor;
                    if (_current == null)
                    {
                        throw new GalreToRuntimeException(SR.GetString("mdlNotAProjectDescriptor", projectType.FullName));
                    }
                }
                return _current;
            }
        }

        /// <summary>
        /// Factory hook: a derived project can return its own EntityDescriptor subclass, which
        /// every cache build then uses.
        /// </summary>
        protected virtual EntityDescriptor NewEntityDescriptor(Type entityType)
        {
            return new EntityDescriptor(this, entityType);
        }

        /// <summary>
        /// Factory hook for enumeration descriptors, used by every enumeration cache build.
        /// </summary>
        protected virtual EnumerationDescriptor NewEnumerationDescriptor(Type enumerationType)
        {
            return new EnumerationDescriptor(this, enumerationType);
        }

        /// <summary>
        /// Static caches shared by all ProjectDescriptor instances, keyed by type full name and
        /// read or written only under SyncObject.
        /// </summary>
        private static readonly Dictionary<string, EntityDescriptor> _entityDescriptors = new Dictionary<string, EntityDescriptor>();
        private static readonly Dictionary<string, EnumerationDescriptor> _enumerationDescriptors = new Dictionary<string, EnumerationDescriptor>();

        /// <summary>
        /// Returns the cached descriptor or builds and caches one, all under the lock, so each full
        /// name is built at most once. A null build result is not cached, so the next call tries
        /// again.
        /// </summary>
        public EnumerationDescriptor GetEnumerationDescriptor(Type type, bool throwIfNotFound)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Type.FullName is null for generic type parameters and some open generic forms, which
            // cannot serve as cache keys.
            if (type.FullName == null)
            {
                throw new ArgumentException(null, "type");
            }

            lock (SyncObject)
            {
                EnumerationDescriptor ed;
                if (_enumerationDescriptors.TryGetValue(type.FullName, out ed))
                {
                    return ed;
                }

                ed = BuildEnumerationDescriptor(type, throwIfNotFound);
                if (ed != null)
                {
                    _enumerationDescriptors.Add(type.FullName, ed);
                }

                return ed;
            }
        }

        public EnumerationDescriptor GetEnumerationDescriptor(string assemblyQualifiedTypeName, bool throwIfNotFound)
        {
            if (assemblyQualifiedTypeName == null)
            {
                throw new ArgumentNullException("assemblyQualifiedTypeName");
            }

            lock (SyncObject)
            {
                // The name is normalized with AssemblyUtilities.GetFullName before lookup, and a
                // null result rejects the argument. The type itself is resolved only on a cache
                // miss.
                string fullName = AssemblyUtilities.GetFullName(assemblyQualifiedTypeName);
                if (fullName == null)
                {
                    throw new ArgumentException(null, "assemblyQualifiedTypeName");
                }

                EnumerationDescriptor ed;
                if (_enumerationDescriptors.TryGetValue(fullName, out ed))
                {
                    return ed;
                }

                ed = BuildEnumerationDescriptor(assemblyQualifiedTypeName, throwIfNotFound);
                if (ed != null)
                {
                    _enumerationDescriptors.Add(fullName, ed);
                }

                return ed;
            }
        }

        /// <summary>
        /// Resolves the name through GetType, build manager first, before building. A lookup that
        /// finds nothing reaches the Type overload with null.
        /// </summary>
        protected virtual EnumerationDescriptor BuildEnumerationDescriptor(string assemblyQualifiedTypeName, bool throwIfNotFound)
        {
            return BuildEnumerationDescriptor(GetType(assemblyQualifiedTypeName, throwIfNotFound), throwIfNotFound);
        }

        /// <summary>
        /// Any non-null type gets a descriptor through the NewEnumerationDescriptor hook;
        /// throwIfNotFound is not consulted here.
        /// </summary>
        protected virtual EnumerationDescriptor BuildEnumerationDescriptor(Type enumerationType, bool throwIfNotFound)
        {
            if (enumerationType == null)
            {
                throw new ArgumentNullException("enumerationType");
            }

            return NewEnumerationDescriptor(enumerationType);
        }

        /// <summary>
        /// Requires the type to implement IGalreToEntity.
        /// </summary>
        public EntityDescriptor GetEntityDescriptor(Type type, bool throwIfNotFound)
        {
            return GetEntityDescriptor(type, throwIfNotFound, true);
        }

        /// <summary>
        /// Like the enumeration lookup, plus DiscoverRelatedEntities after the descriptor is added
        /// to the cache.
        /// </summary>
        public virtual EntityDescriptor GetEntityDescriptor(Type type, bool throwIfNotFound, bool expectEntityType)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (type.FullName == null)
            {
                throw new ArgumentException(null, "type");
            }

            lock (SyncObject)
            {
                EntityDescriptor ed;
                if (_entityDescriptors.TryGetValue(type.FullName, out ed))
                {
                    return ed;
                }

                ed = BuildEntityDescriptor(type, throwIfNotFound, expectEntityType);
                if (ed != null)
                {
                    _entityDescriptors.Add(type.FullName, ed);
                    // Discovery runs after the cache insert. If it looks this type up again on the
                    // same thread, the reentrant lock finds the cached entry instead of building a
                    // second descriptor.
                    ed.DiscoverRelatedEntities();
                }

                return ed;
            }
        }

        /// <summary>
        /// Requires the named type to implement IGalreToEntity.
        /// </summary>
        public EntityDescriptor GetEntityDescriptor(string assemblyQualifiedTypeName, bool throwIfNotFound)
        {
            return GetEntityDescriptor(assemblyQualifiedTypeName, throwIfNotFound, true);
        }

        /// <summary>
        /// String-keyed counterpart of the Type lookup: the name is normalized for the cache key,
        /// the type is built on a miss, cached, and then its related entities are discovered.
        /// </summary>
        public virtual EntityDescriptor GetEntityDescriptor(string assemblyQualifiedTypeName, bool throwIfNotFound, bool expectEntityType)
        {
            if (assemblyQualifiedTypeName == null)
            {
                throw new ArgumentNullException("assemblyQualifiedTypeName");
            }

            lock (SyncObject)
            {
                string fullName = AssemblyUtilities.GetFullName(assemblyQualifiedTypeName);
                if (fullName == null)
                {
                    throw new ArgumentException(null, "assemblyQualifiedTypeName");
                }

                EntityDescriptor ed;
                if (_entityDescriptors.TryGetValue(fullName, out ed))
                {
                    return ed;
                }

                ed = BuildEntityDescriptor(assemblyQualifiedTypeName, throwIfNotFound, expectEntityType);
                if (ed != null)
                {
                    _entityDescriptors.Add(fullName, ed);
                    ed.DiscoverRelatedEntities();
                }

                return ed;
            }
        }

        /// <summary>
        /// Resolves the name through GetType, then applies the Type overload's entity check.
        /// </summary>
        protected virtual EntityDescriptor BuildEntityDescriptor(string assemblyQualifiedTypeName, bool throwIfNotFound, bool expectEntityType)
        {
            return BuildEntityDescriptor(GetType(assemblyQualifiedTypeName, throwIfNotFound), throwIfNotFound, expectEntityType);
        }

        protected EntityDescriptor BuildEntityDescriptor(Type entityType, bool throwIfNotFound)
        {
            return BuildEntityDescriptor(entityType, throwIfNotFound, true);
        }

        /// <summary>
        /// When expectEntityType is set, a type that does not implement IGalreToEntity either
        /// throws mdlNotAnEntity or returns null, according to throwIfNotFound. With it cleared,
        /// any type gets a descriptor through the NewEntityDescriptor hook.
        /// </summary>
        protected virtual EntityDescriptor BuildEntityDescriptor(Type entityType, bool throwIfNotFound, bool expectEntityType)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            if (expectEntityType && !typeof(IGalreToEntity).IsAssignableFrom(entityType))
            {
                if (throwIfNotFound)
                {
                    throw new GalreToRuntimeException(SR.GetString("mdlNotAnEntity", entityType.FullName));
                }
                return null;
            }

            return NewEntityDescriptor(entityType);
        }
    }
}
