/*
 * Three detection modes: none, by first extension, or by header.
 */
namespace PrineVik.Core.Parsing;

public enum DetectMode
{
    None,
    FirstExtension,
    Header,
}
