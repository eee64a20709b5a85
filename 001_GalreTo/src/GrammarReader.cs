/*
 * Parses a binary grammar-table stream into symbols, character sets, rules, DFA states and LALR
 * states, all inside the constructor. The stream opens with a zero-terminated string that must
 * equal one obtained from SytaRa.License.Handler.GetValue, followed by records. Each record header
 * sets m_entryCount, and every typed Read*Entry checks a type byte, decrements that count and
 * refuses to read once it reaches zero. The table-counts record must come first because it
 * allocates the arrays the other records fill. Symbols must precede rules and LALR states, and
 * char sets must precede DFA states, because their indexes are resolved as they are read. After
 * the last record, the initial DFA state is fixed and every DFA target index is replaced by its
 * state object.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

/// <summary>
/// Reads compiled grammar tables from a binary stream.
/// </summary>
internal class GrammarReader
{
    public const string FileHeader = "GOLD Parser Tables/v1.0";

    private string m_name;
    private string m_version;
    private string m_author;
    private string m_about;
    private int m_startSymbolIndex;
    private bool m_caseSensitive;
    /// <summary>
    /// Indexed by each symbol's own index as read from its record; sized by ReadTableCounts.
    /// </summary>
    private IQlvUQlLul[] m_symbols;
    private string[] m_charSets;
    internal IOQvQvluu[] Rules;
    internal vQLIIUOIv[] DfaStates;
    internal vQiIoUQvI[] LalrStates;
    internal int InitialDfaStateIndex;
    /// <summary>
    /// Resolved once at the end of Load; InitialLalrState is instead looked up on each access.
    /// </summary>
    internal vQLIIUOIv m_initialDfaState;
    internal int InitialLalrStateIndex;
    private BinaryReader m_reader;
    /// <summary>
    /// Entries still unread in the current record; the typed entry readers decrement it, and
    /// ReadEntryType throws once it is zero.
    /// </summary>
    private int m_entryCount;
    internal IQlvUQlLul ErrorSymbol;
    internal IQlvUQlLul m_endSymbol;

    /// <summary>
    /// Parsing happens here, so an instance exists only after a full load. A bad entry type, record
    /// or header raises FileLoadException; a truncated stream surfaces from BinaryReader's read
    /// methods.
    /// </summary>
    public GrammarReader(BinaryReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2355, Assembly.GetExecutingAssembly()));

        m_reader = reader;
        Load();
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }

    public string Version
    {
        get
        {
            return m_version;
        }
    }

    public string Author
    {
        get
        {
            return m_author;
        }
    }

    public string About
    {
        get
        {
            return m_about;
        }
    }

    public IQlvUQlLul StartSymbol
    {
        get
        {
            // Looked up on each access, using the index from the parameters record.
            return m_symbols[m_startSymbolIndex];
        }
    }

    public bool CaseSensitive
    {
        get
        {
            return m_caseSensitive;
        }
    }

    public vQLIIUOIv InitialDfaState
    {
        get
        {
            return m_initialDfaState;
        }
    }

    public vQiIoUQvI InitialLalrState
    {
        get
        {
            return LalrStates[InitialLalrStateIndex];
        }
    }

    public IQlvUQlLul EndSymbol
    {
        get
        {
            return m_endSymbol;
        }
    }

    private void Load()
    {
        if (ReadRawString() != SytaRa.License.Handler.GetValue<string>(2582, Assembly.GetExecutingAssembly()))
            throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(232, Assembly.GetExecutingAssembly())));

        // BinaryReader.PeekChar returns -1 at end of stream; each pass consumes one whole record.
        while (m_reader.PeekChar() != -1)
        {
            RecordType recordType = ReadRecordHeader();
            switch (recordType)
            {
                case RecordType.CharSet:
                    ReadCharSet();
                    break;

                case RecordType.DfaState:
                    ReadDfaState();
                    break;

                case RecordType.Initial:
                    ReadInitialStates();
                    break;

                case RecordType.LalrState:
                    ReadLalrState();
                    break;

                case RecordType.Rule:
                    ReadRule();
                    break;

                case RecordType.Symbol:
                    ReadSymbol();
                    break;

                case RecordType.Parameters:
                    ReadParameters();
                    break;

                case RecordType.TableCounts:
                    ReadTableCounts();
                    break;

                default:
                    throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(277, Assembly.GetExecutingAssembly())));
            }
        }

        // Needs the initial-states record and a DFA state at that index. Transitions are resolved
        // only after every DFA state exists, because an edge may point to a state read later.
        m_initialDfaState = DfaStates[InitialDfaStateIndex];
        ResolveDfaTransitions();
    }

    private RecordType ReadRecordHeader()
    {
        // A header is one raw marker byte compared with a looked-up integer, then a raw 16-bit
        // entry count, then the record type as a byte entry, which itself uses up one of the
        // counted entries.
        char recordStart = (char)ReadRawByte();
        if (recordStart == SytaRa.License.Handler.GetValue<int>(1884, Assembly.GetExecutingAssembly()))
        {
            m_entryCount = ReadRawUInt16();
            return (RecordType)ReadByteEntry();
        }

        throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(3061, Assembly.GetExecutingAssembly())));
    }

    private void ReadParameters()
    {
        // Fixed order: four strings, a boolean, then the start symbol index.
        m_name = ReadStringEntry();
        m_version = ReadStringEntry();
        m_author = ReadStringEntry();
        m_about = ReadStringEntry();
        m_caseSensitive = ReadBooleanEntry();
        m_startSymbolIndex = ReadIntegerEntry();
    }

    private void ReadTableCounts()
    {
        // Allocation order is symbols, char sets, rules, DFA states, then LALR states. A later
        // record whose index is outside these sizes fails on the array store.
        m_symbols = new IQlvUQlLul[ReadIntegerEntry()];
        m_charSets = new string[ReadIntegerEntry()];
        Rules = new IOQvQvluu[ReadIntegerEntry()];
        DfaStates = new vQLIIUOIv[ReadIntegerEntry()];
        LalrStates = new vQiIoUQvI[ReadIntegerEntry()];
    }

    private void ReadInitialStates()
    {
        InitialDfaStateIndex = ReadIntegerEntry();
        InitialLalrStateIndex = ReadIntegerEntry();
    }

    private void ReadSymbol()
    {
        int index = ReadIntegerEntry();
        string name = ReadStringEntry();
        iULiulLULI symbolType = (iULiulLULI)ReadIntegerEntry();
        IQlvUQlLul symbol = new IQlvUQlLul(index, name, symbolType);

        // Only these two symbol types are captured; every symbol is stored in m_symbols below.
        if (symbolType == iULiulLULI.OlOOUIiQLl)
        {
            m_endSymbol = symbol;
        }
        else if (symbolType == iULiulLULI.IULLIlOIUl)
        {
            ErrorSymbol = symbol;
        }

        m_symbols[index] = symbol;
    }

    private void ReadCharSet()
    {
        // C# evaluates the index expression before the right-hand side, so the integer entry is
        // read before the string.
        m_charSets[ReadIntegerEntry()] = ReadStringEntry();
    }

    private void ReadRule()
    {
        int index = ReadIntegerEntry();
        IQlvUQlLul head = m_symbols[ReadIntegerEntry()];
        // After the index, head and empty entries, the remaining count is the rule length.
        // Example: a header count of 6 leaves 5 after the type byte, and 2 after those three
        // reads, so the rule has two symbols.
        SkipEmptyEntry();

        IQlvUQlLul[] symbols = new IQlvUQlLul[m_entryCount];
        for (int i = 0; i < symbols.Length; i++)
        {
            symbols[i] = m_symbols[ReadIntegerEntry()];
        }

        Rules[index] = new IOQvQvluu(index, head, symbols);
    }

    private void ReadDfaState()
    {
        int index = ReadIntegerEntry();
        IQlvUQlLul acceptSymbol = null;
        // The integer after the flag is always present; it is the accept symbol index only when
        // the flag is set, and is otherwise read and discarded.
        bool accepting = ReadBooleanEntry();
        if (accepting)
        {
            acceptSymbol = m_symbols[ReadIntegerEntry()];
        }
        else
        {
            ReadIntegerEntry();
        }
        SkipEmptyEntry();

        // Each edge takes three entries: char set index, target index and an empty entry. Example:
        // 6 remaining entries give 2 edges.
        Edge[] edges = new Edge[m_entryCount / 3];
        for (int i = 0; i < edges.Length; i++)
        {
            // Edge is a struct, so assigning through edges[i] writes into the array element
            // itself.
            edges[i].CharSetIndex = ReadIntegerEntry();
            edges[i].TargetIndex = ReadIntegerEntry();
            SkipEmptyEntry();
        }

        // Targets in this map are still integer indexes until ResolveDfaTransitions runs.
        IntegerMap transitions = BuildTransitionMap(edges);
        DfaStates[index] = new vQLIIUOIv(index, acceptSymbol, transitions);
    }

    private void ReadLalrState()
    {
        int index = ReadIntegerEntry();
        SkipEmptyEntry();

        // Each action takes four entries: symbol, action type, target and an empty entry. Example:
        // 8 remaining entries give 2 actions.
        QOoUuQoool[] actions = new QOoUuQoool[m_entryCount / 4];
        for (int i = 0; i < actions.Length; i++)
        {
            IQlvUQlLul symbol = m_symbols[ReadIntegerEntry()];
            oUIvUiQo actionType = (oUIvUiQo)ReadIntegerEntry();
            int target = ReadIntegerEntry();
            SkipEmptyEntry();
            actions[i] = new QOoUuQoool(i, symbol, actionType, target);
        }

        // One slot per symbol, filled at the position given by actions[i].vIuilioOvl.UuQoUvvvQl. A
        // later action with the same value overwrites an earlier one, and slots with no action
        // stay null.
        QOoUuQoool[] actionsBySymbol = new QOoUuQoool[m_symbols.Length];
        for (int i = 0; i < actions.Length; i++)
        {
            actionsBySymbol[actions[i].vIuilioOvl.UuQoUvvvQl] = actions[i];
        }

        LalrStates[index] = new vQiIoUQvI(index, actions, actionsBySymbol);
    }

    /// <summary>
    /// Maps each character code of an edge's char set to that edge's target index. The loop runs
    /// from the last edge to the first, so when two sets share a character, the lowest-numbered
    /// edge writes last and wins.
    /// </summary>
    private IntegerMap BuildTransitionMap(Edge[] edges)
    {
        IntegerMap map = new IntegerMap();
        int i = edges.Length;
        while (--i >= 0)
        {
            string chars = m_charSets[edges[i].CharSetIndex];
            for (int j = 0; j < chars.Length; j++)
            {
                map[chars[j]] = edges[i].TargetIndex;
            }
        }
        return map;
    }

    private void SkipEmptyEntry()
    {
        if (ReadEntryType() != EntryType.Empty)
            throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(3048, Assembly.GetExecutingAssembly())));

        // Every typed read consumes one counted entry, keeping the record count exact.
        m_entryCount--;
    }

    private string ReadStringEntry()
    {
        if (ReadEntryType() != EntryType.String)
            throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(85, Assembly.GetExecutingAssembly())));

        m_entryCount--;
        return ReadRawString();
    }

    private int ReadIntegerEntry()
    {
        if (ReadEntryType() != EntryType.Integer)
            throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(2116, Assembly.GetExecutingAssembly())));

        m_entryCount--;
        return ReadRawUInt16();
    }

    private byte ReadByteEntry()
    {
        if (ReadEntryType() != EntryType.Byte)
            throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(3284, Assembly.GetExecutingAssembly())));

        m_entryCount--;
        return ReadRawByte();
    }

    private bool ReadBooleanEntry()
    {
        if (ReadEntryType() != EntryType.Boolean)
            throw new FileLoadException(MessageFormatter.Format(SytaRa.License.Handler.GetValue<string>(1169, Assembly.GetExecutingAssembly())));

        m_entryCount--;
        return ReadRawBoolean();
    }

    /// <summary>
    /// Guards against reading past the entries declared in the record header.
    /// </summary>
    private EntryType ReadEntryType()
    {
        if (m_entryCount == 0)
            throw new FileLoadException(MessageFormatter.Format("Grammar_NoEntry"));

        return (EntryType)ReadRawByte();
    }

    /// <summary>
    /// Reads 16-bit units until a zero unit, which is not appended; a leading zero gives an empty
    /// string.
    /// </summary>
    private string ReadRawString()
    {
        StringBuilder sb = new StringBuilder();
        for (char c = (char)ReadRawUInt16(); c != 0; c = (char)ReadRawUInt16())
        {
            sb.Append(c);
        }
        return sb.ToString();
    }

    private int ReadRawUInt16()
    {
        return m_reader.ReadUInt16();
    }

    private byte ReadRawByte()
    {
        return m_reader.ReadByte();
    }

    private bool ReadRawBoolean()
    {
        // Only a byte equal to 1 is true; 0, 2 or any other value is false.
        return ReadRawByte() == 1;
    }

    /// <summary>
    /// Rewrites each state's map, read through UiUvUiuUv, in place. A nonnegative target becomes
    /// the vQLIIUOIv at that index, and a negative one becomes null. Overwriting an existing key
    /// keeps its position in IntegerMap's sorted storage, so walking positions downward while
    /// assigning is stable.
    /// </summary>
    private void ResolveDfaTransitions()
    {
        vQLIIUOIv[] states = DfaStates;
        foreach (vQLIIUOIv state in states)
        {
            IntegerMap transitions = state.UiUvUiuUv;
            int i = transitions.Count;
            while (--i >= 0)
            {
                int key = transitions.GetKey(i);
                object value = transitions[key];
                if (value != null)
                {
                    int targetIndex = (int)value;
                    if (targetIndex >= 0)
                    {
                        transitions[key] = states[targetIndex];
                    }
                    else
                    {
                        transitions[key] = null;
                    }
                }
            }
            // Switching to read-only lets IntegerMap move the entries into its compact lookup
            // storage.
            transitions.ReadOnly = true;
        }
    }

    private struct Edge
    {
        public int CharSetIndex;
        public int TargetIndex;
    }

    /// <summary>
    /// The byte entry after each header is matched against these values; any unlisted value reaches
    /// the default case in Load and throws.
    /// </summary>
    private enum RecordType
    {
        Parameters = 80,
        TableCounts = 84,
        Initial = 73,
        Symbol = 83,
        CharSet = 67,
        Rule = 82,
        DfaState = 68,
        LalrState = 76,
        Comment = 33,
    }

    /// <summary>
    /// Compared with the raw byte that precedes every entry.
    /// </summary>
    private enum EntryType
    {
        Empty = 69,
        Integer = 73,
        String = 83,
        Boolean = 66,
        Byte = 98,
    }
}
