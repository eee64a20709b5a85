using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Model
{
    /// <summary>
    /// How a property takes part in the serialization of its entity (services, XML).
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum SerializationMode
    {
        /// <summary>
        /// The property is not serialized.
        /// </summary>
        None = 0,

        /// <summary>
        /// The property's value is written when the entity is serialized.
        /// </summary>
        Readable = 1,

        /// <summary>
        /// The property's value is read back when the entity is deserialized.
        /// </summary>
        Writable = 2,

        /// <summary>
        /// Readable and writable.
        /// </summary>
        ReadWrite = Readable | Writable
    }
}
