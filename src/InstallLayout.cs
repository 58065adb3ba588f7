using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GalviTra.Core.Setup;

/// <summary>The three roots of one per-machine Core installation.</summary>
internal sealed record InstallLayout(string InstallRoot, string StateRoot, string BackupRoot) {
    /// <summary>
    /// Matching is case-insensitive, so "Data" and "data" are both listed only because both appear
    /// as separate entries.
    /// </summary>
    private static readonly string[] OwnNames =
    [
        "Core", "Data", "Backups", "Core.previous",
        "data", "postgres", "secrets", "logs", "legal", "release.json", "spool", "updates", "uninstall",
        "agent.json", "service.log", "service.log.1", "update-state.json", "update-state.json.tmp",
        "data-audit-cursors.json", "data-audit-cursors.json.new",
    ];

    /// <summary>The name of the root Windows service.</summary>
    public const string ServiceName = "GalviTraCore";

    public static string DefaultBase =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalviTra");

    public static InstallLayout FromBase(string root) =>
        new(Path.Combine(root, "Core"), Path.Combine(root, "Data"), Path.Combine(root, "Backups"));

    public static InstallLayout Default => FromBase(DefaultBase);

    /// <summary>True when <paramref name="root"/> is the volume root itself.</summary>
    public static bool IsDriveRoot(string root)
    {
        // The appended separator makes a bare "C:" resolve to C:\ instead of the current directory
        // on that drive, on both sides of the comparison.
        var full = root + Path.DirectorySeparatorChar;
        var drive = Path.GetPathRoot(Normal(full));
        return drive is not null && Same(drive, full);
    }

    /// <summary>First entry under <paramref name="root"/> that Setup did not create, or
    /// null when every entry is one of our own. Only the top level is checked.</summary>
    public static string? ForeignEntry(string root)
    {
        if (!Directory.Exists(root)) return null;
        foreach (var entry in Directory.EnumerateFileSystemEntries(root))
        {
            var name = Path.GetFileName(entry);
            // Staging and bootstrap entries carry generated suffixes, so they are matched by
            // prefix rather than listed by name.
            if (!OwnNames.Contains(name, StringComparer.OrdinalIgnoreCase)
                && !name.StartsWith(".Core-stage-", StringComparison.OrdinalIgnoreCase)
                && !name.StartsWith("bootstrap-", StringComparison.OrdinalIgnoreCase))
                return name;
        }
        return null;
    }

