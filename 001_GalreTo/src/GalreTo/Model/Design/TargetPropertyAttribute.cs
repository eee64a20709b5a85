/*
 * Declares an attribute that can appear once on a class. It records a target property name
 * together with a TargetProjectLayoutOptions value, and both values are fixed at construction
 * through private setters.
 */
using System;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Design
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TargetPropertyAttribute  : System.Attribute
    {
        /// <summary>
        /// Uses TargetProjectLayoutOptions.Update when no layout option is given.
        /// </summary>
        public TargetPropertyAttribute(string name) : this(name, TargetProjectLayoutOptions.Update)
        {
        }

        /// <summary>
        /// Stores both values as given, with no check for a null or empty name.
        /// </summary>
        public TargetPropertyAttribute(string name, TargetProjectLayoutOptions projectLayoutOptions)
        {
            this.Name = name;
            this.ProjectLayoutOptions = projectLayoutOptions;
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }

        private TargetProjectLayoutOptions _projectLayoutOptions;
        public TargetProjectLayoutOptions ProjectLayoutOptions
        {
            get
            {
                return _projectLayoutOptions;
            }
            private set
            {
                _projectLayoutOptions = value;
            }
        }
    }
}
