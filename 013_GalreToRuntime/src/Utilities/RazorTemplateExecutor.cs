/*
 * Base for running templates: literal and value text goes to a settable writer, and actions
 * registered by DefineSection are later run by name through Section. While BaseWriter is null, all
 * writes are silently dropped.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace GalreTo.Runtime.Utilities
{
    public class RazorTemplateExecutor
    {
        protected TextWriter BaseWriter
        { 
            get;
            set;
        }

        /// <summary>
        /// Names match ignoring case, so "Head" and "head" refer to the same section.
        /// </summary>
        private readonly Dictionary<string, SectionWriter> _sections = new Dictionary<string, SectionWriter>(StringComparer.OrdinalIgnoreCase);

        protected RazorTemplateExecutor() { }

        public void WriteLiteral(object value)
        {
            if (BaseWriter == null)
                return;

            BaseWriter.Write(value);
        }

        public virtual void Write() { }

        public virtual void Section(string name)
        {
            if (name == null)
                return;

            // An unknown or undefined name writes nothing.
            if (_sections.TryGetValue(name, out SectionWriter writer))
            {
                writer();
            }
        }

        public virtual void Write(object value)
        {
            if (BaseWriter == null)
                return;

            BaseWriter.Write(value);
        }

        public virtual void DefineSection(string name, SectionWriter action)
        {
            if (name == null)
                return;

            if (action != null)
                _sections[name] = action;
        }

        public delegate void SectionWriter();
    }
}
