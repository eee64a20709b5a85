using System.Windows.Automation.Peers;
using GalreTo.Modeler.Surface;

namespace GalreTo.Modeler.Automation
{
    /// <summary>
    /// What UI automation sees of a shape: a named item whose name is the shape's model node.
    /// </summary>
    public class ShapeAutomationPeer : FrameworkElementAutomationPeer
    {
        public ShapeAutomationPeer(Shape owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override string GetNameCore()
        {
            object node = ((Shape)Owner).ModelNode;
            return node == null ? base.GetNameCore() : node.ToString();
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }
    }

    /// <summary>
    /// A group shape seen by UI automation: a group holding its child shapes.
    /// </summary>
    public class GroupShapeAutomationPeer : ShapeAutomationPeer
    {
        public GroupShapeAutomationPeer(GroupShape owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Group;
        }
    }
}
