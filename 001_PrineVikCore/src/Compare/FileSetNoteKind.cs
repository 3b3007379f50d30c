namespace PrineVik.Core.Compare;

/// <summary>
/// The class of a folder/library compare's one explanatory line.
/// </summary>
/// <remarks>
/// The kind is the contract — a UI keys its icon and wording off it rather than off the wording —
/// so a line that differed only in its argument would describe two things a renderer could not
/// tell apart. The argument a kind carries is optional: a kind is never split into two cases over
/// whether its numbers were known, because the line would then answer two tests rather than being
/// one line with a degraded form.
/// </remarks>
public enum FileSetNoteKind
{
    /// <summary>
    /// File names whose extension carries no type information would have to be read in order to be
    /// classified.
    /// </summary>
    AmbiguousName,

    /// <summary>The named input could not be found.</summary>
    MissingInput,

    /// <summary>
    /// The named input could not be read at all.
    /// </summary>
    UnreadableFolder,

    /// <summary>
    /// The named input exists and reads cleanly, but is not a PowerBuilder library — so there are
    /// no library records to compare, whereas <see cref="MissingInput"/> says there was nothing at
    /// the path at all.
    /// </summary>
    NotALibrary,

    /// <summary>A file whose extension places it in a library reached as a whole folder.</summary>
    NotItsFormat,

    /// <summary>
    /// Files that sit beside a source-file set and carry its name with a compiled extension.
    /// </summary>
    CompiledBesideSource,

    /// <summary>
    /// The compiled companions <see cref="CompiledBesideSource">set beside the source file</see>
    /// when a compiled folder was compared.
    /// </summary>
    CompiledSetAside,

    /// <summary>Noise directories and generated session/control files that were removed before comparison.</summary>
    SourceControlCopy,

    /// <summary>
    /// Something inside the folder that could not be read for its own reason, leaving the rest of
    /// the set to be compared.
    /// </summary>
    UnreadableEntry,
}
