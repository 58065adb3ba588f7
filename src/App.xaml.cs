using System.Windows;

namespace GalviTra.Core.Setup;

/// <summary>
/// One executable plays every part: the wizard, the removal window and their elevated workers,
/// chosen by the command line that the other parts and Windows Apps start it with.
/// </summary>
public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var args = e.Args;
        switch (args)
        {
            case []:
                SetupLanguage.Verify();
                new MainWindow().Show();
                break;
            case ["--uninstall"]:
                // Windows Apps starts the registered copy; it hands over to a private copy and ends.
                try
                {
                    CoreUninstaller.Launch();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, SetupLanguage.T("Remove GalviTra Core"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                Shutdown();
                break;
            case ["--uninstall-ready"]:
                SetupLanguage.Verify();
                new UninstallWindow().Show();
                break;
            case ["--uninstall-worker", var configuration]:
                Shutdown(await CoreUninstaller.RunAsync(configuration));
                break;
            case ["--worker", var configuration]:
                Shutdown(await InstallerWorker.RunAsync(configuration));
                break;
            case ["--render-previews", var folder]:
                // A failed self-check throws here and ends the process with a failure.
                SetupLanguage.Verify();
                new UninstallWindow(preview: true).RenderPreviews(folder);
                new MainWindow(detectInstalled: false).RenderThemePreviews(folder);
                Shutdown(0);
                break;
            default:
                Shutdown(2);
                break;
        }
    }
}
