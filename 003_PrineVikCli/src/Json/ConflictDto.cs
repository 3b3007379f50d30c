namespace PrineVik.Cli.Json;

/// <summary>JSON representation of a merge conflict for a single PrimitiveData node.</summary>
/// <param name="Key">Node qualified key.</param>
/// <param name="Name">Node name.</param>
/// <param name="BaseStart">1-based start line in Base's flat source view.</param>
/// <param name="BaseLength">Line count in Base's flat source view.</param>
/// <param name="File1Start">1-based start line in File1's flat source view.</param>
/// <param name="File1Length">Line count in File1's flat source view.</param>
/// <param name="File2Start">1-based start line in File2's flat source view.</param>
/// <param name="File2Length">Line count in file2's flat source view.</param>
/// <param name="BaseLines">Verbatim source lines from Base (without line-number prefix).</param>
/// <param name="File1Lines">Verbatim source lines from File1 (without line-number prefix).</param>
/// <param name="File2Lines">Verbatim source lines from File2 (without line-number prefix).</param>
public sealed record ConflictDto(
    string Key,
    string Name,
    int BaseStart,
    int BaseLength,
    int File1Start,
    int File1Length,
    int File2Start,
    int File2Length,
    IReadOnlyList<string> BaseLines,
    IReadOnlyList<string> File1Lines,
    IReadOnlyList<string> File2Lines);
