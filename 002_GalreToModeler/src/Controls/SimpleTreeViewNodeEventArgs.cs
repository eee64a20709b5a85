/*
 * Event data that carries the one SimpleTreeViewNode an event refers to.
 */
using System;

namespace GalreTo.Modeler.Controls
{
    public class SimpleTreeViewNodeEventArgs : EventArgs
    {
        public SimpleTreeViewNodeEventArgs(SimpleTreeViewNode node)
        {
            Node = node;
        }

        public SimpleTreeViewNode Node { get; private set; }
    }
}
