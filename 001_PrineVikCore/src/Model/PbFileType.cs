namespace PrineVik.Core.Model;

/// <summary>
/// The engine's supported PowerBuilder and related text member types.
/// </summary>
public enum PbFileType
{
    /// <summary>
    /// Unknown is the default for members whose type is not recognised.
    /// </summary>
    Unknown,

    // Executable PowerBuilder component source.
    Application,
    DataWindow,
    Function,
    Menu,
    Pipeline,
    Project,
    Query,
    Structure,
    UserObject,
    Window,

    // Standard text-based engine member kinds.
    Xml,
    Html,
    JavaScript,
    Ini,
    PlainText,
    Resource,
    Workspace,
    Target,
    Solution,
    SolutionProject,
    PowerGen,
}
