/*
 * Numbers the languages template code can use, with Undefined as zero.
 */
namespace GalreTo.Model.Common.Templating
{
    public enum Language
    {
        Undefined = 0,

        CSharp = 1,

        VisualBasic = 2,

        VBScript = 3,

        JScript = 4
    }
}
