/*
 * Lets a user remove an installed Core copy. It finds the install layout and shows the program,
 * data and backup folders in the chosen language. Removal is enabled only after the required
 * confirmations. The removal itself runs in an elevated second instance of the same executable,
 * which gets a JSON configuration file in a private workspace; this window waits for it to exit
 * and reads a JSON result from that workspace. While the worker runs, _busy blocks closing and
 * further clicks. RenderPreviews drives the same controls to check the confirmation rules and
 * saves one screenshot per language.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalviTra.Core.Setup;

public partial class UninstallWindow : Window
{
    /// <summary>
    /// Null when no installation was detected; UpdateButton then keeps removal disabled for the
    /// life of the window.
    /// </summary>
    private readonly InstallLayout? _layout;
    private bool _busy;
    private bool _finished;
    /// <summary>
    /// Setting ItemsSource and SelectedIndex in the constructor can raise SelectionChanged early;
    /// this flag makes the handler ignore those calls until setup is done.
    /// </summary>
    private bool _languageReady;
    private InstallerResult? _result;

    public UninstallWindow(bool preview = false)
    {
        InitializeComponent();
        DarkCaption.Attach(this);
        // Preview mode uses a fixed layout under C:\GalviTra instead of detection, so folders can
        // be shown even with nothing installed.
        _layout = preview
            ? InstallLayout.FromBase(@"C:\GalviTra")
            : InstallLayout.DetectInstalled()?.Layout;
        // MinWidth and MinHeight are clamped before Width and Height; otherwise a minimum larger
        // than the work area would push the size back past the screen. For example, a
        // 680-pixel-high work area caps both MinHeight and Height at 680.
        var workArea = SystemParameters.WorkArea;
        MinWidth = Math.Min(MinWidth, workArea.Width);
        MinHeight = Math.Min(MinHeight, workArea.Height);
        Width = Math.Min(Width, workArea.Width);
        Height = Math.Min(Height, workArea.Height);
        LanguageSelector.ItemsSource = SetupLanguage.Names;
        // If the current code is not in Codes, IndexOf returns -1 and no entry is selected.
        LanguageSelector.SelectedIndex = Array.IndexOf(SetupLanguage.Codes, SetupLanguage.Current);
        _languageReady = true;
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        SetupLanguage.TranslateTree(this);
        Title = SetupLanguage.T("Remove GalviTra Core");
        Folders.Text = _layout is null
            ? SetupLanguage.T("No recognized Core installation was found. Nothing will be removed.")
            : $"{SetupLanguage.T("Program directory")}: {_layout.InstallRoot}\n{SetupLanguage.T("Data directory")}: {_layout.StateRoot}\n{SetupLanguage.T("Backup directory")}: {_layout.BackupRoot}";
        // This only checks whether the folders exist and picks the message text; nothing is
        // deleted here.
        bool hasData = _layout is not null && (Directory.Exists(_layout.StateRoot) ||
                                               Directory.Exists(_layout.BackupRoot));
        DataStatus.Text = SetupLanguage.T(hasData
            ? "Existing data or backups were found. They are kept unless deletion is explicitly selected."
            : "Data and backups are kept by default. Please make a separate backup and save the recovery package before removal.");
        // The result message is stored untranslated, so each call re-translates it into the
        // current language.
        if (_result is not null) ResultText.Text = SetupLanguage.T(_result.Message);
        UpdateButton();
    }

    private void LanguageSelector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (!_languageReady || LanguageSelector.SelectedIndex < 0) return;
        SetupLanguage.Current = SetupLanguage.Codes[LanguageSelector.SelectedIndex];
        ApplyLanguage();
    }

    private void DeleteData_Changed(object sender, RoutedEventArgs e)
    {
        // Checked events can fire during InitializeComponent before DeleteWarning is assigned;
        // this check skips those early calls.
        if (DeleteWarning is null) return;
        DeleteWarning.Visibility = DeleteData.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Clearing the second confirmation means that selecting deletion again needs a fresh
        // confirmation.
        if (DeleteData.IsChecked != true) ConfirmDelete.IsChecked = false;
        UpdateButton();
    }

    private void ConfirmDelete_Changed(object sender, RoutedEventArgs e) => UpdateButton();

    private void UpdateButton()
    {
        if (RemoveButton is null) return;
        // Removal needs a layout, no run in progress or finished, and the removal confirmation.
        // Deleting data also needs ConfirmDelete: with removal confirmed, deletion selected and
        // ConfirmDelete unchecked, the button stays disabled.
        RemoveButton.IsEnabled = _layout is not null && !_busy && !_finished
            && ConfirmRemoval.IsChecked == true
            && (DeleteData.IsChecked != true || ConfirmDelete.IsChecked == true);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        if (!_busy) Close();
    }

    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        // The enable rule is checked again at click time, so the click acts on the current
        // checkbox state.
        UpdateButton();
        if (!RemoveButton.IsEnabled || _layout is null) return;
        _busy = true;
        UpdateButton();
        CancelButton.IsEnabled = DeleteData.IsEnabled = ConfirmDelete.IsEnabled =
            ConfirmRemoval.IsEnabled = LanguageSelector.IsEnabled = false;
        Progress.Visibility = Visibility.Visible;
        ResultText.Text = SetupLanguage.T("Removing GalviTra Core...");
        string? workspace = null;
        try
        {
            workspace = PrivateWorkspace.Create();
            var configurationPath = Path.Combine(workspace, "uninstall-configuration.json");
            // The configuration is written before the worker starts, because the worker only
            // receives this file's path.
            await File.WriteAllTextAsync(configurationPath, JsonSerializer.Serialize(new UninstallConfiguration {
                InstallRoot = _layout.InstallRoot,
                StateRoot = _layout.StateRoot,
                BackupRoot = _layout.BackupRoot,
                Language = SetupLanguage.Current,
                RemoveData = DeleteData.IsChecked == true
            }));
            // UseShellExecute is required for the runas verb to request elevation; ProcessPath
            // starts this same executable in worker mode.
            var workerStart = new ProcessStartInfo(Environment.ProcessPath!) {
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = workspace
            };
            workerStart.ArgumentList.Add("--uninstall-worker");
            workerStart.ArgumentList.Add(configurationPath);
            using var worker = Process.Start(workerStart) ??
                throw new InvalidOperationException("The removal worker could not start.");
            // The exit code is not examined; success depends only on the result file the worker
            // leaves in the workspace.
            await worker.WaitForExitAsync();
            var resultPath = Path.Combine(workspace, "uninstall-result.json");
            _result = File.Exists(resultPath)
                ? JsonSerializer.Deserialize<InstallerResult>(await File.ReadAllTextAsync(resultPath))
                : null;
            // A missing result file or one that deserializes to null gives a failure result that
            // points to the workspace.
            _result ??= new InstallerResult {
                Message = "Removal did not complete. Please check the log.",
                LogPath = workspace
            };
        }
        catch (Exception exception)
        {
            // If the workspace was never created, there is no folder for a log, so LogPath carries
            // the exception message instead.
            _result = new InstallerResult {
                Message = "Removal did not complete. Please check the log.",
                LogPath = workspace is null ? exception.Message : Path.Combine(workspace, "uninstall.log")
            };
            if (workspace is not null) await File.WriteAllTextAsync(_result.LogPath, exception.ToString());
        }
        finally
        {
            // _finished keeps Remove disabled for good, and Cancel becomes a Close button whatever
            // the outcome.
            _busy = false;
            _finished = true;
            Progress.Visibility = Visibility.Collapsed;
            CancelButton.IsEnabled = true;
            CancelButton.Content = SetupLanguage.T("Close");
            UpdateButton();
            ResultText.Text = SetupLanguage.T(_result!.Message);
            ResultText.Foreground = (Brush)FindResource(_result.Success ? "SuccessBrush" : "WarningBrush");
            LogText.Text = $"{SetupLanguage.T("Log")}: {_result.LogPath}";
        }
    }


    /// <summary>
    /// Checks the confirmation rules step by step and throws at the first one that fails, then
    /// renders each language at 700×560 and 96 DPI to uninstall-{code}.png. The last language stays
    /// current afterwards.
    /// </summary>
    internal void RenderPreviews(string directory)
    {
        Directory.CreateDirectory(directory);
        var command = CoreRegistration.Command(@"C:\GalviTra Folder\Data\uninstall\GalviTra-Core-Uninstall.exe");
        // The expected command quotes the path because it contains spaces.
        if (command != "\"C:\\GalviTra Folder\\Data\\uninstall\\GalviTra-Core-Uninstall.exe\" --uninstall")
            throw new InvalidOperationException("Windows Apps removal command must quote executable paths with spaces.");
        if (DeleteData.IsChecked == true || RemoveButton.IsEnabled)
            throw new InvalidOperationException("Removal must start unconfirmed and keep data.");
        ConfirmRemoval.IsChecked = true;
        if (!RemoveButton.IsEnabled) throw new InvalidOperationException("Confirmed keep-data removal must be available.");
        DeleteData.IsChecked = true;
        if (RemoveButton.IsEnabled || DeleteWarning.Visibility != Visibility.Visible)
            throw new InvalidOperationException("Deletion needs its own visible warning and confirmation.");
        ConfirmDelete.IsChecked = true;
        if (!RemoveButton.IsEnabled) throw new InvalidOperationException("Both confirmations must allow removal.");
        foreach (var code in SetupLanguage.Codes)
        {
            SetupLanguage.Current = code;
            ApplyLanguage();
            FrameworkElement visual = (FrameworkElement)Content;
            visual.Measure(new Size(700, 560));
            visual.Arrange(new Rect(0, 0, 700, 560));
            visual.UpdateLayout();
            var bitmap = new RenderTargetBitmap(700, 560, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = File.Create(Path.Combine(directory, $"uninstall-{code}.png"));
            encoder.Save(stream);
        }
        // Unchecking deletion must also clear ConfirmDelete, through DeleteData_Changed.
        DeleteData.IsChecked = false;
        if (ConfirmDelete.IsChecked == true)
            throw new InvalidOperationException("Data confirmation must reset when deletion is unselected.");
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing is refused while the worker runs. Otherwise the listed cleanup errors are
        // swallowed so the application still shuts down.
        if (_busy) e.Cancel = true;
        base.OnClosing(e);
        if (!e.Cancel)
        {
            try
            {
                CoreUninstaller.CleanPrivateCopyAfterExit();
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or
                                                           InvalidOperationException or System.ComponentModel.Win32Exception)
            {
            }
            Application.Current.Shutdown();
        }
    }
}
