/*
 * Removes the installed application in stages that share a private workspace folder. Launch copies
 * the running executable into a new workspace folder and starts that copy elevated. RunAsync reads
 * a JSON configuration, writes the embedded removal scripts beside it and runs them under Windows
 * PowerShell, leaving a log and a result file in the same folder. CleanPrivateCopyAfterExit does
 * its work only in the copy: it starts a detached script that waits for the copy to exit and then
 * deletes it. RunAsync and the cleanup both pass their paths to PrivateWorkspace.Verify before
 * writing or deleting anything.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;

namespace GalviTra.Core.Setup;

internal static class CoreUninstaller
{
    /// <summary>
    /// Returns early unless the running file has the copy's name, so an executable started under
    /// any other name never schedules itself for deletion.
    /// </summary>
    public static void CleanPrivateCopyAfterExit()
    {
        var executable = Environment.ProcessPath;
        if (executable is null
            || !Path.GetFileName(executable).Equals("GalviTra-Core-Uninstall.exe", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        // The name alone is not enough, so the full path also goes through PrivateWorkspace.Verify
        // before a script is aimed at it.
        PrivateWorkspace.Verify(executable);
        var executableDirectory = Path.GetDirectoryName(executable)!;
        // The script lives in a second workspace folder rather than beside the executable, so it
        // can delete the executable's folder first and then itself and its own folder last.
        var cleanupDirectory = PrivateWorkspace.Create();
        var script = Path.Combine(cleanupDirectory, "cleanup.ps1");
        // The script waits on this process id because a running executable cannot be deleted;
        // without the wait Remove-Item would fail and, with ErrorActionPreference set to Stop, end
        // the script before any folder is touched.
        File.WriteAllText(
            script,
            """
            param([int] $ProcessId, [string] $Executable, [string] $Folder, [string] $CleanupFolder)
            $ErrorActionPreference = 'Stop'
            Wait-Process -Id $ProcessId -ErrorAction SilentlyContinue
            # No recursive delete: only the exact private self-copy and then its
            # empty directory. Any unexpected file is left untouched.
            if ((Get-Item -LiteralPath $Folder -Force).Attributes -band [IO.FileAttributes]::ReparsePoint) { exit 1 }
            if ((Get-Item -LiteralPath $Executable -Force).Attributes -band [IO.FileAttributes]::ReparsePoint) { exit 1 }
            Remove-Item -LiteralPath $Executable -Force
            if (@(Get-ChildItem -LiteralPath $Folder -Force).Count -eq 0) { Remove-Item -LiteralPath $Folder -Force }
            Remove-Item -LiteralPath $PSCommandPath -Force
            if (@(Get-ChildItem -LiteralPath $CleanupFolder -Force).Count -eq 0) { Remove-Item -LiteralPath $CleanupFolder -Force }
            """);
        // Windows PowerShell is addressed by its full path under the system folder instead of
        // being looked up on PATH.
        var startInfo = new ProcessStartInfo(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.System),
            "WindowsPowerShell",
            "v1.0",
            "powershell.exe"))
        {
            // The Windows folder is the working directory so the cleanup process does not hold
            // either folder it removes as its current directory.
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Windows)
        };
        // ArgumentList passes each entry as a separate argument, so paths with spaces reach the
        // script parameters intact; for example, process id 4120 arrives as "4120" and binds to
        // [int] $ProcessId.
        foreach (var arg in new[]
        {
            "-NoLogo", "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass",
            "-File", script, "-ProcessId", Environment.ProcessId.ToString(),
            "-Executable", executable, "-Folder", executableDirectory,
            "-CleanupFolder", cleanupDirectory
        })
        {
            startInfo.ArgumentList.Add(arg);
        }
        // The script is not awaited, because Wait-Process only returns once this process exits;
        // disposing the handle does not stop it.
        using var process = Process.Start(startInfo);
    }

    /// <summary>
    /// Copies the running executable under the copy name into a new workspace folder and starts it
    /// with the runas verb, which asks Windows for elevation and needs UseShellExecute set to true;
    /// File.Copy without overwrite throws if the target already exists.
    /// </summary>
    public static void Launch()
    {
        var folder = PrivateWorkspace.Create();
        var source = Environment.ProcessPath
            ?? throw new InvalidOperationException("Setup executable is missing.");
        var target = Path.Combine(folder, "GalviTra-Core-Uninstall.exe");
        File.Copy(source, target);
        var info = new ProcessStartInfo(target)
        {
            UseShellExecute = true, Verb = "runas", WorkingDirectory = folder
        };
        info.ArgumentList.Add("--uninstall-ready");
        // Process.Start can return null when no process was started, and that case becomes an
        // exception instead of a silent return.
        using var process = Process.Start(info)
            ?? throw new InvalidOperationException("The uninstaller could not start.");
    }

    /// <summary>
    /// Returns the exit code also written to uninstall-result.json beside the configuration; 0
    /// success, 1 warnings, 3 failure before or around the script, other values come from the
    /// script. A configuration outside the private workspace throws and is left as it is.
    /// </summary>
    public static async Task<int> RunAsync(string configurationPath)
    {
        // The path is made absolute first, so the log, result and scripts land beside the file
        // that Verify checks, whatever the current directory.
        var path = Path.GetFullPath(configurationPath);
        var folder = Path.GetDirectoryName(path)!;
        var resultPath = Path.Combine(folder, "uninstall-result.json");
        var logPath = Path.Combine(folder, "uninstall.log");
        // The configuration file must sit in the private workspace before its folder receives the
        // scripts, log and result, and before the file is deleted.
        PrivateWorkspace.Verify(path);
        // Until one of the branches below sets ExitCode, result holds 0 with Success false; both
        // the try and the catch overwrite ExitCode before it is saved.
        var result = new InstallerResult { LogPath = logPath };
        try
        {
            var text = await File.ReadAllTextAsync(path);
            var config = JsonSerializer.Deserialize<UninstallConfiguration>(text)
                ?? throw new InvalidDataException("Removal settings are missing.");
            // The three roots are checked together as one layout; any problem text aborts before a
            // script is written, and the catch records it with exit code 3.
            var problem = new InstallLayout(
                config.InstallRoot, config.StateRoot, config.BackupRoot).Problem();
            if (problem is not null) throw new InvalidOperationException(problem);
            // Both embedded scripts are written into the workspace folder, replacing files of the
            // same name, but only uninstall-core.ps1 is passed to PowerShell.
            foreach (var name in new[] { "uninstall-core.ps1", "uninstall-paths.ps1" })
            {
                await File.WriteAllBytesAsync(
                    Path.Combine(folder, name),
                    InstallerResources.ReadAll($"GalviTra.Core.Setup.{name}"));
            }
            var script = Path.Combine(folder, "uninstall-core.ps1");
            var startInfo = new ProcessStartInfo(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.System),
                "WindowsPowerShell",
                "v1.0",
                "powershell.exe"))
            {
                // Latin-1 maps each byte to exactly one character, so DecodeEngineOutput receives
                // the engine's raw bytes unchanged whatever encoding the engine wrote.
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.Latin1,
                StandardErrorEncoding = Encoding.Latin1,
                WorkingDirectory = folder
            };
            // -Yes is always passed, and -RemoveData only when the configuration sets it;
            // otherwise the engine gets just the three roots.
            foreach (var arg in new[]
            {
                "-NoLogo", "-NoProfile", "-NonInteractive",
                "-ExecutionPolicy", "Bypass", "-File", script,
                "-Yes", "-InstallRoot", config.InstallRoot, "-StateRoot", config.StateRoot,
                "-BackupRoot", config.BackupRoot
            })
            {
                startInfo.ArgumentList.Add(arg);
            }
            if (config.RemoveData)
            {
                startInfo.ArgumentList.Add("-RemoveData");
            }
            using var process = Process.Start(startInfo)
                ?? throw new InvalidOperationException("The removal engine could not start.");
            // Both streams are drained at once before waiting for exit, because reading them in
            // turn or only after exit can block when the engine fills a pipe nobody reads.
            var standardOutput = process.StandardOutput.ReadToEndAsync();
            var standardError = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            // A null decode becomes an empty string, so the log is still written.
            var standardOutputText = InstallerWorker.DecodeEngineOutput(await standardOutput) ?? "";
            var standardErrorText = InstallerWorker.DecodeEngineOutput(await standardError) ?? "";
            // The log holds standard output, a newline and then standard error, and it replaces
            // any earlier log in the folder.
            await File.WriteAllTextAsync(
                logPath,
                standardOutputText + Environment.NewLine + standardErrorText);
            result.ExitCode = process.ExitCode;
            result.Success = process.ExitCode == 0;
            // Example: exit code 1 gives Success false with the warnings message; exit code 2
            // gives Success false with the incomplete message.
            result.Message = process.ExitCode switch
            {
                0 => config.RemoveData
                    ? "GalviTra Core and its data were removed."
                    : "GalviTra Core was removed. Data and backups were kept.",
                1 => "Removal completed with warnings. Please check the log.",
                _ => "Removal did not complete. Please check the log."
            };
        }
        catch (Exception exception)
        {
            // Any failure inside the try, including unreadable or invalid JSON, records exit code
            // 3 and replaces the log with the full exception text.
            result.ExitCode = 3;
            result.Message = "Removal did not complete. Please check the log.";
            await File.WriteAllTextAsync(logPath, exception.ToString());
        }
        finally
        {
            // The configuration is deleted on success and on failure; an IOException here is
            // swallowed so the result file is still written.
            try { File.Delete(path); } catch (IOException) { }
        }
        // The result file is written last, after the configuration file has been deleted.
        await File.WriteAllTextAsync(
            resultPath,
            JsonSerializer.Serialize(result));
        return result.ExitCode;
    }
}
