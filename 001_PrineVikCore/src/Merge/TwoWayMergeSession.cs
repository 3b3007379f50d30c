using PrineVik.Core.Compare;
using PrineVik.Core.Model;
using PrineVik.Core.Parsing;

namespace PrineVik.Core.Merge;

/// <summary>
/// A two-way selective merge between an older and a newer version of a PowerBuilder object.
///
/// The side being edited is the NEW version: every decision moves material from the older
/// version into the newer one. Controls and routines missing from the newer version can be
/// restored, entries can be removed from it, and values changed in it can be put back,
/// wholly or piecemeal. <see cref="Save"/> writes the newer version out with every
/// decision applied.
/// </summary>
public sealed class TwoWayMergeSession
{
    /// <summary>
    /// Keys are looked up without regard to case; when two nodes share a key, the first one built
    /// keeps it, and later ones are reachable only through Items.
    /// </summary>
    private readonly Dictionary<string, MergeItem> _byKey = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Each control is stored with the name of the object or control that owns it, so that create
    /// and destroy scripts can be rewritten per owner.
    /// </summary>
    private readonly List<(MergeItem Control, string Owner)> _controls = [];
    /// <summary>
    /// Elements are held in depth-first order, parent before children, as Build adds them.
    /// </summary>
    private readonly List<MergeItem> _items = [];
    /// <summary>
    /// One counter is shared by every item, so all items draw from the same sequence of operations.
    /// </summary>
    private readonly OperationCounter _operations = new();

    public TwoWayMergeSession(DocumentComparison comparison)
    {
        ArgumentNullException.ThrowIfNull(comparison);

        Comparison = comparison;
        ObjectName = NameOfObject(comparison);
        // Build reads ObjectName, so the name has to be set before the hierarchy is built.
        Root = Build(comparison.Root, ObjectName);
    }

    /// <summary>The comparison the merge is based on. Never modified.</summary>
    public DocumentComparison Comparison { get; }

    /// <summary>The object's name without any extension; empty when neither version names one.</summary>
    public string ObjectName { get; }

    /// <summary>The object as a whole, as it currently stands after any decisions taken here.</summary>
    public MergeItem Root { get; }

    /// <summary>Every element of the merged object.</summary>
    public IReadOnlyList<MergeItem> Items => _items;

    /// <summary>The elements that differ between the versions.</summary>
    public IEnumerable<MergeItem> ChangedItems() => _items.Where(i => i.Status is not ChangeStatus.Unchanged);

    /// <summary>Whether any decision has been taken here.</summary>
    public bool HasDecisions => _items.Exists(static i => !i.IsUntouched);

    /// <summary>Finishes any edit that has not been committed.</summary>
    public void EndEdits()
    {
        foreach (var item in _items)
        {
            item.EndEdit();
        }
    }

    /// <summary>The element with the given key.</summary>
    public MergeItem this[string key] =>
        Find(key) ?? throw new MergeException($"No item with key '{key}' in this compare.");

    /// <summary>The element with the given key, or <see langword="null"/> when there is none.</summary>
    public MergeItem? Find(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        return _byKey.GetValueOrDefault(key);
    }

    /// <summary>Restores one element's older version to the newer one.</summary>
    public bool Restore(string key, bool includeChildren = true) => this[key].Restore(includeChildren);

    /// <summary>Removes one element from the newer version.</summary>
    public bool RemoveNew(string key, bool includeChildren = true) => this[key].RemoveNew(includeChildren);

    /// <summary>Puts one element back to its state before any decision was taken on it.</summary>
    public bool Reset(string key, bool includeChildren = true) => this[key].Reset(includeChildren);

    /// <summary>Replaces one element's newer version with the given lines.</summary>
    public bool Edit(string key, IEnumerable<string> lines) => this[key].Edit(lines);

    /// <summary>Whether the newer version of one element has an earlier state to return to.</summary>
    public bool CanUndo(string key) => this[key].CanUndo;

    /// <summary>Whether the newer version of one element has a later state.</summary>
    public bool CanRedo(string key) => this[key].CanRedo;

    /// <summary>Undoes edits to one element's newer version.</summary>
    public bool Undo(string key) => this[key].Undo();

    /// <summary>Redoes the last edit to one element's newer version.</summary>
    public bool Redo(string key) => this[key].Redo();

