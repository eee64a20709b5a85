using System.Globalization;

namespace ELTATIX.DVVSet;

/// <summary>
/// A version clock: for each writer id, the last counter that writer gave the object. Its text
/// form is "id:counter" entries joined by ';', e.g. "user1:1700000000;user2:1700000100".
/// </summary>
public class Clock
{
    public Dictionary<string, long> Entries { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Reads a clock from its text form; a null or empty text is an empty clock.
    /// </summary>
    /// <exception cref="FormatException">Thrown when an entry is not "id:counter".</exception>
    public static Clock StringToClock(string text)
    {
        var clock = new Clock();
        if (string.IsNullOrEmpty(text))
        {
            return clock;
        }

        foreach (var entry in text.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = entry.LastIndexOf(':');
            if (separator < 0 || !long.TryParse(entry.AsSpan(separator + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var counter))
            {
                throw new FormatException("Wrong version clock entry: " + entry);
            }

            clock.Entries[entry[..separator]] = counter;
        }

        return clock;
    }

    public override string ToString() =>
        string.Join(";", Entries.OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + ":" + x.Value.ToString(CultureInfo.InvariantCulture)));
}
