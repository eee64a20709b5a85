/*
 * Internal enum of three easing modes: in, out, and in-out.
 */
namespace GalreTo.Modeler.Controls
{
    enum EdgeBehavior
    {
        EaseIn,
        EaseOut,
        EaseInOut
    }
}