    /// <summary>
    /// Writes the newer version out with every decision applied.
    ///
    /// When controls were restored or removed, the create and destroy scripts of their owner
    /// are brought in line with the controls the merged object contains.
    /// </summary>
    public MergeResult Save()
    {
        var warnings = new List<MergeWarning>();
        // Compose runs again on every save, so the create and destroy scripts are rebuilt from the
        // decisions as they stand now and are never stored between calls.
        var lines = Compose(warnings);

        // Reference checks run on the composed lines, after the controls have been synchronised,
        // so a control that is put back in a create script counts as present.
        CheckReferences(lines, warnings);

        return new MergeResult(Write(lines), Clean: true, warnings, [])
        {
            // The encoding and byte order mark of the newer source are carried over; a file that
            // is not a PowerBuilder object keeps its encoding as it is.
            SourceEncoding = Comparison.New.Source.Encoding,
            SourceHasByteOrderMark = Comparison.New.Source.HasByteOrderMark,
            KeepSourceEncoding = !FileTypeDetector.IsPowerBuilderObject(Comparison.New.FileType),
        };
    }

    private string Write(Dictionary<MergeItem, List<string>> lines)
    {
        var document = Comparison.New;

        // An XML export is written back through its XML structure.
        if (document.Root.XmlSpan is not null)
        {
            return MergedSourceWriter.WriteXml(document, Emit(Root, lines), [Comparison.Old]);
        }

        // Without exact source spans the document is written out from the merged hierarchy.
        if (!document.SourceSpansAreExact)
        {
            return DocumentWriter.Write(Emit(Root, lines), document.Source.NewLine, true);
        }

        // Anchors give, for each element that only the older version has, the line of the newer
        // source where it should be inserted. The line count is the fallback position, which is
        // the end of the file.
        var anchors = InsertionAnchors.IntoNew(Comparison.Root, document.Source.LineCount);
        var fragments = new List<MergedFragment>();

        foreach (var item in _items)
        {
            var kept = lines[item];

            if (item.Node.New is not { } newNode)
            {
                // A semantic detail that only the older version has is not inserted as text.
                if (item.Node.Old.IsSemanticDetail)
                {
                    continue;
                }

                // An element without an anchor is appended at the end of the newer source, not at
                // an opener.
                var anchor = anchors.TryGetValue(item.Node, out var found) ? found : new InsertionAnchor(document.Source.LineCount, false);

                fragments.Add(MergedFragment.Inserted(anchor.Line, kept) with
                {
                    SourceOrder = item.Node.Old?.SourceStartLine ?? 0,
                    AtOpener = anchor.AtOpener,
                    BlankLines = MergeSourcePatches.BlankLinesAround(item.Node.Old, Comparison.Old.Source),
                });
                continue;
            }

            // A start line below 1 means the node has no text of its own in the source, so it
            // produces no located fragment.
            if (newNode.SourceStartLine < 1)
            {
                fragments.Add(MergedFragment.Derived());
                continue;
            }

            // Unchanged lines are left where they are; only edited or removed lines are rewritten.
            var modified = !kept.SequenceEqual(newNode.Lines, StringComparer.Ordinal);

            // When patches can be taken from the older source, only the changed lines are
            // replaced. Otherwise the whole span is replaced and the original lines are kept for
            // comparison.
            if (modified && item.TrySourcePatches(kept, Comparison.Old.Source, out var patches))
            {
                fragments.Add(MergedFragment.LocatedWithPatches(newNode.SourceStartLine, newNode.SourceEndLine, kept, patches));
            }
            else
            {
                fragments.Add(MergedFragment.Located(newNode.SourceStartLine, newNode.SourceEndLine, kept, modified)
                    with
                {
                    Original = newNode.Lines,
                });
            }
        }

        return MergedSourceWriter.Write(document.Source, fragments);
    }

    /// <summary>The problems the merge as it stands would leave behind.</summary>
    public IReadOnlyList<MergeWarning> Warnings()
    {
        var warnings = new List<MergeWarning>();
        CheckReferences(Compose(warnings), warnings);
        return warnings;
    }

    /// <summary>The hierarchy that <see cref="Save"/> would write out.</summary>
    public HierarchyNode MergedHierarchy() => Emit(Root, Compose(new List<MergeWarning>()));

    /// <summary>The source the merge would write out for one element.</summary>
    public IReadOnlyList<string> MergedLines(string key) => Compose(new List<MergeWarning>())[this[key]];

    private Dictionary<MergeItem, List<string>> Compose(List<MergeWarning> warnings)
    {
        var lines = new Dictionary<MergeItem, List<string>>();

        foreach (var item in _items)
        {
            // Each item gets its own copy, so rewriting a script during synchronisation never
            // changes the item's merged lines.
            lines[item] = [.. item.MergedLines];
        }

        SynchroniseControls(lines, warnings);
        return lines;
    }

