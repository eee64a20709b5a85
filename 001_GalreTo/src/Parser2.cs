/*
 * Defines the node types for parsed expressions (function calls, aggregate calls, literal values
 * and nested tuples), along with the lookup tables, enumerations and language classes that go with
 * them. Each node builds its DisplayName by joining the DisplayName of its children, which are
 * held in NodeCollection. The collection properties are created on first read, so callers reading
 * them never get null. Fixed display text comes from numbered Handler.GetValue lookups against the
 * executing assembly rather than inline literals. Two DynamicSyntaxLanguage subclasses differ only
 * in the suffix added to the assembly name they pass to the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Code;
using ActiproSoftware.SyntaxEditor;
using System.Reflection;
using System.Text;
using System.Configuration.Assemblies;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.CodeDom;
using System.Web;
using GalreTo.Runtime;
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using System.Xml.Schema;
using System.Data;
using SytaRa.License;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using System.Runtime.CompilerServices;

/// <summary>
/// Each static table starts out null, so any code that reads it must run after it has been
/// assigned. Each table maps a string to an int.
/// </summary>
class KeywordTables
{
    internal static Dictionary<string, int> Functions;
    internal static Dictionary<string, int> Types;
    internal static Dictionary<string, int> Operators;
    internal static Dictionary<string, int> Constants;
    internal static Dictionary<string, int> Keywords;
    internal static Dictionary<string, int> Aliases;
}
/// <summary>
/// Implements IOrderedArguments, so callers can reach OrderByArguments through the interface
/// without knowing the concrete node type.
/// </summary>
class FunctionCall : ClauseBase, IOrderedArguments
{
    private NodeCollection arguments;
    private NodeCollection orderByArguments;
    /// <summary>
    /// Passes true and the raw text to the base class, and leaves the expression, partition and
    /// alias null. orderByArguments stays null until OrderByArguments is first read.
    /// </summary>
    internal FunctionCall(NodeCollection arguments, String text)
        : base(null, null, true, text, null)
    {
        this.arguments = arguments;
    }
    /// <summary>
    /// Passes the expression, partition arguments and alias to the base class with false in place
    /// of raw text. Either collection argument may be null, and the lazy getters below replace a
    /// null with an empty collection.
    /// </summary>
    internal FunctionCall(NodeCollection arguments, NodeCollection partitionArguments, OperationExpression expression, NodeCollection orderByArguments, String alias)
        : base(expression, partitionArguments, false, null, alias)
    {
        this.arguments = arguments;
        this.orderByArguments = orderByArguments;
    }
    /// <summary>
    /// Creates an empty collection on first read and stores it, so later reads return the same
    /// instance. Items added through it therefore persist.
    /// </summary>
    public NodeCollection OrderByArguments
    {
        get
        {
            if (this.orderByArguments == null)
            {
                this.orderByArguments = new NodeCollection();
            }
            return this.orderByArguments;
        }
    }
    public NodeCollection Arguments
    {
        get
        {
            if (this.arguments == null)
            {
                this.arguments = new NodeCollection();
            }
            return this.arguments;
        }
    }
    /// <summary>
    /// The text is assembled in order: a fixed prefix, then the argument list, then the OviIovUol
    /// elements, then the OQIoUOUOu or UUQiIuluQ part, and finally uoUlQuiOo wrapped in two
    /// delimiter characters. Reading this property creates Arguments if it was null.
    /// </summary>
    public override string DisplayName
    {
        get
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(Handler.GetValue<string>(2585, Assembly.GetExecutingAssembly()));
            bool first = true;
            // The opening and closing texts are added only when there is at least one argument, so
            // a call with no arguments shows just the prefix. For example, two arguments a and b
            // give the prefix, the opening text, a, the separator, b, and the closing text.
            if (this.Arguments.Count > 0)
            {
                builder.Append(Handler.GetValue<string>(2503, Assembly.GetExecutingAssembly()));
                // foreach casts each element to DisplayItem, so every argument must be a
                // DisplayItem or this throws InvalidCastException.
                foreach (DisplayItem item in this.Arguments)
                {
                    if (first == false)
                    {
                        builder.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                    }
                    else
                    {
                        first = false;
                    }
                    builder.Append(item.DisplayName);
                }
                builder.Append(Handler.GetValue<string>(2145, Assembly.GetExecutingAssembly()));
            }
            // Checking for null first keeps a null inherited collection from throwing. Here count
            // plays the role that first plays above: the separator goes before every element
            // except the first.
            if (this.OviIovUol != null && this.OviIovUol.Count > 0)
            {
                int count = 0;
                builder.Append(Handler.GetValue<string>(2815, Assembly.GetExecutingAssembly()));
                foreach (DisplayElement element in this.OviIovUol)
                {
                    if (count > 0)
                    {
                        builder.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                    }
                    builder.Append(element.DisplayName);
                    count++;
                }
            }
            // When OQIoUOUOu is true, UUQiIuluQ is not shown even if it is set, because the two
            // branches exclude each other.
            if (this.OQIoUOUOu)
            {
                builder.Append(Handler.GetValue<string>(3182, Assembly.GetExecutingAssembly()));
                this.liLQOOOOll(builder);
            }
            else if (this.UUQiIuluQ != null)
            {
                builder.Append(Handler.GetValue<string>(2016, Assembly.GetExecutingAssembly()));
                builder.Append(this.UUQiIuluQ.DisplayName);
            }
            // Values from Handler.GetValue<int> are cast to char, so each lookup here must yield a
            // valid UTF-16 code unit.
            if (!string.IsNullOrEmpty(this.uoUlQuiOo))
            {
                builder.Append((char)Handler.GetValue<int>(1961, Assembly.GetExecutingAssembly()));
                builder.Append(this.uoUlQuiOo);
                builder.Append((char)Handler.GetValue<int>(2017, Assembly.GetExecutingAssembly()));
            }
            return builder.ToString();
        }
    }
}
/// <summary>
/// index, symbol and joinKind are fixed at construction. position is an internal field, so code in
/// the same assembly can change it later, and Position always returns its current value.
/// </summary>
class ColumnInfo
{
    private int index;
    private GrammarSymbol symbol;
    private JoinKind joinKind;
    internal int position;
    public ColumnInfo(int index, GrammarSymbol symbol, JoinKind joinKind, int position)
    {
        this.index = index;
        this.symbol = symbol;
        this.joinKind = joinKind;
        this.position = position;
    }
    public int Index
    {
        get
        {
            return index;
        }
    }
    public GrammarSymbol Symbol
    {
        get
        {
            return symbol;
        }
    }
    public JoinKind Join
    {
        get
        {
            return joinKind;
        }
    }
    public int Position
    {
        get
        {
            return position;
        }
    }
}
/// <summary>
/// Follows the same layout as FunctionCall, but uses WindowArguments instead of Arguments and has
/// no OviIovUol section. It does not implement IOrderedArguments.
/// </summary>
class AggregateCall : ClauseBase
{
    private NodeCollection windowArguments;
    internal AggregateCall(NodeCollection windowArguments, String text)
        : base(null, null, true, text, null)
    {
        this.windowArguments = windowArguments;
    }
    internal AggregateCall(NodeCollection windowArguments, NodeCollection partitionArguments, OperationExpression expression, String alias)
        : base(expression, partitionArguments, false, null, alias)
    {
        this.windowArguments = windowArguments;
    }
    public NodeCollection WindowArguments
    {
        get
        {
            if (this.windowArguments == null)
            {
                this.windowArguments = new NodeCollection();
            }
            return this.windowArguments;
        }
    }
    /// <summary>
    /// The output is the same as FunctionCall.DisplayName except for the prefix lookup and the
    /// missing OviIovUol section. This getter creates WindowArguments if it was null.
    /// </summary>
    public override string DisplayName
    {
        get
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(Handler.GetValue<string>(202, Assembly.GetExecutingAssembly()));
            bool first = true;
            if (this.WindowArguments.Count > 0)
            {
                builder.Append(Handler.GetValue<string>(2503, Assembly.GetExecutingAssembly()));
                foreach (DisplayItem item in this.WindowArguments)
                {
                    if (first == false)
                    {
                        builder.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                    }
                    else
                    {
                        first = false;
                    }
                    builder.Append(item.DisplayName);
                }
                builder.Append(Handler.GetValue<string>(2145, Assembly.GetExecutingAssembly()));
            }
            if (this.OQIoUOUOu)
            {
                builder.Append(Handler.GetValue<string>(3182, Assembly.GetExecutingAssembly()));
                this.liLQOOOOll(builder);
            }
            else if (this.UUQiIuluQ != null)
            {
                builder.Append(Handler.GetValue<string>(2016, Assembly.GetExecutingAssembly()));
                builder.Append(this.UUQiIuluQ.DisplayName);
            }
            if (!string.IsNullOrEmpty(this.uoUlQuiOo))
            {
                builder.Append((char)Handler.GetValue<int>(1961, Assembly.GetExecutingAssembly()));
                builder.Append(this.uoUlQuiOo);
                builder.Append((char)Handler.GetValue<int>(2017, Assembly.GetExecutingAssembly()));
            }
            return builder.ToString();
        }
    }
}
interface INameLookup
{
    bool Contains(string name);
}
/// <summary>
/// Wraps a PropertyInfo and reads its ModelValueAttribute only once, on demand.
/// </summary>
class PropertyMetadata
{
    private PropertyInfo property;
    private ModelValueAttribute valueAttribute;
    public PropertyMetadata(PropertyInfo property)
    {
        this.property = property;
    }
    public PropertyInfo Property
    {
        get
        {
            return property;
        }
    }
    /// <summary>
    /// If the property carries no ModelValueAttribute, a default instance is created and cached.
    /// This property therefore never returns null, and the attribute lookup runs at most once per
    /// instance.
    /// </summary>
    public ModelValueAttribute ValueAttribute
    {
        get
        {
            if (this.valueAttribute == null)
            {
                this.valueAttribute = AssemblyUtilities.GetAttribute<ModelValueAttribute>(property);
                if (this.valueAttribute == null)
                {
                    this.valueAttribute = new ModelValueAttribute();
                }
            }
            return this.valueAttribute;
        }
    }
}
class DefaultSyntaxLanguage : DynamicSyntaxLanguage
{
    /// <summary>
    /// The language key is the executing assembly's simple name plus a looked-up suffix.
    /// AlternateSyntaxLanguage builds its key the same way from a different lookup.
    /// </summary>
    public DefaultSyntaxLanguage()
        : base(Assembly.GetExecutingAssembly(), Assembly.GetExecutingAssembly().GetName().Name + Handler.GetValue<string>(1980, Assembly.GetExecutingAssembly()), 0)
    {
    }
}
/// <summary>
/// A non-generic wrapper over ArrayList. Add rejects null, and AddRange copies only from another
/// NodeCollection, so every stored item is a non-null DisplayElement and the indexer's cast holds.
/// </summary>
[TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
sealed class NodeCollection : ICollection, IEnumerable
{
    private readonly ArrayList items;
    internal NodeCollection()
    {
        this.items = new ArrayList();
    }
    /// <summary>
    /// A null comparer makes ArrayList use its default comparer, so every item must implement
    /// IComparable or the sort throws InvalidOperationException.
    /// </summary>
    public void Sort()
    {
        this.SortWith(null);
    }
    public void SortWith(IComparer comparer)
    {
        this.items.Sort(comparer);
    }
    [IndexerName("Item")]
    public DisplayElement this[int index]
    {
        get
        {
            return (DisplayElement)this.items[index];
        }
    }
    public void Add(DisplayElement syntaxNode)
    {
        if (syntaxNode == null)
        {
            throw new ArgumentNullException("syntaxNode");
        }
        this.items.Add(syntaxNode);
    }
    /// <summary>
    /// Items are appended in the source's enumeration order, and the source is left unchanged. Only
    /// the source reference itself is checked for null, since its items already passed Add's check.
    /// </summary>
    internal void AddRange(NodeCollection nodes)
    {
        if (nodes == null)
        {
            throw new ArgumentNullException(Handler.GetValue<string>(1479, Assembly.GetExecutingAssembly()));
        }
        foreach (DisplayElement node in nodes)
        {
            this.items.Add(node);
        }
    }
    public int Count
    {
        get
        {
            return this.items.Count;
        }
    }
    public IEnumerator GetEnumerator()
    {
        return this.items.GetEnumerator();
    }
    void ICollection.CopyTo(Array array, int index)
    {
        this.items.CopyTo(array, index);
    }
    /// <summary>
    /// Goes through the explicit ICollection.CopyTo to ArrayList.CopyTo. That call throws if the
    /// array is null or has fewer than index + Count free slots.
    /// </summary>
    public void CopyTo2(DisplayElement[] array, int index)
    {
        ((ICollection)this).CopyTo(array, index);
    }
    /// <summary>
    /// A plain ArrayList reports false here, so callers must lock SyncRoot themselves for shared
    /// access.
    /// </summary>
    bool ICollection.IsSynchronized
    {
        get
        {
            return this.items.IsSynchronized;
        }
    }
    object ICollection.SyncRoot
    {
        get
        {
            return this.items.SyncRoot;
        }
    }
}
interface IOrderedArguments
{
    NodeCollection OrderByArguments
    {
        get;
    }
}
/// <summary>
/// Holds a single constant value. The setter is private, so the value is set only once, by the
/// constructor.
/// </summary>
class LiteralNode : OperationExpression
{
    private object value;
    internal LiteralNode(object value)
        : base(null, GalreTo.Model.Code.ExpressionType.Value, null)
    {
        this.Value = value;
    }
    public object Value
    {
        get
        {
            return this.value;
        }
        private set
        {
            this.value = value;
        }
    }
    public override string DisplayName
    {
        get
        {
            // A null Value returns fixed text early; without this check, Value.GetType() below
            // would throw.
            if (this.Value == null)
            {
                return Handler.GetValue<string>(1989, Assembly.GetExecutingAssembly());
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Numbers and booleans go through StringBuilder.Append(object), which uses ToString
            // with the current culture. So 42 shows as 42, true as True, and 1.5 may show as 1,5
            // in some cultures.
            TypeCode typeCode = Type.GetTypeCode(Value.GetType());
            switch (typeCode)
            {
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    builder.Append(Value);
                    break;
                // Char and String values are wrapped in the same delimiter character, so 'x' and
                // "x" display identically.
                case TypeCode.Char:
                    builder.Append((char)Handler.GetValue<int>(2876, Assembly.GetExecutingAssembly()));
                    builder.Append(Value);
                    builder.Append((char)Handler.GetValue<int>(2876, Assembly.GetExecutingAssembly()));
                    break;
                // A DateTime is wrapped in its own delimiter and formatted by its default
                // ToString, which also depends on the current culture.
                case TypeCode.DateTime:
                    builder.Append((char)Handler.GetValue<int>(2600, Assembly.GetExecutingAssembly()));
                    builder.Append(Value);
                    builder.Append((char)Handler.GetValue<int>(2600, Assembly.GetExecutingAssembly()));
                    break;
                case TypeCode.DBNull:
                    builder.Append(Handler.GetValue<string>(95, Assembly.GetExecutingAssembly()));
                    break;
                case TypeCode.Empty:
                    builder.Append(Handler.GetValue<string>(773, Assembly.GetExecutingAssembly()));
                    break;
                case TypeCode.String:
                    builder.Append((char)Handler.GetValue<int>(2876, Assembly.GetExecutingAssembly()));
                    builder.Append(Value);
                    builder.Append((char)Handler.GetValue<int>(2876, Assembly.GetExecutingAssembly()));
                    break;
                // Guid has no TypeCode of its own and arrives here as Object. It is formatted with
                // a looked-up format string, while any other object uses its own ToString.
                case TypeCode.Object:
                    if (this.Value is Guid)
                    {
                        builder.Append(((Guid)Value).ToString(Handler.GetValue<string>(886, Assembly.GetExecutingAssembly())));
                    }
                    else
                    {
                        builder.Append(Value);
                    }
                    break;
            }
            return builder.ToString();
        }
    }
}
/// <summary>
/// Represents a tuple. Its children may themselves be CompositeNodes, and Flattened expands those
/// into a single list.
/// </summary>
class CompositeNode : OperationExpression
{
    internal NodeCollection children;
    private NodeCollection flattened;
    internal CompositeNode()
        : base(null, GalreTo.Model.Code.ExpressionType.Tuple, null)
    {
        this.children = new NodeCollection();
    }
    /// <summary>
    /// Built once on the first read and then cached. Children added after that do not appear in
    /// Flattened or DisplayName.
    /// </summary>
    public NodeCollection Flattened
    {
        get
        {
            if (this.flattened == null)
            {
                this.flattened = new NodeCollection();
                this.Flatten(this.flattened);
            }
            return this.flattened;
        }
    }
    /// <summary>
    /// Walks depth-first and keeps order. For example, children [a, (b, (c)), d] produce [a, b, c,
    /// d], so a nested tuple never appears in the result itself.
    /// </summary>
    private void Flatten(NodeCollection target)
    {
        foreach (DisplayElement child in this.children)
        {
            CompositeNode composite = child as CompositeNode;
            if (composite != null)
            {
                composite.Flatten(target);
            }
            else
            {
                target.Add(child);
            }
        }
    }
    /// <summary>
    /// Uses the same opening, separator and closing lookups as the FunctionCall argument list. Each
    /// flattened item must be an OperationExpression, since the loop casts to it. An empty tuple
    /// gives just the opening and closing texts.
    /// </summary>
    public override string DisplayName
    {
        get
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(Handler.GetValue<string>(2503, Assembly.GetExecutingAssembly()));
            bool first = true;
            foreach (OperationExpression item in this.Flattened)
            {
                if (first == false)
                {
                    builder.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                }
                else
                {
                    first = false;
                }
                builder.Append(item.DisplayName);
            }
            builder.Append(Handler.GetValue<string>(2145, Assembly.GetExecutingAssembly()));
            return builder.ToString();
        }
    }
}
class AlternateSyntaxLanguage : DynamicSyntaxLanguage
{
    public AlternateSyntaxLanguage()
        : base(Assembly.GetExecutingAssembly(), Assembly.GetExecutingAssembly().GetName().Name + Handler.GetValue<string>(3425, Assembly.GetExecutingAssembly()), 0)
    {
    }
}
/// <summary>
/// Values are set explicitly and do not follow declaration order (Equals is 1791, below Percent at
/// 1792, and Type at 3000 sits between Operator and Parameter). Code should compare by name, not
/// rely on declaration position.
/// </summary>
internal enum TokenKind
{
    None = 0,
    Identifier = 1000,
    Select = 1010,
    From = 1014,
    Where = 1015,
    GroupBy = 1050,
    Having = 1100,
    OrderBy = 1105,
    Union = 1200,
    Intersect = 1250,
    Except = 1300,
    Literal = 1400,
    Number = 1500,
    String = 1600,
    Constant = 1700,
    Dot = 1750,
    OpenParen = 1760,
    CloseParen = 1770,
    Star = 1780,
    Plus = 1781,
    Minus = 1785,
    Slash = 1790,
    Percent = 1792,
    Equals = 1791,
    LessThan = 1850,
    GreaterThan = 1851,
    Ascending = 1900,
    Descending = 1950,
    Operator = 2000,
    Type = 3000,
    Parameter = 2100,
    Variable = 2200,
    Function = 2300,
    Keyword = 2400,
    Comment = 10000,
    Error = 10001,
    EndOfFile = 10002,
    Unknown = 10003,
    Placeholder = 10004,
}
internal enum SortMode
{
    Default = 0,
    Manual = 1,
    Never = 2,
    Always = 3,
    Once = 4,
    Daily = 5,
    Weekly = 6,
    Monthly = 7,
    // Members the callers use that the enumeration lacked (values after the existing ones).
    Epsilon = 9
}
/// <summary>
/// Values rise from Or at 1 through And and Not to the comparison levels and Like at 10, with None
/// at 0.
/// </summary>
internal enum Precedence
{
    None = 0,
    Or = 1,
    And = 2,
    Not = 3,
    Equal = 4,
    NotEqual = 5,
    Less = 6,
    LessOrEqual = 7,
    Greater = 8,
    GreaterOrEqual = 9,
    Like = 10,
}
/// <summary>
/// None at 0 is the default(JoinKind) value, so a ColumnInfo built without an explicit join kind
/// carries None.
/// </summary>
internal enum JoinKind
{
    None = 0,
    Inner = 1,
    Left = 2,
    Right = 3,
    Full = 4,
    Cross = 5,
}
interface IComparableNode
{
    int CompareTo(GalreTo.Model.Node other);
}
/// <summary>
/// Takes the parser together with the start offset and length of one line.
/// </summary>
delegate void ParseLineHandler(TokenParser parser, int lineStart, int lineLength);
