/*
 * Code element that fixes its license details at construction and links to the model body, view,
 * view property or method it belongs to. Those links are set internally after construction.
 * OwnerEntity derives the owning entity from whichever link is present, and AppendLicenseNote lets
 * subclasses add the note to text they build.
 */
using System.Reflection;
using System.Text;
using SytaRa.License;

internal abstract class LicensedCodeElement : CodeElementBase
{
	private GalreTo.Model.Code.Body _body;
	private GalreTo.Model.ViewProperty _viewProperty;
	private GalreTo.Model.Code.Method _method;
	private GalreTo.Model.View _view;
	private bool _isLicensed;
	private string _licenseNote;
	private string _licenseTag;

	protected LicensedCodeElement(bool isLicensed, string licenseNote, string licenseTag)
	{
		IsLicensed = isLicensed;
		LicenseNote = licenseNote;
		LicenseTag = licenseTag;
	}

	public GalreTo.Model.Code.Body Body
	{
		get { return _body; }
		internal set { _body = value; }
	}

	/// <summary>
	/// Checks View first, then ViewProperty's view, then Method; Method must be set whenever both
	/// other links are null.
	/// </summary>
	public GalreTo.Model.Entity OwnerEntity
	{
		get
		{
			if (View != null)
				return View.Entity;

			if (ViewProperty != null)
				return ViewProperty.View.Entity;

			return Method.Entity;
		}
	}

	public GalreTo.Model.ViewProperty ViewProperty
	{
		get { return _viewProperty; }
		internal set { _viewProperty = value; }
	}

	public GalreTo.Model.Code.Method Method
	{
		get { return _method; }
		internal set { _method = value; }
	}

	public GalreTo.Model.View View
	{
		get { return _view; }
		internal set { _view = value; }
	}

	public bool IsLicensed
	{
		get { return _isLicensed; }
		private set { _isLicensed = value; }
	}

	public string LicenseNote
	{
		get { return _licenseNote; }
		private set { _licenseNote = value; }
	}

	public string LicenseTag
	{
		get { return _licenseTag; }
		private set { _licenseTag = value; }
	}

	/// <summary>
	/// Writes nothing for a null or empty note; otherwise wraps the note between two looked-up
	/// strings.
	/// </summary>
	protected void AppendLicenseNote(StringBuilder builder)
	{
		if (!string.IsNullOrEmpty(LicenseNote))
		{
			builder.Append(Handler.GetValue<string>(2155, Assembly.GetExecutingAssembly()));
			builder.Append(LicenseNote);
			builder.Append(Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));
		}
	}
}
