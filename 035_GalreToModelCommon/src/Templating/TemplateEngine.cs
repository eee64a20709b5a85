/*
 * Names the template engines: Default, Rtf and Razor.
 */
namespace GalreTo.Model.Common.Templating
{
    public enum TemplateEngine
    {
        Default,

		Rtf,

		Razor,
    }
}
