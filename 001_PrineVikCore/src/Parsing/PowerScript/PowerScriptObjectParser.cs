using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing.PowerScript;

/// <summary>
/// Parses the four object kinds (window, userobject, menu, application)
/// and the standalone function and structure sources.
///
/// The object section is recognised positively: a file in which no
/// declaration is recognised is rejected rather than bent into a shape.
/// Rejection returns the plain-text fallback with a reason — never a
/// guessed tree.
///
/// A control declared within another control is nested under its owning
/// control.
/// </summary>
public sealed partial class PowerScriptObjectParser : ISourceParser
{
    private enum BlockKind
    {
        None,

        Forward,              // forward
        Prototypes,           // forward prototypes
        ExternalFunctions,    // type prototypes
        InstanceVariables,    // type variables
        SharedVariables,      // shared variables
        GlobalVariables,      // global variables / variables
        TypeDefinition,       // global type … / type …
        OnScript,             // on <control>.<script>
        Event,                // event <name>
        Function,             // [modifier] function …
        Subroutine,           // [modifier] subroutine …
        GlobalDeclaration     // a one-line global definition
    }

    private readonly record struct BlockStart(BlockKind Kind, string Terminator);

    public static PowerScriptObjectParser Instance { get; } = new();

    public IReadOnlyCollection<PbFileType> SupportedTypes =>
    [
        PbFileType.Application,
        PbFileType.Function,
        PbFileType.Menu,
        PbFileType.Structure,
        PbFileType.UserObject,
        PbFileType.Window,
    ];

    public ITokenizer Tokenizer => PowerScriptTokenizer.Instance;

