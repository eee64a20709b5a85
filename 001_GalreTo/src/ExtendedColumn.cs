/*
 * Wraps a token and an optional prefix token, both of type vLuUlvOOOl, plus an optional
 * MethodParameter, and builds display text from them. HasFunctionPrefix, IsQualified and IsOuter
 * read the prefix's LuOIilUlQl flag or the token's ULiOULOuv text, and each returns false when the
 * token it reads is null.
 */
using GalreTo.Model.Code;

internal class ExtendedColumn : QOliiIiIU
{
    internal MethodParameter Parameter;

    private vLuUlvOOOl _token;

    private vLuUlvOOOl _prefix;

    public vLuUlvOOOl Token
    {
        get
        {
            return _token;
        }
        private set
        {
            _token = value;
        }
    }

    public bool HasFunctionPrefix
    {
        get
        {
            if (Prefix != null)
            {
                return Prefix.LuOIilUlQl;
            }
            return false;
        }
    }

    public bool IsQualified
    {
        get
        {
            if (Token != null)
            {
                // Any dot anywhere in the text counts, so "t.Name" gives true and "Name" gives
                // false.
                return Token.ULiOULOuv.IndexOf('.') >= 0;
            }
            return false;
        }
    }

    public bool IsOuter
    {
        get
        {
            if (Token != null)
            {
                // This is a case-sensitive substring test, so lower-case "outer" does not match.
                return Token.ULiOULOuv.IndexOf("OUTER") >= 0;
            }
            return false;
        }
    }

    public vLuUlvOOOl Prefix
    {
        get
        {
            return _prefix;
        }
        private set
        {
            _prefix = value;
        }
    }

    public override string DisplayName
    {
        get
        {
            // A parameter with a ProjectEntity takes precedence over any prefix. Every branch
            // reads Token.ULiOULOuv, so Token must be non-null here.
            if (Parameter != null && Parameter.ProjectEntity != null)
            {
                return "Entity(" + Parameter.ProjectEntity.ClrFullTypeName + ").Property(" + Token.ULiOULOuv;
            }
            if (Prefix != null)
            {
                // With prefix "F" and token "x", this gives "F(x" when LuOIilUlQl is set and "F x"
                // otherwise.
                if (Prefix.LuOIilUlQl)
                {
                    return Prefix.ULiOULOuv + "(" + Token.ULiOULOuv;
                }
                return Prefix.ULiOULOuv + " " + Token.ULiOULOuv;
            }
            return Token.ULiOULOuv;
        }
    }

    /// <summary>
    /// The setters are private, so token and prefix stay fixed after construction, while the
    /// internal Parameter field can still be assigned later.
    /// </summary>
    internal ExtendedColumn(vLuUlvOOOl token, vLuUlvOOOl prefix)
    {
        Token = token;
        Prefix = prefix;
    }
}
