/*
 * Keeps Templates in the order they were added. Only this assembly can create and extend the
 * stack, while outside code reads it through Count, First, Last, the indexer and enumeration.
 */
using System.Collections.Generic;
using System.Collections;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Stacks <see cref="Template"/> used during execution for each template include.
    /// This is coming from the parent page and goes down to the inner-most page.
    /// </summary>
    public class TemplateStack : IEnumerable
    {
        readonly List<Template> _list = new List<Template>();

        internal TemplateStack()
        {
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        internal void Add(Template template)
        {
            _list.Add(template);
        }

        /// <summary>
        /// First and Last return null on an empty stack instead of throwing. The indexer has no
        /// check, so an index out of range throws from the underlying List.
        /// </summary>
        public Template First
        {
            get 
            { 
                if (_list.Count > 0)
                {
                    return this[0];
                }

                return null;
            }
        }

        public Template Last
        {
            get
            {
                if (_list.Count > 0)
                {
                    return this[_list.Count - 1];
                } 

                return null; 
            }
        }

        public Template this[int index]
        {
            get 
            {
                return _list[index];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