    public ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);

        var preamble = PbSourcePreamble.Read(source.Lines);
        var builder = new Builder(source, preamble, fileType);
        builder.Run();

        string? rejection = builder.RejectionReason;
        // A rejected file is returned as plain text with the reason, so nothing from the partial
        // tree reaches the caller.
        if (rejection is not null)
            return PlainTextParser.Instance.Fallback(source, fileType, PowerScriptTokenizer.Instance, rejection);

        // A name taken from the preamble wins; only when the preamble has none does the name
        // declared in the source, with the file type's extension, rename the root.
        string? objectName = preamble.ObjectName ?? DeclaredName(builder.DeclaredObjectName, fileType);
        if (preamble.ObjectName is null && objectName is not null)
            builder.Root.Rename(objectName);

        return new ParsedDocument
        {
            FileType = fileType,
            ObjectName = objectName,
            ObjectComment = preamble.Comment,
            Source = source,
            Root = builder.Root,
            Tokenizer = PowerScriptTokenizer.Instance,
            SourceSpansAreExact = true,
            Diagnostics = builder.Diagnostics,
        };
    }

    /// <summary>
    /// The file name for an object whose name was declared in the source
    /// only: the declared name with the file type's extension.
    /// </summary>
    private static string? DeclaredName(string? declared, PbFileType fileType)
    {
        if (declared is not null)
        {
            // A file type with no known extension gives no name at all rather than a bare declared
            // name.
            string? extension = FileTypeDetector.ExtensionOf(fileType);
            if (extension is not null)
                return declared + extension;
        }
        return null;
    }

    private sealed class Builder
    {
        private SourceText _source;
        private PbSourcePreamble _preamble;
        private PbFileType _fileType;
        // Built once here; every scanner below indexes it instead of
        // re-splitting the source.
        private readonly List<(string Text, int Start, int End)> _lines;
        private readonly List<ParseDiagnostic> _diagnostics;
        private int _blocksRecognised;

        // The section groups. Groups left empty are pruned from the tree.
        private readonly HierarchyNode _functions   = new(NodeKind.Group, "Functions",   "group:functions");
        private readonly HierarchyNode _events      = new(NodeKind.Group, "Events",      "group:events");
        private readonly HierarchyNode _scripts     = new(NodeKind.Group, "Scripts",     "group:scripts");
        private readonly HierarchyNode _controls    = new(NodeKind.Group, "Controls",    "group:controls");
        private readonly HierarchyNode _other       = new(NodeKind.Group, "Other",       "group:other");

        /// <summary>
        /// Every control the [type] section named, with the control it sits
        /// inside.
        /// </summary>
        private sealed record ControlEntry(
            string Name, string ClassName, string? Within, HierarchyNode Node);

        private readonly List<ControlEntry> _controlList = new();
        private readonly List<DeclaredRoutine> _declaredRoutines = new();

        private readonly Dictionary<string, HierarchyNode> _controlNodes
            = new(StringComparer.OrdinalIgnoreCase);

        private HierarchyNode? _forward;
        private HierarchyNode? _objectType;
        private HierarchyNode? _globalDeclaration;
        private HierarchyNode? _globalVariables;
        private HierarchyNode? _sharedVariables;
        private HierarchyNode? _instanceVariables;
        private HierarchyNode? _prototypes;
        private HierarchyNode? _externalFunctions;
        private readonly List<HierarchyNode> _repeated = new();

        private string _objectName;
        private string _currentOwner;

        private readonly record struct DeclaredRoutine(bool IsFunction, int Line);

        public Builder(SourceText source, PbSourcePreamble preamble, PbFileType fileType)
        {
            _source = source;
            _preamble = preamble;
            _fileType = fileType;
            // Lines are joined from the first line after the preamble, so every index in this
            // class is a joined-line index; Start and End map it back to the first and last
            // physical line of that joined line.
            _lines = SourceLines.JoinContinuations(
                _source.Lines, _preamble.LineCount, _source.Lines.Count);
            _diagnostics = new List<ParseDiagnostic>();
            // Until a type block declares the object's name, the file name without its extension
            // (or "object") stands in, and it is what the object type block's name is matched
            // against.
            _objectName = Path.GetFileNameWithoutExtension(_preamble.ObjectName ?? "object");
            _currentOwner = string.Empty;
            Root = new HierarchyNode(NodeKind.Root, _preamble.ObjectName ?? "(object)", "root");
        }

        /// <summary>
        /// The object name declared inside the document, once known. Null when
        /// the object section is absent or its name is unknown.
        /// </summary>
        public string? DeclaredObjectName => _objectType is null ? null : _objectName;

        public HierarchyNode Root { get; }
        public IReadOnlyList<ParseDiagnostic> Diagnostics => _diagnostics;

        /// <summary>
        /// Why the recogniser declined the whole file, when it found nothing
        /// worth trusting. Null when it parsed.
        /// </summary>
        public string? RejectionReason { get; private set; }

        public void Run()
        {
            // The current owner starts as the object itself, so an event seen before any control
            // definition is filed under the object.
            _currentOwner = _objectName;
            var preambleNode = _preamble.ToNode(_source.Lines);
            if (preambleNode is not null)
                Root.Add(preambleNode);

            // Order matters: declared routines are added only after every body is scanned so a
            // defined body keeps its place, and controls are nested only once every control is
            // known.
            ScanBlocks();
            AddDeclaredRoutines();
            NestControls();
            Assemble();
            RejectionReason = DecideRejection();
        }

        /// <summary>
        /// The file is rejected only when no block was recognised and it
        /// holds at least one non-blank line.
        /// </summary>
        private string? DecideRejection()
        {
            // A single recognised block is enough to accept the file, however much unrecognised
            // text surrounds it.
            if (_blocksRecognised > 0)
                return null;

            // An empty file has nothing to recognise either way.
            string? first = null;
            foreach (var (text, _, _) in _lines)
            {
                if (text.Trim().Length > 0)
                {
                    first = text;
                    break;
                }
            }
            // A file that is empty or all blank is parsed, not rejected, and yields a tree holding
            // only the preamble, if any.
            if (first is null)
                return null;

            return "No PowerScript declaration was recognised; compared as text.";
        }

        // -----------------------------------------------------------------
        // Block scanning
        // -----------------------------------------------------------------

        private void ScanBlocks()
        {
            int i = 0;
            // The tokenizer state is carried across lines, and through the terminator search, so
            // that a block comment spanning lines is tracked for the whole file.
            TokenizerState state = TokenizerState.Initial;
            var pending = new List<(string Text, int Start, int End)>();

            while (i < _lines.Count)
            {
                var (text0, s0, e0) = _lines[i];
                string line = text0;

                if (string.IsNullOrWhiteSpace(line)) { i++; continue; }

                // A line that touches a block comment opens a block only when
                // the tokenizer reads its first token as code. Any other line
                // opens one only outside a block comment and when it starts
                // with neither a line comment nor a string.
                bool touched = TouchesBlockComment(line);
                BlockStart start = default;
                if (touched)
                {
                    // Recognition is tried first and cancelled below, because the tokenizer call
                    // must run anyway to keep the block-comment state current for the following
                    // lines.
                    start = Recognise(line);
                    // A declaration token that ended up opening a string or a
                    // block comment is a line the tokenizer marked, not one it
                    // read as code.
                    var first = PowerScriptTokenizer.Instance.Tokenize(line, ref state)
                        .FirstOrDefault(t => t.Class != TokenClass.Whitespace);
                    if (first.Class is TokenClass.String or TokenClass.Comment)
                        start = default;
                }
                else if (!state.InBlockComment)
                {
                    var body = line.AsSpan().TrimStart();
                    // A line starting with a line comment or a quote cannot open a block even if a
                    // keyword follows.
                    if (!body.StartsWith("//".AsSpan(), StringComparison.Ordinal)
                        && !(body.Length > 0 && (body[0] == '"' || body[0] == '\'')))
                        start = Recognise(line);
                }

                if (start.Kind == BlockKind.None)
                {
                    // Unrecognised lines collect until the next block and are then flushed as one
                    // text block keyed to it.
                    pending.Add((line, s0, e0));
                    i++;
                    continue;
                }

                _blocksRecognised++;

                // A one-line global declaration is its own node with no
                // terminator to find.
                if (start.Kind == BlockKind.GlobalDeclaration)
                {
                    _globalDeclaration = new HierarchyNode(NodeKind.GlobalDeclaration,
                        line.Trim(), "globaldeclaration")
                    { SourceStartLine = s0 + 1, SourceEndLine = e0 + 1 };
                    _globalDeclaration.AddLine(line.Trim());
                    // The pending text is anchored to this declaration's key, giving it a stable
                    // identity between two versions.
                    FlushPending(pending, _globalDeclaration.Key);
                    i++;
                    continue;
                }

                int end = FindTerminator(i, start.Terminator, ref state);
                HierarchyNode? node = HandleBlock(start.Kind, i, end);
                FlushPending(pending, node?.Key);
                // Scanning resumes after the terminator; an unterminated block ends at the last
                // line, so the loop always ends.
                i = end + 1;
            }
            FlushPending(pending, null);
        }

        /// <summary>
        /// Find the line that closes a block: its terminator as the first
        /// significant token on a line. The scan is tokenizer-aware so a
        /// terminator inside a comment or a string is not one.
        /// </summary>
        private int FindTerminator(int start, string terminator, ref TokenizerState state)
        {
            // Terminators are always two words ("end type"), so first and last are the two words;
            // a terminator with no space would make IndexOf return -1 and the slice throw.
            string first = terminator[..terminator.IndexOf(' ', StringComparison.Ordinal)];
            string last = terminator[(terminator.LastIndexOf(' ') + 1)..];

            for (int i = start + 1; i < _lines.Count; i++)
            {
                // Only a line that touches a block comment, or that could hold
                // the terminator, is given to the tokenizer. A candidate of
                // letters and blanks only is compared word by word.
                string candidate = _lines[i].Text;
                if (!TouchesBlockComment(candidate))
                {
                    // A cheap pre-filter: a line that cannot start with the first word or does not
                    // contain the last word is skipped without tokenizing, unless it touches a
                    // block comment, whose state must then be tracked.
                    if (state.InBlockComment
                        || !candidate.AsSpan().TrimStart().StartsWith(first.AsSpan(), StringComparison.OrdinalIgnoreCase)
                        || candidate.AsSpan().IndexOf(last.AsSpan(), StringComparison.OrdinalIgnoreCase) < 0)
                        continue;

                    // A line of letters and blanks alone holds no comment or string, so a
                    // word-by-word comparison gives the same answer as tokenizing.
                    if (LettersAndBlanks(candidate))
                    {
                        if (SameWords(candidate, terminator)) return i;
                        continue;
                    }
                }

                var significant = PowerScriptTokenizer.Instance.Tokenize(_lines[i].Text, ref state)
                    .Where(t => t.Class is not (TokenClass.Whitespace or TokenClass.Comment));
                // Significant tokens are rejoined with single blanks, so "end   type // x"
                // compares equal to "end type".
                string text = string.Join(' ', significant.Select(t => t.Text(_lines[i].Text)));

                if (SameText(text, terminator))
                    return i;
            }

            _diagnostics.Add(new ParseDiagnostic("parse.unterminated-block",
                $"Unterminated block starting at line {_lines[start].Start + 1}: " +
                $"expected '{terminator}'.",
                _lines[start].Start + 1));
            // Reported once per unterminated block; the block then takes every remaining line.
            return _lines.Count - 1;
        }

        private static bool TouchesBlockComment(string line) =>
            line.Contains("/*", StringComparison.Ordinal)
            || line.Contains("*/", StringComparison.Ordinal);

        /// <summary>Letters and blanks only — a terminator is two words, never tokenized.</summary>
        private static bool LettersAndBlanks(string line)
        {
            foreach (char c in line)
            {
                // Tabs and spaces only count as blanks; a digit or underscore sends the line to
                // the tokenizer.
                if (!char.IsAsciiLetter(c) && c is not ('\t' or ' '))
                    return false;
            }
            return true;
        }

        private static bool SameWords(string line, string terminator)
        {
            var a = line.AsSpan();
            var b = terminator.AsSpan();
            while (true)
            {
                a = a.TrimStart(" \t");
                b = b.TrimStart(' ');
                // Equal only when both run out together, so "end type extra" does not match "end
                // type".
                if (b.IsEmpty)
                    return a.IsEmpty;

                int i = a.IndexOfAny(' ', '\t');
                int j = b.IndexOf(' ');
                var wordA = i < 0 ? a : a[..i];
                var wordB = j < 0 ? b : b[..j];
                if (!wordA.Equals(wordB, StringComparison.OrdinalIgnoreCase))
                    return false;

                a = a[wordA.Length..];
                b = b[wordB.Length..];
            }
        }

        // -----------------------------------------------------------------
        // Block dispatch
        // -----------------------------------------------------------------

        private HierarchyNode? HandleBlock(BlockKind kind, int start, int end) => kind switch
        {
            BlockKind.Forward => Slot(ref _forward, NodeKind.ForwardDeclarations,
                "Forward Declarations", "forwarddeclarations", start, end),
            BlockKind.Prototypes => Slot(ref _prototypes, NodeKind.Prototypes,
                "Prototypes", "prototypes", start, end),
            BlockKind.ExternalFunctions => Slot(ref _externalFunctions, NodeKind.ExternalFunctions,
                "External Functions", "externalfunctions", start, end),
            BlockKind.InstanceVariables => Slot(ref _instanceVariables, NodeKind.InstanceVariables,
                "Instance Variables", "instancevariables", start, end),
            BlockKind.SharedVariables => Slot(ref _sharedVariables, NodeKind.SharedVariables,
                "Shared Variables", "sharedvariables", start, end),
            BlockKind.GlobalVariables => Slot(ref _globalVariables, NodeKind.GlobalVariables,
                "Global Variables", "globalvariables", start, end),
            BlockKind.TypeDefinition => HandleTypeDefinition(start, end),
            BlockKind.OnScript => HandleOnScript(start, end),
            BlockKind.Event => HandleEvent(start, end),
            BlockKind.Function or BlockKind.Subroutine => HandleRoutine(kind, start, end),
            _ => null
        };

        private HierarchyNode? HandleTypeDefinition(int start, int end)
        {
            var header = TypeHeader.Parse(_lines[start].Text);

            // The object [type] section names the object itself; only one such
            // block exists per object, and "Properties" blocks repeat.
            bool objectTypeBlock =
                _objectType is null && header.Within is null
                && (header.IsGlobal || SameText(header.Name, _objectName));

            if (objectTypeBlock)
            {
                // An empty declared name keeps the name derived from the file name.
                if (header.Name.Length > 0) _objectName = header.Name;
                _currentOwner = _objectName;

                _objectType = MakeBlockNode(NodeKind.TypeDefinition,
                    header.Name + " (" + header.Ancestor + ")", "typedefinition", start, end, Collapse: true);
                _objectType.Signature = _lines[start].Text.Trim();
                // A structure's type block holds members, not routine declarations, so its lines
                // become member nodes and the node's source range covers them.
                if (_fileType == PbFileType.Structure ||
                    SameText(header.Ancestor, "structure"))
                {
                    _objectType.SourceIncludesDescendants = true;
                    AddStructureMembers(_objectType, start, end);
                }
                else
                {
                    CollectDeclaredRoutines(start, end);
                }
                return _objectType;
            }

            // A control's own definition lines are not nodes in PB's own view:
            // Properties is an item inside the control node. Inner script
            // sections are collected for re-nesting.
            var properties = MakeBlockNode(NodeKind.TypeDefinition,
                "Properties", "properties:" + header.Name.ToLowerInvariant(),
                start, end, Collapse: true);
            properties.Signature = _lines[start].Text.Trim();

            var controlNode = new HierarchyNode(NodeKind.Control,
                header.Name + " (" + header.Ancestor + ")",
                "control:" + header.Name.ToLowerInvariant())
            { Signature = _lines[start].Text.Trim(), SourceStartLine = properties.SourceStartLine, SourceEndLine = properties.SourceEndLine };
            controlNode.Add(properties);
            _controlList.Add(new ControlEntry(header.Name, header.Ancestor, header.Within, controlNode));
            // A repeated control name overwrites the earlier node in this lookup, while both stay
            // in the control list.
            _controlNodes[header.Name] = controlNode;
            // Later "on" and "event" blocks without an explicit owner belong to this control.
            _currentOwner = header.Name;
            return controlNode;
        }

        /// <summary>
        /// Routines declared inside the object's type block. After the scan,
        /// each one that no body defines is added to the functions, keyed
        /// the way its body would be.
        /// </summary>
        private void CollectDeclaredRoutines(int start, int end)
        {
            // The header and terminator lines are excluded; the bound on the line count covers a
            // block cut short at the end of the file.
            for (int j = start + 1; j < end && j < _lines.Count; j++)
            {
                string text = _lines[j].Text.Trim();
                if (text.Length == 0) continue;
                string lower = StripAccessModifiers(text);
                bool isFunction = StartsWith(lower, "function ");
                if (isFunction || StartsWith(lower, "subroutine "))
                    _declaredRoutines.Add(new DeclaredRoutine(isFunction, j));
            }
        }

        private void AddDeclaredRoutines()
        {
            var have = new HashSet<string>(_functions.Children.Select(c => c.Key),
                StringComparer.OrdinalIgnoreCase);
            foreach (var (isFunction, line) in _declaredRoutines)
            {
                string signature = SignatureOf(_lines[line].Text);
                var header = RoutineHeader.Parse(signature, isFunction);
                var kind = isFunction ? NodeKind.Function : NodeKind.Subroutine;
                string prefix = isFunction ? "function" : "subroutine";
                string key = $"{prefix}:{header.Name.ToLowerInvariant()}({header.ParameterTypes})";
                // A declaration whose body was already parsed, or a repeated declaration, is
                // skipped, so each key appears at most once under Functions.
                if (!have.Add(key))
                    continue;
                _functions.Add(new HierarchyNode(kind, header.Display, key)
                    { Signature = signature, SourceStartLine = _lines[line].Start + 1, SourceEndLine = _lines[line].End + 1 });
            }
        }

        private void AddStructureMembers(HierarchyNode typeNode, int start, int end)
        {
            for (int j = start + 1; j < end; j++)
            {
                string text = _lines[j].Text.Trim();
                if (text.Length == 0) continue;
                string[] parts = text.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                // The last word is the member name with any array bounds removed, so "long
                // ll_ids[10]" keys as "member:ll_ids".
                string name = parts.Length == 0 ? text : parts[^1].Split('[')[0];
                string display = parts.Length > 1
                    ? parts[^1] + " (" + string.Join(' ', parts[..^1]) + ")"
                    : text;
                var member = new HierarchyNode(NodeKind.StructureMember, display,
                    "member:" + name.ToLowerInvariant())
                { SourceStartLine = _lines[j].Start + 1, SourceEndLine = _lines[j].Start + 1 };
                member.AddLine(text, SourceLines.CollapseWhitespaceOutsideStrings(text));
                typeNode.Add(member);
            }
        }

        private HierarchyNode? HandleOnScript(int start, int end)
        {
            string signature = SignatureOf(_lines[start].Text);
            // "on <owner>.<script>" — without a dot the script belongs to the
            // current owner.
            string body = signature.Length > 2 ? signature[2..].Trim() : string.Empty;

            string owner = _currentOwner;
            string script = body;
            int dot = body.LastIndexOf('.');
            // LastIndexOf splits at the final dot; a leading dot (position 0) keeps the whole body
            // as the script name.
            if (dot > 0)
            {
                owner = body[..dot];
                script = body[(dot + 1)..];
            }

            // With no script name the block is kept as a script under its
            // own signature.
            if (script.Length == 0)
            {
                var bare = MakeBlockNode(NodeKind.OnScript, signature,
                    "script:" + signature.ToLowerInvariant(), start, end, Collapse: false);
                bare.Signature = signature;
                _scripts.Add(bare);
                return bare;
            }

            // The create and destroy scripts stay under Scripts.
            if (SameText(script, "create") || SameText(script, "destroy"))
            {
                var constructor = MakeBlockNode(NodeKind.OnScript,
                    owner + "." + script,
                    $"script:{owner.ToLowerInvariant()}.{script.ToLowerInvariant()}",
                    start, end, Collapse: false);
                constructor.Signature = signature;
                _scripts.Add(constructor);
                return constructor;
            }

            return AddEvent(script, owner, signature, start, end);
        }

        private HierarchyNode? HandleEvent(int start, int end)
        {
            string signature = SignatureOf(_lines[start].Text);
            return AddEvent(EventName(signature), _currentOwner, signature, start, end);
        }

        private HierarchyNode AddEvent(string name, string owner, string signature,
            int start, int end)
        {
            var node = MakeBlockNode(NodeKind.Event, name,
                $"event:{owner.ToLowerInvariant()}.{name.ToLowerInvariant()}",
                start, end, Collapse: false);
            node.Signature = signature;

            // An owner not known as a control at this point, such as the object itself or a
            // control defined later in the file, puts the event in the top-level Events group.
            if (_controlNodes.TryGetValue(owner, out var controlNode))
            {
                ChildGroup(controlNode, "Events", $"group:{owner.ToLowerInvariant()}:events").Add(node);
            }
            else
            {
                _events.Add(node);
            }
            return node;
        }

        private HierarchyNode? HandleRoutine(BlockKind kind, int start, int end)
        {
            string display = SignatureOf(_lines[start].Text);
            var header = RoutineHeader.Parse(display, kind == BlockKind.Function);
            var nodeKind = kind == BlockKind.Function ? NodeKind.Function : NodeKind.Subroutine;
            string prefix = kind == BlockKind.Function ? "function" : "subroutine";

            // A routine's key is owner-less: its name and parameter types.
            var node = MakeBlockNode(nodeKind, header.Display,
                $"{prefix}:{header.Name.ToLowerInvariant()}({header.ParameterTypes})",
                start, end, Collapse: false);
            node.Signature = display;
            _functions.Add(node);
            return node;
        }

        // -----------------------------------------------------------------
        // Node assembly
        // -----------------------------------------------------------------

        private HierarchyNode MakeBlockNode(NodeKind kind, string name, string key,
            int start, int end, bool Collapse)
        {
            var node = new HierarchyNode(kind, name, key)
            {
                SourceStartLine = _lines[start].Start + 1,
                SourceEndLine = _lines[Math.Min(end, _lines.Count - 1)].End + 1,
            };

            // Body lines are added whole (verbatim layout and comments kept);
            // when asked, whitespace runs are collapsed through the
            // comment-safe scanner.
            bool trackSpans = kind is NodeKind.Function or NodeKind.Subroutine
                or NodeKind.Event or NodeKind.OnScript;
            bool multiPhysical = false;
            for (int i = start; trackSpans && i <= end; i++)
            {
                // Physical spans are kept only when some joined line spans several physical lines
                // or the lines are not consecutive; otherwise each line's number follows from the
                // node's start.
                if (_lines[i].Start != _lines[start].Start + (i - start) || _lines[i].End != _lines[i].Start)
                { multiPhysical = true; break; }
            }

            if (multiPhysical)
                node.ReservePhysicalLineSpans(end - start + 1);

            for (int i = start; i <= end && i < _lines.Count; i++)
            {
                string original = _lines[i].Text.TrimEnd();
                // Collapse is set for declaration sections, so spacing changes there do not count
                // as differences; routine and event bodies keep their spacing.
                string normalized = Collapse ? SourceLines.CollapseWhitespaceOutsideStrings(original) : original;
                if (multiPhysical)
                    node.AddLine(original, normalized, _lines[i].Start + 1, _lines[i].End + 1);
                else
                    node.AddLine(original, normalized);
            }
            return node;
        }

        private static HierarchyNode ChildGroup(HierarchyNode parent, string name, string key)
        {
            return parent.Children.FirstOrDefault(c => c.Kind == NodeKind.Group
                                                       && string.Equals(c.Key, key, StringComparison.Ordinal))
                   ?? parent.Add(new HierarchyNode(NodeKind.Group, name, key));
        }

        /// <summary>
        /// Adds the lines seen since the last block to Other as one text
        /// block, keyed by the block that follows it (or as the file's end).
        /// </summary>
        private void FlushPending(List<(string Text, int Start, int End)> pending, string? anchorKey)
        {
            if (pending.Count == 0)
                return;

            // Text before a block is keyed by that block's key, so the same loose text in two
            // versions pairs up even if blocks move.
            string key = anchorKey is null
                ? "textblock:end"
                : "textblock:before:" + anchorKey;
            var node = new HierarchyNode(NodeKind.TextBlock,
                $"Text block {++_textBlockCounter}", key)
            { SourceStartLine = pending[0].Start + 1, SourceEndLine = pending[^1].End + 1 };
            foreach (var (text, _, _) in pending)
            {
                var trimmed = text.TrimEnd();
                node.AddLine(trimmed);
            }
            _other.Add(node);

            pending.Clear();
        }

        private int _textBlockCounter;

        private void NestControls()
        {
            foreach (var c in _controlList)
            {
                // A control declared within another control nests under that
                // control; any other control sits directly under Controls.
                if (c.Within is not null
                    && !SameText(c.Within, _objectName)
                    && _controlNodes.TryGetValue(c.Within, out var parent)
                    && !ReferenceEquals(parent, c.Node))
                {
                    ChildGroup(parent, "Controls",
                        $"group:{c.Within.ToLowerInvariant()}:controls").Add(c.Node);
                }
                else
                {
                    _controls.Add(c.Node);
                }
            }
        }

        private HierarchyNode? Slot(ref HierarchyNode? slot, NodeKind kind, string name,
            string key, int start, int end)
        {
            if (slot is null)
                return slot = MakeBlockNode(kind, name, key, start, end, Collapse: true);

            // A repeated section is a diagnostic, but it must not be lost.
            // PowerBuilder holds one per object; a repeat gets its own key so
            // identity stays unambiguous.
            int occurrence = _repeated.Count(n => n.Kind == kind) + 2;
            var repeat = MakeBlockNode(kind, name, $"{key}[{occurrence}]", start, end, Collapse: true);
            _repeated.Add(repeat);
            _diagnostics.Add(new ParseDiagnostic("parse.duplicate-block",
                $"A second '{name}' block at line {_lines[start].Start + 1}: an object holds one.",
                _lines[start].Start + 1));
            return repeat;
        }

        /// <summary>
        /// Assembles the object tree after the preamble: forward · object
        /// type · global declaration · global, shared and instance variables ·
        /// external functions · prototypes · repeated sections · functions ·
        /// events · scripts · controls · other. Empty groups are pruned.
        /// </summary>
        private void Assemble()
        {
            AddIfPresent(_forward);
            AddIfPresent(_objectType);
            AddIfPresent(_globalDeclaration);
            AddIfPresent(_globalVariables);
            AddIfPresent(_sharedVariables);
            AddIfPresent(_instanceVariables);
            AddIfPresent(_externalFunctions);
            AddIfPresent(_prototypes);
            foreach (var repeat in _repeated)
                Root.Add(repeat);

            // Groups are sorted by key; source order drives the parse, not
            // the node order.
            _functions.SortChildrenByKey();
            _events.SortChildrenByKey();
            _scripts.SortChildrenByKey();
            _controls.SortChildrenByKey();
            // The per-control Events and Controls groups are sorted the same way, at every depth.
            SortGroupsRecursively(_controls);

            Root.Add(_functions);
            Root.Add(_events);
            Root.Add(_scripts);
            Root.Add(_controls);
            Root.Add(_other);

            Root.PruneEmptyGroups();
        }

        private void AddIfPresent(HierarchyNode? node)
        {
            if (node is not null)
                Root.Add(node);
        }

        private static void SortGroupsRecursively(HierarchyNode node)
        {
            foreach (var child in node.Children)
            {
                if (child.Kind == NodeKind.Group) child.SortChildrenByKey();
                SortGroupsRecursively(child);
            }
        }

        // -----------------------------------------------------------------
        // Recognition
        // -----------------------------------------------------------------

        /// <summary>The signature text: everything before the trailing ';'.</summary>
        private static string SignatureOf(string line)
        {
            var state = TokenizerState.Initial;
            foreach (var t in PowerScriptTokenizer.Instance.Tokenize(line, ref state))
            {
                // Only a ';' read as punctuation ends the signature; one inside a string or
                // comment does not.
                if (t.Class == TokenClass.Punctuation && line[t.Start] == ';')
                    return line[..t.Start].Trim();
            }
            return line.Trim();
        }

        private static string EventName(string signature)
        {
            string body = signature.Trim();
            // The length checks use the keyword length: 5 is the length of both "event" and "type
            // ".
            if (StartsWith(body, "event"))
                body = body[5..].TrimStart();

            if (StartsWith(body, "type "))
            {
                body = body[5..].TrimStart();
                int space = body.IndexOf(' ', StringComparison.Ordinal);
                // After "type" the next word is the return type, so the name follows it; e.g.
                // "event type long ue_save(int a)" gives "ue_save".
                if (space > 0)
                    body = body[(space + 1)..].TrimStart();
            }

            var paren = body.IndexOf('(', StringComparison.Ordinal);
            if (paren >= 0)
                body = body[..paren];

            // An empty result falls back to the whole signature, so an event always has a
            // non-empty name.
            return body.Trim().Length > 0 ? body.Trim() : signature.Trim();
        }
    }
}
