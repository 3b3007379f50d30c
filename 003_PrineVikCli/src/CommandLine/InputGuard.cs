using PrineVik.Cli.Commands;
using PrineVik.Core.Hosting;

namespace PrineVik.Cli.CommandLine;

/// <summary>
///   Refuses the inputs no command should work on, naming the right command in the refusal.
/// </summary>
internal static class InputGuard {

  /// <summary>
  ///   Refuses a path named as a command file that is a PowerBuilder workspace or target.
  /// </summary>
  /// <param name="path">The path named on the command line, as it was written.</param>
  /// <returns>The path, when it is not a PowerBuilder workspace or target.</returns>
  public static string RequireCommandFile(string path) {
    // The check goes by extension alone, so a workspace or target is refused whether or not the
    // file exists.
    string? extension = SupportedInputs.WorkspaceOrTargetExtensionOf(path);
    return extension == null
      ? path
      : throw new CliInputException("BAD_ARGUMENTS",
          $"{path}: a PowerBuilder {(extension == ".pbw" ? "workspace" : "target")}" +
          $" ({extension}) is not a command file.",
          "Name it without the @ to compare it, or put the arguments in a text file.");
  }

  /// <summary>
  ///   Confirms a path names an existing file, and says what sort of thing it is if it is not one.
  /// </summary>
  /// <remarks>
  ///   A path that names a directory is refused with a message that says so and names the right
  ///   command.
  /// </remarks>
  /// <param name="path">The path to check.</param>
  /// <param name="container">
  ///   Whether the file is meant to be a PowerBuilder library of its own; only that changes the
  ///   refusal for a directory.
  /// </param>
  public static void RequireFile(string path, bool container = false) {
    if (File.Exists(path)) {
      return;
    }
    // A path that is neither file nor folder is plain not-found; only an existing folder gets the
    // tailored hints below.
    if (!Directory.Exists(path)) {
      throw new CliInputException("FILE_NOT_FOUND", "File not found: " + path, null);
    }
    // The container flag picks both the code and the hint: a folder in place of a library is
    // NOT_A_CONTAINER, a folder in place of an object is BAD_ARGUMENTS.
    throw container
      ? new CliInputException("NOT_A_CONTAINER", path + " is a folder, not a PowerBuilder library.",
          "Compare folders with compare-lib, and check the sources in one with check.")
      : new CliInputException("BAD_ARGUMENTS", path + " is a folder; this command reads one object.",
          "Compare two folders with compare-lib, or name a file inside the folder.");
  }

  /// <summary>
  ///   Refuses an address naming a library that is not a PowerBuilder library.
  /// </summary>
  /// <param name="address">The address, as it was written on the command line.</param>
  public static void RefuseForeignLibrary(string address) {
    if (!SupportedInputs.IsForeignLibrary(address)) {
      return;
    }
    // The message names only the library path, so an entry part after '!' does not appear in it.
    string path = InputAddress.Parse(address).ContainerPath;
    throw new CliInputException("NOT_A_CONTAINER", path + ": not a PowerBuilder library.",
      "A .pbl or .pbd that another tool wrote is not read as anything else; name a PowerBuilder library.");
  }

  /// <summary>
  ///   Refuses an address whose BODY is a whole library, which holds objects and is not one.
  /// </summary>
  /// <remarks>
  ///   <para>
  ///     Foreign libraries and Solution library folders are refused first. The refusal for a whole
  ///     library names the entry address form, and the caller's own alternative.
  ///   </para>
  /// </remarks>
  /// <param name="address">The address, as it was written on the command line.</param>
  /// <param name="instead">The rest of the hint that follows the "or".</param>
  /// <returns>The address, when its body is not a whole library; returned so a command can pass it
  ///   straight along.</returns>
  public static string RequireObject(string address, string instead) {
    // Foreign libraries and Solution library folders are refused before the whole-library test, so
    // each gets its own message instead of the generic one below.
    RefuseForeignLibrary(address);
    RefuseSolutionLibraryFolder(address, "BAD_ARGUMENTS");
    // Any address that is not a whole library passes, including one with an entry part.
    if (!SupportedInputs.IsWholeLibrary(address)) {
      return address;
    }
    // The hint repeats the address with "!<entry>" added, showing the exact form to type, then the
    // caller's alternative after "or".
    throw new CliInputException("BAD_ARGUMENTS",
      address + ": a PowerBuilder library holds objects and is not itself one object.",
      $"Address one entry as '{address}!<entry>', or {instead}.");
  }

  /// <summary>
  ///   Refuses a Solution library folder named as a file or as a side, which compare-lib alone reads.
  /// </summary>
  /// <param name="path">The path, as it was written on the command line.</param>
  /// <param name="code">The code the refusal is made under.</param>
  public static void RefuseSolutionLibraryFolder(string path, string code) {
    if (!SupportedInputs.IsSolutionLibraryFolder(path)) {
      return;
    }
    // The folder is taken from the parsed address, so an entry part after '!' is left out of the
    // message.
    string folder = InputAddress.Parse(path).ContainerPath;
    // The code is the caller's, so the same refusal can be raised under whichever code the calling
    // command reports.
    throw new CliInputException(code,
      folder + ": a PowerBuilder Solution library folder, not a library file; its objects are the"
        + " .sr* files inside it.",
      "Name those .sr* files, or run '" + CliTool.Current.Name + " compare-lib' on the folder to"
        + " compare it object by object.");
  }
}
