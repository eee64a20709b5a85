using System;
using System.ComponentModel;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Shows a property of a system pattern without letting it be changed. A collection property
    /// (newMembers) keeps its editor so its members can still be opened, but the collection itself is
    /// never replaced.
    /// </summary>
    internal class ReadOnlyPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _original;
        private readonly bool _newMembers;

        public ReadOnlyPropertyDescriptor(PropertyDescriptor original, bool newMembers)
            : base(original)
        {
            _original = original;
            _newMembers = newMembers;
        }

        public override Type ComponentType
        {
            get { return _original.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return !_newMembers; }
        }

        public override Type PropertyType
        {
            get { return _original.PropertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            return _original.GetValue(component);
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return _original.ShouldSerializeValue(component);
        }
    }
}
