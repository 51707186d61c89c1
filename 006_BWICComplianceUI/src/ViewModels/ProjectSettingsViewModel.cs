using System.Collections.ObjectModel;
using System.Globalization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Project;
using BWICCompliance.Core.Model.Reporting;
using BWICCompliance.Core.Model.Telemetry;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Ports.Data;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Services;
using BWICCompliance.UI.Services;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The Project Settings window: the active ruleset's summary, the project's assessment
/// settings, the project's registration, and this user's answer about usage data.
///
/// <para>
/// Interpreted values, read at a lower confidence than the ruleset asks for, are accepted only
/// once the switch is turned on and saved; the switch stays as the saved settings have it until
/// then. Saving, registering and the usage-data answer each go to the store given for them.
/// </para>
/// </summary>
public sealed partial class ProjectSettingsViewModel : ViewModelBase
{
    private const string DialogTitle = "BWIC Compliance — Project Settings";

    private readonly IDialogService _dialogs;
    private readonly IAppLogger _logger;
    private readonly Func<AssessmentSettings, bool> _save;
    private readonly Func<Task<ProjectRegistration?>>? _register;
    private readonly ITelemetryConsentStore? _consent;

    /// <summary>The settings as last loaded or saved; the edits are compared with these.</summary>
    private AssessmentSettings _saved = AssessmentSettings.CreateDefault();

    private bool _acceptLowerConfidence;
    private ParseConfidence _acceptedConfidence = ParseConfidence.High;
    private string _rulesetThreshold = string.Empty;

    private string? _projectId;
    private ProjectRecognition _recognition = ProjectRecognition.NotRegistered;
    private string? _caveat;

    private bool _usageAllowed;
    private bool _diagnosticsAllowed;

    private string _statusMessage = string.Empty;

    /// <param name="dialogs">Asks before registering, and says why something was refused.</param>
    /// <param name="logger">Records why an action failed.</param>
    /// <param name="save">Writes the settings; false when it could not, which keeps the edits.</param>
    /// <param name="register">Registers the project and returns the registration, or null when it could not; null offers no registering.</param>
    /// <param name="consent">Where the usage-data answer is kept; null offers no answer.</param>
    public ProjectSettingsViewModel(
        IDialogService dialogs,
        IAppLogger logger,
        Func<AssessmentSettings, bool> save,
        Func<Task<ProjectRegistration?>>? register,
        ITelemetryConsentStore? consent)
    {
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _save = save ?? throw new ArgumentNullException(nameof(save));
        _register = register;
        _consent = consent;

        // The store never fails to read: an answer it cannot read is the default, which sends nothing.
        TelemetryConsent current = consent?.Load() ?? TelemetryConsent.Default;
        _usageAllowed = current.UsageAllowed;
        _diagnosticsAllowed = current.DiagnosticsAllowed;
    }

    /// <inheritdoc />
    public override string Title => "Project Settings";

    /// <summary>The active ruleset's summary, one expander per section.</summary>
    public ObservableCollection<ReportSectionViewModel> Sections { get; } = new();

    /// <summary>The confidence the ruleset asks for before it accepts a value by itself, such as "High".</summary>
    public string RulesetThreshold
    {
        get => _rulesetThreshold;
        private set
        {
            if (SetProperty(ref _rulesetThreshold, value))
            {
                OnPropertyChanged(nameof(ThresholdText));
            }
        }
    }

    /// <summary>What the ruleset accepts by itself, in a sentence.</summary>
    public string ThresholdText =>
        "The ruleset accepts a value by itself when it was read at " + RulesetThreshold + " confidence or better.";

    /// <summary>
    /// Whether values read below the ruleset's confidence, down to <see cref="AcceptedConfidence"/>,
    /// are accepted. Off unless the saved settings have it on or the person switches it on.
    /// </summary>
    public bool AcceptLowerConfidence
    {
        get => _acceptLowerConfidence;
        set
        {
            if (SetProperty(ref _acceptLowerConfidence, value))
            {
                EditsChanged();
            }
        }
    }

    /// <summary>The confidences a value may be accepted at: the ones a value can actually be read at.</summary>
    public IReadOnlyList<ParseConfidence> ConfidenceChoices { get; } =
        new[] { ParseConfidence.High, ParseConfidence.Medium, ParseConfidence.Low };

