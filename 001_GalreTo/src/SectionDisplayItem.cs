/*
 * Builds multi-line display text for an operation and its items. The text is a fetched string and
 * the operation's display name, then another fetched string on its own line, then every item's
 * display name joined with no separator. When extra items exist, a third fetched string on its own
 * line and their display names are added. All three values are set once in the constructor and
 * can't be changed from outside.
 */
using System;
using System.Text;

internal class SectionDisplayItem : DisplayElement
{
    #region Fields
    private OperationExpression operation;
    private NodeCollection items;
    private NodeCollection extraItems;
    #endregion

    #region Constructors
    internal SectionDisplayItem(OperationExpression operation, NodeCollection items, NodeCollection extraItems)
        : base()
    {
        Operation = operation;
        Items = items;
        ExtraItems = extraItems;
    }
    #endregion

    #region Properties
    public override string DisplayName
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SytaRa.License.Handler.GetValue<string>(1475, System.Reflection.Assembly.GetExecutingAssembly()));
            // Operation is not checked for null, so a null operation throws here.
            sb.Append(Operation.DisplayName);
            sb.Append(Environment.NewLine);
            sb.Append(SytaRa.License.Handler.GetValue<string>(687, System.Reflection.Assembly.GetExecutingAssembly()));
            sb.Append(Environment.NewLine);

            // Items is not null-checked, unlike ExtraItems, so it must be set. Names are joined
            // with no separator, so any line breaks must come from the items themselves.
            foreach (DisplayElement cond in Items)
            {
                sb.Append(cond.DisplayName);
            }

            // The whole extra section, heading included, is left out when ExtraItems is null or
            // empty.
            if ((ExtraItems != null) && (ExtraItems.Count > 0))
            {
                sb.Append(Environment.NewLine);
                sb.Append(SytaRa.License.Handler.GetValue<string>(229, System.Reflection.Assembly.GetExecutingAssembly()));
                sb.Append(Environment.NewLine);

                foreach (DisplayElement cond in ExtraItems)
                {
                    sb.Append(cond.DisplayName);
                }
            }
            return sb.ToString();
        }
    }

    public OperationExpression Operation
    {
        get { return operation; }
        private set { operation = value; }
    }

    public NodeCollection Items
    {
        get { return items; }
        private set { items = value; }
    }

    public NodeCollection ExtraItems
    {
        get { return extraItems; }
        private set { extraItems = value; }
    }
    #endregion
}