    /// <summary>Why this layout must not be used, or null when it is acceptable.</summary>
    public string? Problem()
    {
        // Relative paths are rejected before Overlap or Same call GetFullPath, which would resolve
        // them against the current directory.
        if (new[] { InstallRoot, StateRoot, BackupRoot }.Any(path =>
                string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path)))
            return "Every installation directory must be an absolute Windows path.";
        if (Overlap(InstallRoot, StateRoot))
            return "Program and data directories must not contain each other.";
        if (Overlap(InstallRoot, BackupRoot))
            return "Program and backup directories must not contain each other.";
        // Data and backup may nest inside one another; only identical roots are refused.
        if (Same(StateRoot, BackupRoot))
            return "Data and backup directories must differ.";
        return null;
    }

    /// <summary>The single parent that <c>--base</c> reproduces, or null for a hand-written
    /// layout whose directories do not share one.</summary>
    public string? Base()
    {
        var baseDir = Path.GetDirectoryName(Normal(InstallRoot));
        // A layout counts as base-derived only when all three roots share one parent; a root at a
        // drive root has no parent and yields null.
        if (baseDir is null
            || Path.GetDirectoryName(Normal(StateRoot)) is not { } stateParent || !Same(baseDir, stateParent)
            || Path.GetDirectoryName(Normal(BackupRoot)) is not { } backupParent || !Same(baseDir, backupParent))
            return null;
        return baseDir;
    }

    public bool SameAs(InstallLayout other) =>
        Same(InstallRoot, other.InstallRoot)
        && Same(StateRoot, other.StateRoot)
        && Same(BackupRoot, other.BackupRoot);

    public override string ToString() => $"{InstallRoot}; {StateRoot}; {BackupRoot}";

    /// <summary>Reads an existing machine-wide installation from the registered root service and
    /// the arguments in its supervisor settings; without that service the registration is
    /// detected through <see cref="CoreRegistration"/>.</summary>
    public static InstalledCore? DetectInstalled() {
        using var current = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName);
        if (current is null) return CoreRegistration.Detect();
        try {
            var image = Environment.ExpandEnvironmentVariables(
                current.GetValue("ImagePath") as string ?? string.Empty).Trim();
            // A quoted ImagePath runs to the next quote; with no closing quote IndexOf gives -1,
            // Math.Max clamps the end to 1 and the executable becomes empty, so the load fails
            // into the catch below. An unquoted path is cut at the first space.
            var executable = image.StartsWith('"')
                ? image[1..Math.Max(1, image.IndexOf('"', 1))]
                : image.Split(' ')[0];
            var settings = XDocument.Load(Path.ChangeExtension(executable, ".xml"));
            var arguments = settings.Root?.Element("arguments")?.Value ?? string.Empty;
            var data = Flag(arguments, "data");
            var backup = Flag(arguments, "backup-dir");
            var folder = Path.GetDirectoryName(executable);
            // Without --install-root, a service folder named "service" implies the install root is
            // its parent, e.g. C:\X\Core\service\core.exe gives C:\X\Core.
            var install = Flag(arguments, "install-root")
                ?? (string.Equals(Path.GetFileName(folder), "service",
                        StringComparison.OrdinalIgnoreCase)
                    ? Path.GetDirectoryName(folder)
                    : null);
            // The data flag must end in a folder named "data"; its parent becomes StateRoot, so
            // C:\X\Data\data yields C:\X\Data.
            if (data is null || backup is null || install is null
                || !string.Equals(Path.GetFileName(Normal(data)), "data",
                    StringComparison.OrdinalIgnoreCase))
                return new InstalledCore(null, string.Join("; ",
                    new[] { install, data, backup }.Where(path => path is not null)), true);
            // Trust only the exact layout baked into the service supervisor;
            // a hand-edited XML must not authorize wiping an unrelated drive.
            var recovered = new InstallLayout(Normal(install), Path.GetDirectoryName(Normal(data))!,
                Normal(backup));
            // Complete follows the stored EULA acceptance, so a recovered layout without it lets
            // setup resume rather than block.
            return recovered.Problem() is null
                ? new InstalledCore(recovered, null,
                    File.Exists(Path.Combine(recovered.StateRoot, "legal", "eula-acceptance.json")))
                : new InstalledCore(null, recovered.ToString(), true);
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or System.Xml.XmlException or ArgumentException
            or NotSupportedException) {
            // The service is registered, so the machine still belongs to an installation.
            return new InstalledCore(null, ex.Message, true);
        }
    }

    private static string? Flag(string arguments, string name) {
        // The flag must start the string or follow whitespace, so --xdata does not match --data.
        // The value is either quoted, possibly with spaces, or runs to the next whitespace or
        // quote.
        var match = Regex.Match(arguments,
            "(?:^|\\s)--" + Regex.Escape(name) + @"(?:=|\s+)(?:""([^""]*)""|([^\s""]+))");
        if (!match.Success) return null;
        // An empty quoted value (--install-root "" ) is treated as missing.
        var value = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static string Normal(string path)
    {
        var full = Path.GetFullPath(path);
        // Drive roots such as C:\ keep their backslash, because trimming would turn them into the
        // drive-relative form C:.
        return full.Length <= 3 ? full : full.TrimEnd('\\');
    }

    private static bool Same(string a, string b) =>
        string.Equals(Normal(a), Normal(b), StringComparison.OrdinalIgnoreCase);

    private static bool Overlap(string a, string b)
    {
        // A trailing separator stops C:\Core from matching C:\CoreData while C:\Core\sub still
        // matches.
        var first = Normal(a).TrimEnd('\\') + '\\';
        var second = Normal(b).TrimEnd('\\') + '\\';
        return first.StartsWith(second, StringComparison.OrdinalIgnoreCase)
            || second.StartsWith(first, StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>An existing installation; Layout is null when its roots cannot be recovered, and
/// Complete is set when the installation is recorded as finished or cannot be judged.</summary>
internal sealed record InstalledCore(InstallLayout? Layout, string? Unrecognized, bool Complete) {
    /// <summary>Setup stops unless the layout is known and the installation is not complete.</summary>
    public bool BlocksSetup => Layout is null || Complete;
}