    private MergeItem Build(NodeComparison node, string owner)
    {
        var item = new MergeItem(node, _operations);
        _items.Add(item);
        _byKey.TryAdd(node.Key, item);

        var childOwner = owner;
        if (node.Kind == NodeKind.Control)
        {
            _controls.Add((item, owner));
            // Children of a control belong to that control, so its nested controls are grouped
            // under its name and not under the outer owner.
            childOwner = ControlName(node.Key);
        }

        foreach (var child in node.Children)
        {
            item.Add(Build(child, childOwner));
        }

        return item;
    }

    private static string NameOfObject(DocumentComparison comparison)
    {
        // The newer version's name wins; when neither version has one, the name is empty.
        var name = comparison.New.ObjectName ?? comparison.Old.ObjectName;
        return name is null ? string.Empty : Path.GetFileNameWithoutExtension(name);
    }

    private static string ControlName(string key) => ControlConsistency.NameFromKey(key);

    private void SynchroniseControls(Dictionary<MergeItem, List<string>> lines, List<MergeWarning> warnings)
    {
        // Owners are grouped without regard to case, in line with how keys are looked up.
        foreach (var group in _controls.GroupBy(static c => c.Owner, StringComparer.OrdinalIgnoreCase))
        {
            Synchronise(group.Key, new List<MergeItem>(group.Select(static c => c.Control)), lines, warnings);
        }
    }

    private void Synchronise(
        string owner,
        IReadOnlyList<MergeItem> controls,
        Dictionary<MergeItem, List<string>> lines,
        List<MergeWarning> warnings)
    {
        // A control is instantiated in its owner's create script and taken down in the destroy
        // script.
        var create = Find($"script:{owner}.create");
        var destroy = Find($"script:{owner}.destroy");

        var members = controls.Select(c => new ControlConsistency.Control(
            ControlName(c.Key),
            Declares(c),
            HasProperties(c, lines),
            InNewVersion(c))).ToList();

        // Only an owner whose controls actually moved has its scripts rewritten.
        if (create is null || !ControlConsistency.AnyMoved(members))
        {
            Report(owner, controls, create, lines, warnings);
            return;
        }

        // The lines from before the rewrite are kept so that a rewrite of a hand-edited script can
        // be detected.
        var preserved = lines[create];

        var rewritten = ControlConsistency.Apply(
            members,
            preserved,
            destroy is null ? null : lines[destroy],
            create.SourceLines,
            Comparison.New.FileType == PbFileType.Menu);

        lines[create] = rewritten.Create;

        // The destroy script is left as it is when the owner has none, or when Apply gives nothing
        // back for it.
        if (destroy is not null && rewritten.Destroy is not null)
        {
            lines[destroy] = rewritten.Destroy;
        }

        if (create.IsHandEdited && !preserved.SequenceEqual(lines[create], StringComparer.Ordinal))
        {
            warnings.Add(new MergeWarning(
                "merge.rewritten-script",
                create.Key,
                $"'{create.Name}' was edited by hand, and the controls the merged object contains have been put back into it: what is saved is not exactly what was typed."));
        }

        Report(owner, controls, create, lines, warnings);
    }

    // A control that was not deleted from the newer version is part of it.
    private static bool InNewVersion(MergeItem control) => control.Status is not ChangeStatus.Deleted;

    private static bool Declares(MergeItem control)
        => control.Children.Any(static i => i.Kind == NodeKind.TypeDefinition);

    private void Report(
        string owner,
        IReadOnlyList<MergeItem> controls,
        MergeItem? create,
        Dictionary<MergeItem, List<string>> lines,
        List<MergeWarning> warnings)
    {
        foreach (var control in controls)
        {
            var hasProperties = HasProperties(control, lines);
            var inMerge = InNewVersion(control);

            // The control's presence in the merge agrees with the newer version.
            if (inMerge == hasProperties)
            {
                continue;
            }

            var name = ControlName(control.Key);

            if (create is null)
            {
                warnings.Add(new MergeWarning(
                    "merge.missing-create-script",
                    control.Key,
                    $"'{owner}' has no create script, so '{name}' could not be instantiated automatically."));
            }
            else if (hasProperties)
            {
                CheckDeclaration(control, owner, name, lines, warnings);
            }
        }
    }

    private static bool HasProperties(MergeItem control, Dictionary<MergeItem, List<string>> lines)
    {
        // A control counts as present only when a type definition under it still has lines after
        // the merge. An empty result, for example after RemoveNew, counts as absent.
        return control.Children.Any(i => i.Kind == NodeKind.TypeDefinition && lines[i].Count > 0);
    }

