/*
 * Runs a six-page setup wizard: welcome, licence, folder and retention settings, administrator
 * account, review, and progress. NextButton_Click and BackButton_Click move the page index in
 * _page, and ShowPage keeps page visibility, step highlighting and button states in step with it.
 * At each gate, TryCreateConfiguration validates the form and builds an InstallerConfiguration.
 * Install writes that configuration to a private folder, starts this executable elevated with
 * --worker, polls a status file, then reads a result file into ShowResult. ApplyLanguage
 * re-translates the window and replays the current page and result. RenderThemePreviews first runs
 * the self-checks in VerifyWizardNavigation, then renders each page to PNG.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalviTra.Core.Setup;

public partial class MainWindow
{
	/// <summary>
	/// Indexed by page number 0 to 5. _steps holds the matching step labels in the same order, so
	/// ShowPage drives both with one index.
	/// </summary>
	private readonly FrameworkElement[] _pages;
	private readonly TextBlock[] _steps;
	/// <summary>
	/// Used only when writing configuration.json for the elevated worker.
	/// </summary>
	private readonly JsonSerializerOptions _jsonOptions = new()
	{
		WriteIndented = true
	};

	/// <summary>
	/// The current page index: 0 welcome, 1 licence, 2 folders and retention, 3 administrator, 4
	/// review, 5 progress.
	/// </summary>
	private int _page;
	/// <summary>
	/// True from the start of an installation until its finally block. While it is set, Cancel,
	/// closing and uninstall are refused.
	/// </summary>
	private bool _installing;
	/// <summary>
	/// Set once a result is on the progress page, so that ShowPage labels the Cancel button Close.
	/// </summary>
	private bool _completed;
	/// <summary>
	/// Stays false until the constructor has set the initial language, so the SelectionChanged
	/// raised by that assignment is ignored.
	/// </summary>
	private bool _languageReady;
	/// <summary>
	/// Keeps the result on display. Language changes re-render it, and the log, address and Console
	/// actions read it at click time.
	/// </summary>
	private InstallerResult? _lastResult;

	/// <summary>
	/// Null means a new installation: folders can be browsed and the base folder is checked.
	/// Otherwise, BlocksSetup true stops the wizard at the welcome page, and false resumes in the
	/// detected folders.
	/// </summary>
	private readonly InstalledCore? _installed;

	/// <summary>
	/// Shown both as the welcome-page notice and in the dialogs that refuse to continue.
	/// </summary>
	private const string AlreadyInstalled = "GalviTra Core is already installed on this computer. It receives its updates automatically, so this setup only installs new Cores.";

	public MainWindow(bool detectInstalled = true)
	{
		InitializeComponent();
		DarkCaption.Attach(this);
		// Clamps the minimum and current size to the work area so the window fits small screens.
		// For example, a 600-pixel-high work area caps a larger Height at 600.
		Rect workArea = SystemParameters.WorkArea;
		MinWidth = Math.Min(MinWidth, workArea.Width);
		MinHeight = Math.Min(MinHeight, workArea.Height);
		Width = Math.Min(Width, workArea.Width);
		Height = Math.Min(Height, workArea.Height);

		// Both arrays must follow the page numbers used in NextButton_Click, ShowPage and
		// ApplyLanguage.
		_pages = [WelcomePage, EulaPage, SettingsPage, AdministratorPage, SummaryPage, ProgressPage];
		_steps = [StepWelcome, StepEula, StepSettings, StepAdministrator, StepSummary, StepProgress];
		_installed = detectInstalled ? InstallLayout.DetectInstalled() : null;
		// A detected installation shows its own folders; otherwise the default layout is shown.
		ShowFolders(_installed?.Layout ?? InstallLayout.Default);
		AdminEmailText.Text = new InstallerConfiguration().AdminEmail;
		// A resumed installation must keep its folders, so the base folder cannot be changed.
		BaseRootBrowse.IsEnabled = _installed == null;
		ScreenshotDaysSelector.ItemsSource = RetentionPolicy.ScreenshotDays;
		ScreenshotDaysSelector.SelectedItem = RetentionPolicy.DefaultScreenshotDays;
		EventDaysSelector.ItemsSource = RetentionPolicy.ActivityDays;
		EventDaysSelector.SelectedItem = RetentionPolicy.DefaultActivityDays;
		EulaText.Text = InstallerResources.ReadEula();
		// Falls back to "development" when the assembly carries no informational version.
		VersionText.Text = "Setup " + (Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "development");

		foreach (PasswordBox password in new[] { AdminPasswordText, AdminPasswordConfirmText })
		{
			password.PasswordChanged += (_, _) => UpdatePasswordPreview();
			// Both fields share Caps Lock state, so either one's events refresh the warning.
			password.GotKeyboardFocus += (_, _) => UpdateCapsLock();
			password.LostKeyboardFocus += (_, _) => UpdateCapsLock();
			password.PreviewKeyUp += (_, _) => UpdateCapsLock();
		}

		// Names and Codes are read at the same position, so both arrays must be in the same order.
		// If Current is not in Codes, IndexOf gives -1 and nothing is selected.
		LanguageSelector.ItemsSource = SetupLanguage.Names;
		LanguageSelector.SelectedIndex = Array.IndexOf(SetupLanguage.Codes, SetupLanguage.Current);
		_languageReady = true;
		// ApplyLanguage already calls ShowPage(_page) with _page still 0. The explicit ShowPage(0)
		// below only repeats that.
		ApplyLanguage();
		ShowPage(0);
	}

	private void LanguageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!_languageReady || LanguageSelector.SelectedIndex < 0)
			return;

		SetupLanguage.Current = SetupLanguage.Codes[LanguageSelector.SelectedIndex];
		EulaAccepted.IsChecked = false; // The acceptance refers to the displayed language; it must be accepted again.
		ApplyLanguage();
	}

	private void BrowseDirectory_Click(object sender, RoutedEventArgs e)
	{
		Microsoft.Win32.OpenFolderDialog picker = new()
		{
			Title = SetupLanguage.T("Installation folder"),
			Multiselect = false
		};
		// Opening the folder is a convenience: a location the picker cannot start from is simply not preselected.
		string candidate = BaseRootText.Text.Trim();
		try
		{
			// Walks up to the nearest existing ancestor. For example, C:\A\B\New where only C:\A
			// exists yields C:\A. At a drive root GetDirectoryName returns null, which ends the
			// loop with nothing preselected. Malformed text raises ArgumentException, which is
			// ignored.
			while (!string.IsNullOrEmpty(candidate) && !Directory.Exists(candidate))
				candidate = Path.GetDirectoryName(candidate)!;
			if (!string.IsNullOrEmpty(candidate))
				picker.InitialDirectory = candidate;
		}
		catch (ArgumentException)
		{
		}
		if (picker.ShowDialog(this) is not true)
			return;

		// Runs the same base-folder check that TryCreateConfiguration applies. A refused folder
		// leaves the four folder boxes unchanged.
		if (BaseProblem(picker.FolderName) is { } problem)
		{
			SetupDialog.Show(this, problem, SetupLanguage.T("Invalid settings"), MessageBoxButton.OK, MessageBoxImage.Warning);
			return;
		}

		// Derives the install, state and backup roots from the single chosen base folder.
		ShowFolders(InstallLayout.FromBase(picker.FolderName));
	}

	private void ShowFolders(InstallLayout layout)
	{
		// Base() may return null, and the box is then left empty.
		BaseRootText.Text = layout.Base() ?? string.Empty;
		InstallRootText.Text = layout.InstallRoot;
		StateRootText.Text = layout.StateRoot;
		BackupRootText.Text = layout.BackupRoot;
	}

	/// <summary>
	/// Returns null when the folder is usable, otherwise the message to display. Checks run in
	/// order: absolute path, not a drive root, no foreign entries. An IO or access error while
	/// inspecting the folder is returned as its own untranslated message.
	/// </summary>
	private static string? BaseProblem(string root)
	{
		if (string.IsNullOrWhiteSpace(root) || !Path.IsPathFullyQualified(root))
			return SetupLanguage.T("Every installation directory must be an absolute Windows path.");
		if (InstallLayout.IsDriveRoot(root))
			return SetupLanguage.T("Choose a folder, not the root of a drive.");
		try
		{
			string? foreign = InstallLayout.ForeignEntry(root);
			// ForeignEntry names the first entry that does not belong to GalviTra, so an existing
			// folder is accepted only when setup will not mix files with another program.
			return foreign == null ? null : SetupLanguage.T("The installation folder must be new, or hold only GalviTra's folders ({0}).", foreign);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			return exception.Message;
		}
	}

	private void ApplyLanguage()
	{
		SetupLanguage.TranslateTree(this);
		Title = SetupLanguage.T("GalviTra Core Setup");
		// Texts set in code are not covered by TranslateTree, so each one is rebuilt here in the
		// current language.
		OsCheckText.Text = Environment.Is64BitOperatingSystem
			? SetupLanguage.T("✓  64-bit Windows detected")
			: SetupLanguage.T("GalviTra Core requires 64-bit Windows.");
		EulaHashText.Text = SetupLanguage.T("Document SHA-256: ") + InstallerResources.EulaSha256();
		// BlocksSetup true shows the blocking notice and false shows the resume notice; with no
		// detected installation, neither is shown. Uninstall appears whenever a layout was
		// detected.
		InstalledCheckText.Visibility = _installed?.BlocksSetup == true ? Visibility.Visible : Visibility.Collapsed;
		InstalledCheckText.Text = SetupLanguage.T(AlreadyInstalled);
		UninstallButton.Visibility = _installed?.Layout != null ? Visibility.Visible : Visibility.Collapsed;
		InstalledText.Visibility = _installed?.BlocksSetup == false ? Visibility.Visible : Visibility.Collapsed;
		InstalledText.Text = SetupLanguage.T("An earlier installation of GalviTra Core did not finish. Setup completes it in the same folders.");
		// The review page holds translated text such as "days", so it is rebuilt. With showErrors
		// false, a form that no longer validates leaves the old summary in place.
		if (_page == 4 && TryCreateConfiguration(out InstallerConfiguration? summary, false))
			FillSummary(summary);
		UpdatePasswordPreview();
		// Re-running ShowPage translates the Next and Cancel captions again.
		ShowPage(_page);
		if (_lastResult is not null)
			ShowResult(_lastResult);
	}

	private void ShowPage(int page)
	{
		_page = page;
		for (int index = 0; index < _pages.Length; index++)
		{
			_pages[index].Visibility = index == page ? Visibility.Visible : Visibility.Collapsed;
			// Only the current step label is drawn in the normal text brush and semibold; the
			// others are muted.
			_steps[index].Foreground = (Brush)(index == page ? FindResource("TextBrush") : FindResource("MutedTextBrush"));
			_steps[index].FontWeight = index == page ? FontWeights.SemiBold : FontWeights.Normal;
		}

		// Back is enabled only on pages 1 to 4, and the progress page hides both Back and Next.
		BackButton.IsEnabled = page is > 0 and < 5;
		NextButton.Content = SetupLanguage.T(page == 4 ? "Install" : "Next");
		// Next is disabled on page 0 when an installation blocks setup, and on page 1 until the
		// licence is ticked. It is always enabled on pages 2 to 4.
		NextButton.IsEnabled = (page == 0 && _installed?.BlocksSetup != true) || (page == 1 && EulaAccepted.IsChecked == true) || page > 1;
		CancelButton.Content = SetupLanguage.T(page == 5 && _completed ? "Close" : "Cancel");
		BackButton.Visibility = NextButton.Visibility = page == 5 ? Visibility.Collapsed : Visibility.Visible;
	}

	/// <summary>
	/// A self-check that drives the real controls and handlers and throws InvalidOperationException
	/// at the first expectation that fails. It leaves the retention defaults selected, the
	/// passwords cleared, no result, and page 0 showing.
	/// </summary>
	private void VerifyWizardNavigation()
	{
		if (!TryCreateConfiguration(out InstallerConfiguration? defaults, false, false) ||
			defaults.ScreenshotRetentionDays != RetentionPolicy.DefaultScreenshotDays ||
			defaults.EventRetentionDays != RetentionPolicy.DefaultActivityDays ||
			ScreenshotDaysSelector.IsEditable || EventDaysSelector.IsEditable)
		{
			throw new InvalidOperationException("Retention dropdown defaults must be 30/365 days and non-editable.");
		}

		// Every listed screenshot and activity value, in every combination, must reach the built
		// configuration unchanged.
		foreach (int screenshots in RetentionPolicy.ScreenshotDays)
			foreach (int activity in RetentionPolicy.ActivityDays)
			{
				ScreenshotDaysSelector.SelectedItem = screenshots;
				EventDaysSelector.SelectedItem = activity;
				if (!TryCreateConfiguration(out InstallerConfiguration? choice, false, false) || choice.ScreenshotRetentionDays != screenshots ||
					choice.EventRetentionDays != activity)
				{
					throw new InvalidOperationException("Retention dropdown selection was not propagated to installation settings.");
				}
			}

		// With no screenshot selection, SelectedItem is null and fails the int pattern in
		// TryCreateConfiguration.
		ScreenshotDaysSelector.SelectedIndex = -1;
		if (TryCreateConfiguration(out _, false, false) || RetentionPolicy.IsValid(0, 365) || RetentionPolicy.IsValid(30, 7))
			throw new InvalidOperationException("Invalid retention choices must be rejected.");
		ScreenshotDaysSelector.SelectedItem = RetentionPolicy.DefaultScreenshotDays;
		EventDaysSelector.SelectedItem = RetentionPolicy.DefaultActivityDays;

		// Page 2 validates with requireAdministrator false, so it must advance even though both
		// password boxes are still empty.
		ShowPage(2);
		NextButton_Click(NextButton, new RoutedEventArgs());
		if (_page != 3 || AdministratorPage.Visibility != Visibility.Visible)
			throw new InvalidOperationException("Folder settings must lead to the administrator page without requiring a password.");
		if (TryCreateConfiguration(out _, false))
			throw new InvalidOperationException("An empty administrator password must block the review page.");
		AdminPasswordText.Password = "Preview-Test-Password-1234";
		AdminPasswordConfirmText.Password = "Different-Password-1234";
		if (TryCreateConfiguration(out _, false))
			throw new InvalidOperationException("Mismatched administrator passwords must be rejected.");
		AdminPasswordConfirmText.Password = AdminPasswordText.Password;
		ShowPasswordCheck.IsChecked = true;
		if (PasswordPreview.Visibility != Visibility.Visible || !PasswordPreview.Text.Contains(AdminPasswordText.Password, StringComparison.Ordinal))
			throw new InvalidOperationException("Show password must display what the password fields hold.");
		ShowPasswordCheck.IsChecked = false;
		if (PasswordPreview.Visibility == Visibility.Visible || PasswordPreview.Text.Length != 0)
			throw new InvalidOperationException("A hidden password preview must not keep the password.");
		ShowResult(new InstallerResult
		{
			Success = true,
			Message = "GalviTra Core was installed successfully.",
			InstalledCoreUrl = "https://CORE-PC:8766"
		});
		if (OpenConsoleCheck.Visibility != Visibility.Visible || OpenConsoleCheck.IsChecked != true || ConsoleToOpen() != "https://core-pc:8766/")
			throw new InvalidOperationException("A successful installation must offer to open its Console, ticked by default.");
		OpenConsoleCheck.IsChecked = false;
		if (ConsoleToOpen() is not null)
			throw new InvalidOperationException("An unticked box must not open the Console.");
		OpenConsoleCheck.IsChecked = true;
		ShowResult(new InstallerResult
		{
			Success = false,
			Message = "failed",
			InstalledCoreUrl = "https://CORE-PC:8766"
		});
		if (OpenConsoleCheck.Visibility == Visibility.Visible || ConsoleToOpen() is not null)
			throw new InvalidOperationException("A failed installation must not offer to open the Console.");
		// Drops the test result so it does not survive into the real wizard or into ConsoleToOpen.
		_lastResult = null;
		ResultPanel.Visibility = Visibility.Collapsed;
		// Syntactically unusual addresses, including the display-name form, must be rejected.
		foreach (string rejected in new[] { "Admin <admin@galvitra.local>", "admin@localhost", "\"admin\"@galvitra.local", "ádám@galvitra.local", "admin@galvitra.local (it)", "admin..x@galvitra.local" })
		{
			if (AdminEmail.Normalize(rejected) is not null)
				throw new InvalidOperationException("The administrator e-mail address " + rejected + " must be rejected.");
		}
		if (AdminEmail.Normalize(" Admin.Ops+core@GalviTra.Example.HU ") != "admin.ops+core@galvitra.example.hu")
			throw new InvalidOperationException("The administrator e-mail address must be stored trimmed and in lowercase.");
		// The Console counts TextElements rather than chars (StringInfo.LengthInTextElements). 😀 is outside the BMP,
		// so it must count as one character.
		if (AdminPassword.IsValid("Abcdefghij😀") || !AdminPassword.IsValid("Abcdefghijk😀") ||
			!AdminPassword.IsValid(new string('a', 199) + "😀") || AdminPassword.IsValid(new string('a', 201)))
		{
			// Worked counts: "Abcdefghij😀" has 11 text elements and is refused, while
			// "Abcdefghijk😀" has 12 and passes. 199 letters plus the emoji make 200 and pass; 201
			// letters are refused.
			throw new InvalidOperationException("Administrator passwords must have 12 to 200 characters, counted as the Console counts them.");
		}
		// UTF-8 output that was read as Latin-1 must still come out as the original text.
		if (InstallerWorker.DecodeEngineOutput(System.Text.Encoding.Latin1.GetString(System.Text.Encoding.UTF8.GetBytes("Hálózat őű"))) != "Hálózat őű")
			throw new InvalidOperationException("UTF-8 engine output must be decoded as UTF-8.");
		// The form is now complete, so page 3 must move to review. Review shows the normalised
		// e-mail and labels Next as Install.
		NextButton_Click(NextButton, new RoutedEventArgs());
		if (_page != 4 || SummaryAdminEmail.Text != AdminEmail.Normalize(AdminEmailText.Text) || NextButton.Content?.ToString() != SetupLanguage.T("Install"))
			throw new InvalidOperationException("Administrator page must lead to review before installation.");
		BackButton_Click(BackButton, new RoutedEventArgs());
		if (_page != 3)
			throw new InvalidOperationException("Review must return to administrator settings.");
		BackButton_Click(BackButton, new RoutedEventArgs());
		if (_page != 2)
			throw new InvalidOperationException("Administrator settings must return to folder settings.");

		// Clears the test passwords before returning to the welcome page.
		AdminPasswordText.Clear();
		AdminPasswordConfirmText.Clear();
		ShowPage(0);
	}

	// Renders every page to a PNG for visual checks, without performing installation operations.
	internal void RenderThemePreviews(string outputDirectory)
	{
		// Every page is laid out and drawn at 800 by 528 at 96 DPI, so each PNG is 800 by 528
		// pixels whatever the window size.
		Directory.CreateDirectory(outputDirectory);
		FrameworkElement root = (FrameworkElement)Content;
		VerifyWizardNavigation();
		foreach (int page in new[] { 0, 1, 2, 3, 4, 5 })
		{
			if (page == 5)
			{
				// A made-up successful result lets the completed progress page be drawn, and
				// _completed makes its button read Close.
				_completed = true;
				ShowResult(new InstallerResult
				{
					Success = true,
					Message = "GalviTra Core was installed successfully.",
					InstalledCoreUrl = "https://CORE-PC:8766",
					LogPath = @"C:\GalviTra\Data\logs\installer\setup-20261007-160000.log"
				});
			}

			ShowPage(page);
			// Render draws the current layout, so the tree is measured, arranged and updated at
			// the bitmap size first.
			root.Measure(new Size(800, 528));
			root.Arrange(new Rect(0, 0, 800, 528));
			root.UpdateLayout();
			RenderTargetBitmap bitmap = new(800, 528, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(root);
			PngBitmapEncoder encoder = new();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using FileStream stream = File.Create(Path.Combine(outputDirectory, $"theme-page-{page}.png"));
			encoder.Save(stream);
		}

		// Clearing the result makes ConsoleToOpen return null, so the Close below goes through
		// OnClosing and shuts the application down without launching a browser.
		_lastResult = null;
		Close();
	}

	private void NextButton_Click(object sender, RoutedEventArgs e)
	{
		switch (_page)
		{
			// The welcome page refuses 32-bit Windows and a blocking installation even though Next
			// is normally disabled in the second case.
			case 0:
				if (!Environment.Is64BitOperatingSystem)
				{
					SetupDialog.Show(this, SetupLanguage.T("GalviTra Core requires 64-bit Windows."), SetupLanguage.T("Unsupported system"), MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				if (_installed?.BlocksSetup == true)
				{
					SetupDialog.Show(this, SetupLanguage.T(AlreadyInstalled), SetupLanguage.T("Already installed"), MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				ShowPage(1);
				break;
			case 1:
				if (EulaAccepted.IsChecked == true)
					ShowPage(2);
				break;
			case 2:
				// Only folders and retention are checked here; the administrator fields come on
				// the next page. Failures are shown in a dialog and the page stays.
				if (!TryCreateConfiguration(out _, true, false))
					break;
				ShowPage(3);
				break;
			case 3:
				// Full validation, including the administrator account. The configuration it
				// builds is what the review page shows.
				if (!TryCreateConfiguration(out InstallerConfiguration? reviewed, true))
					break;
				FillSummary(reviewed);
				ShowPage(4);
				break;
			case 4:
				// Not awaited. Failures after validation are caught inside BeginInstallationAsync
				// and shown through ShowResult.
				_ = BeginInstallationAsync();
				break;
		}
	}

	private void BackButton_Click(object sender, RoutedEventArgs e)
	{
		// Nothing precedes page 0, and there is no way back from the progress page once
		// installation has begun.
		if (_page > 0 && _page < 5)
			ShowPage(_page - 1);
	}

	private void CancelButton_Click(object sender, RoutedEventArgs e)
	{
		if (_installing)
		{
			// OnClosing refuses too; this handler answers the button with a message of its own.
			SetupDialog.Show(this, SetupLanguage.T("Installation is in progress and cannot be cancelled safely at this stage."), Title, MessageBoxButton.OK, MessageBoxImage.Information);
			return;
		}
		Close();
	}

	private void UninstallButton_Click(object sender, RoutedEventArgs e)
	{
		// Only available when a layout was detected, and never while installing.
		if (_installed?.Layout is null || _installing)
			return;
		try
		{
			// Setup closes only after the uninstaller has started. If starting fails, its message
			// is shown and the wizard stays open.
			CoreUninstaller.Launch();
			Close();
		}
		catch (Exception exception)
		{
			SetupDialog.Show(this, exception.Message, SetupLanguage.T("Remove GalviTra Core"), MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	private void ShowPassword_Changed(object sender, RoutedEventArgs e) => UpdatePasswordPreview();

	/// <summary>
	/// When ticked, both fields are shown in plain text. Unticking empties the text as well as
	/// hiding it, which VerifyWizardNavigation checks.
	/// </summary>
	private void UpdatePasswordPreview()
	{
		bool show = ShowPasswordCheck.IsChecked == true;
		PasswordPreview.Text = show
			? SetupLanguage.T("Password: {0}", AdminPasswordText.Password) + "\n" + SetupLanguage.T("Confirmation: {0}", AdminPasswordConfirmText.Password)
			: string.Empty;
		PasswordPreview.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
	}

	/// <summary>
	/// The warning shows only while one of the password boxes has keyboard focus and Caps Lock is
	/// on.
	/// </summary>
	private void UpdateCapsLock()
		=> CapsLockWarning.Visibility = (AdminPasswordText.IsKeyboardFocused || AdminPasswordConfirmText.IsKeyboardFocused) && Keyboard.IsKeyToggled(Key.CapsLock)
			? Visibility.Visible
			: Visibility.Collapsed;

	private void EulaAccepted_Changed(object sender, RoutedEventArgs e)
	{
		// ShowPage sets Next on the other pages; only the licence page follows the checkbox live.
		if (_page == 1)
			NextButton.IsEnabled = EulaAccepted.IsChecked == true;
	}

	/// <summary>
	/// Checks run in order: administrator fields (skipped when requireAdministrator is false),
	/// retention choices, a blocking installation, the base folder of a new installation, then the
	/// layout's own Problem(). The first failure returns false, with a dialog if showErrors is set.
	/// Success returns full paths.
	/// </summary>
	private bool TryCreateConfiguration([NotNullWhen(true)] out InstallerConfiguration? configuration, bool showErrors, bool requireAdministrator = true)
	{
		configuration = null;
		// Null when the address is refused; otherwise trimmed and lowercase.
		string? adminEmail = AdminEmail.Normalize(AdminEmailText.Text);
		if (requireAdministrator && (adminEmail == null || !AdminPassword.IsValid(AdminPasswordText.Password) || AdminPasswordText.Password != AdminPasswordConfirmText.Password))
		{
			if (showErrors)
				SetupDialog.Show(this, SetupLanguage.T("Enter a valid e-mail and matching passwords of 12 to 200 characters."), SetupLanguage.T("Invalid settings"), MessageBoxButton.OK, MessageBoxImage.Warning);
			return false;
		}
		if (ScreenshotDaysSelector.SelectedItem is not int screenshotDays ||
			EventDaysSelector.SelectedItem is not int activityDays ||
			!RetentionPolicy.IsValid(screenshotDays, activityDays))
		{
			if (showErrors)
				SetupDialog.Show(this, SetupLanguage.T("Select a retention period from each list."), SetupLanguage.T("Invalid settings"), MessageBoxButton.OK, MessageBoxImage.Warning);
			return false;
		}

		if (_installed?.BlocksSetup == true)
		{
			if (showErrors)
				SetupDialog.Show(this, SetupLanguage.T(AlreadyInstalled), SetupLanguage.T("Already installed"), MessageBoxButton.OK, MessageBoxImage.Information);
			return false;
		}
		// Only a new installation checks the chosen base folder; a resumed one reuses folders that
		// already hold GalviTra's own entries.
		if (_installed == null)
		{
			string? baseProblem = BaseProblem(BaseRootText.Text.Trim());
			if (baseProblem != null)
			{
				if (showErrors)
					SetupDialog.Show(this, baseProblem, SetupLanguage.T("Invalid settings"), MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}
		}
		// The layout is rebuilt from the three folder boxes, so it checks resumed installations
		// too.
		string? problem = new InstallLayout(InstallRootText.Text.Trim(), StateRootText.Text.Trim(), BackupRootText.Text.Trim()).Problem();
		if (problem != null)
		{
			if (showErrors)
				SetupDialog.Show(this, SetupLanguage.T(problem), SetupLanguage.T("Invalid settings"), MessageBoxButton.OK, MessageBoxImage.Warning);
			return false;
		}
		// The storage limit is fixed at 80 percent. AcceptedBy records the current Windows
		// account, and EulaSha256 records the licence digest. AdminEmail is empty only when the
		// administrator check was skipped.
		configuration = new InstallerConfiguration
		{
			Language = SetupLanguage.Current,
			InstallRoot = Path.GetFullPath(InstallRootText.Text.Trim()),
			StateRoot = Path.GetFullPath(StateRootText.Text.Trim()),
			BackupRoot = Path.GetFullPath(BackupRootText.Text.Trim()),
			ScreenshotRetentionDays = screenshotDays,
			EventRetentionDays = activityDays,
			StorageMaxPercent = 80,
			EulaSha256 = InstallerResources.EulaSha256(),
			AcceptedBy = WindowsIdentity.GetCurrent().Name,
			AdminEmail = adminEmail ?? string.Empty,
			AdminPassword = AdminPasswordText.Password
		};
		return true;
	}

	private void FillSummary(InstallerConfiguration configuration)
	{
		SummaryInstallRoot.Text = configuration.InstallRoot;
		SummaryStateRoot.Text = configuration.StateRoot;
		SummaryBackupRoot.Text = configuration.BackupRoot;
		SummaryScreenshotDays.Text = configuration.ScreenshotRetentionDays.ToString() + " " + SetupLanguage.T("days");
		SummaryEventDays.Text = configuration.EventRetentionDays.ToString() + " " + SetupLanguage.T("days");
		SummaryAdminEmail.Text = configuration.AdminEmail;
	}

	private async Task BeginInstallationAsync()
	{
		// Validated again with dialogs at click time. A failure leaves the wizard on the review
		// page.
		if (!TryCreateConfiguration(out InstallerConfiguration? configuration, true))
			return;

		_installing = true;
		ShowPage(5);
		// Stays disabled until the finally block re-enables Cancel; the language selector is not
		// re-enabled there.
		CancelButton.IsEnabled = false;
		LanguageSelector.IsEnabled = false;
		// Stays empty if workspace creation fails. Directory.Exists("") is false, so cleanup then
		// does nothing.
		string sessionRoot = string.Empty;
		try
		{
			// The configuration, including the plain password, goes through a file in this folder to
			// the elevated worker, which reads it from the path passed on its command line. A folder
			// that cannot be created is reported like any other failure.
			sessionRoot = PrivateWorkspace.Create();
			string jsonPath = Path.Combine(sessionRoot, "configuration.json");
			string statusPath = Path.Combine(sessionRoot, "status.txt");
			string resultPath = Path.Combine(sessionRoot, "result.json");

			await File.WriteAllTextAsync(jsonPath, JsonSerializer.Serialize(configuration, _jsonOptions));
			// A missing process path throws here and is reported through the general catch below.
			string? executablePath = Environment.ProcessPath ?? throw new InvalidOperationException("Unable to locate the Setup executable.");
			// Shell execution with the runas verb makes Windows ask for elevation. The
			// configuration path is quoted as one argument after --worker.
			ProcessStartInfo startInfo = new()
			{
				FileName = executablePath,
				Arguments = "--worker \"" + jsonPath + "\"",
				UseShellExecute = true,
				Verb = "runas",
				WorkingDirectory = sessionRoot
			};
			using Process process = Process.Start(startInfo) ?? throw new InvalidOperationException("Unable to start the elevated installer worker.");

			// Polls every 500 ms. The status file opens with ReadWrite and Delete sharing so the
			// worker can keep writing or remove it. An IOException from a clash skips that poll,
			// and each status is translated before display.
			while (!process.HasExited)
			{
				if (File.Exists(statusPath))
				{
					try
					{
						await using FileStream stream = new(statusPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
						using StreamReader reader = new(stream);
						string status = await reader.ReadToEndAsync();
						if (!string.IsNullOrWhiteSpace(status))
							ProgressStatus.Text = SetupLanguage.T(status);
					}
					catch (IOException)
					{
					}
				}
				await Task.Delay(500);
			}

			// Confirms the exit before ExitCode is read below.
			await process.WaitForExitAsync();
			// No result file becomes a failure naming the exit code; a file that deserialises to
			// null becomes an empty-result failure. Malformed JSON throws into the general catch.
			InstallerResult result = File.Exists(resultPath)
				? JsonSerializer.Deserialize<InstallerResult>(await File.ReadAllTextAsync(resultPath)) ?? new InstallerResult { Message = SetupLanguage.T("The installer returned an empty result.") }
				: new InstallerResult { Message = SetupLanguage.T("The elevated installer stopped with exit code {0}.", process.ExitCode) };
			ShowResult(result);
		}
		catch (System.ComponentModel.Win32Exception exception) when (exception.NativeErrorCode == 1223)
		{
			// Native error 1223 from Process.Start is shown as cancelled administrator approval
			// rather than as the raw exception text.
			ShowResult(new InstallerResult { Message = SetupLanguage.T("Administrator approval was cancelled.") });
		}
		catch (Exception exception)
		{
			ShowResult(new InstallerResult { Message = exception.Message });
		}
		finally
		{
			_installing = false;
			_completed = true;
			CancelButton.IsEnabled = true;
			CancelButton.Content = SetupLanguage.T("Close");
			// Do not keep the password in the configuration or in the password fields once the worker has finished.
			configuration.AdminPassword = string.Empty;
			ShowPasswordCheck.IsChecked = false;
			AdminPasswordText.Clear();
			AdminPasswordConfirmText.Clear();
			// _lastResult is the result just shown. The exception paths carry no LogPath, so the
			// whole workspace is deleted.
			CleanUpWorkspace(sessionRoot, _lastResult?.LogPath);
		}
	}

	private static void CleanUpWorkspace(string sessionRoot, string? logPath)
	{
		// A log lying directly in this folder is kept and only the other files and subfolders are removed;
		// otherwise the whole folder is removed.
		try
		{
			if (!Directory.Exists(sessionRoot))
				return;
			// The log is kept only if it exists and its parent equals the workspace, compared
			// case-insensitively after trimming a trailing backslash. For example, workspace
			// C:\T\s1\ with log C:\T\s1\setup.log matches C:\T\s1. A log in a subfolder or
			// elsewhere does not match.
			if (!(logPath != null && File.Exists(logPath) && string.Equals(Path.GetDirectoryName(Path.GetFullPath(logPath)), Path.GetFullPath(sessionRoot).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
			{
				Directory.Delete(sessionRoot, true);
				return;
			}

			// Deletes every file except the log, then every subfolder with its contents.
			foreach (string file in Directory.GetFiles(sessionRoot))
				if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(logPath), StringComparison.OrdinalIgnoreCase))
					File.Delete(file);
			foreach (string directory in Directory.GetDirectories(sessionRoot))
				Directory.Delete(directory, true);
		}
		catch
		{
			// A failed cleanup must not mask the result.
		}
	}

	private void ShowResult(InstallerResult result)
	{
		_lastResult = result;
		InstallProgress.IsIndeterminate = false;
		// A failure shows the generic text in ResultMessage and puts the worker's own message,
		// translated, in the details below the log path.
		InstallProgress.Value = result.Success ? 100 : 0;
		ProgressTitle.Text = SetupLanguage.T(result.Success ? "Installation complete" : "Installation did not complete");
		ProgressStatus.Text = SetupLanguage.T(result.Success ? "GalviTra Core is ready for local onboarding." : "No successful installation was recorded.");
		ResultMessage.Text = SetupLanguage.T(result.Success ? result.Message : "Installation failed. See the log for details.");
		ResultMessage.Foreground = result.Success ? (Brush)FindResource("SuccessBrush") : (Brush)FindResource("DangerBrush");
		ResultDetails.Text = result.Success
			? $"Core: {result.InstalledCoreUrl}\n{SetupLanguage.T("Log")}: {result.LogPath}"
			: $"{SetupLanguage.T("Log")}: {result.LogPath}\n{SetupLanguage.T(result.Message)}";

		// Public-network warnings are shown only for a successful installation.
		string[] publicNetworks = result.Success ? result.PublicNetworks : [];
		ResultWarning.Text = publicNetworks.Length == 0
			? string.Empty
			: SetupLanguage.T("Windows treats this network as Public: {0}. Other computers cannot reach GalviTra on it until it is set to Private in Settings, Network & internet.", string.Join(", ", publicNetworks));
		ResultWarning.Visibility = publicNetworks.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

		// Offered only after a successful installation, and ticked by default (XAML).
		OpenConsoleCheck.Visibility = ConsoleAddress(result) == null ? Visibility.Collapsed : Visibility.Visible;
		// The same helpers run again at click time, so a log removed after this point leaves the
		// buttons enabled but opens nothing.
		CopyCoreAddressButton.IsEnabled = ConsoleAddress(result) != null;
		OpenLogButton.IsEnabled = LogFile(result) != null;
		OpenLogFolderButton.IsEnabled = LogFile(result) != null;
		ResultPanel.Visibility = Visibility.Visible;
	}

	/// <summary>
	/// Returns the full path only for an absolute path to an existing file. Relative, blank or
	/// inaccessible paths give null.
	/// </summary>
	private static string? LogFile(InstallerResult? result)
	{
		if (result is null || string.IsNullOrWhiteSpace(result.LogPath) || !Path.IsPathFullyQualified(result.LogPath))
			return null;
		try
		{
			return File.Exists(result.LogPath) ? Path.GetFullPath(result.LogPath) : null;
		}
		catch (Exception exception) when (exception is ArgumentException or IOException or UnauthorizedAccessException)
		{
			return null;
		}
	}

	private void CopyCoreAddress_Click(object sender, RoutedEventArgs e)
	{
		// Reads the stored result, so the address follows what the progress page shows.
		string? address = ConsoleAddress(_lastResult);
		if (address is null)
			return;
		try
		{
			Clipboard.SetText(address);
			// The caption keeps reading "Address copied" from then on.
			CopyCoreAddressButton.Content = SetupLanguage.T("Address copied");
		}
		catch (ExternalException)
		{
			// A clipboard failure keeps the wizard open and asks the user to retry.
			SetupDialog.Show(this, SetupLanguage.T("The clipboard is busy. Please try again."), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}

	private void OpenLog_Click(object sender, RoutedEventArgs e)
	{
		if (LogFile(_lastResult) is { } log)
			OpenInUserBrowser(log);
	}

	private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
	{
		// Opens the folder that contains the log file.
		if (LogFile(_lastResult) is { } log && Path.GetDirectoryName(log) is { } folder)
			OpenInUserBrowser(folder);
	}

	// Only an absolute HTTPS address reported by a successful installation is offered.
	private static string? ConsoleAddress(InstallerResult? result)
	{
		if (result is null || !result.Success ||
			!Uri.TryCreate(result.InstalledCoreUrl, UriKind.Absolute, out Uri? uri) || uri.Scheme != Uri.UriSchemeHttps)
		{
			return null;
		}
		return uri.AbsoluteUri;
	}

	// The checkbox may be ticked while no result, or only a failed one, is displayed; that state opens nothing.
	internal string? ConsoleToOpen()
		=> OpenConsoleCheck.IsChecked == true ? ConsoleAddress(_lastResult) : null;

	// explorer.exe (the active user's shell) opens the item in that user's default app, whoever runs Setup.
	private static void OpenInUserBrowser(string address)
	{
		try
		{
			ProcessStartInfo startInfo = new()
			{
				FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"),
				UseShellExecute = false
			};
			// ArgumentList passes the address as a single argument, so spaces in a log path stay
			// intact.
			startInfo.ArgumentList.Add(address);
			// A start failure is ignored; nothing is shown to the user.
			Process.Start(startInfo);
		}
		catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException)
		{
		}
	}

	protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	{
		// Cancels the close while installing; base.OnClosing runs afterwards, so Closing handlers
		// see the cancellation.
		if (_installing)
		{
			e.Cancel = true;
			SetupDialog.Show(this, SetupLanguage.T("Installation is still running. Wait for it to finish before closing Setup."), Title, MessageBoxButton.OK, MessageBoxImage.Information);
		}
		base.OnClosing(e);
		if (e.Cancel)
			return;

		// Runs only when the close goes ahead: the Console opens if it is ticked and a successful
		// result is showing. The application then shuts down, including after RenderThemePreviews.
		if (ConsoleToOpen() is { } console)
			OpenInUserBrowser(console);
		Application.Current.Shutdown();
	}
}
