/// <summary>
/// Stores an operator's start offset, Symbol category and JoinKind owner as read-only values, plus
/// a rank in the writable Rank field. Priority returns Rank's current value, so any later change to
/// Rank shows through it.
/// </summary>
internal class OperatorEntry
{
	
    private int startOffset;

    private Symbol category;

    private JoinKind owner;

    internal int Rank;

    public OperatorEntry(int startOffset, Symbol category, JoinKind owner, int rank)
        : base()
    {
        this.startOffset = startOffset;
        this.category = category;
        this.owner = owner;
        Rank = rank;
    }

    public int StartOffset
    {
        get
        {
            return startOffset;
        }
    }

    public Symbol Category
    {
        get
        {
            return category;
        }
    }

    public JoinKind Owner
    {
        get
        {
            return owner;
        }
    }

    public int Priority
    {
        get
        {
            return Rank;
        }
    }
}
