/*
 * Reads and edits a PowerScript event body held as a list of plain string lines. The Agrees
 * methods and HasControlList only test whether one control's create, destroy, control-list or
 * Item-append lines exist; the Add and Remove methods copy the input, change it and return the
 * copy. Small recognizers (CreatedControl, DestroyedControl, AppendedItem, IsControlListLine) pull
 * the named control out of a single line, and SameControl compares names without regard to case
 * and never matches an empty name. New lines go before the first statement of the same kind, or
 * else before the last "end on" line that TerminatorIndex finds.
 */
using PrineVik.Core.Syntax;

namespace PrineVik.Core.Merge;

/// <summary>
///     Update one control's create/destroy statements in a PowerScript event:
///     <c>this.<c>name</c>=create name</c> and <c>destroy(this.<c>name</c>)</c>, plus the
///     <c>this.Control[]={this.<c>name</c> …}</c> list in a specific body or the
///     <c>this.Item[UpperBound(this.Item)+1]=this.<c>name</c></c> append in a template.
///     Works on the already-split lines; validating the result is the caller's job.
/// </summary>
internal static class PowerScriptControlSync
{
    // Readability only --- every reader skips spaces, so no form of the list reads differently.
    private const string ControlSeparator = ", ";

    /// <summary>
    ///     Whether the body's create statements name <paramref name="control" /> when present and
    ///     not when absent (<c>judgeList</c> also demands the control list; <c>usesItemList</c>
    ///     demands the <c>Item</c> append instead).
    /// </summary>
    public static bool CreateAgrees(IReadOnlyList<string> lines, string control, bool present, bool judgeList, bool usesItemList)
    {
        // This check runs in every mode before the list or Item check, so with present=true and no
        // create line the result is false at once.
        if (lines.Any(line => IsCreateStatementFor(line, control)) != present)
        {
            return false;
        }

        if (usesItemList)
        {
            // In item-list mode the control list is never consulted, even when judgeList is true.
            return lines.Any(line => SameControl(AppendedItem(line), control)) == present;
        }

        if (!judgeList)
        {
            return true;
        }

        var list = IndexOfControlList(lines);
        // With no control list, list is -1 and the left side is false, so the check passes only
        // when present is false; entries are compared with "this." stripped, so "this.cb_ok" and
        // "cb_ok" both match.
        return (list >= 0 && ControlList.Parse(lines[list]).Entries.Any(e => SameControl(StripThis(e), control))) == present;
    }

    public static bool DestroyAgrees(IReadOnlyList<string> lines, string control, bool present)
    {
        // Both "destroy(this.cb_ok)" and "destroy this.cb_ok;" count, because DestroyedControl
        // makes the parentheses optional.
        return lines.Any(line => IsDestroyStatementFor(line, control)) == present;
    }

    /// <summary>
    ///     Whether the body carries a <c>this.Control[]={…}</c> control list at all, whatever
    ///     its entries.
    /// </summary>
    public static bool HasControlList(IReadOnlyList<string> lines)
    {
        return IndexOfControlList(lines) >= 0;
    }

    private static int IndexOfControlList(IReadOnlyList<string> lines)
    {
        for (int index = 0; index < lines.Count; index++)
        {
            // Only the first matching line is returned, and every caller works on that one alone.
            if (IsControlListLine(lines[index]))
            {
                return index;
            }
        }

        return -1;
    }

    public static List<string> AddToCreate(IReadOnlyList<string> lines, string control, bool usesItemList)
    {
        var result = lines.ToList();
        if (!result.Any(line => IsCreateStatementFor(line, control)))
        {
            // The insert happens only when no create line exists, so repeated calls do not
            // duplicate it; it lands above the first existing create or the control list.
            result.Insert(CreateInsertionPoint(result), "this." + control + "=create " + control);
        }

        // The list or Item step runs even when the create line was already there, so a missing
        // list entry is still added.
        return usesItemList ? WithItemAppend(result, control, true) : WithControlList(result, control, true);
    }

    public static List<string> RemoveFromCreate(IReadOnlyList<string> lines, string control, bool usesItemList)
    {
        var result = lines.ToList();
        // Every matching create line is removed, duplicates included.
        result.RemoveAll(line => IsCreateStatementFor(line, control));
        return usesItemList ? WithItemAppend(result, control, false) : WithControlList(result, control, false);
    }

    // At the first create statement or the control-list line, else just before the terminator.
    private static int CreateInsertionPoint(List<string> lines)
    {
        for (int index = 0; index < lines.Count; index++)
        {
            if (IsAnyCreateStatement(lines[index]) || IsControlListLine(lines[index]))
            {
                return index;
            }
        }

        // With no create line and no control list, the insertion point is the terminator, or the
        // end of the list when no "end on" line exists.
        return TerminatorIndex(lines);
    }

