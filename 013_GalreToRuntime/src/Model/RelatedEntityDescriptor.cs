namespace GalreTo.Runtime.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reflection;

    /// <summary>
    /// Represents a related entity property.
    /// </summary>
    public class RelatedEntityDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RelatedEntityDescriptor"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="relatedEntity">The related entity.</param>
        /// <param name="property">The property.</param>
        /// <param name="options">The options.</param>
        public RelatedEntityDescriptor(EntityDescriptor entity, EntityDescriptor relatedEntity, PropertyInfo property, RelatedEntityOptions options)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (relatedEntity == null)
            {
                throw new ArgumentNullException("relatedEntity");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            this.Entity = entity;
            this.RelatedEntity = relatedEntity;
            this.Property = property;
            this.Options = options;
            
            // The setter is looked up by convention as "Set" plus the property name taking one
            // IDictionary; it stays null when absent, which SetRelatedEntities rejects.
            this.SetCollectionMethod = entity.GetMethodDescriptor("Set" + property.Name, MethodDescriptorOptions.None, new Type[] { typeof(IDictionary) }, false);

            // Only properties whose type implements IGalreToSet count as collections.
            this.IsCollection = typeof(IGalreToSet).IsAssignableFrom(property.PropertyType);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is collection.
        /// </summary>
        /// <value><c>true</c> if this instance is collection; otherwise, <c>false</c>.</value>
        public virtual bool IsCollection { get; private set; }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
        public EntityDescriptor Entity { get; private set; }
        
        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <value>The property.</value>
        public PropertyInfo Property { get; private set; }
        
        /// <summary>
        /// Gets the related entity.
        /// </summary>
        /// <value>The related entity.</value>
        public EntityDescriptor RelatedEntity { get; private set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public virtual RelatedEntityOptions Options { get; set; }

        /// <summary>
        /// Gets the set collection method.
        /// </summary>
        /// <value>The set collection method.</value>
        public virtual MethodDescriptor SetCollectionMethod { get; private set; }

        /// <summary>
        /// Sets the related entities.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="input">The input.</param>
        public virtual void SetRelatedEntities(IGalreToEntity entity, object input)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (this.SetCollectionMethod == null)
            {
                throw new InvalidOperationException();
            }

            // We need to pass a "dictionary" of objects that implements EntityKeyString (i.e.,
            // implements: string EntityKeyString {get;})
            IDictionary dic = BuildEntityKeysDictionary(input);

            // Only the dictionary keys matter; the values are all null.
            this.SetCollectionMethod.Invoke(entity, new object[] { dic });
        }

        /// <summary>
        /// Builds the entity keys dictionary.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        /// An <see cref="IDictionary"/>.
        /// </returns>
        public static IDictionary BuildEntityKeysDictionary(object input)
        {
            IDictionary dic;
            if (input == null)
            {
                // Null input gives an empty dictionary, so the collection is cleared rather than
                // left unchanged.
                dic = new OrderedDictionary();
            }
            else
            {
                // An existing dictionary is passed through unchanged.
                dic = input as IDictionary;

                if (dic == null)
                {
                    // Strings are enumerable as characters, so they are excluded here and split as
                    // a key list below.
                    if (!(input is string))
                    {
                        IEnumerable ie = input as IEnumerable;
                        if (ie != null)
                        {
                            dic = new OrderedDictionary();

                            foreach (object o in ie)
                            {
                                if (o == null)
                                {
                                    continue;
                                }

                                IGalreToEntity entity = o as IGalreToEntity;
                                if (entity != null)
                                {
                                    // Entities without a key are skipped, and duplicate keys
                                    // collapse into one entry while keeping first-seen order.
                                    if (!string.IsNullOrEmpty(entity.EntityKey))
                                    {
                                        dic[entity.EntityKey] = null;
                                    }
                                }
                                else
                                {           
                                    // implicit conversion to a string
                                    string key = string.Format("{0}", o);

                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        dic[key] = null;
                                    }
                                }
                            }
                        }
                    }
                    // Reached for strings and for any other non-enumerable value, which is
                    // formatted as text and split on the configured key list separator.
                    if (dic == null)
                    {
                        // split a list of entity keys from a string with "," separator
                        dic = Utilities.ConvertUtilities.SplitToDistinctDictionary<string>(string.Format("{0}", input), null, GalreToConfiguration.EntityKeyListSeparator);
                    }
                }
            }
            return dic;
        }
    }
}
