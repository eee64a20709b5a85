namespace GalreTo.Runtime.Model
{
    using System;

    /// <summary>
    /// Represents a project invocke parameter.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ProjectInvokeParameter
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [System.Runtime.Serialization.DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
        /// </summary>
        public override string ToString()
        {
            // A null value prints as "Name=" with nothing after it.
            return Name + "=" + Value;
        }
    }
}
