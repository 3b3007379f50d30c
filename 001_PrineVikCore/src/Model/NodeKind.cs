namespace PrineVik.Core.Model;

/// <summary>
/// A hierarchy element used by the three-way slice and assembly model.
/// </summary>
public enum NodeKind
{
    // General tree nodes.
    Root,
    /// <summary>
    /// Only Root is compared as the whole source document by SourceProjector; KeyFeatures nodes are
    /// projected as their own lines and never walked as children.
    /// </summary>
    Group,

    // Export-file constructs.
    ExportHeader,
    ForwardDeclarations,
    Prototypes,
    ExternalFunctions,
    GlobalVariables,
    SharedVariables,
    InstanceVariables,
    TypeDefinition,
    GlobalDeclaration,
    Function,
    Subroutine,
    Event,
    OnScript,
    Control,

    // Structures and DataWindows.
    StructureMember,
    Band,
    Table,
    TableColumn,
    DataWindowObject,

    // Stream and XML syntax.
    KeyFeatures,
    Element,

    // Other installed text-based engine file types.
    IniSection,
    JsFunction,
    ProjectEntry,
    TextBlock,
    Resource,
    Setting,

    // Source-control project and library records.
    Library,
    Target,
    ProjectReference,
    Application,

    // Kinds the merge treats specially; no parser here produces them yet.
    AttributeContainer,
    CommandStatement,
    DptLine,
    DptsCommand,
    ExternalFunction,
    ForwardPrototype,
    FunctionDeclaration,
    Graph,
    ProgressSection,
    SraW,
    TestEdit,
    WindowHeader,
}