    /// <summary>The lowest confidence accepted while the switch is on.</summary>
    public ParseConfidence AcceptedConfidence
    {
        get => _acceptedConfidence;
        set
        {
            if (SetProperty(ref _acceptedConfidence, value))
            {
                EditsChanged();
            }
        }
    }

    /// <summary>What the settings as edited accept, in a sentence or two.</summary>
    public string SettingsSummary => Candidate().Describe();

    /// <summary>Whether the edits differ from the saved settings.</summary>
    public bool HasChanges =>
        _acceptLowerConfidence != _saved.AcceptLowerConfidence
        || _acceptedConfidence != _saved.AcceptedConfidence;

    /// <summary>Whether the project carries a registration.</summary>
    public bool IsRegistered => _projectId is not null;

    /// <summary>The project's registration, in a sentence.</summary>
    public string RegistrationText => _projectId is null
        ? "This project is not registered. Registering stamps the project's licence identity into the model."
        : "Registered as project " + _projectId + ".";

    /// <summary>What the registration's match with this file means, or null when it needs no comment.</summary>
    public string? RegistrationCaveat => _caveat;

    /// <summary>Whether there is a caveat to show.</summary>
    public bool HasRegistrationCaveat => !string.IsNullOrWhiteSpace(_caveat);

    /// <summary>Whether a usage-data answer can be given here.</summary>
    public bool CanEditConsent => _consent is not null;

    /// <summary>Whether usage data may be sent; a change is saved at once.</summary>
    public bool UsageAllowed
    {
        get => _usageAllowed;
        set
        {
            if (SetProperty(ref _usageAllowed, value))
            {
                SaveConsent();
            }
        }
    }

    /// <summary>Whether diagnostics may be sent; a change is saved at once.</summary>
    public bool DiagnosticsAllowed
    {
        get => _diagnosticsAllowed;
        set
        {
            if (SetProperty(ref _diagnosticsAllowed, value))
            {
                SaveConsent();
            }
        }
    }

    /// <summary>What the last action did.</summary>
    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Shows <paramref name="settings"/> for the project now active, with its ruleset summary and
    /// registration. Called again on an open window, which drops any unsaved edits.
    /// </summary>
    public void Load(IReadOnlyList<ReportSection> sections, AssessmentSettings settings, string rulesetThreshold, LicenceSubject subject)
    {
        ArgumentNullException.ThrowIfNull(settings);

        Sections.Clear();
        foreach (ReportSection section in sections ?? Array.Empty<ReportSection>())
        {
            Sections.Add(new ReportSectionViewModel(section));
        }

        RulesetThreshold = rulesetThreshold ?? string.Empty;

        _saved = Copy(settings, settings.AcceptLowerConfidence, settings.AcceptedConfidence);
        // Set through the fields, so loading is not taken for an edit.
        _acceptLowerConfidence = settings.AcceptLowerConfidence;
        _acceptedConfidence = settings.AcceptedConfidence;
        OnPropertyChanged(nameof(AcceptLowerConfidence));
        OnPropertyChanged(nameof(AcceptedConfidence));
        EditsChanged();

        LicenceSubject current = subject ?? LicenceSubject.Unregistered;
        SetRegistration(current.ProjectId, current.Recognition, current.Caveat);

        StatusMessage = string.Empty;
    }

    /// <summary>
    /// Saves the settings as edited. Settings that would not be usable are refused with the
    /// reason; a save the host could not make keeps the edits for another try.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        AssessmentSettings candidate = Candidate();

        IReadOnlyList<string> problems = candidate.Validate();
        if (problems.Count > 0)
        {
            await _dialogs.ShowWarningAsync(DialogTitle,
                "The settings were not saved:" + Environment.NewLine + string.Join(Environment.NewLine, problems));
            return;
        }

        bool saved;
        try
        {
            saved = _save(candidate);
        }
        catch (Exception ex)
        {
            _logger.Error("The project's assessment settings could not be saved.", ex);
            await _dialogs.ShowWarningAsync(DialogTitle, "The settings were not saved. " + ex.Message);
            return;
        }

        if (!saved)
        {
            // The host has said why; the edits stay so they can be saved again.
            StatusMessage = "The settings were not saved. Your changes are still here.";
            return;
        }

