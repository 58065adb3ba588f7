namespace GalviTra.Core.Setup.Tests;

public sealed class LayoutTests
{
    // Overlap appends a Windows separator, so on this machine only identical roots overlap.
    [Theory]
    [InlineData("relative/Core", "/srv/g/Data", "/srv/g/Backups", "Every installation directory must be an absolute Windows path.")]
    [InlineData(" ", "/srv/g/Data", "/srv/g/Backups", "Every installation directory must be an absolute Windows path.")]
    [InlineData("/srv/g/Core", "/srv/g/Core", "/srv/g/Backups", "Program and data directories must not contain each other.")]
    [InlineData("/srv/g/Core", "/srv/g/Data", "/srv/g/Core", "Program and backup directories must not contain each other.")]
    [InlineData("/srv/g/Core", "/srv/g/Data", "/srv/g/DATA", "Data and backup directories must differ.")]
    [InlineData("/srv/g/Core", "/srv/g/Data", "/srv/g/Backups", null)]
    public void ProblemNamesTheFirstBrokenRule(string install, string state, string backup, string? expected) =>
        Assert.Equal(expected, new InstallLayout(install, state, backup).Problem());

    [Fact]
    public void BaseIsTheCommonParentOfFromBaseOnly()
    {
        var layout = InstallLayout.FromBase("/srv/galvitra");
        Assert.Equal(new InstallLayout("/srv/galvitra/Core", "/srv/galvitra/Data", "/srv/galvitra/Backups"), layout);
        Assert.Equal("/srv/galvitra", layout.Base());
        // A root with a different parent gives no common base.
        Assert.Null(new InstallLayout("/srv/galvitra/Core", "/srv/other/Data", "/srv/galvitra/Backups").Base());
        // A volume root as any one of the roots gives no base, even when the other two share a
        // parent.
        Assert.Null(new InstallLayout("/", "/srv/Data", "/srv/Backups").Base());
        Assert.Null(new InstallLayout("/srv/Core", "/", "/srv/Backups").Base());
    }

    [Fact]
    public void ForeignEntryNamesTheFirstEntrySetupDidNotCreate()
    {
        using var folder = new TestFolder();
        // A missing folder has no foreign entry.
        Assert.Null(InstallLayout.ForeignEntry(Path.Combine(folder.Path, "missing")));
        // Setup's own names match regardless of case. Numbered stage and bootstrap folders and
        // release.json count as its own.
        Directory.CreateDirectory(Path.Combine(folder.Path, "CORE"));
        Directory.CreateDirectory(Path.Combine(folder.Path, ".Core-stage-41"));
        Directory.CreateDirectory(Path.Combine(folder.Path, "bootstrap-7"));
        File.WriteAllText(Path.Combine(folder.Path, "release.json"), "{}");
        Assert.Null(InstallLayout.ForeignEntry(folder.Path));
        File.WriteAllText(Path.Combine(folder.Path, "notes.txt"), "mine");
        // The foreign entry is reported by its bare name, not its full path.
        Assert.Equal("notes.txt", InstallLayout.ForeignEntry(folder.Path));
    }

    [Fact]
    public void IsDriveRootTellsTheVolumeRootFromAFolder()
    {
        Assert.True(InstallLayout.IsDriveRoot("/"));
        Assert.False(InstallLayout.IsDriveRoot("/srv"));
    }
}
