using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OdinsSaga;

/// <summary>One character's record - today's deed book, the book of the whole
/// life, and the sagas already written, carried inside the character so each
/// character wears his own. Lives in <c>Player.m_customData</c>, which the game
/// stores with the character itself, and a save on another character never
/// touches it.</summary>
internal class DeedBook
{
    /// <summary>Which kind of counter -> named entries -> how many.</summary>
    internal readonly Dictionary<string, Dictionary<string, double>> Counters = new Dictionary<string, Dictionary<string, double>>();

    /// <summary>Free-text remarks kept beside a counter.</summary>
    internal readonly Dictionary<string, string> Notes = new Dictionary<string, string>();

    internal double Get(string cat, string name = "") => Counters.TryGetValue(cat, out var names) && names.TryGetValue(name, out var n) ? n : 0;

    internal bool Has(string cat, string name = "") => Counters.TryGetValue(cat, out var names) && names.ContainsKey(name);

    internal void Add(string cat, string name, double amount)
    {
        Dictionary<string, double> names = Names(cat);
        names.TryGetValue(name, out double n);
        names[name] = n + amount;
    }

    internal void Set(string cat, string name, double value) => Names(cat)[name] = value;

    /// <summary>Named entries of one kind, largest first.</summary>
    internal List<KeyValuePair<string, double>> Ranked(string cat)
    {
        List<KeyValuePair<string, double>> list = Counters.TryGetValue(cat, out var names)
            ? new List<KeyValuePair<string, double>>(names)
            : new List<KeyValuePair<string, double>>();
        // Descending by value; List.Sort is not stable, so entries with equal values come out in
        // no fixed order.
        list.Sort((a, b) => b.Value.CompareTo(a.Value));
        return list;
    }

    internal double Total(string cat) { double t = 0; if (Counters.TryGetValue(cat, out var names)) foreach (double n in names.Values) t += n; return t; }

    internal bool IsEmpty => Counters.Count == 0;

    internal void Clear() { Counters.Clear(); Notes.Clear(); }

    private Dictionary<string, double> Names(string cat)
    {
        if (!Counters.TryGetValue(cat, out Dictionary<string, double> names)) Counters[cat] = names = new Dictionary<string, double>();
        return names;
    }
}

/// <summary>One entry of a chapter: what was done, and the man's word on it.</summary>
internal class SagaLine
{
    internal string Fact, Remark;
}

/// <summary>One written chapter - the day's deeds, ready to show and to keep.</summary>
internal class SagaRecord
{
    internal string Title;
    internal int Day;
    internal readonly List<SagaLine> Lines = new List<SagaLine>();
    internal string Reason, Closing;
}

/// <summary>The holder for what is happening now and everything kept, per
/// character. The record survives the game closing - in the character's file,
/// not a file of mine.</summary>
internal static class Chronicle
{
    private const string DataKey = "OdinsSaga";

    /// <summary>Today's deed book.</summary>
    internal static readonly DeedBook Today = new DeedBook();

    /// <summary>The whole life's deed book - since this character was given to
    /// the saga, not the whole save slot.</summary>
    internal static readonly DeedBook Life = new DeedBook();

    /// <summary>Written chapters, the day just past kept foremost.</summary>
    internal static readonly List<SagaRecord> History = new List<SagaRecord>();

    /// <summary>The character the chronicle currently belongs to.</summary>
    private static long _boundId;

    /// <summary>True once a character's own record is loaded.</summary>
    internal static bool Ready => _boundId != 0 && Player.m_localPlayer != null && Player.m_localPlayer.GetPlayerID() == _boundId;

    // --- the character's own record ---

    /// <summary>Take up the record a character carries: empty on a character not
    /// yet known to the saga, found as he left it otherwise.</summary>
    internal static void Bind(Player player)
    {
        if (player == null) return;
        long id = player.GetPlayerID();
        // Binding the same character again keeps the books as they are in memory. Only a change of
        // character clears and reloads them.
        if (id == 0 || id == _boundId) return;
        _boundId = id;
        Today.Clear(); Life.Clear(); History.Clear();
        if (!player.m_customData.TryGetValue(DataKey, out string raw)) return;   // a character never yet known to the saga
        try { Read(raw); }
        catch (Exception e) { Plugin.Log.LogWarning("Couldn't read this character's saga, starting a fresh one: " + e.Message); }
    }

    // --- recording ---

    internal static void Add(string cat, string name, double amount = 1)
    {
        // Zero and negative amounts are ignored, so the counters written by Add only ever grow. A
        // null name is counted under "".
        if (!Ready || amount <= 0) return;
        Today.Add(cat, name ?? "", amount);
        Life.Add(cat, name ?? "", amount);
    }

    /// <summary>Record a minimum. The lowest wins, and the cause goes beside the
    /// figure. Today and life both follow the rule.</summary>
    internal static void Lowest(string cat, double value, string cause)
    {
        if (!Ready) return;
        foreach (DeedBook book in new[] { Today, Life })
            if (!book.Has(cat) || value < book.Get(cat))
            {
                book.Set(cat, "", value);
                book.Notes[cat] = cause ?? "";
            }
    }

