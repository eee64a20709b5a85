/*
 * Labels a model element by appending one of two strings to the base display name, chosen by a
 * trial flag set at construction.
 */
using System.Reflection;
using SytaRa.License;

internal class EvaluationDisplayItem : ModelElementBase
{
	private bool _isTrial;

	internal EvaluationDisplayItem(ModelContext context, bool isTrial)
		: base(context, null)
	{
		IsTrial = isTrial;
	}

	public bool IsTrial
	{
		get { return _isTrial; }
		private set { _isTrial = value; }
	}

	public override string DisplayName
	{
		get
		{
			// Both suffixes come from Handler lookups against this assembly; only the numeric key
			// differs.
			if (IsTrial)
				return base.DisplayName + Handler.GetValue<string>(2921, Assembly.GetExecutingAssembly());

			return base.DisplayName + Handler.GetValue<string>(715, Assembly.GetExecutingAssembly());
		}
	}
}
