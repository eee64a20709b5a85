/*
 * Turns list data into SharePoint-style SOAP XML: batch results become Results/Result elements,
 * row sets become an rs:data element, and any other object goes through XmlSerializer with its
 * xsi:type attributes stripped. Both row-based paths share AppendRowElement, which writes one
 * z:row element per row with an ows_-prefixed attribute per known field, turning Guids, dates,
 * time spans, booleans and binary objects into text. The Evaluate helpers produce values for such
 * rows and pass strings through ReplaceNoiseCharacters. Handler URL, not-found URL, character
 * limit and noise map are read lazily from app settings keyed by the ListService type name and
 * cached in static fields for the life of the process.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// Only static members exist and the constructor is private, so the class is never
    /// instantiated.
    /// </summary>
    public sealed class XmlNodeSerializer
    {
        public const string SharePointNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        public const string SchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        public const string RowsetNamespace = "urn:schemas-microsoft-com:rowset";
        public const string DataTypeNamespace = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";
        public const string RowsetDefinitionNamespace = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
        public const string RowsetSchemaNamespace = "#RowsetSchema";

        /// <summary>
        /// Dates outside this range are clamped to these bounds, both when rows are written and in
        /// GetCheckedValue.
        /// </summary>
        public static readonly DateTime MinDateTime = new DateTime(1900, 1, 1);
        public static readonly DateTime MaxDateTime = new DateTime(8900, 12, 31);

        /// <summary>
        /// Maps the xsi prefix so that the XPath in RemoveXsiType can match xsi:type attributes.
        /// </summary>
        private static readonly XmlNamespaceManager Nsmgr;
        private static NameValueCollectionCollection _noiseCharacters;
        private static string _notFoundUrl;
        private static string _handlerBaseUrl;
        /// <summary>
        /// A value of -1 marks the setting as not yet read; MaximumCharacters replaces it with the
        /// configured value on first use.
        /// </summary>
        private static int _maximumCharacters = -1;

        static XmlNodeSerializer()
        {
            Nsmgr = new XmlNamespaceManager(new NameTable());
            Nsmgr.AddNamespace("xsi", SchemaInstanceNamespace);
        }

        private XmlNodeSerializer()
        {
        }

        public static XmlNode Serialize(UpdateBatch batch)
        {
            if (batch == null)
                throw new ArgumentNullException("batch");

            XmlDocument document = new XmlDocument();
            // Each call builds its own XmlDocument, so the returned element belongs to a document
            // private to this call.
            XmlElement resultsElement = document.CreateElement("Results", SharePointNamespace);
            document.AppendChild(resultsElement);

            foreach (UpdateResult result in batch.Results)
            {
                XmlElement resultElement = document.CreateElement("Result", SharePointNamespace);
                // The ID joins index and command with a comma; for example, Index 3 and a Command
                // that prints as Update give "3,Update".
                XmlUtilities.SetAttribute(resultElement, "ID", result.Index + "," + result.Command);
                XmlUtilities.SetAttribute(resultElement, "List", result.List.ID);
                XmlUtilities.SetAttribute(resultElement, "Version", result.List.Version);

                XmlElement errorCodeElement = document.CreateElement("ErrorCode", SharePointNamespace);
                errorCodeElement.InnerText = result.ErrorCode;
                resultElement.AppendChild(errorCodeElement);

                // Rows written for results always include the Attachments attribute, because true
                // is passed for includeAttachmentUrls.
                if (result.Row != null)
                    AppendRowElement(resultElement, batch.List, result.Row, true);

                resultsElement.AppendChild(resultElement);
            }
            return document.DocumentElement;
        }

        public static string ToString(TimeSpan ts)
        {
            // A time span is written as a time on the MinDateTime day; for example, 02:30:00
            // becomes "1900-01-01 02:30:00".
            return "1900-01-01 " + ts;
        }

        private static void AppendRowElement(XmlElement parent, List list, Row row, bool includeAttachmentUrls)
        {
            // Row elements use the z prefix in the rowset-schema namespace, and one is appended
            // per row even when none of its values match a field.
            XmlElement rowElement = parent.OwnerDocument.CreateElement("z", "row", RowsetSchemaNamespace);
            parent.AppendChild(rowElement);

            foreach (DictionaryEntry entry in row.Values)
            {
                string fieldName = entry.Key.ToString();
                Field field = list.GetField(fieldName);
                // An entry whose key names no field of the list is skipped without writing
                // anything.
                if (field != null)
                {
                    object fieldValue = entry.Value;
                    // A value matching a choice's EnumValue (case-insensitive, current culture) is
                    // swapped for that choice's Value. The loop does not stop at a match, so the
                    // last matching choice wins, and every comparison uses the original value's
                    // text.
                    if (field.Choices != null && field.Choices.Length > 0)
                    {
                        string stringValue = string.Format("{0}", fieldValue);
                        foreach (Choice choice in field.Choices)
                        {
                            if (string.Compare(choice.EnumValue, stringValue, true, CultureInfo.CurrentCulture) == 0)
                                fieldValue = choice.Value;
                        }
                    }

                    // Attributes are named ows_ plus the field name; a null value leaves the
                    // attribute empty, so the type defaults below apply.
                    XmlAttribute attribute = parent.OwnerDocument.CreateAttribute("ows_" + field.Name);

                    if (fieldValue != null)
                    {
                        if (fieldValue is Guid)
                        {
                            // The "B" format writes the Guid inside braces.
                            attribute.Value = ((Guid)fieldValue).ToString("B");
                        }
                        else if (fieldValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)fieldValue;
                            if (dateTime < MinDateTime)
                                dateTime = MinDateTime;
                            if (dateTime > MaxDateTime)
                                dateTime = MaxDateTime;
                            // For example, a date of 1850-05-01 is clamped and written as
                            // "1900-01-01 00:00:00"; hours use the 24-hour clock.
                            attribute.Value = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (fieldValue is TimeSpan)
                        {
                            TimeSpan ts = (TimeSpan)fieldValue;
                            attribute.Value = ToString(ts);
                        }
                        else if (fieldValue is bool)
                        {
                            bool boolean = (bool)fieldValue;
                            // Booleans are written as -1 for true and 0 for false, the same
                            // mapping GetCheckedValue uses.
                            if (boolean)
                                attribute.Value = "-1";
                            else
                                attribute.Value = "0";
                        }
                        else
                        {
                            BaseBinaryLargeObject lob = fieldValue as BaseBinaryLargeObject;
                            if (lob != null)
                            {
                                // A binary object becomes a download link built from its type
                                // name, property, file name, content type and identifiers,
                                // prefixed with HandlerBaseUrl and carrying NotFoundUrl. The
                                // attribute holds the link, a comma and a space, then the file
                                // name, or the property name when there is no file name.
                                string url = HandlerBaseUrl + "/" + BinaryLargeObjectHttpHandler.BuildUrl(null, BinaryLargeObjectUrlType.Download, lob.EntityClrFullTypeName, lob.PropertyName, lob.FileName, null, NotFoundUrl, lob.ContentType, null, -1, -1, 0, lob.IdentifiersValues);
                                string displayName = lob.FileName ?? lob.PropertyName;
                                attribute.Value = url + ", " + displayName;
                            }
                            else
                            {
                                attribute.Value = fieldValue.ToString();
                            }

                            // Only values in this branch are cut to MaximumCharacters; Guids,
                            // dates, time spans and booleans never are, and fields whose RichText
                            // is "true" in any case are left whole. For example, with a limit of
                            // 255, a 300-character note keeps its first 255 characters.
                            bool check = true;

                            if (string.Compare(field.RichText, "true", StringComparison.OrdinalIgnoreCase) == 0)
                                check = false;

                            if (check && attribute.Value != null && attribute.Value.Length > MaximumCharacters)
                            {
                                attribute.Value = attribute.Value.Substring(0, MaximumCharacters);
                            }
                        }
                    }

                    // An empty result gets a type default: "0" for numeric, counter and boolean
                    // types, and the minimum date for DateTime. Guid gets Guid.Empty in the
                    // default hyphenated format, without the braces used for real Guid values.
                    // Other types, including a Type that converts to Invalid, stay empty.
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        FieldType fieldType = ConvertUtilities.ChangeType<FieldType>(field.Type, FieldType.Invalid);
                        switch (fieldType)
                        {
                            case FieldType.Integer:
                            case FieldType.MaxItems:
                            case FieldType.Counter:
                            case FieldType.Boolean:
                            case FieldType.Number:
                            case FieldType.Currency:
                                attribute.Value = "0";
                                break;
                            case FieldType.DateTime:
                                attribute.Value = MinDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                break;
                            case FieldType.Guid:
                                attribute.Value = Guid.Empty.ToString();
                                break;
                        }
                    }

                    // When includeAttachmentUrls is false, only the Attachments field (matched
                    // case-insensitively) is left out; every other attribute is kept.
                    if (includeAttachmentUrls || string.Compare(field.Name, "Attachments", StringComparison.OrdinalIgnoreCase) != 0)
                        rowElement.Attributes.Append(attribute);
                }
            }
        }

        public static string GetDefaultValue(object value)
        {
            // For example, true becomes "-1", an in-range date prints in the current culture's
            // default format, and null returns null.
            object o = GetCheckedValue(value);
            if (o == null)
                return null;
            return o.ToString();
        }

        /// <summary>
        /// Prepares a value for output: dates are clamped to MinDateTime..MaxDateTime, booleans
        /// become the int -1 or 0, and everything else, including in-range dates, is returned as
        /// given.
        /// </summary>
        public static object GetCheckedValue(object value)
        {
            if (value == null)
                return null;

            if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;
                if (dateTime < MinDateTime)
                    return MinDateTime;
                if (dateTime > MaxDateTime)
                    return MaxDateTime;
            }
            else if (value is bool)
            {
                bool boolean = (bool)value;
                if (boolean)
                    return -1;
                else
                    return 0;
            }

            return value;
        }

        /// <summary>
        /// Builds a lookup-style value "key;#display"; for example, key 5 and display "Red" give
        /// "5;#Red". Both display arguments are required, and the display value is evaluated before
        /// the key check. A null keyExpression returns displayDefaultValue instead of the combined
        /// text.
        /// </summary>
        public static object Evaluate(object container, string keyExpression, string displayExpression, Type displayConversionType, object displayDefaultValue)
        {
            if (displayConversionType == null)
                throw new ArgumentNullException("displayConversionType");
            if (displayExpression == null)
                throw new ArgumentNullException("displayExpression");

            object displayValue = Evaluate(container, displayExpression, displayConversionType, displayDefaultValue);

            if (keyExpression == null)
                return displayDefaultValue;

            int key;
            // With no container the key is 0, while the display part takes its default from the
            // four-argument Evaluate.
            if (container == null)
                key = 0;
            else
                key = (int)ConvertUtilities.Evaluate(container, keyExpression, typeof(int), 0, null);

            return key + ";#" + displayValue;
        }

        /// <summary>
        /// Renders a byte array from the container as hex text, cut to maxLength bytes with "..."
        /// appended when longer. For example, ten bytes with maxLength 4 give ToHexa's text for the
        /// first four bytes plus "...", and a format such as "[{0}]" then wraps it. A null array
        /// returns null without the format being applied.
        /// </summary>
        public static string EvaluateBinary(object container, string expression, int maxLength, string format)
        {
            byte[] blob = (byte[])ConvertUtilities.Evaluate(container, expression, typeof(byte[]), null);
            if (blob == null)
                return null;

            string hexa;
            if (blob.Length > maxLength)
            {
                hexa = ConvertUtilities.ToHexa(blob, 0, maxLength);
                hexa += "...";
            }
            else
            {
                hexa = ConvertUtilities.ToHexa(blob);
            }

            if (!string.IsNullOrEmpty(format))
                return string.Format(format, hexa);
            return hexa;
        }

        /// <summary>
        /// conversionType is always checked, but a null container returns defaultValue before
        /// expression is checked, so a null expression is only rejected when there is a container.
        /// </summary>
        public static object Evaluate(object container, string expression, Type conversionType, object defaultValue)
        {
            if (conversionType == null)
                throw new ArgumentNullException("conversionType");

            if (container == null)
                return defaultValue;

            if (expression == null)
                throw new ArgumentNullException("expression");
            object value = ConvertUtilities.Evaluate(container, expression, conversionType, defaultValue, null);

            // Only string results go through noise-character replacement; other types come back
            // unchanged.
            string stringValue = value as string;
            if (stringValue == null)
                return value;

            return ReplaceNoiseCharacters(stringValue);
        }

        /// <summary>
        /// Supplies the base URL put in front of binary download links; it is resolved on first use
        /// and then cached.
        /// </summary>
        public static string HandlerBaseUrl
        {
            get
            {
                if (_handlerBaseUrl == null)
                {
                    _handlerBaseUrl = ConvertUtilities.Nullify(System.Configuration.ConfigurationManager.AppSettings[typeof(ListService).FullName + ".HandlerBaseUrl"], true);
                    if (_handlerBaseUrl != null)
                    {
                        UrlHelper urlHelper = new UrlHelper(_handlerBaseUrl);
                        // Only a setting without a scheme is rewritten. Outside a web request it
                        // becomes a full file-system path, a rooted path gets the request's scheme
                        // and host, and a relative one is placed under the directory of the
                        // current request's file path. For example, a relative setting handlers
                        // becomes the scheme, "://", the host, that directory, "/" and handlers.
                        if (!urlHelper.HasScheme)
                        {
                            if (System.Web.HttpContext.Current == null)
                            {
                                _handlerBaseUrl = Path.GetFullPath(_handlerBaseUrl);
                            }
                            else if (urlHelper.IsAbsolute)
                            {
                                _handlerBaseUrl = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Host + _handlerBaseUrl;
                            }
                            else
                            {
                                UrlHelper currentUrlHelper = new UrlHelper(System.Web.HttpContext.Current.Request.FilePath);
                                _handlerBaseUrl = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Host + currentUrlHelper.DirectoryPath + "/" + _handlerBaseUrl;
                            }
                        }
                    }

                    // Without a setting, a web request supplies the directory of its own file
                    // path; outside a request the value stays null, and the lookup runs again on
                    // the next call.
                    if (_handlerBaseUrl == null && System.Web.HttpContext.Current != null)
                    {
                        UrlHelper urlHelper = new UrlHelper(System.Web.HttpContext.Current.Request.FilePath);
                        _handlerBaseUrl = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Host + urlHelper.DirectoryPath;
                    }
                }
                // Once the value is non-null it is kept for the process, so it carries the scheme
                // and host of the request that first resolved it.
                return _handlerBaseUrl;
            }
        }

        public static int MaximumCharacters
        {
            get
            {
                // The setting is read whenever the cached value is negative. int.MaxValue is the
                // default handed to ToInt32, and at that limit no string is long enough to be cut.
                if (_maximumCharacters < 0)
                    _maximumCharacters = ConvertUtilities.ToInt32(System.Configuration.ConfigurationManager.AppSettings[typeof(ListService).FullName + ".MaximumCharacters"], int.MaxValue, CultureInfo.CurrentCulture);
                return _maximumCharacters;
            }
        }

        public static string NotFoundUrl
        {
            get
            {
                if (_notFoundUrl == null)
                {
                    _notFoundUrl = ConvertUtilities.Nullify(System.Configuration.ConfigurationManager.AppSettings[typeof(ListService).FullName + ".NotFoundUrl"], true);
                    if (_notFoundUrl != null)
                    {
                        // Outside a web request the setting becomes a full file-system path;
                        // inside one, the request's scheme, "://" and host are put directly in
                        // front of it, so a setting /missing.htm follows the host as is.
                        if (System.Web.HttpContext.Current == null)
                            _notFoundUrl = Path.GetFullPath(_notFoundUrl);
                        else
                            _notFoundUrl = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Host + _notFoundUrl;
                    }
                }
                return _notFoundUrl;
            }
        }

        /// <summary>
        /// Replaces single characters using a map read once from the ReplaceNoiseCharacters
        /// setting. Each character is looked up by its one-character string, and a hit is replaced
        /// with the first value of the matching entry.
        /// </summary>
        public static string ReplaceNoiseCharacters(string s)
        {
            // A null input returns before the setting is ever read.
            if (s == null)
                return s;
            if (_noiseCharacters == null)
            {
                string configValue = ConvertUtilities.Nullify(System.Configuration.ConfigurationManager.AppSettings[typeof(ListService).FullName + ".ReplaceNoiseCharacters"], true);
                _noiseCharacters = new NameValueCollectionCollection(configValue, ';', '\"', '=', false, false, false, true);
            }

            // An empty map returns the input untouched, skipping the per-character scan.
            if (_noiseCharacters.Count == 0)
                return s;
            
            bool replaced = false;

            StringBuilder builder = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                NameValueCollection nameValueCollection = _noiseCharacters[s[i].ToString()];
                if (nameValueCollection == null)
                {
                    builder.Append(s[i]);
                    continue;
                }

                builder.Append(nameValueCollection[0]);
                replaced = true;
            }

            // When nothing matched, the original instance is returned and the builder is
            // discarded.
            if (!replaced)
                return s;

            return builder.ToString();
        }

        /// <summary>
        /// Writes an rs:data element whose ItemCount is the row count, then one z:row per row;
        /// whether the Attachments attribute appears follows data.IncludeAttachmentUrls.
        /// </summary>
        public static XmlElement Serialize(Data data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            XmlDocument document = new XmlDocument();
            XmlElement dataElement = document.CreateElement("rs", "data", RowsetNamespace);

            XmlAttribute itemCountAttribute = document.CreateAttribute("ItemCount");
            itemCountAttribute.Value = data.Rows.Count.ToString();
            dataElement.Attributes.Append(itemCountAttribute);

            document.AppendChild(dataElement);

            foreach (Row row in data.Rows)
            {
                AppendRowElement(dataElement, data.List, row, data.IncludeAttachmentUrls);
            }
            return document.DocumentElement;
        }

        public static void RemoveXsiType(XmlNode node)
        {
            if (node == null)
                return;

            // A path starting with "//" searches the whole owner document, not only the subtree
            // under node, and the xsi prefix resolves through Nsmgr.
            foreach (XmlNode n in node.SelectNodes("//*[@xsi:type]", Nsmgr))
                n.Attributes.RemoveNamedItem("type", SchemaInstanceNamespace);
        }

        public static XmlElement Serialize(object data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // The serializer gets the SharePoint namespace as its default, so elements without
            // their own namespace land in it.
            XmlSerializer serializer = new XmlSerializer(data.GetType(), SharePointNamespace);

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, data);
                // Rewinding lets Load read the serialized XML from its start.
                stream.Position = 0;

                XmlDocument document = new XmlDocument();
                document.Load(stream);

                // Removes the xsi:type attributes that XmlSerializer writes for values whose
                // runtime type differs from the declared one, leaving plain elements.
                RemoveXsiType(document.DocumentElement);

                return document.DocumentElement;
            }
        }
    }
}
