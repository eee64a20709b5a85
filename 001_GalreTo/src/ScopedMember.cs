/// <summary>
/// Pairs a read-only offset with a Symbol kind and an AdaptiveIntMap scope. Kind and Scope are
/// writable fields, and KindValue returns Kind's current value.
/// </summary>
internal class ScopedMember
{
	
    private int offset;

    internal Symbol Kind;

    internal AdaptiveIntMap Scope;

    public ScopedMember(int offset, Symbol kind, AdaptiveIntMap scope)
        : base()
    {
        this.offset = offset;
        Kind = kind;
        Scope = scope;
    }

    public int Offset
    {
        get
        {
            return offset;
        }
    }

    public Symbol KindValue
    {
        get
        {
            return Kind;
        }
    }
}
