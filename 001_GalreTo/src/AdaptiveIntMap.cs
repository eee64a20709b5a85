/*
 * Stores object values under int keys in one of three back ends behind MapBase, and the public
 * members forward to whichever is current. It starts as a sorted array searched by binary search.
 * Setting IsCompact to true moves the entries into a key-indexed slot array or an append-only
 * array, chosen from the largest key and the entry count; setting it false moves them back into a
 * sorted array. Moving reads entries by position through GetEntry and re-adds them, and only the
 * sorted array supports removal.
 */
using System;

internal class AdaptiveIntMap
{
    private const int SlotCount = 255;
    private const int InitialCapacity = 32;
    private const int GrowthSize = 32;
    private const int CompactThreshold = 12;
    private const int MaxKeyValue = int.MaxValue;

    public AdaptiveIntMap()
    {
        this.map = new SortedArrayMap(32);
    }
    /// <summary>
    /// Can be true while the sorted array is still in use, when neither compact form qualified.
    /// </summary>
    private bool isCompact;
    private MapBase map;
    public int Count { get { return this.map.Count; } }
    private void SwitchStorage(bool compact)
    {
        int count = this.map.Count;
        MapBase newMap = this.map;
        if (compact)
        {
            // The cast holds because non-compact mode always uses a SortedArrayMap.
            SortedArrayMap sortedMap = newMap as SortedArrayMap;
            // The slot array is chosen when the largest key is at most a configured bound, since
            // it is indexed by key; otherwise the append-only form needs the entry count within
            // its own bound, and if both fail the sorted array stays.
            if (sortedMap.MaxKey <= SytaRa.License.Handler.GetValue<int>(1264, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                newMap = new SlotArrayMap();
            }
            else if (count <= SytaRa.License.Handler.GetValue<int>(1235, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                newMap = new AppendOnlyMap(this.map.Count);
            }
        }
        else
        {
            // A SortedArrayMap sized to the current count is built, and its Add restores key
            // order.
            if (!(newMap is SortedArrayMap))
            {
                newMap = new SortedArrayMap(this.map.Count);
            }
        }
        // Copy the elements to the new table
        if (newMap != this.map)
        {
            for (int i = 0; i < count; i++)
            {
                MapEntry entry = this.map.GetEntry(i);
                newMap.Add(entry.Key, entry.Value);
            }
            this.map = newMap;
        }
    }
    public bool IsCompact
    {
        get
        {
            return this.isCompact;
        }
        set
        {
            if (this.isCompact != value)
            {
                this.SwitchStorage(value);
                this.isCompact = value;
            }
        }
    }
    /// <summary>
    /// Positions follow ascending key in the sorted and slot arrays and insertion order in the
    /// append-only array.
    /// </summary>
    public int GetKeyAt(int index)
    {
        return this.map.GetEntry(index).Key;
    }
    /// <summary>
    /// Throws InvalidOperationException while either compact storage is in use, since only
    /// SortedArrayMap overrides Remove.
    /// </summary>
    public void Remove2(int key)
    {
        this.map.Remove(key);
    }
    public void Add2(int key, object value)
    {
        this.map.Add(key, value);
    }
    /// <summary>
    /// The setter adds or updates; in append-only storage each set increments Count even
    /// for an existing key.
    /// </summary>
    public object this[int key]
    {
        // Returns null both for a missing key and for a key stored with a null value.
        get { return map[key]; }
        set
        {
            this.map.Add(key, value);
        }
    }
    private struct MapEntry
    {
        internal int Key; // 32-bit key
        internal object Value;

        internal MapEntry(int key, object value)
        {
            Key = key;
            this.Value = value;
        }
    }
    private abstract class MapBase
    {
        internal int Count;
        internal abstract object this[int key] { get; }

        internal virtual void Remove(int key)
        {
            throw new InvalidOperationException();
        }
        internal abstract MapEntry GetEntry(int index);

        internal abstract void Add(int key, object value);
    }
    /// <summary>
    /// Marks empty slots, so a slot holding a stored null still counts as occupied.
    /// </summary>
    private class EmptySentinel
    {
        static internal EmptySentinel Instance = new EmptySentinel();
    }
    private class SlotArrayMap : MapBase
    {
        private object[] slots;

        internal SlotArrayMap()
        {
            slots = new object[SytaRa.License.Handler.GetValue<int>(2914, System.Reflection.Assembly.GetExecutingAssembly())];
            int i = this.slots.Length;
            while (--i >= 0)
            {
                slots[i] = EmptySentinel.Instance;
            }
        }
        internal override object this[int key]
        {
            get
            {
                if ((key >= slots.Length) || (key < 0)) return null;
                object result = slots[key];
                return result == EmptySentinel.Instance ? null : result;
            }
        }

        /// <summary>
        /// Counts occupied slots until the count reaches index; with keys 2 and 5 stored,
        /// GetEntry(1) returns key 5, and a too-large index yields a default entry.
        /// </summary>
        internal override MapEntry GetEntry(int index)
        {
            int resultEntryIndex = -1;
            for (int j = 0; j < this.slots.Length; j++)
            {
                object o = slots[j];
                if (o != EmptySentinel.Instance) resultEntryIndex++;
                if (resultEntryIndex == index)
                    return new MapEntry(j, o);
            }
            return new MapEntry(); // requested index is out of bound
        }
        /// <summary>
        /// key must be a valid slot index; Count rises only when the slot was empty, so overwriting
        /// a key leaves it unchanged.
        /// </summary>
        internal override void Add(int key, object value)
        {
            if (slots[key] == EmptySentinel.Instance) this.Count++;
            slots[key] = value;
        }
    }
    private class AppendOnlyMap : MapBase
    {
        private MapEntry[] entries;
        internal AppendOnlyMap(int capacity)
        {
            this.entries = new MapEntry[capacity];
        }

        /// <summary>
        /// Scans backwards and stops at the first key not above the requested one, relying on
        /// ascending order; with keys 3, 7, 9, a lookup of 5 passes 9 and 7 and returns null at 3.
        /// </summary>
        internal override object this[int key]
        {
            get
            {
                int index = this.Count;
                while (--index >= 0)
                {
                    MapEntry entry = this.entries[index];
                    int currentKey = entry.Key;
                    if (currentKey <= key)
                    {
                        if (currentKey == key)
                        {
                            return entry.Value;
                        }
                        else if (currentKey < key)
                        {
                            return null;
                        }
                    }
                }
                return null;
            }
        }

        internal override MapEntry GetEntry(int index)
        {
            return entries[index];
        }

        /// <summary>
        /// Appends without searching, so a key set twice takes two entries and the backward lookup
        /// finds the later one.
        /// </summary>
        internal override void Add(int key, object value)
        {
            entries[this.Count].Key = key;
            entries[this.Count].Value = value;
            this.Count++;
        }
    }
    private class SortedArrayMap : MapBase
    {
        internal MapEntry[] Entries;
        /// <summary>
        /// Key of the last entry; lookups skip the search for any larger key.
        /// </summary>
        internal int MaxKey;
        internal SortedArrayMap(int capacity)
        {
            this.Entries = new MapEntry[capacity];
        }

        internal override object this[int key]
        {
            get
            {
                // Lower-bound binary search, the same form as in IndexOfKey and FindInsertIndex:
                // it narrows to the first entry whose key is not below the requested one, then
                // checks equality.
                if (this.Count > 0 && key <= MaxKey)
                {
                    int index = this.Count - 1;
                    int min = 0;
                    do
                    {
                        int middle = (index + min) / 2;
                        if (key <= this.Entries[middle].Key)
                        {
                            index = middle;
                        }
                        else
                        {
                            min = middle + 1;
                        }
                    } while (min < index);

                    if (key == this.Entries[min].Key)
                        return this.Entries[min].Value;
                }
                return null;
            }
        }

        internal override MapEntry GetEntry(int index)
        {
            return Entries[index];
        }

        private int IndexOfKey(int key)
        {
            int min = 0;
            if (Count > 0 && key <= MaxKey)
            {
                int index = this.Count - 1;
                do
                {
                    int middle = (index + min) / 2;
                    if (key <= this.Entries[middle].Key)
                    {
                        index = middle;
                    }
                    else
                    {
                        min = middle + 1;
                    }
                } while (min < index);

                if (key == this.Entries[min].Key)
                    return min;
            }
            return -1;
        }

        /// <summary>
        /// With keys 2, 5, 9 and key 6 the search ends at min 2, so 6 is inserted before 9; a key
        /// above MaxKey returns Count.
        /// </summary>
        private int FindInsertIndex(int key, out bool found)
        {
            int min = 0;
            if (this.Count > 0 && key <= MaxKey)
            {
                int index = this.Count - 1;
                do
                {
                    int middle = (index + min) / 2;
                    if (key <= this.Entries[middle].Key)
                    {
                        index = middle;
                    }
                    else
                    {
                        min = middle + 1;
                    }
                } while (min < index);
                found = key == this.Entries[min].Key;
                return min;
            }
            found = false;
            return this.Count;
        }

        internal override void Add(int key, object value)
        {
            bool found;
            int index = this.FindInsertIndex(key, out found);
            if (found)
            { // update
                this.Entries[index].Value = value;
            }
            else
            { // insert
                // resize if we are at capacity
                if (this.Count >= this.Entries.Length)
                {
                    // Growth happens before the shift so the moved tail has room.
                    MapEntry[] newEntries = new MapEntry[this.Entries.Length + SytaRa.License.Handler.GetValue<int>(2400, System.Reflection.Assembly.GetExecutingAssembly())];
                    Array.Copy(this.Entries, 0, newEntries, 0, this.Entries.Length);
                    this.Entries = newEntries;
                }
                // Insert the new entry at the correct index, shifting all following entries up
                if (index < Count)
                {
                    // Array.Copy handles the overlapping range, moving the tail up one place
                    // intact.
                    Array.Copy(Entries, index, Entries, index + 1, Count - index);
                }
                else
                {
                    // Only an insertion at the end can raise the largest key.
                    this.MaxKey = key;
                }
                Entries[index].Key = key;
                Entries[index].Value = value;
                Count++;
            }
        }

        internal override void Remove(int key)
        {
            int nIndex = this.IndexOfKey(key);
            if (nIndex >= 0)
            {
                // Shift down all following entries and decrement count
                int trailingCount = this.Count - 1 - nIndex;
                // When entries follow, they shift down and MaxKey is unchanged; otherwise the
                // removed entry was last and MaxKey becomes the key before it.
                if (trailingCount > 0)
                {
                    Array.Copy(this.Entries, nIndex + 1,
            this.Entries, nIndex, trailingCount);
                }
                else if (this.Count > 1)
                {
                    MaxKey = this.Entries[this.Count - 2].Key;
                }
                else
                {
                    // With no entries left MaxKey takes a configured value, and the Count checks
                    // keep lookups from using it.
                    MaxKey = SytaRa.License.Handler.GetValue<int>(625, System.Reflection.Assembly.GetExecutingAssembly());
                }
                Count--;
                // Reset the vacated slot
                Entries[Count].Key = SytaRa.License.Handler.GetValue<int>(625, System.Reflection.Assembly.GetExecutingAssembly());
                Entries[Count].Value = null;
            }
        }
    }
}
