/*
 * Three-step drag contract: start at mouse-down, follow each mouse move, stop at mouse-up.
 */
using System.Windows;

namespace GalreTo.Modeler.Controls
{
    public interface IDragShape
    {
        void StartDragging(Point mouseDownPoint);
        void Drag(Point mouseMovePoint);
        void StopDragging(Point mouseUpPoint);
    }
}
