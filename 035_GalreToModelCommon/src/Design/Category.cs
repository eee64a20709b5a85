using GalreTo.Model.Common.Resources;

namespace GalreTo.Model.Common.Design
{
	/// <summary>
	/// Represents some CodeFluent specific localizable category names.
	/// To get the display name for one of the categories, use the <see cref="SR"/> class.
	/// </summary>
	/// <example>
	/// <code language="C#">[Category(Category.Binding)]</code>
	/// <code language="Visual Basic">&lt;CategoryAttribute(Category.Binding)&gt;</code>
	/// </example>
	public sealed class Category
	{
		/// <summary>
		/// The UI category.
		/// </summary>
		public const string UI = "UI";
		/// <summary>
		/// The document object model category.
		/// </summary>
		public const string DOM = "Document Object Model";
		/// <summary>
		/// The model storage category.
		/// </summary>
		public const string ModelStorage = "Model Storage";
		/// <summary>
		/// The model category.
		/// </summary>
		public const string Model = "Model";
		/// <summary>
		/// The persistence model category.
		/// </summary>
		public const string Persistence = "Persistence";
		/// <summary>
		/// The production category.
		/// </summary>
		public const string Production = "Production";
		/// <summary>
		/// The service category.
		/// </summary>
		public const string Service = "Service";
		/// <summary>
		/// The documentation category.
		/// </summary>
		public const string Documentation = "Documentation";
		/// <summary>
		/// The binding category.
		/// </summary>
		public const string Binding = "CodeFluent Binding";
		/// <summary>
		/// The design category.
		/// </summary>
		public const string Design = "Design";
		/// <summary>
		/// The security category.
		/// </summary>
		public const string Security = "Security";

		/// <summary>
		/// Private so no instances are made. The values are compile-time constants, so attribute
		/// usages embed the literal text, and changing a value needs the users to be recompiled.
		/// </summary>
		private Category()
		{
		}
	}
}
