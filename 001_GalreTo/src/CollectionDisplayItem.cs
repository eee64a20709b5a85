/*
 * Builds a one-line display text for a group of child items. The text is a fixed string fetched
 * from the handler, then the children's display names wrapped and separated by more fetched
 * strings, then whatever AppendAlias adds. The child collection is created on first read when none
 * was supplied.
 */
using System;
using System.Text;

/// <summary>Display item made of a list of child items.</summary>
internal class CollectionDisplayItem : QulovIOLu
{

    #region Fields

    private NodeCollection children;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the CollectionDisplayItem class.
    /// </summary>
    internal CollectionDisplayItem(NodeCollection children, String name)
        : base(true, name, null)
    {
        this.children = children;
    }
    #endregion

    #region Properties

    public NodeCollection Children
    {
        get
        {
            // The constructor accepts a null collection, so an empty one is created here;
            // DisplayName and other callers then never see null.
            if (children == null)
            {
                children = new NodeCollection();
            }

            return children;
        }
    }

    public override string DisplayName
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SytaRa.License.Handler.GetValue<string>(815, System.Reflection.Assembly.GetExecutingAssembly()));

            bool first = true;
            // With no children, the strings around and between children are all left out, and only
            // the first fetched string and the alias remain.
            if (Children.Count > 0)
            {
                sb.Append(SytaRa.License.Handler.GetValue<string>(2503, System.Reflection.Assembly.GetExecutingAssembly()));

                // foreach casts each element to DisplayItem, so a child of another type throws
                // InvalidCastException.
                foreach (DisplayItem cond in Children)
                {
                    // The separator goes before every child except the first, so children A, B and
                    // C give A, separator, B, separator, C.
                    if (!first)
                    {
                        sb.Append(SytaRa.License.Handler.GetValue<string>(1630, System.Reflection.Assembly.GetExecutingAssembly()));
                    }
                    else
                    {
                        first = false;
                    }

                    sb.Append(cond.DisplayName);
                }

                sb.Append(SytaRa.License.Handler.GetValue<string>(2145, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // The alias is added after the closing string, or right after the first string when
            // there are no children.
            AppendAlias(sb);

            return sb.ToString();
        }
    }
    #endregion
}
