using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace GalviTra.Core.Setup;

/// <summary>
/// WPF draws no dark title bar of its own, so a window follows the user's dark app theme only when
/// the Desktop Window Manager is asked for it.
/// </summary>
internal static class DarkCaption
{
    /// <summary>DWMWA_USE_IMMERSIVE_DARK_MODE.</summary>
    private const int ImmersiveDarkMode = 20;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

    public static void Attach(Window window)
    {
        // The handle exists only from SourceInitialized on. A failed call leaves the default
        // caption, which is readable in either theme.
        window.SourceInitialized += (_, _) =>
        {
            try
            {
                using var personalize = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
                if (personalize?.GetValue("AppsUseLightTheme") is not 0) return;
                var enabled = 1;
                DwmSetWindowAttribute(new WindowInteropHelper(window).Handle, ImmersiveDarkMode, ref enabled, sizeof(int));
            }
            catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException
                                                  or System.Security.SecurityException or UnauthorizedAccessException)
            {
            }
        };
    }
}
