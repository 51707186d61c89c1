using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The Help pane — the skeleton's support face.
/// </summary>
/// <remarks>
/// <para>
/// This pane carries <see cref="SupportEmail"/> as a clickable link and the website link.
/// </para>
/// <para>
/// It carries the licence panel. A licensed product shows its licence detail; an unlicensed one shows the
/// key entry and an Activate button.
/// </para>
/// <para>
/// Diagnostics are grouped by purpose, with the same report also available as plain text.
/// </para>
/// </remarks>
public sealed partial class HelpViewModel : ViewModelBase
{
    /// <summary>The Syvonor contact address, carried by a clickable <c>mailto:</c> link.</summary>
    public const string SupportEmail = "info@syvonor.example";

    /// <summary>Where the skeleton's own website is reachable.</summary>
    public const string WebsiteUrl = "https://www.syvonor.example";

    /// <summary>The visible form of <see cref="WebsiteUrl"/> — the website name alone, with no protocol.</summary>
    /// <remarks>
    /// <see cref="WebsiteUrl"/> keeps the scheme, because the hyperlink itself resolves only with one.
    /// </remarks>
    public const string WebsiteLabel = "www.syvonor.example";

    /// <summary>
    /// Each callback is optional. A null one disables its command, because every CanX check tests
    /// it.
    /// </summary>
    private readonly Func<string, Task<LicenceSummary>>? _activate;
    private readonly Func<Task<LicenceSummary>>? _refresh;
    private readonly Action? _signOut;
    private readonly Action? _showDevices;
    private readonly Action? _showUsageData;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private string _licenseKey = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotice))]
    [NotifyPropertyChangedFor(nameof(ShowsLicenceMessage))]
    private string? _notice;

    [ObservableProperty]
    private bool _noticeIsProblem;

    /// <summary>
    /// Set through the Licence setter, so the derived visibility flags and all command states are
    /// re-raised together.
    /// </summary>
    private LicenceSummary _licence;

    /// <summary>Initializes a new instance of the <see cref="HelpViewModel"/> class.</summary>
    public HelpViewModel(
        ProductSummary product,
        LicenceSummary licence,
        IReadOnlyList<DiagnosticGroup>? diagnostics = null,
        Func<string, Task<LicenceSummary>>? activate = null,
        Func<Task<LicenceSummary>>? refresh = null,
        Action? signOut = null,
        string? diagnosticReport = null,
        Action? showDevices = null,
        Action? showUsageData = null)
    {
        Product = product ?? throw new ArgumentNullException(nameof(product));
        _licence = licence ?? throw new ArgumentNullException(nameof(licence));
        _activate = activate;
        _refresh = refresh;
        _signOut = signOut;
        _showDevices = showDevices;
        _showUsageData = showUsageData;
        // A null report becomes empty, so HasDiagnosticReport is false rather than throwing.
        DiagnosticReportText = diagnosticReport ?? string.Empty;
        // A null list gives an empty collection.
        Diagnostics = new ObservableCollection<DiagnosticGroup>(diagnostics ?? Array.Empty<DiagnosticGroup>());
    }

    /// <inheritdoc />
    public override string Title => "Help";

    /// <summary>The product the application serves.</summary>
    public ProductSummary Product { get; }

    /// <summary>
    /// Diagnostics grouped by purpose.
    /// </summary>
    public ObservableCollection<DiagnosticGroup> Diagnostics { get; }

    /// <summary>
    /// The same diagnostic report <see cref="Diagnostics"/> groups, as plain text for the copy-able control.
    /// </summary>
    public string DiagnosticReportText { get; }

    /// <summary>Whether there is anything to show in the diagnostics copy-able control.</summary>
    public bool HasDiagnosticReport => !string.IsNullOrEmpty(DiagnosticReportText);

    /// <summary>Shows the saved Usage Data view.</summary>
    /// <remarks>
    /// Refused when no host can show the saved file.
    /// </remarks>
    [RelayCommand(CanExecute = nameof(CanShowUsageData))]
    private void ShowUsageData() => _showUsageData?.Invoke();

    /// <summary>
    /// Unlike the licence commands, this does not check IsBusy, so it stays available during a
    /// request.
    /// </summary>
    private bool CanShowUsageData() => _showUsageData is not null;

    /// <summary>The licence state, with the key if the machine is licensed.</summary>
    public LicenceSummary Licence
    {
        get => _licence;
        // ShowsActivation, ShowsLicensedDetail and ShowsLicenceMessage are computed from Licence,
        // and the commands' CanExecute reads it, so each change is raised by hand here.
        private set
        {
            _licence = value;
            OnPropertyChanged(nameof(Licence));
            OnPropertyChanged(nameof(ShowsActivation));
            OnPropertyChanged(nameof(ShowsLicensedDetail));
            OnPropertyChanged(nameof(ShowsLicenceMessage));
            ActivateCommand.NotifyCanExecuteChanged();
            RefreshCommand.NotifyCanExecuteChanged();
            SignOutCommand.NotifyCanExecuteChanged();
            ShowDevicesCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>Whether the activation row is shown — only when the machine is not licensed.</summary>
    public bool ShowsActivation => !Licence.IsLicensed;

    /// <summary>Whether the licence detail is shown — only when the machine is licensed.</summary>
    public bool ShowsLicensedDetail => Licence.IsLicensed;

    /// <summary>Whether a request is not in flight.</summary>
    public bool IsIdle => !IsBusy;

    /// <summary>Whether there is a notice to show.</summary>
    public bool HasNotice => !string.IsNullOrWhiteSpace(Notice);

    /// <summary>
    /// Whether the licence's own message is a line of its own.
    /// </summary>
    /// <remarks>
    /// Shown when the licence carries a message other than exactly the current notice, so a newer notice
    /// cannot bury it.
    /// </remarks>
    public bool ShowsLicenceMessage =>
        !string.IsNullOrWhiteSpace(Licence.Message)
        && !string.Equals(Licence.Message, Notice, StringComparison.Ordinal);

    /// <summary>The support email, planted into a link.</summary>
    public string Email => SupportEmail;

    /// <summary>The website name as it appears in the Help link.</summary>
    public string Website => WebsiteLabel;

    /// <summary>The website as a link target.</summary>
    public string WebsiteHref => WebsiteUrl;

    /// <summary>Activates a product by its licence key.</summary>
    [RelayCommand(CanExecute = nameof(CanActivate))]
    public async Task ActivateAsync()
    {
        // The method is public and can be called without CanActivate, so the null check is
        // repeated.
        if (_activate is null)
            return;

        SetBusy(true);
        // The old notice is cleared first. If the call throws, no stale notice is left beside the
        // new state.
        Notice = null;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, because the lines after it set bound
            // properties.
            var result = await _activate(LicenseKey.Trim()).ConfigureAwait(true);
            Licence = result;
            // NoticeIsProblem is set before Notice, so it already matches the notice by the time
            // Notice changes.
            NoticeIsProblem = !result.IsLicensed;
            Notice = result.Message;
            // The key is cleared only on success, so a rejected key stays for correction. Clearing
            // it also disables Activate.
            if (result.IsLicensed)
                LicenseKey = string.Empty;
        }
        finally
        {
            // Runs on failure too. Without it, an exception would leave every licence command
            // disabled.
            SetBusy(false);
        }
    }

    /// <summary>
    /// A key that is empty or only whitespace is refused.
    /// </summary>
    private bool CanActivate() => _activate is not null && !IsBusy && !string.IsNullOrWhiteSpace(LicenseKey);

    /// <summary>Re-checks the stored licence against the server.</summary>
    [RelayCommand(CanExecute = nameof(CanRefresh))]
    public async Task RefreshAsync()
    {
        if (_refresh is null)
            return;

        SetBusy(true);
        Notice = null;
        try
        {
            var result = await _refresh().ConfigureAwait(true);
            Licence = result;
            NoticeIsProblem = !result.IsLicensed;
            Notice = result.Message;
        }
        finally
        {
            SetBusy(false);
        }
    }

    private bool CanRefresh() => _refresh is not null && !IsBusy;

    /// <summary>Removes the stored licence from this machine, and shows a notice saying so.</summary>
    [RelayCommand(CanExecute = nameof(CanSignOut))]
    public void SignOut()
    {
        if (_signOut is null)
            return;

        // The callback runs first. If it throws, the licence state and notice stay as they were.
        _signOut();
        // DeviceId is carried over from the previous licence.
        Licence = LicenceSummary.NotActivated(
            Licence.DeviceId,
            "The licence has been removed from this machine. The activation it used is still held by the "
            + "licence server.");
        NoticeIsProblem = false;
        // Notice equals Licence.Message here, so ShowsLicenceMessage is false and the message is
        // not shown twice.
        Notice = Licence.Message;
    }

    /// <summary>
    /// Only offered when a licence is actually stored on this machine.
    /// </summary>
    private bool CanSignOut() => _signOut is not null && !IsBusy && Licence.HasStoredLicence;

    /// <summary>Opens the full device inventory.</summary>
    [RelayCommand(CanExecute = nameof(CanShowDevices))]
    public void ShowDevices() => _showDevices?.Invoke();

    /// <summary>
    /// The inventory is only offered for a licensed machine.
    /// </summary>
    private bool CanShowDevices() => _showDevices is not null && !IsBusy && Licence.IsLicensed;

    private void SetBusy(bool busy)
    {
        IsBusy = busy;
        // IsIdle is computed here, so its change must be raised alongside IsBusy.
        OnPropertyChanged(nameof(IsIdle));
        // All four licence commands read IsBusy, so each must re-query.
        ActivateCommand.NotifyCanExecuteChanged();
        RefreshCommand.NotifyCanExecuteChanged();
        SignOutCommand.NotifyCanExecuteChanged();
        ShowDevicesCommand.NotifyCanExecuteChanged();
    }
}
