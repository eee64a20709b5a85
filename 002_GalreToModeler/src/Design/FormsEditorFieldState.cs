/*
 * Three states of a forms editor field, with Normal as the zero default.
 */
namespace GalreTo.Modeler.Design
{
    public enum FormsEditorFieldState
    {
        Normal,
        Deleting,
        Blocked
    }
}
