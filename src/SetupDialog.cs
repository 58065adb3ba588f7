using System.Windows;

namespace GalviTra.Core.Setup;

/// <summary>Every message of the wizard and the removal window goes through here, owned by its
/// window so the dialog stays in front of it.</summary>
internal static class SetupDialog
{
    public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage image) =>
        MessageBox.Show(owner, text, caption, buttons, image);
}
