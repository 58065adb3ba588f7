namespace GalviTra.Core.Setup.Tests;

/// <summary>A folder of this machine's temporary folder for one test, removed afterwards: a new one,
/// or the one given, such as a workspace of PrivateWorkspace.Create.</summary>
internal sealed class TestFolder(string? path = null) : IDisposable
{
    public string Path { get; } = path ?? Directory.CreateDirectory(
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galvitra-tests-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(Path, true);
}
