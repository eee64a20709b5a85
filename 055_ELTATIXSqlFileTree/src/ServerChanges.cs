using System.Collections.Concurrent;

namespace ELTATIX.SqlFileTree;

/// <summary>
/// The changes found between the local and the server trees, in the order they were found, with
/// the number of bytes they will move.
/// </summary>
public class ServerChanges
{
    private long m_lastKey;
    private long m_bytesToSync;

    /// <summary>
    /// The changes keyed by the UTC ticks of the moment each was added (made unique and rising).
    /// </summary>
    public ConcurrentDictionary<long, FileSystemEventArgs> Changes { get; } = new();

    public bool IsEmpty => Changes.IsEmpty;

    /// <summary>
    /// Sum of the sizes given with the changes; a change that shrinks a file gives a negative size.
    /// </summary>
    public long BytesToSync => Interlocked.Read(ref m_bytesToSync);

    public void Add(FileSystemEventArgs change, long size)
    {
        long key, last;
        do
        {
            last = Interlocked.Read(ref m_lastKey);
            key = Math.Max(DateTime.UtcNow.Ticks, last + 1);
        }
        while (Interlocked.CompareExchange(ref m_lastKey, key, last) != last);

        Changes[key] = change;
        Interlocked.Add(ref m_bytesToSync, size);
    }

    public void Clear()
    {
        Changes.Clear();
        Interlocked.Exchange(ref m_bytesToSync, 0);
    }
}