    /// <summary>
    ///     Adds or removes the <c>this.Item[UpperBound(this.Item)+1]=this.X</c> append of a template.
    /// </summary>
    private static List<string> WithItemAppend(List<string> lines, string control, bool include)
    {
        if (!include)
        {
            // Walking backwards keeps the indexes still to be visited valid when RemoveAt shifts
            // later lines, and every matching append is handled, not only the first.
            for (int index = lines.Count - 1; index >= 0; index--)
            {
                // A trailing comment survives a removal as a bare comment line.
                if (SameControl(AppendedItem(lines[index]), control))
                {
                    var state = TokenizerState.Initial;
                    // Only comment tokens are kept and joined with spaces, so
                    // "this.Item[UpperBound(this.Item)+1]=this.cb_ok // note" becomes "// note".
                    string comment = string.Join(" ", PowerScriptTokenizer.Instance.Tokenize(lines[index], ref state).Where(token => token.Class == TokenClass.Comment).Select(token => token.Text(lines[index])));
                    if (comment.Length == 0)
                    {
                        lines.RemoveAt(index);
                    }
                    else
                    {
                        lines[index] = comment;
                    }
                }
            }
        }
        else if (!lines.Any(line => SameControl(AppendedItem(line), control)))
        {
            // The append is added only when no line already appends this control, and it goes just
            // before the terminator.
            lines.Insert(TerminatorIndex(lines), "this.Item[UpperBound(this.Item)+1]=this." + control);
        }

        return lines;
    }

    private static List<string> WithControlList(List<string> lines, string control, bool include)
    {
        int index = lines.FindIndex(IsControlListLine);
        if (index < 0)
        {
            if (include)
            {
                // With no list, adding creates a new single-entry qualified list, while removing
                // changes nothing.
                lines.Insert(TerminatorIndex(lines), "this.Control[]={this." + control + "}");
            }

            return lines;
        }

        var list = ControlList.Parse(lines[index]);
        bool present = list.Entries.Any(e => SameControl(StripThis(e), control));
        // Removal drops every entry naming the control, and adding keeps the existing entries as
        // they are.
        var entries = include ? list.Entries.ToList() : list.Entries.Where(e => !SameControl(StripThis(e), control)).ToList();
        if (include && !present)
        {
            // The new entry goes first and follows the list's qualification: adding cb_ok to
            // "{cb_a, cb_b}" gives "{cb_ok, cb_a, cb_b}".
            entries.Insert(0, list.Qualified ? "this." + control : control);
        }

        if (entries.Count == 0)
        {
            // A list emptied by removal is deleted entirely rather than rendered as "{}".
            lines.RemoveAt(index);
        }
        else
        {
            lines[index] = list.Render(entries);
        }

        return lines;
    }

    public static List<string> AddToDestroy(IReadOnlyList<string> lines, string control)
    {
        var result = lines.ToList();
        // When the destroy line already exists, an unchanged copy is returned.
        if (result.Any(line => IsDestroyStatementFor(line, control)))
        {
            return result;
        }

        // Before the first destroy statement, else just before the terminator.
        int anchor = result.FindIndex(IsAnyDestroyStatement);
        // For example, with "destroy(this.cb_a)" at index 3, the new line takes index 3 and cb_a
        // moves to index 4.
        result.Insert(anchor < 0 ? TerminatorIndex(result) : anchor, "destroy(this." + control + ")");
        return result;
    }

    public static List<string> RemoveFromDestroy(IReadOnlyList<string> lines, string control)
    {
        var result = lines.ToList();
        result.RemoveAll(line => IsDestroyStatementFor(line, control));
        return result;
    }

    private static int TerminatorIndex(List<string> lines)
    {
        for (int index = lines.Count - 1; index >= 0; index--)
        {
            // The search runs from the bottom, so the last "end on" line is used; it is matched
            // after trimming, without regard to case.
            if (string.Equals(lines[index].Trim(), "end on", StringComparison.OrdinalIgnoreCase))
            {
                return index;
            }
        }

        return lines.Count;
    }

    private static bool IsAnyCreateStatement(string line)
    {
        return CreatedControl(line).Length > 0;
    }

    private static bool IsCreateStatementFor(string line, string control)
    {
        return SameControl(CreatedControl(line), control);
    }

