/*
 * Settles some merge conflicts automatically when every conflicting line has one repetitive shape.
 * Settle picks a resolver from the last dotted segment of a node key. Each resolver returns the
 * lines to use, or null to leave the conflict standing. ThreeWayComparer passes the resolver to
 * Diff3.Merge.
 */
using System.Text.RegularExpressions;

namespace PrineVik.Core.Merge;

internal static class ControlBookkeeping
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds( 1 );

    private static readonly Regex Create =
        new( @"^this\.\w+\s*=\s*create\s+\w+$|^this\.Control\[\]\s*=", RegexOptions.IgnoreCase, Timeout );

    private static readonly Regex Destroy = new( @"^destroy\s*\(\s*this\.\w+\s*\)$", RegexOptions.IgnoreCase, Timeout );
    private static readonly Regex Forward = new( @"^type\s+\w+\s+from\s+\w+\s+within\s+\w+$|^end\s+type$", RegexOptions.IgnoreCase, Timeout );

    // The same word twice and nothing else, case-insensitive to match Create's own.
    private static readonly Regex Member = new( @"^(\w+)\s+\1$", RegexOptions.IgnoreCase, Timeout );

    public static Func<MergeConflict, IReadOnlyList<string>?>? Settle(
        string key )
    {
        // Takes the text after the last '.', lowercased; a key with no dot gives -1 + 1 = 0, so
        // the whole key is used.
        var leaf = key[( key.LastIndexOf( '.' ) + 1 )..].ToLowerInvariant();

        return leaf switch
        {
            "create"            => conflict => Only( conflict, Create ) ? conflict.BaseLines : null,
            "destroy"           => conflict => Only( conflict, Destroy ) ? conflict.BaseLines : null,
            "forwarddeclarations" => conflict => Inserted( conflict, Forward ),
            "typedefinition"    => conflict => Inserted( conflict, Member ),
            _                   => null
        };
    }

    /// <summary>
    /// True only when every trimmed line on all three sides matches; with no lines at all it is
    /// also true.
    /// </summary>
    private static bool Only( MergeConflict conflict, Regex pattern ) =>
        conflict.BaseLines.Concat( conflict.File1Lines ).Concat( conflict.File2Lines )
            .All( ( line ) => pattern.IsMatch( line.Trim() ) );

    /// <summary>
    /// Only pure insertions qualify: with an empty base, both sides' lines are kept, File1's before
    /// File2's.
    /// </summary>
    private static IReadOnlyList<string>? Inserted( MergeConflict conflict, Regex pattern ) =>
        conflict.BaseLines.Count == 0 && Only( conflict, pattern )
            ? conflict.File1Lines.Concat( conflict.File2Lines ).ToArray()
            : null;
}
