using PrineVik.Core.Syntax;

namespace PrineVik.Core.Merge;

/// <summary>
/// Keeps one control's declaration and its <c>this.create</c>/<c>this.destroy</c>
/// registration in agreement once the merge has moved one of them, so the
/// merged object cannot hand a reference to a component it does not hold.
/// </summary>
/// <remarks>
/// A control is registered by three things that the text merge treats as
/// three sets of lines: its declaration, its <c>create</c> call and its
/// <c>destroy</c> call. A control that is declared and registered in
/// agreement is left as it is.
/// </remarks>
internal static class ControlConsistency
{
    /// <summary>
    /// Tells whether any declared control is present in the source and in
    /// the merge in different ways.
    /// </summary>
    public static bool AnyMoved(IReadOnlyList<Control> controls)
    {
        ArgumentNullException.ThrowIfNull(controls);
        foreach (var control in controls)
        {
            // Only declared controls count. A control that is in both texts or in neither agrees,
            // so it does not make this return true.
            if (control.Declares && control.InSource != control.InMerged)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Rewrites <paramref name="create"/> and <paramref name="destroy"/> so
    /// every declared control is registered where its declaration now is.
    /// </summary>
    /// <remarks>
    /// Controls are processed from the last to the first. A control whose
    /// calls already agree with the merge is left untouched; see
    /// <see cref="Agrees"/>. Unless <paramref name="usesItemList"/> is set,
    /// <paramref name="createSource"/> decides whether the create calls are
    /// judged as a control list.
    /// </remarks>
    public static Rewrite Apply(IReadOnlyList<Control> controls, IReadOnlyList<string> create,
        IReadOnlyList<string> destroy, IReadOnlyList<string> createSource, bool usesItemList = false)
    {
        ArgumentNullException.ThrowIfNull(controls);
        ArgumentNullException.ThrowIfNull(create);
        ArgumentNullException.ThrowIfNull(createSource);
        // Whether the create calls form a control list is read from the
        // create section itself rather than taken from the caller.
        bool useList = !usesItemList && PowerScriptControlSync.HasControlList(createSource);
        // ToList makes new lists, so the rewrites below never change the caller's create and
        // destroy lines.
        var create_ = create.ToList();
        // A null destroy stays null throughout. The destroy rewrite is then skipped, and the
        // returned Rewrite carries a null Destroy.
        List<string>? destroy_ = destroy?.ToList();

        // Each rewrite works on the list the previous one returned, so this last-to-first walk
        // fixes the order in which the edits are applied.
        for (int index = controls.Count - 1; index >= 0; index--)
        {
            var control = controls[index];
            // A control that is not declared is never rewritten, even when its name appears in the
            // create or destroy lines.
            if (!control.Declares || Agrees(control, create_, destroy_, useList, usesItemList))
            {
                continue;
            }

            // InMerged alone chooses between adding and removing; InSource plays no part in the
            // rewrite.
            create_ = control.InMerged
                ? PowerScriptControlSync.AddToCreate(create_, control.Name, usesItemList)
                : PowerScriptControlSync.RemoveFromCreate(create_, control.Name, usesItemList);
            if (destroy_ is not null)
            {
                destroy_ = control.InMerged
                    ? PowerScriptControlSync.AddToDestroy(destroy_, control.Name)
                    : PowerScriptControlSync.RemoveFromDestroy(destroy_, control.Name);
            }
        }

        return new Rewrite(create_, destroy_);
    }

    private static bool Agrees(Control control, IReadOnlyList<string> create,
        IReadOnlyList<string>? destroy, bool useList, bool usesItemList)
    {
        bool createAgrees = PowerScriptControlSync.CreateAgrees(create, control.Name,
            control.InMerged, useList, usesItemList);
        // With no destroy lines, destroy always counts as agreeing, so only the create side
        // decides.
        bool destroyAgrees = destroy is null
            || PowerScriptControlSync.DestroyAgrees(destroy, control.Name, control.InMerged);
        return createAgrees && destroyAgrees;
    }

    /// <summary>Recovers a member name from a section's own identity key.</summary>
    /// <remarks>
    /// The name is everything after the first colon verbatim; a key without
    /// a colon is the name itself.
    /// </remarks>
    public static string NameFromKey(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        int colon = key.IndexOf(':');
        // For example, "type:cb_ok" gives "cb_ok", and "a:b:c" gives "b:c" because only the first
        // colon splits.
        return colon < 0 ? key : key[(colon + 1)..];
    }

    /// <summary>
    /// Collects the identifiers on the code lines of a source, compared
    /// without regard to case.
    /// </summary>
    public static HashSet<string> Identifiers(IReadOnlyList<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        var identifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var scanner = PowerScriptTokenizer.Instance;
        // One state object is carried across every line, so a token that spans lines is read with
        // the context of the lines before it.
        var state = TokenizerState.Initial;
        foreach (string line in lines)
        {
            foreach (var token in scanner.Tokenize(line, ref state))
            {
                if (token.Class == TokenClass.Identifier)
                {
                    // The set ignores case, so the first spelling seen is the one that is kept.
                    identifiers.Add(token.Text(line));
                }
            }
        }
        return identifiers;
    }

    /// <summary>Where a control's name stands in the three texts.</summary>
    internal readonly record struct Control(string Name, bool Declares, bool InMerged, bool InSource);

    /// <summary>The call lines a rewrite chose to leave in place.</summary>
    internal readonly record struct Rewrite(List<string> Create, List<string>? Destroy);
}
