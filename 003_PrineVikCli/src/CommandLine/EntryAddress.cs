using System.IO.Enumeration;
using PrineVik.Cli.Commands;
using PrineVik.Core.Hosting;
using PrineVik.Core.Pbl;

namespace PrineVik.Cli.CommandLine;

/// <summary>
///   An address of one entry inside a PowerBuilder library: the library and an entry in it.
/// </summary>
/// <remarks>
///   <para>
///     Build one with <see cref="Parse"/>, which takes the two forms an address can have: the
///     library path alone, or the library path, a '!' and the entry to find in it. The part in
///     front of the '!' is the LIBRARY path and the part behind it the ENTRY NAME; for example a
///     library path of "tests/golden/Calendar.pbl" with the entry name "n_cst_calendar" makes the
///     address "tests/golden/Calendar.pbl!n_cst_calendar".
///   </para>
///   <para>
///     The entry name is either a plain name, which is looked up with
///     <see cref="PblContainer.Find(string)"/>, or a name carrying * and ?, which matches any run
///     of characters and any one character and ignores case. Resolving an address can turn up no
///     entry, and resolving a pattern can turn up more than one.
///   </para>
/// </remarks>
/// <param name="ContainerPath">The library path; required.</param>
/// <param name="EntryPattern">The entry name; <c>null</c> means the whole library.</param>
public readonly record struct EntryAddress(string ContainerPath, string? EntryPattern) {

  /// <summary>
  ///   The library path.
  /// </summary>
  public string ContainerPath { get; } = ContainerPath;

  /// <summary>
  ///   The entry name; <c>null</c> means the whole library.
  /// </summary>
  public string? EntryPattern { get; } = EntryPattern;

  /// <summary>
  ///   Indicates whether this address names an entry in a library rather than a whole library.
  /// </summary>
  public bool IsContainerEntry {
    get {
      return EntryPattern != null;
    }
  }

  /// <summary>
  ///   Parses an argument of the form &lt;library path>[!&lt;entry>].
  /// </summary>
  /// <param name="address">The argument to parse.</param>
  /// <returns>The parsed address.</returns>
  /// <exception cref="ArgumentException"><paramref name="address"/> is <c>null</c> or empty.</exception>
  /// <exception cref="ArgumentParseException">The library path or the entry name is missing.</exception>
  public static EntryAddress Parse(string address) {
    ArgumentException.ThrowIfNullOrEmpty(address);
    InputAddress input = InputAddress.Parse(address);
    if (!input.IsObjectAddress) {
      // An address with no '!' part may still start with '!', as a file or folder whose name
      // begins with one; only when no such file or folder exists is the leading '!' read as a
      // missing library path.
      if ((address[0] == '!') && !File.Exists(address) && !Directory.Exists(address)) {
        throw new ArgumentParseException($"Missing container path in '{address}'.");
      }
      return new(input.ContainerPath, null);
    }
    // A trailing '!' with nothing after it is refused rather than taken as the whole library, so
    // "Calendar.pbl!" never silently means every entry.
    return input.EntryName.Length == 0
      ? throw new ArgumentParseException($"Missing entry name in '{address}'.")
      : new(input.ContainerPath, input.EntryName);
  }

  /// <inheritdoc />
  public override string ToString() {
    return IsContainerEntry
      ? ContainerPath + "!" + EntryPattern
      : ContainerPath;
  }

  /// <summary>
  ///   Indicates whether the entry pattern carries a * or a ? in it.
  /// </summary>
  public bool IsGlob {
    get {
      return EntryPattern != null
        && (EntryPattern.Contains('*') || EntryPattern.Contains('?'));
    }
  }

  /// <summary>
  ///   Resolves this address against a library's contents.
  /// </summary>
  /// <remarks>
  ///   <para>
  ///     An address with no entry named resolves to every entry; otherwise a pattern with no
  ///     wildcard in it is looked up by <see cref="PblContainer.Find(string)"/>, and a pattern with
  ///     one is matched against every entry name with <see cref="Matches(string, string)"/>.
  ///   </para>
  ///   <para>
  ///     The result may hold nothing, or more than one entry.
  ///   </para>
  /// </remarks>
  /// <param name="container">The open library to resolve against.</param>
  /// <exception cref="ArgumentNullException"><paramref name="container"/> is <c>null</c>.</exception>
  public IReadOnlyList<PblEntry> Resolve(PblContainer container) {
    ArgumentNullException.ThrowIfNull(container);
    string? pattern = EntryPattern;
    if (pattern == null) {
      // A whole-library address yields every entry in the library's sorted order, the same order a
      // pattern's matches keep.
      return container.SortedEntries;
    }
    // A name with no * or ? goes through Find, so its lookup rules apply, not the case-ignoring
    // match used for patterns.
    if (!IsGlob) {
      PblEntry? entry = container.Find(pattern);
      // A missing entry gives an empty list, not null; callers tell "not found" by the count.
      return (entry == null) ? [] : [entry];
    }
    List<PblEntry> matches = [];
    // Filtering SortedEntries keeps the matches in library order, so "n_*" lists its hits the same
    // way on every run.
    matches.AddRange(container.SortedEntries.Where(e => Matches(pattern, e.Name)));
    return matches;
  }

  /// <summary>
  ///   Tests a name against a pattern of literal characters, * and ?.
  /// </summary>
  /// <remarks>
  ///   <para>
  ///     This is <see cref="FileSystemName.MatchesSimpleExpression(ReadOnlySpan{char},
  ///     ReadOnlySpan{char}, bool)"/> with its ignoring-case flag set: * matches any run of
  ///     characters, ? matches exactly one character, and every other character matches itself.
  ///   </para>
  /// </remarks>
  /// <param name="pattern">The pattern to test.</param>
  /// <param name="name">The name to test.</param>
  /// <returns><c>true</c> if the name matches the pattern.</returns>
  public static bool Matches(string pattern, string name) {
    // The true argument makes matching ignore case: "N_CST_*" matches "n_cst_calendar".
    return FileSystemName.MatchesSimpleExpression(pattern.AsSpan(), name.AsSpan(), true);
  }
}
