/*
 * Builds a three-way merge plan for one parsed document. Compare checks that the three versions
 * can be merged, diffs the base against File1 and against File2, and hands both comparisons to
 * Builder. Builder walks File1's comparison tree, pairing each node with File2's node of the same
 * identity. It then walks File2's tree for nodes the first walk did not emit, recording a
 * MergeAction per node key. Three later passes rewrite some of those actions into conflicts by
 * index, so they need the complete list. The result bundles the inputs, both comparisons, the
 * actions and any diagnostics.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;
using CompareOptions = PrineVik.Core.Compare.CompareOptions;

namespace PrineVik.Core.Merge;

public static class ThreeWayComparer
{
    public static ThreeWayComparison Compare( ParsedDocument file1, ParsedDocument @base, ParsedDocument file2,
                                              CompareOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull( file1 );
        ArgumentNullException.ThrowIfNull( file2 );

        // A missing base is reported as a MergeException with an explanation, unlike the plain
        // argument checks on File1 and File2 above.
        if( @base is null )
        {
            throw new MergeException(
                "A three-way merge needs a base version: File1 and File2 can only be merged against the common " +
                "ancestor they were both edited from." );
        }

        // Each file type is compared against the base's, so any one side differing stops the
        // merge.
        if( file1.FileType != @base.FileType || file2.FileType != @base.FileType )
        {
            throw new MergeException( $"All three files must be of the same type; got File1 {file1.FileType}, " +
                                      $"Base {@base.FileType} and File2 {file2.FileType}." );
        }

        // Files read as plain text cannot be merged against files parsed structurally.
        if( file1.UsedFallback != @base.UsedFallback || file2.UsedFallback != @base.UsedFallback )
        {
            // The fallback flags differ here, so at least one side was read as text; only those
            // sides are named in the message.
            var sides = new[] { ("File1", file1), ("Base", @base), ("File2", file2) }
                .Where( ( side ) => side.Item2.UsedFallback ).ToArray();

            var detail = string.Join( "; ", sides.Select( ( side ) =>
            {
                // The first 'parse.fallback' diagnostic explains the cause; without one, only the
                // side's name is given.
                var cause = side.Item2.Diagnostics.FirstOrDefault( ( d ) => d.Code == "parse.fallback" );

                return cause is null ? side.Item1 : side.Item1 + ": " + cause.Message;
            } ) );

            // For example, if only Base fell back with message M, this reads "Base could not be
            // read as <type> and was read as text (Base: M)"; two sides are joined with "and" and
            // take "were".
            throw new MergeException( $"{string.Join( " and ", sides.Select( ( side ) => side.Item1 ) )} " +
                                      $"could not be read as {@base.FileType} and " +
                                      $"{( sides.Length == 1 ? "was" : "were" )} read as text ({detail}), " +
                                      $"so the three files cannot be merged together. Correct it and merge again." );
        }

        options ??= CompareOptions.Default;

        // Both comparisons take the base as their old side, so node keys, Old lines and insertion
        // anchors on both sides refer to the same base document.
        var left  = DocumentComparer.Compare( @base, file1, options );
        var right = DocumentComparer.Compare( @base, file2, options );
        var builder = new Builder( left, right, options );

        builder.Run();

        return new ThreeWayComparison( file1, @base, file2, left, right, builder.Actions, builder.Diagnostics );
    }

    /// <summary>
    /// Holds the state of one merge: the two comparisons, the growing action list and the keys
    /// already emitted. Compare calls Run once and then reads Actions and Diagnostics.
    /// </summary>
    private sealed class Builder
    {
        /// <summary>
        /// Matches a bracketed position such as "[12]"; capping it at nine digits keeps the value
        /// under int.MaxValue (999,999,999 &lt; 2,147,483,647), so int.Parse in Occurrences cannot
        /// overflow.
        /// </summary>
        private static readonly Regex Occurrence =
            new( @"\[(\d{1,9})\]", RegexOptions.None, TimeSpan.FromSeconds( 1 ) );

        private readonly DocumentComparison left;
        private readonly DocumentComparison right;
        private readonly CompareOptions     options;

        /// <summary>
        /// Holds File2's comparison nodes by Identity, case-insensitively; on duplicate identities
        /// the first node in DescendantsAndSelf order wins.
        /// </summary>
        private readonly Dictionary<string, NodeComparison>          _right;
        /// <summary>
        /// Keys already emitted: Emit drops any repeat with a diagnostic, and WalkFile2Only skips
        /// nodes that File1's walk already covered.
        /// </summary>
        private readonly HashSet<string>                             _seen;
        private readonly List<MergeAction>                           _actions;
        private readonly List<string>                                _diagnostics;
        /// <summary>
        /// Records, per side, where each comparison node would go in the base; Walk and
        /// WalkFile2Only look these up by node.
        /// </summary>
        private readonly Dictionary<NodeComparison, InsertionAnchor> _leftAnchors;
        private readonly Dictionary<NodeComparison, InsertionAnchor> _rightAnchors;

        public Builder( DocumentComparison                left,   DocumentComparison right,
                        CompareOptions                    options )
        {
            this.left    = left;
            this.right   = right;
            this.options = options;

            _right = Index( this.right.Root );

            _seen        = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
            _actions     = new List<MergeAction>();
            _diagnostics = new List<string>();
            // Both anchor maps are sized by the base's line count, because each comparison's Old
            // side is the base.
            _leftAnchors = InsertionAnchors.IntoOld( this.left.Root, this.left.Old.Source.LineCount );
            _rightAnchors = InsertionAnchors.IntoOld( this.right.Root, this.right.Old.Source.LineCount );
        }

        public IReadOnlyList<MergeAction> Actions => _actions;

        public IReadOnlyList<string> Diagnostics => _diagnostics;

        public void Run()
        {
            // Order matters: Walk must fill _seen before WalkFile2Only consults it, and the three
            // conflict passes read and rewrite the complete action list.
            Walk( left.Root, parentKey: null );
            WalkFile2Only( right.Root );
            ConflictInsideDeletedContainers();
            ConflictOverColumnOrder();
            ConflictOverRepeatedSiblings();
        }

        // Repeated entries are told apart only by their position in the key, so where both files changed
        // such entries differently, each changed entry becomes a conflict.
        private void ConflictOverRepeatedSiblings()
        {
            // Entries map a key prefix (the text before a bracketed position) to the actions
            // carrying it and to the distinct positions seen; for example, "t.col[1]" and
            // "t.col[3]" give entry "t.col" with positions {1, 3}.
            var actionsByEntry   = new Dictionary<string, List<int>>( StringComparer.OrdinalIgnoreCase );
            var positionsByEntry = new Dictionary<string, HashSet<int>>( StringComparer.OrdinalIgnoreCase );

            for( var index = 0; index < _actions.Count; index++ )
            {
                var action = _actions[index];

                if( action.NodeKind is not NodeKind.TableColumn )
                {
                    continue;
                }

                // A key with several brackets joins several entries: "a[1].b[2]" feeds ("a", 1)
                // and ("a[1].b", 2).
                foreach( var (entry, position) in Occurrences( action.Key ) )
                {
                    if( !actionsByEntry.TryGetValue( entry, out var indices ) )
                    {
                        actionsByEntry[entry] = indices = new List<int>();
                    }

                    indices.Add( index );

                    if( !positionsByEntry.TryGetValue( entry, out var positions ) )
                    {
                        positionsByEntry[entry] = positions = new HashSet<int>();
                    }

                    positions.Add( position );
                }
            }

            // An entry counts as repeated only when more than one distinct position shares it; a
            // key with no brackets adds just position 1 and cannot qualify alone.
            foreach( var entry in positionsByEntry.Where( ( group ) => group.Value.Count > 1 )
                                                  .Select( ( group ) => group.Key ) )
            {
                var indices = actionsByEntry[entry];
                var changedInFile1 = indices.Exists( ( i ) => _actions[i].File1Status != ChangeStatus.Unchanged );
                var changedInFile2 = indices.Exists( ( i ) => _actions[i].File2Status != ChangeStatus.Unchanged );

                // A change made on only one side keeps whatever Classify decided.
                if( !changedInFile1 || !changedInFile2 )
                {
                    continue;
                }

                // If every action in the group has ordinal-equal File1 and File2 lines and the
                // same status on both sides, the files agree and nothing is rewritten.
                if( indices.TrueForAll( ( i ) =>
                        _actions[i].File1Lines.SequenceEqual( _actions[i].File2Lines, StringComparer.Ordinal ) &&
                        _actions[i].File1Status == _actions[i].File2Status ) )
                {
                    continue;
                }

                foreach( var index in indices )
                {
                    var action = _actions[index];

                    // Actions already in conflict keep their own conflicts and description, and
                    // actions unchanged on both sides stay as they are.
                    if( action.IsConflict )
                    {
                        continue;
                    }

                    if( action.File1Status == ChangeStatus.Unchanged && action.File2Status == ChangeStatus.Unchanged )
                    {
                        continue;
                    }

                    // Builds one conflict spanning every line of each side from 0, so the whole
                    // entry is decided as a unit.
                    var conflict = new MergeConflict( new LineSpan( 0, action.BaseLines.Count ),
                                                      new LineSpan( 0, action.File1Lines.Count ),
                                                      new LineSpan( 0, action.File2Lines.Count ),
                                                      action.BaseLines, action.File1Lines, action.File2Lines );

                    // MergedLines reverts to the base text and SourceChoices is emptied, so
                    // nothing from Classify's merge of this entry is kept.
                    _actions[index] = action with
                    {
                        Kind = MergeActionKind.Conflict,
                        Source = MergeSide.Both,
                        Conflicts = [conflict],
                        MergedLines = action.BaseLines,
                        Description = "Both files changed the repeated '" + action.Name +
                                      "' entries, which are told apart only by position.",
                        SourceChoices = Array.Empty<MergedSourceChoice>()
                    };
                }
            }
        }

        private static IEnumerable<(string Entry, int Position)> Occurrences( string key )
        {
            var numbers = Occurrence.Matches( key );

            if( numbers.Count == 0 )
            {
                // With no bracket, the whole key is its own entry at position 1.
                return [(key, 1)];
            }

            // Yields one pair per bracket: the key text before that bracket and its parsed number,
            // read with the invariant culture.
            return numbers.Select( ( number ) =>
                ( key[..number.Index], int.Parse( number.Groups[1].ValueSpan, CultureInfo.InvariantCulture ) ) );
        }

        private void ConflictOverColumnOrder()
        {
            // The table is looked up in left.Old, which is the base; with no table there, column
            // order cannot conflict.
            var baseTable = TableColumnOrder.Table( left.Old.Root );

            if( baseTable is null )
            {
                return;
            }

            var file1Table = TableColumnOrder.Table( left.New.Root );
            var file2Table = TableColumnOrder.Table( right.New.Root );
            var baseColumns = TableColumnOrder.Columns( baseTable );
            var reorderedInFile1 = TableColumnOrder.Reordered( baseColumns, TableColumnOrder.Columns( file1Table ) );
            var reorderedInFile2 = TableColumnOrder.Reordered( baseColumns, TableColumnOrder.Columns( file2Table ) );

            if( !reorderedInFile1 && !reorderedInFile2 )
            {
                return;
            }

            // changedInFile1 and changedInFile2 are true when any action whose key is among these
            // keys has a status other than Unchanged on that side.
            var keys = TableColumnOrder.Keys( new[] { baseTable, file1Table, file2Table } );
            var changedInFile1 = _actions.Exists( ( a ) => keys.Contains( a.Key ) && a.File1Status != ChangeStatus.Unchanged );
            var changedInFile2 = _actions.Exists( ( a ) => keys.Contains( a.Key ) && a.File2Status != ChangeStatus.Unchanged );

            // If both files reorder, there is a conflict only when the two tables' source texts
            // differ. If one file reorders, there is a conflict only when the other changed one of
            // those keys. Anything else leaves the actions as they are.
            var description =
                reorderedInFile1 && reorderedInFile2
                    ? Text( left.New, file1Table ) == Text( right.New, file2Table )
                        ? null
                        : "Both files reorder the table's columns, differently."
                    : reorderedInFile1 && changedInFile2
                        ? "File1 reorders the table's columns and File2 changes the table."
                        : reorderedInFile2 && changedInFile1
                            ? "File2 reorders the table's columns and File1 changes the table."
                            : null;

            if( description is null )
            {
                return;
            }

            // The conflict is placed on the base table's own action; if no action has that key,
            // nothing changes.
            var index = _actions.FindIndex( ( a ) => string.Equals( a.Key, baseTable.Key, StringComparison.OrdinalIgnoreCase ) );

            if( index < 0 )
            {
                return;
            }

            var action = _actions[index];
            var conflict = new MergeConflict( new LineSpan( 0, action.BaseLines.Count ),
                                              new LineSpan( 0, action.File1Lines.Count ),
                                              new LineSpan( 0, action.File2Lines.Count ),
                                              action.BaseLines, action.File1Lines, action.File2Lines );

            _actions[index] = action with
            {
                Kind = MergeActionKind.Conflict,
                Source = MergeSide.Both,
                Conflicts = [conflict],
                MergedLines = action.BaseLines,
                Description = description,
                SourceChoices = Array.Empty<MergedSourceChoice>()
            };

            static string Text( ParsedDocument document, HierarchyNode node ) =>
                string.Join( '\n', document.Source.Lines.Skip( node.SourceStartLine - 1 )
                                           .Take( node.SourceEndLine - node.SourceStartLine + 1 ) );
        }

        private void ConflictInsideDeletedContainers()
        {
            // Snapshot of the first action per key; the rewrite below changes none of the fields
            // read from it (statuses, NodeKind, ParentKey, Name), so it stays valid during the
            // loop.
            var byKey = new Dictionary<string, MergeAction>( StringComparer.OrdinalIgnoreCase );

            foreach( var action in _actions )
            {
                byKey.TryAdd( action.Key, action );
            }

            for( var index = 0; index < _actions.Count; index++ )
            {
                var action = _actions[index];

                if( action.IsConflict )
                {
                    continue;
                }

                // Picks the side that added or modified this node, taking File1 when both did; if
                // neither side added or modified it, the result is 0.
                var changedIn = action.File1Status is ChangeStatus.New or ChangeStatus.Modified ? 1
                              : action.File2Status is ChangeStatus.New or ChangeStatus.Modified ? 2
                              : 0;

                if( changedIn == 0 )
                {
                    continue;
                }

                MergeAction? deletedContainer = null;

                // Climbs ParentKey links through byKey to the nearest Control or Element ancestor
                // that the other file deleted; a key missing from byKey ends the climb.
                for( var key = action.ParentKey; key is not null && deletedContainer is null; )
                {
                    var parent = byKey.GetValueOrDefault( key );

                    if( parent is { NodeKind: NodeKind.Control or NodeKind.Element } &&
                        ( changedIn == 1 ? parent.File2Status : parent.File1Status ) == ChangeStatus.Deleted )
                    {
                        deletedContainer = parent;
                    }

                    key = parent?.ParentKey;
                }

                if( deletedContainer is null )
                {
                    continue;
                }

                // For example, if File1 modified a child of 'Panel' and File2 deleted 'Panel', the
                // description reads "Modified in File1 inside 'Panel', which File2 deleted.", with
                // 3 - 1 = 2 naming the other file.
                var status = changedIn == 1 ? action.File1Status : action.File2Status;
                var conflict = new MergeConflict( new LineSpan( 0, action.BaseLines.Count ),
                                                  new LineSpan( 0, action.File1Lines.Count ),
                                                  new LineSpan( 0, action.File2Lines.Count ),
                                                  action.BaseLines, action.File1Lines, action.File2Lines );

                _actions[index] = action with
                {
                    Kind = MergeActionKind.Conflict,
                    Source = MergeSide.Both,
                    Conflicts = [conflict],
                    MergedLines = action.BaseLines,
                    Description = $"{Verb( status )} in File{changedIn} inside '{deletedContainer.Name}', " +
                                  $"which File{3 - changedIn} deleted.",
                    SourceChoices = Array.Empty<MergedSourceChoice>()
                };
            }
        }

        /// <summary>
        /// A node that exists in the base is identified by its base key, so File1's and File2's
        /// comparisons of the same base node share one identity; a node without a base side uses
        /// its comparison key.
        /// </summary>
        private static string Identity( NodeComparison node ) => node.Old?.Key ?? node.Key;

        private static Dictionary<string, NodeComparison> Index( NodeComparison root )
        {
            var index = new Dictionary<string, NodeComparison>( StringComparer.OrdinalIgnoreCase );

            foreach( var node in root.DescendantsAndSelf() )
            {
                index.TryAdd( Identity( node ), node );
            }

            return index;
        }

        private void Walk( NodeComparison node, string? parentKey )
        {
            // Semantic-detail nodes are skipped along with their whole subtree, because the return
            // comes before the children are visited.
            if( ( node.Old?.IsSemanticDetail ?? false ) || ( node.New?.IsSemanticDetail ?? false ) )
            {
                return;
            }

            // Finds File2's counterpart, if any; with none, File2's lines are empty and its status
            // is Unchanged, so Classify sees File2 as untouched.
            var other = _right.GetValueOrDefault( Identity( node ) );

            // Base lines come from the node's Old side, File1's from its New side and File2's from
            // the counterpart's New side; a missing side gives an empty list.
            Emit( Identity( node ), node.Name, node.Kind, parentKey,
                  node.Old?.Lines ?? Array.Empty<string>(),
                  node.New?.Lines ?? Array.Empty<string>(),
                  other?.New?.Lines ?? Array.Empty<string>(),
                  node.Status, other?.Status ?? ChangeStatus.Unchanged,
                  node.Old, _leftAnchors.GetValueOrDefault( node ) );

            // Children are emitted after their parent with the parent's identity as ParentKey,
            // which ConflictInsideDeletedContainers follows upward.
            foreach( var child in node.Children )
            {
                Walk( child, Identity( node ) );
            }
        }

        /// <summary>
        /// Only descendants of the node passed in are emitted here, never the node itself.
        /// </summary>
        private void WalkFile2Only( NodeComparison node )
        {
            foreach( var child in node.Children )
            {
                // Skipping with continue also skips that child's subtree.
                if( ( child.Old?.IsSemanticDetail ?? false ) || ( child.New?.IsSemanticDetail ?? false ) )
                {
                    continue;
                }

                // Nodes that File1's walk missed get empty base and File1 lines and an Unchanged
                // File1 status, so Classify treats them as File2-only.
                if( !_seen.Contains( Identity( child ) ) )
                {
                    Emit( Identity( child ), child.Name, child.Kind, Identity( node ),
                          Array.Empty<string>(), Array.Empty<string>(),
                          child.New?.Lines ?? Array.Empty<string>(),
                          ChangeStatus.Unchanged, child.Status,
                          child.Old, _rightAnchors.GetValueOrDefault( child ) );
                }

                // Recursion runs even under already-seen nodes, so File2's new descendants of
                // shared nodes are still found.
                WalkFile2Only( child );
            }
        }

        private void Emit( string key, string name, NodeKind kind, string? parentKey,
                           IReadOnlyList<string> baseLines, IReadOnlyList<string> file1Lines,
                           IReadOnlyList<string> file2Lines, ChangeStatus status1, ChangeStatus status2,
                           HierarchyNode? baseNode, InsertionAnchor baseAnchor )
        {
            // The first emission of a key wins, compared case-insensitively; later ones only add a
            // diagnostic.
            if( !_seen.Add( key ) )
            {
                _diagnostics.Add( "Node key '" + key + "' occurs more than once; only the first is merged." );
                return;
            }

            // KeyFeatures nodes are never merged: both sides are forced back to the base lines and
            // to Unchanged, so the action is always Unchanged.
            if( kind == NodeKind.KeyFeatures )
            {
                status1 = ChangeStatus.Unchanged;
                status2 = ChangeStatus.Unchanged;
                file1Lines = baseLines;
                file2Lines = baseLines;
            }

            // Diff3 is asked to keep source choices only when there is a base node and it is
            // physical text or has lines of its own.
            var retainSourceChoices = baseNode is not null &&
                                      ( MergeSourcePatches.IsPhysicalText( baseNode ) ||
                                        MergeSourcePatches.HasOwnLines( baseNode ) );

            // The lines set here are the possibly overridden ones, so a KeyFeatures action carries
            // base lines on all three sides.
            _actions.Add( Classify( key, name, kind, baseLines, file1Lines, file2Lines, status1, status2,
                                    retainSourceChoices ) with
            {
                ParentKey = parentKey,
                BaseNode = baseNode,
                BaseAnchorLine = baseAnchor.Line,
                BaseAnchorAtOpener = baseAnchor.AtOpener,
                BaseLines = baseLines,
                File1Lines = file1Lines,
                File2Lines = file2Lines
            } );
        }

        private MergeAction Classify( string key, string name, NodeKind kind, IReadOnlyList<string> baseLines,
                                      IReadOnlyList<string> file1Lines, IReadOnlyList<string> file2Lines,
                                      ChangeStatus status1, ChangeStatus status2, bool retainSourceChoices )
        {
            MergeAction Action( MergeActionKind actionKind, MergeSide source, IReadOnlyList<string> merged,
                                IReadOnlyList<MergeConflict> conflicts, string description ) =>
                new( key, name, kind, actionKind, status1, status2, source, conflicts, merged, description );

            // Decides from the two statuses first and diffs lines only when both sides changed;
            // for example, Unchanged in File1 and Modified in File2 becomes AutoMergeable from
            // File2.
            if( status1 == ChangeStatus.Unchanged && status2 == ChangeStatus.Unchanged )
            {
                return Action( MergeActionKind.Unchanged, MergeSide.None, baseLines, Array.Empty<MergeConflict>(),
                               "Unchanged." );
            }

            // A change on one side only merges without a diff, taking that side's lines as the
            // merged result.
            if( status2 == ChangeStatus.Unchanged )
            {
                return Action( MergeActionKind.AutoMergeable, MergeSide.File1, file1Lines,
                               Array.Empty<MergeConflict>(), Verb( status1 ) + " in File1 only." );
            }

            if( status1 == ChangeStatus.Unchanged )
            {
                return Action( MergeActionKind.AutoMergeable, MergeSide.File2, file2Lines,
                               Array.Empty<MergeConflict>(), Verb( status2 ) + " in File2 only." );
            }

            // Exactly one side deleted while the other changed it, which is always a conflict over
            // the whole node, for example "Deleted in File1 and modified in File2."
            if( ( status1 == ChangeStatus.Deleted ) != ( status2 == ChangeStatus.Deleted ) )
            {
                var deletedIn = status1 == ChangeStatus.Deleted ? 1 : 2;
                var conflict = new MergeConflict( new LineSpan( 0, baseLines.Count ),
                                                  new LineSpan( 0, file1Lines.Count ),
                                                  new LineSpan( 0, file2Lines.Count ),
                                                  baseLines, file1Lines, file2Lines );

                return Action( MergeActionKind.Conflict, MergeSide.Both, baseLines, [conflict],
                               $"Deleted in File{deletedIn} and " +
                               $"{Verb( deletedIn == 1 ? status2 : status1 ).ToLowerInvariant()} " +
                               $"in File{3 - deletedIn}." );
            }

            // Both sides changed, or both deleted, so a line-level three-way merge runs, with
            // Settle's resolver for bookkeeping sections or null for other keys.
            var merge = Diff3.Merge( baseLines, file1Lines, file2Lines, options.Diff, retainSourceChoices,
                                     ControlBookkeeping.Settle( key ) );

            // A clean merge reports whether the two files ended up equal under the diff options.
            if( merge.Clean )
            {
                var description = LineDiffEngine.AreEqual( file1Lines, file2Lines, options.Diff )
                    ? "Both files made the same change."
                    : "Both files changed it, in regions that do not overlap.";

                return Action( MergeActionKind.AutoMergeable, MergeSide.Both, merge.Lines,
                               Array.Empty<MergeConflict>(), description ) with
                {
                    SourceChoices = merge.SourceChoices
                };
            }

            // When unresolved, the merged lines stay at base; the count is pluralised, so 1 gives
            // "1 conflict" and 3 gives "3 conflicts".
            return Action( MergeActionKind.Conflict, MergeSide.Both, baseLines, merge.Conflicts,
                           $"Both files changed the same lines ({merge.Conflicts.Count} " +
                           $"conflict{( merge.Conflicts.Count == 1 ? string.Empty : "s" )})." );
        }

        /// <summary>
        /// Any status other than New or Deleted reads as "Modified".
        /// </summary>
        private static string Verb( ChangeStatus status ) => status switch
        {
            ChangeStatus.New     => "Added",
            ChangeStatus.Deleted => "Deleted",
            _                    => "Modified"
        };
    }
}
