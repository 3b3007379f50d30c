using PrineVik.Core.Diff;
namespace PrineVik.Core.Compare;
/// <summary>Tunables for <see cref="LibraryComparer"/>.</summary>
public sealed record CompareOptions
{
    /// <summary>The default options.</summary>
    public static CompareOptions Default { get; } = new();

    /// <summary>How entry source is compared (passed through to <see cref="SourceDiff"/>).</summary>
    public DiffOptions Diff { get; init; } = DiffOptions.Default;

    /// <summary>When true, a function whose only change is a declaration's parameter <i>name</i> is reported as unchanged (PBX's "Sync Modified Function Names").</summary>
    public bool SyncModifiedFunctionNames { get; init; } = true;

    /// <summary>When true, every database control node becomes an alignment line, including controls that are byte-identical on both sides; identical runs fold under an "N nodes unchanged" header and rename-inference evidence comes from all controls. Off by default (controls rarely move); enable when comparing whole-application exports where an identical window sits between edited controls.</summary>
    public bool DiffUnchangedNodes { get; init; }
}
