namespace PrineVik.Core.Merge;

using PrineVik.Core.Compare;
using PrineVik.Core.Diff;
using PrineVik.Core.Model;

/// <summary>
/// The change blocks of a node's comparison — the same units the comparison GUI shows in its
/// ribbon, so the same units a merger gets to choose between.
/// </summary>
public static class ChangeBlocks
{
	/// <summary>The change blocks of <paramref name="node"/>'s side-by-side diff, in document
	/// order.
	///
	/// One block per maximal run of change rows; an unchanged row ends the run before it and
	/// advances both sides' line positions by one.</summary>
	public static IReadOnlyList<ChangeBlock> Of(NodeComparison node)
	{
		ArgumentNullException.ThrowIfNull(node);

		var blocks = new List<ChangeBlock>();

		// Absolute positions walked down the diff's rows, and the run being gathered.
		var old = 0;
		// The name is escaped because new is a keyword.
		var @new = 0;
		var runOldStart = 0;
		var runNewStart = 0;
		var runOld = 0;
		var runNew = 0;
		var inRun = false;

		void Flush()
		{
			if (!inRun) { return; }

			// A run with no old lines is a pure addition and one with no new lines a pure
			// deletion; for example 2 old and 0 new gives Deleted.
			var kind = runOld == 0 ? ChangeStatus.New : runNew == 0 ? ChangeStatus.Deleted : ChangeStatus.Modified;
			var oldSpan = new LineSpan(runOldStart, runOld);
			var newSpan = new LineSpan(runNewStart, runNew);
			blocks.Add(new ChangeBlock(
				blocks.Count,
				kind,
				oldSpan,
				newSpan,
				Slice(node.Old, oldSpan),
				Slice(node.New, newSpan)));
			// Clearing the counts here means the next run starts from zero and the next kind is
			// judged only on its own rows.
			inRun = false;
			runOld = runNew = 0;
		}

		foreach (var row in node.Diff.Rows)
		{
			if (row.Kind is LineChangeKind.Unchanged)
			{
				// Close any open run before this row moves the positions, so the block's spans
				// stop at the last change row.
				Flush();
				old++;
				@new++;
				continue;
			}

			if (!inRun)
			{
				inRun = true;
				runOldStart = old;
				runNewStart = @new;
			}

			// A row can carry just one side, so the two positions can drift apart within a run;
			// each side counts only its own lines.
			if (row.OldLine is not null) { old++; runOld++; }
			if (row.NewLine is not null) { @new++; runNew++; }
		}

		// Catch a run that reaches the last row, since no unchanged row follows to close it.
		Flush();
		return blocks;
	}

	/// <summary>The ordinal of the block <paramref name="rowIndex"/> belongs to, or <c>-1</c>
	/// for a row outside every block (an unchanged row).</summary>
	public static int At(NodeComparison node, int rowIndex)
	{
		ArgumentNullException.ThrowIfNull(node);
		var rows = node.Diff.Rows;
		if (rowIndex < 0 || rowIndex >= rows.Count) { return -1; }

		var ordinal = -1;
		var inRun = false;
		// Counts run starts up to and including the row, so this stays in step with the ordinals
		// Of gives.
		for (var i = 0; i <= rowIndex; i++)
		{
			var change = rows[i].Kind is not LineChangeKind.Unchanged;
			if (change && !inRun) { ordinal++; }
			inRun = change;
		}

		return inRun ? ordinal : -1;
	}

	private static IReadOnlyList<string> Slice(HierarchyNode? node, LineSpan span)
	{
		// A missing side, such as the old node of an added node, gives an empty slice.
		if (node is null || span.Length == 0) { return Array.Empty<string>(); }

		var lines = new List<string>();
		// The start is a 0-based offset into the node's lines, not a 1-based source line.
		lines.AddRange(node.Lines.Skip(span.Start).Take(span.Length));
		return lines.AsReadOnly();
	}
}