    /// <summary>The single identifier a <c>this.X=create …</c> line creates, or empty.</summary>
    private static string CreatedControl(string line)
    {
        var text = line.Trim();
        int equals = text.IndexOf('=', StringComparison.Ordinal);
        // Lines starting with '=' are rejected, and the text after '=' need only begin with
        // "create", so "this.cb_ok=create cb_ok" yields "cb_ok".
        if (equals <= 0 || !text[(equals + 1)..].TrimStart().StartsWith("create", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        var created = StripThis(text[..equals].Trim());
        // A left side that still contains a '.' after "this." is stripped, such as
        // "this.dw_1.object", is not an identifier and yields empty.
        return IsIdentifier(created) ? created : string.Empty;
    }

    private static bool IsAnyDestroyStatement(string line)
    {
        return DestroyedControl(line).Length > 0;
    }

    private static bool IsDestroyStatementFor(string line, string control)
    {
        return SameControl(DestroyedControl(line), control);
    }

    /// <summary>The single identifier a <c>destroy(this.X)</c> line destroys, or empty.</summary>
    private static string DestroyedControl(string line)
    {
        var text = line.Trim();
        if (!text.StartsWith("destroy", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        // Skips the seven characters of "destroy" and any trailing ';', so "destroy(this.cb_ok);"
        // becomes "(this.cb_ok)", then "this.cb_ok", then "cb_ok".
        var argument = text[7..].Trim().TrimEnd(';');
        if (argument.StartsWith('(') && argument.EndsWith(')'))
        {
            argument = argument[1..^1].Trim();
        }

        var destroyed = StripThis(argument);
        return IsIdentifier(destroyed) ? destroyed : string.Empty;
    }

    /// <summary>The name on an <c>this.Item[UpperBound(this.Item)+1]=this.X</c> line, or empty.</summary>
    private static string AppendedItem(string line)
    {
        var state = TokenizerState.Initial;
        // Whitespace and comment tokens are dropped, so spacing and trailing comments do not
        // affect the match.
        var tokens = PowerScriptTokenizer.Instance.Tokenize(line, ref state)
            .Where(token => token.Class != TokenClass.Whitespace && token.Class != TokenClass.Comment)
            .ToList();

        // A single trailing ';' is not part of the shape.
        if (tokens.Count > 0 && tokens[^1].Text(line) == ";")
        {
            tokens.RemoveAt(tokens.Count - 1);
        }

        int position = 0;
        // Advances position only when the whole sequence matches, comparing token text without
        // regard to case.
        bool MatchSequence(params string[] sequence)
        {
            if (position + sequence.Length > tokens.Count)
            {
                return false;
            }

            for (int offset = 0; offset < sequence.Length; offset++)
            {
                if (!string.Equals(tokens[position + offset].Text(line), sequence[offset], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            position += sequence.Length;
            return true;
        }

        // The "this." prefixes are optional at all three places, while the Item and UpperBound
        // parts must match or the result is empty.
        MatchSequence("this", ".");
        if (!MatchSequence("Item", "[", "UpperBound", "("))
        {
            return string.Empty;
        }

        MatchSequence("this", ".");
        if (!MatchSequence("Item", ")", "+", "1", "]", "="))
        {
            return string.Empty;
        }

        MatchSequence("this", ".");
        // Exactly one identifier token must remain, so
        // "this.Item[UpperBound(this.Item)+1]=this.cb_ok;" yields "cb_ok", and anything after it
        // yields empty.
        if (position != tokens.Count - 1
            || tokens[position].Class != TokenClass.Identifier)
        {
            return string.Empty;
        }

        return tokens[position].Text(line);
    }

    private static bool IsControlListLine(string line)
    {
        var text = StripThis(line.Trim());
        // Any line that begins with "control[" after an optional "this." and contains '=' counts
        // as a list line.
        return text.StartsWith("control[", StringComparison.OrdinalIgnoreCase) && text.Contains('=', StringComparison.Ordinal);
    }

    private static string StripThis(string text)
    {
        // Removes one leading "this." regardless of case, plus any spaces after the dot.
        return text.StartsWith("this.", StringComparison.OrdinalIgnoreCase) ? text[5..].TrimStart() : text;
    }

    private static bool SameControl(string a, string b)
    {
        // Because empty never matches, lines the recognizers reject are never mistaken for a
        // control, even when the control name is empty.
        return a.Length > 0 && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     The control list, edited only in its braces. Prefix is everything before <c>{</c>;
    ///     Entries are split on ',' and their spaces trimmed, so the separators normalize when
    ///     the list is next rendered.
    /// </summary>
    private readonly record struct ControlList(string Prefix, IReadOnlyList<string> Entries, bool Qualified)
    {
        public static ControlList Parse(string line)
        {
            int open = line.IndexOf('{', StringComparison.Ordinal);
            int close = line.LastIndexOf('}');
            if (open < 0 || close < open)
            {
                // Without a brace pair, the whole line becomes the prefix with no entries, so an
                // added entry renders as that line followed by "{this.X}".
                return new ControlList(line, Array.Empty<string>(), true);
            }

            var entries = line.Substring(open + 1, close - open - 1)
                .Split(',')
                .Select(entry => entry.Trim())
                .Where(entry => entry.Length > 0)
                .ToList();
            // Qualification is read from the first entry only, and an empty list counts as
            // qualified.
            bool qualified = entries.Count == 0 || entries[0].StartsWith("this.", StringComparison.OrdinalIgnoreCase);
            return new ControlList(line[..open], entries, qualified);
        }

        public string Render(IReadOnlyList<string> entries)
        {
            var builder = new System.Text.StringBuilder(Prefix);
            builder.Append('{').AppendJoin(ControlSeparator, entries).Append('}');
            return builder.ToString();
        }
    }

    /// <summary>Whether the text is a single identifier: a letter or '_' first, then letters, digits or '_'.</summary>
    private static bool IsIdentifier(string text)
    {
        // char.IsLetter accepts any Unicode letter, not just ASCII.
        if (text.Length == 0 || (!char.IsLetter(text[0]) && text[0] != '_'))
        {
            return false;
        }

        // The first character is checked again here, which the earlier test already allows.
        foreach (char character in text)
        {
            if (!char.IsLetterOrDigit(character) && character != '_')
            {
                return false;
            }
        }

        return true;
    }
}
