/*
 * Plain data objects that the setup moves as JSON through System.Text.Json: installation settings,
 * the removal settings CoreUninstaller.RunAsync reads, the result it writes, and a record of
 * licence acceptance. The settings and result classes use their property names as JSON keys. The
 * acceptance record maps each property to a fixed snake_case key.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalviTra.Core.Setup;

/// <summary>
/// Every property has a default, so JSON that leaves out a key still deserializes to a usable
/// value; the retention defaults come from RetentionPolicy, where 30 and 365 are both allowed
/// values.
/// </summary>
internal sealed class InstallerConfiguration
{
    public string Language { get; set; } = "en";
    public string InstallRoot { get; set; } = @"C:\Program Files\GalviTra\Core";
    public string StateRoot { get; set; } = @"C:\ProgramData\GalviTra";
    public string BackupRoot { get; set; } = @"C:\ProgramData\GalviTra\Backups";
    public string LicenseServer { get; set; } = "https://license.example";
    public int ScreenshotRetentionDays { get; set; } = RetentionPolicy.DefaultScreenshotDays;
    public int EventRetentionDays { get; set; } = RetentionPolicy.DefaultActivityDays;
    /// <summary>
    /// A percentage limit, 80 unless set.
    /// </summary>
    public int StorageMaxPercent { get; set; } = 80;
    public string EulaSha256 { get; set; } = string.Empty;
    public string EulaVersion { get; set; } = "EULA-HU-draft-2026-10-03";
    public string AcceptedBy { get; set; } = string.Empty;
    public string AdminEmail { get; set; } = "admin@core.example";
    /// <summary>
    /// Empty by default, so no value exists until one is assigned.
    /// </summary>
    public string AdminPassword { get; set; } = string.Empty;
}

/// <summary>
/// What the removal window hands to its elevated worker; the roots are the detected installation's.
/// </summary>
internal sealed class UninstallConfiguration
{
    public string InstallRoot { get; set; } = string.Empty;
    public string StateRoot { get; set; } = string.Empty;
    public string BackupRoot { get; set; } = string.Empty;
    public string Language { get; set; } = "en";
    /// <summary>
    /// False unless the JSON sets it, so removal keeps data and backups by default and RunAsync
    /// leaves out -RemoveData.
    /// </summary>
    public bool RemoveData { get; set; }
}

/// <summary>
/// RunAsync fills Success, ExitCode, Message and LogPath; the other properties keep their defaults
/// there, and PublicNetworks starts as an empty array, not null.
/// </summary>
internal sealed class InstallerResult
{
    public bool Success { get; set; }
    public int ExitCode { get; set; }
    public string Message { get; set; } = string.Empty;
    public string? InstalledCoreUrl { get; set; }
    public string? LogPath { get; set; }
    public string[] PublicNetworks { get; set; } = Array.Empty<string>();
}

internal sealed class EulaAcceptance
{
    /// <summary>
    /// The format string is written with each record and names its layout version.
    /// </summary>
    [JsonPropertyName("format")] public string Format { get; set; } = "galvitra-eula-acceptance-v1";
    [JsonPropertyName("accepted_at")] public DateTimeOffset AcceptedAt { get; set; }
    [JsonPropertyName("ui_language")] public string UiLanguage { get; set; } = "en";
    [JsonPropertyName("eula_version")] public string EulaVersion { get; set; } = string.Empty;
    [JsonPropertyName("eula_sha256")] public string EulaSha256 { get; set; } = string.Empty;
    [JsonPropertyName("accepted_by")] public string AcceptedBy { get; set; } = string.Empty;
    [JsonPropertyName("installer_version")] public string InstallerVersion { get; set; } = string.Empty;
}