        _saved = candidate;
        EditsChanged();
        StatusMessage = "Saved. The next Scan Model assesses with these settings.";
    }

    private bool CanSave() => !IsBusy && HasChanges;

    /// <summary>
    /// Stamps the project's licence identity into the model, after asking. Offered when the
    /// project is not registered, or when its registration belongs to another file.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRegister))]
    private async Task RegisterAsync()
    {
        if (_register is null)
        {
            return;
        }

        bool go = await _dialogs.ConfirmAsync(
            DialogTitle,
            "Registering writes this project's licence identity into the model. Save the model afterwards to keep it.",
            acceptText: "Register",
            cancelText: "Cancel");
        if (!go)
        {
            return;
        }

        ProjectRegistration? registration;
        SetBusy(true);
        try
        {
            registration = await _register().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Error("The project could not be registered.", ex);
            registration = null;
        }
        finally
        {
            SetBusy(false);
        }

        if (registration is null)
        {
            await _dialogs.ShowWarningAsync(DialogTitle, "This project could not be registered. The log says why.");
            return;
        }

        // A registration just stamped is on this very file, so it needs no caveat.
        SetRegistration(registration.ProjectId, ProjectRecognition.Recognised, null);
        StatusMessage = "Registered on " + registration.StampedUtc.UtcDateTime.ToString("d MMMM yyyy", CultureInfo.InvariantCulture)
            + ". Save the model to keep the registration.";
    }

    /// <summary>
    /// Moved and Different are the two recognitions whose caveat tells the person to register the
    /// model here; a project with no registration is offered it too.
    /// </summary>
    private bool CanRegister() =>
        _register is not null
        && !IsBusy
        && (_projectId is null || _recognition == ProjectRecognition.Moved || _recognition == ProjectRecognition.Different);

    /// <summary>The saved settings with the edits laid over them; what is not edited here is kept as saved.</summary>
    private AssessmentSettings Candidate() => Copy(_saved, _acceptLowerConfidence, _acceptedConfidence);

    private static AssessmentSettings Copy(AssessmentSettings source, bool acceptLowerConfidence, ParseConfidence acceptedConfidence) =>
        new AssessmentSettings
        {
            AcceptLowerConfidence = acceptLowerConfidence,
            AcceptedConfidence = acceptedConfidence,
            RestrictToApprovedOnly = source.RestrictToApprovedOnly,
            // A missing list is written back as an empty one, which is what the settings ask for.
            ApprovedManufacturerIds = new List<string>(source.ApprovedManufacturerIds ?? new List<string>()),
            MinimumEvidenceBasis = source.MinimumEvidenceBasis,
        };

    private void SetRegistration(string? projectId, ProjectRecognition recognition, string? caveat)
    {
        _projectId = projectId;
        _recognition = recognition;
        _caveat = caveat;
        OnPropertyChanged(nameof(IsRegistered));
        OnPropertyChanged(nameof(RegistrationText));
        OnPropertyChanged(nameof(RegistrationCaveat));
        OnPropertyChanged(nameof(HasRegistrationCaveat));
        RegisterCommand.NotifyCanExecuteChanged();
    }

    private void SaveConsent()
    {
        if (_consent is null)
        {
            return;
        }

        try
        {
            // The answer keeps the notice version last answered: changing a switch here is not
            // answering a newer notice.
            _consent.Save(new TelemetryConsent(_usageAllowed, _diagnosticsAllowed), _consent.AcceptedVersion(), DateTimeOffset.UtcNow);
            StatusMessage = "Your answer about usage data was saved.";
        }
        catch (Exception ex)
        {
            _logger.Error("The usage-data answer could not be saved.", ex);
            StatusMessage = "Your answer about usage data could not be saved.";
        }
    }

    private void EditsChanged()
    {
        OnPropertyChanged(nameof(HasChanges));
        OnPropertyChanged(nameof(SettingsSummary));
        SaveCommand.NotifyCanExecuteChanged();
    }

    private void SetBusy(bool busy)
    {
        IsBusy = busy;
        SaveCommand.NotifyCanExecuteChanged();
        RegisterCommand.NotifyCanExecuteChanged();
    }
}
