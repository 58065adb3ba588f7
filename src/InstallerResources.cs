/*
 * Reads resources embedded in this assembly: any named resource as a byte array, the licence text
 * as UTF-8, its SHA-256 as lowercase hex, and the payload as an open stream.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GalviTra.Core.Setup;

internal static class InstallerResources
{
    internal const string EulaResource = "GalviTra.Core.Setup.Eula.hu.md";
    internal const string PayloadResource = "GalviTra.Core.Setup.CorePayload.zip";

    /// <summary>
    /// Copies the whole resource into memory; a missing name throws with that name in the message.
    /// </summary>
    public static byte[] ReadAll(string name)
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)
            ?? throw new InvalidOperationException("Installer resource is missing: " + name);
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
    public static string ReadEula() => Encoding.UTF8.GetString(ReadAll(EulaResource));
    /// <summary>
    /// Example: the 32-byte hash becomes 64 lowercase hex characters.
    /// </summary>
    public static string EulaSha256() => Convert.ToHexString(SHA256.HashData(ReadAll(EulaResource))).ToLowerInvariant();
    /// <summary>
    /// Unlike ReadAll, this does not buffer; the caller owns the stream and must dispose it.
    /// </summary>
    public static Stream OpenPayload() => Assembly.GetExecutingAssembly().GetManifestResourceStream(PayloadResource)
        ?? throw new InvalidOperationException("The Core payload is not embedded in this Setup build.");
}
