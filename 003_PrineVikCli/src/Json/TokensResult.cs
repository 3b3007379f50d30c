/*
 * Records holding tokenized text: per-line tokens with class, column, length and text, plus a
 * schema version and an optional language.
 */
using System.Collections.Generic;

namespace PrineVik.Cli.Json;

public sealed record TokenDto(string Class, int Column, int Length, string Text);

public sealed record TokenLineDto(int Line, IReadOnlyList<TokenDto> Tokens);

public sealed record TokensResult(
    int SchemaVersion,
    string? Language,
    int LineCount,
    IReadOnlyList<TokenLineDto> Lines);
