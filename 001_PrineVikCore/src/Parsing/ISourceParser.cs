/*
 * A parser states which file types it handles and which tokenizer it uses, and turns source text
 * into a parsed document.
 */
using PrineVik.Core.Model;
using PrineVik.Core.Syntax;
using PrineVik.Core.Text;

namespace PrineVik.Core.Parsing;

public interface ISourceParser
{
    IReadOnlyCollection<PbFileType> SupportedTypes { get; }
    ITokenizer Tokenizer { get; }
    ParsedDocument Parse(SourceText source, PbFileType fileType, ParseOptions options);
}
