using System.Globalization;

namespace GalviTra.Core.Setup;

/// <summary>Setup counts a password as the Console does, so a password it takes is one the Console
/// takes too.</summary>
internal static class AdminPassword
{
    /// <summary>12 to 200 characters counted as text elements, so an emoji outside the BMP counts
    /// once.</summary>
    public static bool IsValid(string password) =>
        new StringInfo(password).LengthInTextElements is >= 12 and <= 200;
}
