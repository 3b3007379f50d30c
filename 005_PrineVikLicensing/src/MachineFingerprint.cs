using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace PrineVik.Licensing;

/// <summary>This computer and user, as the licence names them.</summary>
public static class MachineFingerprint
{
    /// <summary>
    /// 64 lower-case hex digits: the SHA-256 of this computer's id and the current user's id, so
    /// the same computer under another user has another fingerprint. Null when either cannot be
    /// established.
    /// </summary>
    public static string? ForCurrentMachine()
    {
        try
        {
            if (MachineId() is not { Length: > 0 } machine || UserId() is not { Length: > 0 } user) return null;
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"prinevik\n{machine}\n{user}")));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException
            or InvalidOperationException or PlatformNotSupportedException)
        {
            return null;
        }
    }

    /// <summary>The id the system gives this installation: Windows' MachineGuid, or the systemd/D-Bus machine id elsewhere.</summary>
    private static string? MachineId()
    {
        if (OperatingSystem.IsWindows())
        {
            using var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return (key?.GetValue("MachineGuid") as string)?.Trim().ToLowerInvariant();
        }

        foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            if (File.Exists(path)) return File.ReadAllText(path).Trim();
        }
        return null;
    }

    /// <summary>The user's security id on Windows; the user name elsewhere.</summary>
    private static string? UserId()
    {
        if (OperatingSystem.IsWindows())
        {
            using var identity = WindowsIdentity.GetCurrent();
            return identity.User?.Value;
        }
        return Environment.UserName;
    }
}
