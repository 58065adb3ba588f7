using System.IO;

namespace GalviTra.Core.Setup;

/// <summary>
/// A folder of one run in the user's temporary folder, through which this process hands the
/// configuration to its elevated copy; that copy runs as the same user and sees the same folder.
/// </summary>
internal static class PrivateWorkspace
{
    private const string Prefix = "GalviTra-Setup-";

    /// <summary>Creates a new, uniquely named workspace and returns its full path.</summary>
    public static string Create()
    {
        var folder = Path.GetFullPath(Path.Combine(Path.GetTempPath(), Prefix + Guid.NewGuid().ToString("N")));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Throws unless <paramref name="path"/> is a file directly in a workspace folder, and neither
    /// is a reparse point that could redirect what is read or deleted.
    /// </summary>
    public static void Verify(string path)
    {
        var file = new FileInfo(Path.GetFullPath(path));
        var folder = file.Directory;
        if (folder?.Parent is not { } parent
            || !string.Equals(
                Path.TrimEndingDirectorySeparator(parent.FullName),
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath())),
                StringComparison.OrdinalIgnoreCase)
            || !folder.Name.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)
            || !folder.Exists || !file.Exists
            || folder.Attributes.HasFlag(FileAttributes.ReparsePoint)
            || file.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new InvalidOperationException("The file is not in a private Setup workspace: " + file.FullName);
    }
}
