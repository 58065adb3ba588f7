using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace GalviTra.Core.Setup.Tests;

public sealed class WorkspaceTests
{
    [Fact]
    public void VerifyAcceptsOnlyAPlainFileDirectlyInAWorkspace()
    {
        using var workspace = new TestFolder(PrivateWorkspace.Create());
        using var outside = new TestFolder();
        var file = Path.Combine(workspace.Path, "configuration.json");
        File.WriteAllText(file, "{}");
        // A plain file directly in the workspace passes without throwing.
        PrivateWorkspace.Verify(file);

        var nested = Directory.CreateDirectory(Path.Combine(workspace.Path, "nested")).FullName;
        File.WriteAllText(Path.Combine(nested, "configuration.json"), "{}");
        var foreign = Path.Combine(outside.Path, "configuration.json");
        File.WriteAllText(foreign, "{}");
        var link = Path.Combine(workspace.Path, "link.json");
        // The link lies inside the workspace but resolves outside it, so it must be refused.
        File.CreateSymbolicLink(link, foreign);
        // A folder that carries the workspace prefix but leads elsewhere.
        var linkedFolder = Path.Combine(Path.GetTempPath(), "GalviTra-Setup-link-" + Guid.NewGuid().ToString("N"));
        Directory.CreateSymbolicLink(linkedFolder, outside.Path);
        try
        {
            foreach (var refused in new[]
            {
                Path.Combine(workspace.Path, "missing.json"),
                Path.Combine(nested, "configuration.json"),
                foreign,
                link,
                Path.Combine(linkedFolder, "configuration.json")
            })
            {
                Assert.Throws<InvalidOperationException>(() => PrivateWorkspace.Verify(refused));
            }
        }
        finally
        {
            // Deleting the link removes only the link. The outside folder is removed by its own
            // TestFolder.
            Directory.Delete(linkedFolder);
        }
    }

    [Fact]
    public void EulaHashIsTheHashOfTheEmbeddedText()
    {
        // CallerFilePath resolves to this source file at build time, so the EULA is read from the
        // source tree beside the tests.
        var source = File.ReadAllBytes(Path.Combine(SourceFolder(), "..", "..", "src", "Eula.hu.md"));
        // The expected value is lowercase hex, the form EulaSha256 is compared with.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(source)), InstallerResources.EulaSha256());
    }

    [Fact]
    public void AMissingResourceIsNamed()
    {
        var error = Assert.Throws<InvalidOperationException>(() => InstallerResources.ReadAll("GalviTra.Core.Setup.missing.txt"));
        // The error must name the resource that was not found.
        Assert.Contains("GalviTra.Core.Setup.missing.txt", error.Message);
    }

    private static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}
