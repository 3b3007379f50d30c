/*
 * Syntax theme choice: follow the application, or one of three fixed themes.
 */
namespace PrineVik.Core.Settings;

public enum SyntaxTheme
{
    FollowApplication,
    ClassicProDiff,
    Light,
    Dark,
}
