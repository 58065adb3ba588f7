using System.Text;

namespace GalviTra.Core.Setup.Tests;

public sealed class RuleTests
{
    [Fact]
    public void RetentionTakesOnlyTheListedDaysOfEachList()
    {
        Assert.True(RetentionPolicy.IsValid(RetentionPolicy.DefaultScreenshotDays, RetentionPolicy.DefaultActivityDays));
        // Each value must appear in its own list of allowed days.
        Assert.False(RetentionPolicy.IsValid(0, 365));
        Assert.False(RetentionPolicy.IsValid(30, 7));
    }

    [Theory]
    [InlineData("Admin <admin@galvitra.local>")]
    [InlineData("admin@localhost")]
    [InlineData("\"admin\"@galvitra.local")]
    [InlineData("ádám@galvitra.local")]
    [InlineData("admin@galvitra.local (it)")]
    [InlineData("admin..x@galvitra.local")]
    public void AdminEmailRefusesAllButThePlainForm(string address) => Assert.Null(AdminEmail.Normalize(address));

    [Fact]
    public void AdminEmailIsStoredTrimmedAndInLowercase() =>
        Assert.Equal("admin.ops+core@galvitra.example.hu", AdminEmail.Normalize(" Admin.Ops+core@GalviTra.Example.HU "));

    [Fact]
    public void AdminPasswordCountsTextElementsFrom12To200()
    {
        // An emoji is one text element but two chars. Ten letters plus it make 11 and are refused,
        // while eleven letters plus it make 12.
        Assert.False(AdminPassword.IsValid("Abcdefghij😀"));
        Assert.True(AdminPassword.IsValid("Abcdefghijk😀"));
        // This is 200 elements even though the string length is 201.
        Assert.True(AdminPassword.IsValid(new string('a', 199) + "😀"));
        Assert.False(AdminPassword.IsValid(new string('a', 201)));
    }

    [Fact]
    public void DecodeEngineOutputReadsLatin1ReadUtf8AsTheOriginal()
    {
        // UTF-8 bytes read as Latin-1 must come back as the original text.
        Assert.Equal("Hálózat őű", InstallerWorker.DecodeEngineOutput(Encoding.Latin1.GetString(Encoding.UTF8.GetBytes("Hálózat őű"))));
        Assert.Null(InstallerWorker.DecodeEngineOutput(null));
    }

    [Fact]
    public void RemovalCommandQuotesTheExecutable() =>
        Assert.Equal(
            "\"C:\\GalviTra Folder\\Data\\uninstall\\GalviTra-Core-Uninstall.exe\" --uninstall",
            CoreRegistration.Command(@"C:\GalviTra Folder\Data\uninstall\GalviTra-Core-Uninstall.exe"));
}
