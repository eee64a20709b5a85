using ActiproSoftware.SyntaxEditor.Addons.Dynamic;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Language of the method bodies written in another language than CFQL (raw target-language text): no
    /// definition of its own, the editor splits the text into words, numbers, strings and symbols.
    /// </summary>
    internal class CfqlIntelliPromptMemberListCommandHandler : DynamicSyntaxLanguage
    {
        public CfqlIntelliPromptMemberListCommandHandler()
        {
        }
    }
}
