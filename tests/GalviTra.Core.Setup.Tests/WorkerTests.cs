using System.Text.Json;

namespace GalviTra.Core.Setup.Tests;

/// <summary>
/// The elevated workers run here as far as this machine allows: up to the registry or Windows
/// PowerShell, which it lacks.
/// </summary>
public sealed class WorkerTests
{
    [Fact]
    public async Task InstallerExtractsThePayloadAndReportsWhereWindowsIsMissing()
    {
        using var roots = new TestFolder();
        var layout = InstallLayout.FromBase(roots.Path);
        using var workspace = new TestFolder(PrivateWorkspace.Create());
        var configuration = WriteConfiguration(workspace.Path, Installation(layout));

        // Exit code 3 means failure. Here the run gets past extraction and fails only at
        // registration.
        Assert.Equal(3, await InstallerWorker.RunAsync(configuration));

        Assert.True(File.Exists(Path.Combine(layout.InstallRoot, "install-core.ps1")));
        Assert.True(Directory.Exists(layout.BackupRoot));
        Assert.True(File.Exists(Path.Combine(layout.StateRoot, "uninstall", "GalviTra-Core-Uninstall.exe")));
        // The status file keeps only the last step reported.
        Assert.Equal("Extracting the verified Core payload...", File.ReadAllText(Path.Combine(workspace.Path, "status.txt")));
        var result = Result(workspace.Path, "result.json");
        Assert.False(result.Success);
        Assert.Equal(3, result.ExitCode);
        // Once the roots are accepted, the log moves from the workspace to
        // StateRoot/logs/installer.
        Assert.StartsWith(Path.Combine(layout.StateRoot, "logs", "installer", "setup-"), result.LogPath);
        // This machine has no registry, so the run stops at the Windows Apps entry.
        Assert.Contains("CoreRegistration.Register", File.ReadAllText(result.LogPath!));
        // The configuration, which holds the admin password, is deleted even after a failed run.
        Assert.False(File.Exists(configuration));
    }

    /// <summary>Each refused setting, keyed by the message that the worker gives for it.</summary>
    private static readonly Dictionary<string, Action<InstallerConfiguration>> Breaks = new()
    {
        ["The accepted licence agreement is not the one in this Setup."] = c => c.EulaSha256 = new string('0', 64),
        ["Data and backup directories must differ."] = c => c.BackupRoot = c.StateRoot,
        ["Select a retention period from each list."] = c => c.ScreenshotRetentionDays = 31,
        ["Enter a valid e-mail and matching passwords of 12 to 200 characters."] = c => c.AdminPassword = "short",
    };

    /// <summary>
    /// The cases come from the dictionary keys, so each new entry becomes a new case.
    /// </summary>
    public static TheoryData<string> Refusals => new(Breaks.Keys);

    [Theory]
    [MemberData(nameof(Refusals))]
    public async Task InstallerRefusesASettingThatBreaksARule(string message)
    {
        using var roots = new TestFolder();
        var layout = InstallLayout.FromBase(roots.Path);
        using var workspace = new TestFolder(PrivateWorkspace.Create());
        var settings = Installation(layout);
        // Only one rule is broken on otherwise valid settings, so its message must be the one
        // reported.
        Breaks[message](settings);
        var configuration = WriteConfiguration(workspace.Path, settings);

        Assert.Equal(3, await InstallerWorker.RunAsync(configuration));

        // A refused setting stops the run before anything is extracted.
        Assert.False(Directory.Exists(layout.InstallRoot));
        var result = Result(workspace.Path, "result.json");
        Assert.Equal(message, result.Message);
        // No root has been accepted yet, so a refused run logs inside the workspace.
        Assert.Equal(Path.Combine(workspace.Path, "setup.log"), result.LogPath);
        Assert.Contains(message, File.ReadAllText(result.LogPath!));
        Assert.False(File.Exists(configuration));
    }

    [Fact]
    public async Task UninstallerWritesBothScriptsBeforeStartingPowerShell()
    {
        using var roots = new TestFolder();
        var layout = InstallLayout.FromBase(roots.Path);
        using var workspace = new TestFolder(PrivateWorkspace.Create());
        var configuration = WriteConfiguration(workspace.Path, new UninstallConfiguration
        {
            InstallRoot = layout.InstallRoot, StateRoot = layout.StateRoot, BackupRoot = layout.BackupRoot, RemoveData = true
        });

        // PowerShell cannot start here, which shows up as the Win32Exception in the log.
        Assert.Equal(3, await CoreUninstaller.RunAsync(configuration));

        foreach (var name in new[] { "uninstall-core.ps1", "uninstall-paths.ps1" })
        {
            // Both scripts must match the embedded resources byte for byte before launch.
            Assert.Equal(InstallerResources.ReadAll("GalviTra.Core.Setup." + name), File.ReadAllBytes(Path.Combine(workspace.Path, name)));
        }
        Assert.Equal("Removal did not complete. Please check the log.", Result(workspace.Path, "uninstall-result.json").Message);
        Assert.Contains("Win32Exception", File.ReadAllText(Path.Combine(workspace.Path, "uninstall.log")));
        Assert.False(File.Exists(configuration));
    }

    [Fact]
    public async Task WorkersLeaveAConfigurationOutsideAWorkspaceAlone()
    {
        using var folder = new TestFolder();
        var layout = InstallLayout.FromBase(folder.Path);
        var installation = WriteConfiguration(folder.Path, Installation(layout));
        // A configuration outside a workspace throws instead of returning an exit code.
        await Assert.ThrowsAsync<InvalidOperationException>(() => InstallerWorker.RunAsync(installation));
        // Nothing is written and the configuration is not deleted.
        Assert.Equal([installation], Directory.GetFileSystemEntries(folder.Path));
        var removal = WriteConfiguration(folder.Path, new UninstallConfiguration
        {
            InstallRoot = layout.InstallRoot, StateRoot = layout.StateRoot, BackupRoot = layout.BackupRoot
        });
        await Assert.ThrowsAsync<InvalidOperationException>(() => CoreUninstaller.RunAsync(removal));

        Assert.Equal([removal], Directory.GetFileSystemEntries(folder.Path));
    }

    /// <summary>
    /// These settings are valid. The EULA hash matches the embedded text, and the password is
    /// within 12 to 200 elements.
    /// </summary>
    private static InstallerConfiguration Installation(InstallLayout layout) => new()
    {
        InstallRoot = layout.InstallRoot,
        StateRoot = layout.StateRoot,
        BackupRoot = layout.BackupRoot,
        EulaSha256 = InstallerResources.EulaSha256(),
        AcceptedBy = "TEST\\admin",
        AdminPassword = "Preview-Test-Password-1234"
    };

    private static string WriteConfiguration<T>(string folder, T configuration)
    {
        // The file always sits directly in the folder, as Verify requires.
        var path = Path.Combine(folder, "configuration.json");
        File.WriteAllText(path, JsonSerializer.Serialize(configuration));
        return path;
    }

    private static InstallerResult Result(string folder, string name) =>
        JsonSerializer.Deserialize<InstallerResult>(File.ReadAllText(Path.Combine(folder, name)))!;
}
