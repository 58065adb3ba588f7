/*
 * Allowed retention periods in days; a pair passes only when each value is in its own list.
 */
namespace GalviTra.Core.Setup;

internal static class RetentionPolicy
{
    public static readonly int[] ScreenshotDays = { 3, 7, 15, 30, 60, 90 };
    public static readonly int[] ActivityDays = { 15, 30, 60, 90, 180, 365 };

    /// <summary>
    /// Example: (30, 365) is valid, (30, 100) is not.
    /// </summary>
    public static bool IsValid(int screenshots, int activities) =>
        ScreenshotDays.Contains(screenshots) && ActivityDays.Contains(activities);

    public const int DefaultScreenshotDays = 30;
    public const int DefaultActivityDays = 365;
}
