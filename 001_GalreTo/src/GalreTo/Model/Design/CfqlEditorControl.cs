namespace GalreTo.Model.Design
{
    /// <summary>
    /// Editor of a method's CFQL text: a <see cref="LanguageEditorControl"/> over the CFQL language, which parses the
    /// text against the edited entity.
    /// </summary>
    public class CfqlEditorControl : LanguageEditorControl
    {
        public CfqlEditorControl(bool enableActiPro)
            : base(enableActiPro, new CfqlSyntaxLanguage())
        {
        }

        /// <summary>
        /// Gets or sets the entity the text is parsed against.
        /// </summary>
        public Entity Entity
        {
            get { return ((CfqlSyntaxLanguage)Language).Entity; }
            set { ((CfqlSyntaxLanguage)Language).Entity = value; }
        }
    }
}
