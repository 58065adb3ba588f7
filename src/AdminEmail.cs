using System.Text.RegularExpressions;

namespace GalviTra.Core.Setup;

/// <summary>
/// The first administrator signs in to the Console with this address, so only the plain
/// <c>local@domain</c> form is taken: no display names, quotes, comments or non-ASCII letters.
/// </summary>
internal static class AdminEmail
{
    private const string Atom = "[a-z0-9!#$%&'*+/=?^_`{|}~-]+";
    private const string Label = "[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";

    private static readonly Regex Plain = new(
        $@"^{Atom}(?:\.{Atom})*@{Label}(?:\.{Label})+\z", RegexOptions.CultureInvariant);

    /// <summary>The address trimmed and in lowercase, or null when it is not a plain address with a
    /// dot in its domain.</summary>
    public static string? Normalize(string address)
    {
        var normal = address.Trim().ToLowerInvariant();
        return Plain.IsMatch(normal) ? normal : null;
    }
}
