using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace GalviTra.Core.Setup;

/// <summary>
/// The Core's entry in Windows Apps. It lets Windows remove the Core, and it is how a later Setup
/// finds an installation whose root service was never registered.
/// </summary>
internal static class CoreRegistration
{
    private const string EntryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GalviTraCore";

    /// <summary>The version that the wizard shows, so Windows Apps shows the same one.</summary>
    public static string Version =>
        Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "development";

    /// <summary>Quoted, because Windows splits an unquoted path at its first space.</summary>
    public static string Command(string executable) => $"\"{executable}\" --uninstall";

    public static void Register(InstallLayout layout, string uninstaller)
    {
        using var entry = Registry.LocalMachine.CreateSubKey(EntryKey, writable: true);
        entry.SetValue("DisplayName", "GalviTra Core");
        entry.SetValue("Publisher", "GalviTra");
        entry.SetValue("DisplayVersion", Version);
        entry.SetValue("UninstallString", Command(uninstaller));
        entry.SetValue("InstallLocation", layout.InstallRoot);
        entry.SetValue("StateRoot", layout.StateRoot);
        entry.SetValue("BackupRoot", layout.BackupRoot);
        entry.SetValue("NoModify", 1, RegistryValueKind.DWord);
        entry.SetValue("NoRepair", 1, RegistryValueKind.DWord);
    }

    /// <summary>Null without the entry; its roots are judged as DetectInstalled judges the
    /// service's.</summary>
    public static InstalledCore? Detect()
    {
        using var entry = Registry.LocalMachine.OpenSubKey(EntryKey);
        if (entry is null) return null;
        var layout = new InstallLayout(
            entry.GetValue("InstallLocation") as string ?? string.Empty,
            entry.GetValue("StateRoot") as string ?? string.Empty,
            entry.GetValue("BackupRoot") as string ?? string.Empty);
        // An entry whose roots cannot be trusted still marks the machine as installed.
        return layout.Problem() is { } problem
            ? new InstalledCore(null, problem, true)
            : new InstalledCore(layout, null,
                File.Exists(Path.Combine(layout.StateRoot, "legal", "eula-acceptance.json")));
    }
}
