using System;

namespace PrineVik.Core.Syntax;

// One token is a class and two integers; equality is structural.
public readonly record struct Token(TokenClass Class, int Start, int Length)
{
    /// <summary>
    /// The exclusive end; Slice and Text throw when the token lies outside the line given.
    /// </summary>
    public int End => Start + Length;
    public ReadOnlySpan<char> Slice(ReadOnlySpan<char> line) => line.Slice(Start, Length);
    public string Text(string line) => line.Substring(Start, Length);
}