    private void CheckDeclaration(
        MergeItem control,
        string owner,
        string name,
        Dictionary<MergeItem, List<string>> lines,
        List<MergeWarning> warnings)
    {
        // Controls of the object itself are declared in its type definition; those of a nested
        // control in that control's properties.
        var block = string.Equals(owner, ObjectName, StringComparison.OrdinalIgnoreCase)
            ? Find("typedefinition")
            : Find($"properties:{owner}");

        var forward = Find("forwarddeclarations");
        if (Mentions(block, name, lines) || Mentions(forward, name, lines))
        {
            return;
        }

        warnings.Add(new MergeWarning(
            "merge.undeclared-control",
            control.Key,
            $"Control '{name}' is restored but is not declared in '{owner}' or in the forward block; " +
            "restore those blocks as well before importing."));
    }

    private static bool Mentions(MergeItem? item, string name, Dictionary<MergeItem, List<string>> lines)
        => item is not null && Identifiers(lines[item]).Contains(name);

    private void CheckReferences(Dictionary<MergeItem, List<string>> lines, List<MergeWarning> warnings)
    {
        // The names the older version knows are checked against what the merge keeps.
        var oldControls = OldNames(static n => n.Kind == NodeKind.Control, ControlName);
        var oldRoutines = OldNames(static n => IsRoutine(n.Kind), RoutineName);

        var presentControls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (control, _) in _controls)
        {
            if (HasProperties(control, lines))
            {
                presentControls.Add(ControlName(control.Key));
            }
        }

        var presentRoutines = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in _items)
        {
            if (IsRoutine(item.Kind) && lines[item].Count > 0)
            {
                presentRoutines.Add(RoutineName(item.Key));
            }
        }

        foreach (var item in _items)
        {
            // A script taken over from the older version may refer to controls or routines the
            // merged object no longer contains.
            if (!IsScript(item.Kind)
                || lines[item].Count == 0
                || item.State is not (MergeState.ModifiedRestored or MergeState.DeletedRestored or MergeState.Mixed))
            {
                continue;
            }

            foreach (var token in Identifiers(lines[item]))
            {
                // A name that is both a control and a routine is reported only as a control.
                if (oldControls.Contains(token) && !presentControls.Contains(token))
                {
                    warnings.Add(new MergeWarning(
                        "merge.missing-control",
                        item.Key,
                        $"'{item.Name}' refers to control '{token}', which the merged object " +
                        "does not contain."));
                }
                else if (oldRoutines.Contains(token) && !presentRoutines.Contains(token))
                {
                    warnings.Add(new MergeWarning(
                        "merge.missing-routine",
                        item.Key,
                        $"'{item.Name}' calls '{token}', which the merged object does not contain."));
                }
            }
        }
    }

    private HashSet<string> OldNames(Func<NodeComparison, bool> selector, Func<string, string> name)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Names come from every node the older version has, including nodes the newer one also
        // has.
        foreach (var node in Comparison.Root.DescendantsAndSelf())
        {
            if (node.Old is not null && selector(node))
            {
                names.Add(name(node.Key));
            }
        }

        return names;
    }

    private static bool IsRoutine(NodeKind kind) => kind is NodeKind.Event or NodeKind.Function;

    private static bool IsScript(NodeKind kind) => kind is NodeKind.OnScript or NodeKind.Event or NodeKind.Function;

    /// <summary>
    /// For example, "event:ue_open(int a)" gives "ue_open". A key with no colon or no bracket is
    /// used as it stands up to the point where it ends.
    /// </summary>
    private static string RoutineName(string key)
    {
        var separator = key.IndexOf(':', StringComparison.Ordinal);
        var body = separator < 0 ? key : key[(separator + 1)..];

        var bracket = body.IndexOf('(', StringComparison.Ordinal);
        return bracket < 0 ? body : body[..bracket];
    }

    /// <summary>The word-like tokens in the given lines.</summary>
    private static HashSet<string> Identifiers(IReadOnlyList<string> lines) => ControlConsistency.Identifiers(lines);

    private static HierarchyNode Emit(MergeItem item, Dictionary<MergeItem, List<string>> lines)
    {
        var node = new HierarchyNode(item.Kind, item.Name, item.Key)
        {
            Signature = item.NewSignature ?? item.OldSignature,
            XmlSpan = item.Kind == NodeKind.Root ? item.Node.New?.XmlSpan ?? item.Node.Old?.XmlSpan : null,
        };

        node.AddLines(lines[item]);

        foreach (var child in item.Children)
        {
            node.Add(Emit(child, lines));
        }

        return node;
    }
}
