using Microsoft.Win32;
using PrineVik.Core.SourceControl;

namespace PrineVik.App.Shell;

/// <summary>
/// The Windows registry as the source-control setup reads and writes it: the current user's hive,
/// and the machine's hive read only.
/// </summary>
public sealed class WindowsToolRegistry : IToolRegistry
{
    public string? ReadUser(string key, string valueName)
    {
        using var opened = Registry.CurrentUser.OpenSubKey(key);
        return opened?.GetValue(valueName)?.ToString();
    }

    public void WriteUser(string key, string valueName, string value)
    {
        using var opened = Registry.CurrentUser.CreateSubKey(key, writable: true);
        opened.SetValue(valueName, value, RegistryValueKind.String);
    }

    public void DeleteUser(string key, string valueName)
    {
        using var opened = Registry.CurrentUser.OpenSubKey(key, writable: true);
        // A value that is not there is already deleted.
        opened?.DeleteValue(valueName, throwOnMissingValue: false);
    }

    public bool UserKeyExists(string key)
    {
        using var opened = Registry.CurrentUser.OpenSubKey(key);
        return opened is not null;
    }

    public string? ReadMachine(string key, string valueName)
    {
        using var opened = Registry.LocalMachine.OpenSubKey(key);
        return opened?.GetValue(valueName)?.ToString();
    }
}
