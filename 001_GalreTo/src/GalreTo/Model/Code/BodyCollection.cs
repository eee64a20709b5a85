namespace GalreTo.Model.Code
{
	using System.ComponentModel;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime.Utilities;

	/// <summary>
	/// Represents a collection of <see cref="Body"/>.
	/// </summary>
    [TypeConverterAttribute(typeof(CollectionTypeConverter))]
    public sealed class BodyCollection : ChildNodeCollection<Body>
    {
		internal BodyCollection(Method method) : base(method)
		{
		}

        internal BodyCollection(View view) : base(view)
		{
		}

		/// <summary>
		/// Clones this collection to get an empty one.
		/// </summary>
        protected override SortableBindingCollection<Body, string> CloneEmptyCollection()
		{
            // The null View only selects this constructor overload; the clone has no parent, so
            // InsertItem links nothing to an owner.
            return new BodyCollection((View)null);
		}

		/// <summary>
		/// Gets or sets an item of the collection.
		/// </summary>
		/// <value>The value.</value>
        public override Body this[string language]
		{
			get
			{
				// Null and empty language keys both map to "Unspecified", so a language-less body
				// is found under one shared key.
				if (string.IsNullOrEmpty(language))
					language = "Unspecified";

                return base[language];
			}
			set
			{
				// no validations
                base[language] = value;
			}
		}
		
		/// <summary>
		/// Inserts an element in this collection.
		/// </summary>
		protected override void InsertItem(int index, Body body)
		{
			base.InsertItem(index, body);
			
			// Only for view:
			View view = this.Parent as View;
			// A body that already has a view keeps it; only unowned bodies are linked to this
			// parent.
			if (view != null && body.View == null)
				body.View = view;

			// Only for method:
			Method method = this.Parent as Method;
			if (method != null && body.Method == null)
			{
				body.Method = method;
				// Runs after Method is set, so the element is registered against the owning
				// method.
				method.AddBody(body, body.Element);
			}
		}

		/// <summary>
		/// Removes an element from this collection
		/// </summary>
        public override void Remove(Body body)
		{
			base.Remove (body);

			// Only for view:
			View view = this.Parent as View;
            // Unlinks unconditionally, even when base.Remove found no such item.
            if (view != null) body.View = null;

			// Only for method:
			Method method = this.Parent as Method;
            if (method != null) body.Method = null;
		}
    }
}
