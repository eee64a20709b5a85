using System.CodeDom;
using System.Collections.Generic;
using GalreTo.Model;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Holds the members generated for one property: the property, its private field, the
    /// statements of its setter, the shadow members of a relation and the key properties that
    /// depend on it.
    /// </summary>
    public class PropertyDefinition
    {
        private readonly List<PropertyDefinition> _keyDefinitions = new List<PropertyDefinition>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDefinition"/> class.
        /// </summary>
        public PropertyDefinition()
        {
            IsPrivateFieldSerializable = true;
            OnPropertyChangedStatementIndex = -1;
        }

        /// <summary>
        /// Gets or sets the model property, or null for a member that has none.
        /// </summary>
        public Property Property { get; set; }

        /// <summary>
        /// Gets or sets the relation the property stands for, or null.
        /// </summary>
        public Relation Relation { get; set; }

        /// <summary>
        /// Gets or sets the generated property (its getter).
        /// </summary>
        public CodeMemberProperty PropertyGet { get; set; }

        /// <summary>
        /// Gets or sets the generated property that holds the setter; usually the same as
        /// <see cref="PropertyGet"/>.
        /// </summary>
        public CodeMemberProperty PropertySet { get; set; }

        /// <summary>
        /// Gets or sets the statements of the setter.
        /// </summary>
        public CodeStatementCollection SetStatements { get; set; }

        /// <summary>
        /// Gets or sets the private field that stores the value.
        /// </summary>
        public CodeMemberField PrivateField { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the private field is serialized (true unless
        /// set otherwise).
        /// </summary>
        public bool IsPrivateFieldSerializable { get; set; }

        /// <summary>
        /// Gets or sets the private field of the shadow (key) value of a relation property.
        /// </summary>
        public CodeMemberField ShadowPrivateField { get; set; }

        /// <summary>
        /// Gets or sets the property that exposes the shadow value.
        /// </summary>
        public CodeMemberProperty ShadowPropertyGet { get; set; }

        /// <summary>
        /// Gets or sets the private field of the shadow entity of a relation property.
        /// </summary>
        public CodeMemberField ShadowEntityPrivateField { get; set; }

        /// <summary>
        /// Gets or sets the property that exposes the shadow entity.
        /// </summary>
        public CodeMemberProperty ShadowEntityPropertyGet { get; set; }

        /// <summary>
        /// Gets or sets the statement of the setter that raises the property changed event.
        /// </summary>
        public CodeStatement OnPropertyChangedStatement { get; set; }

        /// <summary>
        /// Gets or sets the index of <see cref="OnPropertyChangedStatement"/> in
        /// <see cref="SetStatements"/>; -1 when there is none.
        /// </summary>
        public int OnPropertyChangedStatementIndex { get; set; }

        /// <summary>
        /// Gets or sets the definition of the relation property a key property belongs to.
        /// </summary>
        public PropertyDefinition RelationPropertyDefinition { get; set; }

        /// <summary>
        /// Gets the definitions of the key properties that depend on this one.
        /// </summary>
        public IList<PropertyDefinition> KeyDefinitions
        {
            get
            {
                return _keyDefinitions;
            }
        }
    }
}