    /// <summary>Write today's chapter from the deed book, close the day, and start
    /// a new one. Returns the chapter, null when nothing had happened.</summary>
    internal static SagaRecord CloseDay(string reason)
    {
        if (!Ready) return null;
        SagaRecord rec = Today.IsEmpty ? null : SagaWriter.Write(Today, Life, reason);
        if (rec != null)
        {
            // The newest chapter goes in at index 0, so Trim drops the oldest from the end.
            History.Insert(0, rec);
            Trim();
            Life.Add("sagas", "", 1);   // the life book keeps the count from the first chapter
        }
        // Today is emptied even when nothing was written, so every call starts a new day.
        Today.Clear();
        return rec;
    }

    internal static void Trim()
    {
        int keep = Plugin.HistorySize.Value;
        if (History.Count > keep) History.RemoveRange(keep, History.Count - keep);
    }

    /// <summary>Write the chronicle into the character's file.</summary>
    /// <param name="player">The player to save the chronicle into.</param>
    internal static void SaveTo(Player player)
    {
        // Only the bound character's own data is written, so one character's books never land in
        // another's file.
        if (player == null || _boundId == 0 || player.GetPlayerID() != _boundId) return;
        player.m_customData[DataKey] = Write();
    }

    // --- chapters: cut in today's deed book, kept on the character next to it ---

    private static string Write()
    {
        StringBuilder sb = new StringBuilder("v1\n");
        WriteBook(sb, "T", Today);
        WriteBook(sb, "L", Life);
        // The history size setting may have been lowered since the last chapter, so the list is
        // cut again before it is written.
        Trim();
        foreach (SagaRecord rec in History)
        {
            sb.Append("H|").Append(rec.Day).Append('|').Append(Escape(rec.Title)).Append('|').Append(Escape(rec.Reason)).Append('|').Append(Escape(rec.Closing)).Append('\n');
            foreach (SagaLine l in rec.Lines) sb.Append("HL|").Append(Escape(l.Fact)).Append('|').Append(Escape(l.Remark)).Append('\n');
        }
        return sb.ToString();
    }

    private static void WriteBook(StringBuilder sb, string tag, DeedBook book)
    {
        foreach (KeyValuePair<string, Dictionary<string, double>> kv in book.Counters)
            foreach (KeyValuePair<string, double> e in kv.Value)
                sb.Append(tag).Append('|').Append(Escape(kv.Key)).Append('|').Append(Escape(e.Key)).Append('|').Append(e.Value.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
        foreach (KeyValuePair<string, string> kv in book.Notes)
            sb.Append(tag).Append("N|").Append(Escape(kv.Key)).Append('|').Append(Escape(kv.Value)).Append('\n');
    }

    /// <summary>
    /// Every field was passed through Esc on write, so no bar or newline can sit inside one, and
    /// splitting on both rebuilds the fields. The "v1" header, the empty piece after the last
    /// newline and any unknown tag match no case and are skipped. A line with the wrong field count
    /// is dropped on its own, without stopping the read.
    /// </summary>
    private static void Read(string data)
    {
        SagaRecord cur = null;
        foreach (string line in data.Split('\n'))
        {
            string[] f = line.Split('|');
            switch (f[0])
            {
                case "T": if (f.Length == 4) ReadValue(Today, f); break;
                case "L": if (f.Length == 4) ReadValue(Life, f); break;
                case "TN": if (f.Length == 3) Today.Notes[Unescape(f[1])] = Unescape(f[2]); break;
                case "LN": if (f.Length == 3) Life.Notes[Unescape(f[1])] = Unescape(f[2]); break;
                case "H":
                    if (f.Length != 5) break;
                    cur = new SagaRecord { Title = Unescape(f[2]), Reason = Unescape(f[3]), Closing = Unescape(f[4]) };
                    // If the day fails to parse, TryParse leaves Day at 0 and the chapter is still
                    // kept.
                    int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out cur.Day);
                    // Chapters are written newest first and appended here in file order, so
                    // History keeps its newest-first order across a save and load.
                    History.Add(cur); break;
                // A chapter line belongs to the last "H" read before it. Lines that come before
                // any chapter have no owner and are dropped.
                case "HL": if (f.Length == 3 && cur != null) cur.Lines.Add(new SagaLine { Fact = Unescape(f[1]), Remark = Unescape(f[2]) }); break;
            }
        }
    }

    private static void ReadValue(DeedBook book, string[] f)
    {
        if (double.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double n)) book.Set(Unescape(f[1]), Unescape(f[2]), n);
    }

    /// <summary>A name goes on the line with the bars the file is already split on,
    /// so the bars are kept off it.</summary>
    private static string Escape(string s) => Uri.EscapeDataString(s ?? "");
    private static string Unescape(string s) => Uri.UnescapeDataString(s);

}
