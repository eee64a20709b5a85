using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Office;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// A list: an entity load method seen as a SharePoint list. Generated lists set the fields and override
    /// <see cref="GetData"/>, <see cref="Create"/>, <see cref="Load"/> and <see cref="SetPrimaryKey"/>.
    /// </summary>
    [XmlType("List")]
    public class List
    {
        private readonly List<Field> _fields = new List<Field>();

        /// <summary>
        /// Initializes a new instance of the <see cref="List"/> class.
        /// </summary>
        public List()
        {
            Version = "1";
        }

        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the list's <see cref="ListFlags"/>.
        /// </summary>
        [XmlAttribute]
        public int Flags { get; set; }

        /// <summary>
        /// Gets or sets whether the list items carry attachments (the <see cref="ListFlags.EnableAttachments"/> flag).
        /// </summary>
        [XmlIgnore]
        public bool EnableAttachments
        {
            get
            {
                return (Flags & (int)ListFlags.EnableAttachments) != 0;
            }
            set
            {
                if (value)
                {
                    Flags |= (int)ListFlags.EnableAttachments;
                }
                else
                {
                    Flags &= ~(int)ListFlags.EnableAttachments;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the load method of the list takes no parameters.
        /// </summary>
        [XmlIgnore]
        public bool NoParameters { get; set; }

        /// <summary>
        /// Gets or sets the type of the list's entities.
        /// </summary>
        [XmlIgnore]
        public Type EntityType { get; set; }

        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public Field[] Fields
        {
            get
            {
                return _fields.ToArray();
            }
            set
            {
                _fields.Clear();
                if (value != null)
                {
                    _fields.AddRange(value);
                }
            }
        }

        public void AddField(Field field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            _fields.Add(field);
        }

        /// <summary>
        /// Gets a field by name, ignoring case; null when there is none.
        /// </summary>
        public Field GetField(string name)
        {
            if (name == null)
                return null;

            foreach (Field field in _fields)
            {
                if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
                    return field;
            }
            return null;
        }

        /// <summary>
        /// Gets the rows of the list seen through a view. The base list has none.
        /// </summary>
        public virtual Data GetData(View view)
        {
            return new Data(this, view);
        }

        /// <summary>
        /// Creates a new entity from the field values of a New method.
        /// </summary>
        public virtual IGalreToEntity Create(IDictionary fields)
        {
            throw new GalreToRuntimeOfficeException(string.Format(CultureInfo.CurrentCulture, "The list '{0}' cannot create items.", Title));
        }

        /// <summary>
        /// Loads the entity named by the ID field of an Update or Delete method and sets its field values; null when none matches.
        /// </summary>
        public virtual IGalreToEntity Load(IDictionary fields)
        {
            throw new GalreToRuntimeOfficeException(string.Format(CultureInfo.CurrentCulture, "The list '{0}' cannot load items.", Title));
        }

        /// <summary>
        /// Sets the key of an entity from an ID value.
        /// </summary>
        public virtual void SetPrimaryKey(IGalreToEntity entity, object value)
        {
        }

        /// <summary>
        /// Gets the shown texts of a flags enumeration back to its value names. The base list has none.
        /// </summary>
        public virtual IDictionary GetFlagsReverseMappings(string clrFullTypeName)
        {
            return null;
        }

        /// <summary>
        /// Copies field values to the entity properties named by the fields' ColName; read-only and unknown fields are skipped,
        /// choice texts go back to their enumeration value names.
        /// </summary>
        public virtual void LoadFields(IGalreToEntity entity, IDictionary fields)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (fields == null)
                return;

            foreach (DictionaryEntry entry in fields)
            {
                Field field = GetField(entry.Key as string);
                if (field == null || field.IsTrue(field.ReadOnly) || string.IsNullOrEmpty(field.ColName))
                    continue;

                PropertyInfo property = entity.GetType().GetProperty(field.ColName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    continue;

                object value = entry.Value;
                string text = value as string;
                if (text != null && field.Choices != null)
                {
                    IDictionary reverse = property.PropertyType.IsEnum ? GetFlagsReverseMappings(property.PropertyType.FullName) : null;
                    value = ChoiceToEnumValue(field, text, reverse);
                }
                property.SetValue(entity, ConvertUtilities.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }

        private static string ChoiceToEnumValue(Field field, string text, IDictionary reverse)
        {
            // Multi-choice values read ";#A;#B;#".
            string[] parts = text.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
            List<string> names = new List<string>();
            foreach (string part in parts)
            {
                string name = part;
                if (reverse != null && reverse[part] != null)
                {
                    name = reverse[part].ToString();
                }
                else
                {
                    foreach (Choice choice in field.Choices)
                    {
                        if (string.Equals(choice.Value, part, StringComparison.CurrentCultureIgnoreCase))
                        {
                            name = choice.EnumValue;
                        }
                    }
                }
                names.Add(name);
            }
            return string.Join(", ", names.ToArray());
        }

        /// <summary>
        /// Gets a value of the load method's parameters from the current request; the default when there is none.
        /// </summary>
        public virtual object GetParameterValue(string name, Type type, object defaultValue)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            HttpContext context = HttpContext.Current;
            string value = context != null ? context.Request[name] : null;
            if (value == null)
                return defaultValue;

            return ConvertUtilities.ChangeType(value, type, defaultValue, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Runs the methods of a batch: New creates and saves, Update loads and saves, Delete loads and deletes.
        /// Each result carries the row of its entity through the view; with OnError="Return" the first error stops the batch.
        /// </summary>
        public virtual void Update(UpdateBatch batch, View view)
        {
            if (batch == null)
                throw new ArgumentNullException("batch");

            foreach (UpdateMethod method in batch.Methods)
            {
                UpdateResult result = new UpdateResult();
                result.Index = method.Index;
                result.Command = method.Command;
                result.List = this;
                result.ErrorCode = UpdateResult.Success;
                batch.Results.Add(result);
                try
                {
                    IGalreToEntity entity;
                    switch (method.Command)
                    {
                        case MethodCommand.New:
                            entity = Create(method.Fields);
                            entity.Save();
                            break;

                        case MethodCommand.Update:
                            entity = Load(method.Fields);
                            if (entity != null)
                            {
                                entity.Save();
                            }
                            break;

                        case MethodCommand.Delete:
                            entity = Load(method.Fields);
                            if (entity != null)
                            {
                                entity.Delete();
                            }
                            break;

                        default:
                            throw new GalreToRuntimeOfficeException(string.Format(CultureInfo.CurrentCulture, "The command of method '{0}' is not New, Update or Delete.", method.Index));
                    }

                    if (entity == null)
                    {
                        // the item does not exist
                        result.ErrorCode = "0x81020016";
                    }
                    else if (method.Command != MethodCommand.Delete && view != null)
                    {
                        result.Row = new Row();
                        view.SetRowValues(entity, result.Row);
                    }
                }
                catch (Exception e)
                {
                    result.ErrorCode = "0x" + e.HResult.ToString("X8", CultureInfo.InvariantCulture);
                    result.ErrorText = e.Message;
                    if (batch.OnError == OnErrorAction.Return)
                        break;
                }
            }
        }

        public override string ToString()
        {
            return Title ?? Name;
        }
    }
}
