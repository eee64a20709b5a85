/*
 * Exposes a model node's properties to the EnvDTE automation model as a Properties collection.
 * Each constructor sets exactly one owner, an item or a project. It then reflects over the public
 * properties of the node's runtime type and wraps every property that is not marked hidden from
 * COM in a CfxAutomationProperty. Lookups by one-based index or case-insensitive name run against
 * that fixed list, which is built once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using GalreTo.Runtime.Diagnostics;
using EnvDTE;

namespace GalreTo.Modeler.Package.Automation
{
	[ComVisible(true)]
    [CLSCompliant(false)]
	public class CfxAutomationProperties : Properties, IEnumerable
	{
		private readonly CfxAutomationItem _parent;
        private readonly CfxAutomationProject _project;
        private readonly List<CfxAutomationProperty> _properties = new List<CfxAutomationProperty>();
		
		internal CfxAutomationProperties(CfxAutomationItem parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			
			_parent = parent;
			
			AddPropertiesFromType(this.Node.GetType());
		}

        internal CfxAutomationProperties(CfxAutomationProject project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            _project = project;

            AddPropertiesFromType(this.Node.GetType());
        }

        /// <summary>
        /// Resolves through whichever owner the constructor set; the other field stays null.
        /// </summary>
        public CfxNode Node
        {
            get
            {
                return _parent != null ? _parent.Node : _project.Node;
            }
        }

        private void AddPropertiesFromType(Type targetType)
        {
            // A type marked ComVisible(false) contributes no properties at all, so Count is then
            // 0.
            if (!IsComVisible(targetType))
			{
				return;
			}
			
			PropertyInfo[] propertyInfos = targetType.GetProperties();

            foreach (PropertyInfo p in propertyInfos)
            {
                if (IsComVisible(p))
                {
                    _properties.Add(new CfxAutomationProperty(this, p));
                }
            }
        }

        /// <summary>
        /// A type with no ComVisibleAttribute counts as visible; only an attribute with Value
        /// false, including an inherited one, hides it.
        /// </summary>
        private static bool IsComVisible(Type targetType)
        {
            object[] attributes = targetType.GetCustomAttributes(typeof(ComVisibleAttribute), true);

            foreach (ComVisibleAttribute attribute in attributes)
            {
                if (!attribute.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as for types: a property is hidden only by an explicit ComVisible(false).
        /// </summary>
        private static bool IsComVisible(PropertyInfo propertyInfo)
        {
            object[] attributes = propertyInfo.GetCustomAttributes(typeof(ComVisibleAttribute), true);

            foreach (ComVisibleAttribute attribute in attributes)
            {
                if (!attribute.Value)
                {
                    return false;
                }
            }

            return true;
        }

        public object Application
		{
			get
			{
				return null;
			}
		}

        public int Count
        {
            get
            {
                return _properties.Count;
            }
        }

        public DTE DTE
        {
            get
            {
                // Reached through the owning project's automation object, which must be an EnvDTE
                // Project for the cast to succeed.
                return ((Project)this.Node.ProjectNode.GetAutomationObject()).DTE;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        public Property Item(object index)
        {
            try
            {
                // Integer indexes are one-based: 1 returns the first property, and 0 or anything
                // above Count returns null rather than throwing.
                if (index is int)
                {
                    int i = (int)index - 1;
                    if (i >= 0 && i < _properties.Count)
                    {
                        return _properties[i];
                    }

                    return null;
                }

                string s = index as string;

                if (!string.IsNullOrEmpty(s))
                {
                    foreach (Property property in _properties)
                    {
                        if (string.Compare(property.Name, s, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return property;
                        }
                    }

                    // This name is tried only after no reflected property matched, and the
                    // comparison is case-sensitive. Each such lookup builds a new property object
                    // with the value 0.
                    if (s == "BuildAction")
                    {
                        return new CfxAutomationProperty(this, "BuildAction", 0);
                    }

                    return null;
                }

                // An empty string or any other index type gives null.
                return null;
            }
            catch (Exception e)
            {
                // The exception is reported and then rethrown unchanged, so automation callers
                // still see it.
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public object Parent
		{
			get
			{
				return (object)_parent ?? _project;
			}
		}
	}
}
