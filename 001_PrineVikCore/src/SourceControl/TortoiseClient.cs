/*
 * The two Tortoise clients this enum names: TortoiseGit and TortoiseSVN.
 */
namespace PrineVik.Core.SourceControl;

public enum TortoiseClient
{
    TortoiseGit,
    TortoiseSvn,
}
