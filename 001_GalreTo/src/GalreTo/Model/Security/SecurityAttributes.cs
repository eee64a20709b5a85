using System;

namespace GalreTo.Model.Security
{
    /// <summary>
    /// The value the designers show for a membership setting that has none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class DesignDefaultValueAttribute : System.Attribute
    {
        public DesignDefaultValueAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    /// <summary>
    /// How a membership setting goes to the persistence model: AlsoString also keeps its text form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class PersistenceModelAttribute : System.Attribute
    {
        public bool AlsoString { get; set; }
    }
}
