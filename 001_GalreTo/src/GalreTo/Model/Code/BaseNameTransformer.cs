/*
 * Writes names for tables, views, columns, properties and enumeration values into a caller's
 * StringBuilder. GetNameTransformer picks a transformer for a language, preferring one offered by
 * the project's producers and falling back to this class. It then binds the project, context node,
 * text, language and builder to that transformer through SetContext. Every Append method writes
 * into Builder, so SetContext must run first; until then Builder is null and an append throws
 * NullReferenceException.
 */
using System;
using System.Text;
using GalreTo.Model.Persistence;
using System.Reflection;
using SytaRa.License;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Code
{
    using View = GalreTo.Model.Persistence.View;

    public class BaseNameTransformer : INameTransformer
    {
        private Project m_project;
        private Node m_context;
        private string m_text;
        private string m_language;
        private StringBuilder m_builder;

        public BaseNameTransformer()
        {
        }

        /// <summary>
        /// Replaces all five context values together. The builder is held by reference, so appends
        /// land in the caller's StringBuilder.
        /// </summary>
        public virtual void SetContext(Project project, Node context, string text, string language, StringBuilder builder)
        {
            Project = project;
            Context = context;
            Text = text;
            Language = language;
            Builder = builder;
        }

        public Project Project
        {
            get
            {
                return m_project;
            }
            private set
            {
                m_project = value;
            }
        }

        public Node Context
        {
            get
            {
                return m_context;
            }
            private set
            {
                m_context = value;
            }
        }

        public string Text
        {
            get
            {
                return m_text;
            }
            private set
            {
                m_text = value;
            }
        }

        public string Language
        {
            get
            {
                return m_language;
            }
            private set
            {
                m_language = value;
            }
        }

        public StringBuilder Builder
        {
            get
            {
                return m_builder;
            }
            private set
            {
                m_builder = value;
            }
        }

        public virtual void AppendFinalName(string name)
        {
            Builder.Append(name);
        }

        /// <summary>
        /// Column full names are joined with a separator character from Handler. index only moves
        /// from 0 to 1 and acts as a first-column flag. For columns A, B and C this appends A,
        /// separator, B, separator, C; a table with no columns appends nothing.
        /// </summary>
        public virtual void AppendColumns(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));
            }

            int index = 0;

            foreach (Column column in table.Columns)
            {
                if (index > 0)
                {
                    Builder.Append((char)Handler.GetValue<int>(2903, Assembly.GetExecutingAssembly()));
                }
                else
                {
                    ++index;
                }

                Builder.Append(column.FullName);
            }
        }

        /// <summary>
        /// Casts to Table and reuses that overload, so its null check and argument name apply to
        /// the view.
        /// </summary>
        public virtual void AppendColumns(View view)
        {
            AppendColumns((Table)view);
        }

        public virtual void AppendName(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));
            }
            Builder.Append(table.Name);
        }

        public virtual void AppendName(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            AppendName((Table)view);
        }

        public virtual void AppendName(EnumerationValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(957, Assembly.GetExecutingAssembly()));
            }
            Builder.Append(value.Name);
        }

        /// <summary>
        /// The base version only checks the property for null and writes defaultName unchanged; an
        /// override can build the name from the property instead.
        /// </summary>
        public virtual void AppendFullPersistenceName(ViewProperty viewProperty, string defaultName)
        {
            if (viewProperty == null)
            {
                throw new ArgumentNullException("viewProperty");
            }

            Builder.Append(defaultName);
        }

        public virtual void AppendFullPersistenceName(Property property, string defaultName)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            Builder.Append(defaultName);
        }

        /// <summary>
        /// The caller's format is wrapped between two strings from Handler to form a composite
        /// format. string.Format fills it with the view property as its single argument, and an
        /// invalid result throws FormatException.
        /// </summary>
        public virtual void AppendFormat(string format, ViewProperty viewProperty)
        {
            if (format == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(91, Assembly.GetExecutingAssembly()));
            }

            Builder.Append(string.Format(Handler.GetValue<string>(1487, Assembly.GetExecutingAssembly()) + format + Handler.GetValue<string>(1396, Assembly.GetExecutingAssembly()), viewProperty));
        }

        /// <summary>
        /// Uses the same composition as the ViewProperty overload, after both arguments are checked
        /// for null.
        /// </summary>
        public virtual void AppendFormat(string format, Property property)
        {
            if (format == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(91, Assembly.GetExecutingAssembly()));
            }
            if (property == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(236, Assembly.GetExecutingAssembly()));
            }

            Builder.Append(string.Format(Handler.GetValue<string>(1487, Assembly.GetExecutingAssembly()) + format + Handler.GetValue<string>(1396, Assembly.GetExecutingAssembly()), property));
        }

        public virtual void AppendFormat(string format, EnumerationValue value)
        {
            if (format == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(91, Assembly.GetExecutingAssembly()));
            }
            if (value == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(957, Assembly.GetExecutingAssembly()));
            }

            Builder.Append(string.Format(Handler.GetValue<string>(1487, Assembly.GetExecutingAssembly()) + format + Handler.GetValue<string>(1396, Assembly.GetExecutingAssembly()), value));
        }

        public virtual void AppendFormat(string format, View view)
        {
            if (format == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(91, Assembly.GetExecutingAssembly()));
            }
            if (view == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1202, Assembly.GetExecutingAssembly()));
            }
            Builder.Append(string.Format(Handler.GetValue<string>(1487, Assembly.GetExecutingAssembly()) + format + Handler.GetValue<string>(1396, Assembly.GetExecutingAssembly()), view));
        }

        public virtual void AppendFormat(string format, Table table)
        {
            if (format == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(91, Assembly.GetExecutingAssembly()));
            }
            if (table == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));
            }
            Builder.Append(string.Format(Handler.GetValue<string>(1487, Assembly.GetExecutingAssembly()) + format + Handler.GetValue<string>(1396, Assembly.GetExecutingAssembly()), table));
        }

        /// <summary>
        /// An unspecified language is accepted. Otherwise the name must equal BodyLanguage.TSql's
        /// enum name ignoring case, so "tsql" and "TSQL" both match.
        /// </summary>
        public virtual bool SupportsLanguage(string language)
        {
            if (Body.IsUnspecifiedLanguage(language))
            {
                return true;
            }

            return string.Compare(language, BodyLanguage.TSql.ToString(), StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Project and text must not be null; builder is passed through without a check.
        /// </summary>
        public static INameTransformer GetNameTransformer(Project project, Node context, string text, string language, StringBuilder builder)
        {
            if (project == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1414, Assembly.GetExecutingAssembly()));
            }

            if (text == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2436, Assembly.GetExecutingAssembly()));
            }

            INameTransformer nameTransformer = null;

            // For an unspecified language the producer search is skipped and the base transformer
            // is used.
            if (!Body.IsUnspecifiedLanguage(language))
            {
                // Producers are tried in order. Each may be a transformer itself or own one
                // through NameTransformer, and the first that supports the language wins.
                foreach (Producer producerInterface in project.Producers)
                {
                    try
                    {
                        INameTransformer transformer = producerInterface.Instance as INameTransformer;
                        if (transformer != null && transformer.SupportsLanguage(language))
                        {
                            nameTransformer = transformer;
                            break;
                        }

                        INameTransformerOwner owner = producerInterface.Instance as INameTransformerOwner;
                        if (owner != null)
                        {
                            transformer = owner.NameTransformer;
                            if (transformer != null && transformer.SupportsLanguage(language))
                            {
                                nameTransformer = transformer;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one producer is reported, and the search goes on with
                        // the next producer instead of failing the lookup.
                        ExceptionHandler.Current.Report(ex);
                    }
                }
            }

            if (nameTransformer == null)
            {
                // When no producer qualifies, a new instance is created for this call, so its
                // context is not shared.
                nameTransformer = new BaseNameTransformer();
            }

            // The selected object is the reference the producer exposed, not a copy, so SetContext
            // replaces whatever context it held before.
            nameTransformer.SetContext(project, context, text, language, builder);
            return nameTransformer;
        }
    }
}
