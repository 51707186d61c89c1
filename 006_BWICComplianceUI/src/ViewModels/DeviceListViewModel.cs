using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The machines this licence is activated on, with a release for each machine other than this
/// one. Reading and releasing are handed in, so the list runs without a licence client.
/// </summary>
public sealed partial class DeviceListViewModel : ViewModelBase
{
    private readonly string _productName;
    private readonly Func<Task<DeviceListSnapshot>> _loadDevices;
    private readonly Func<string, Task<ReleaseOutcome>> _releaseDevice;

    private string _summary = string.Empty;
    private string _message = string.Empty;
    private bool _messageIsProblem;

    /// <param name="productName">The product the licence is for, for the title.</param>
    /// <param name="loadDevices">Reads the list.</param>
    /// <param name="releaseDevice">Releases the device with the given id.</param>
    public DeviceListViewModel(
        string productName,
        Func<Task<DeviceListSnapshot>> loadDevices,
        Func<string, Task<ReleaseOutcome>> releaseDevice)
    {
        _productName = productName ?? string.Empty;
        _loadDevices = loadDevices ?? throw new ArgumentNullException(nameof(loadDevices));
        _releaseDevice = releaseDevice ?? throw new ArgumentNullException(nameof(releaseDevice));
    }

    /// <inheritdoc />
    public override string Title => _productName.Length == 0 ? "Devices" : _productName + " — devices";

    /// <summary>The machines, as last read.</summary>
    public ObservableCollection<DeviceRow> Rows { get; } = new();

    /// <summary>The seats, activations and releases, as last read.</summary>
    public string Summary
    {
        get => _summary;
        private set
        {
            if (SetProperty(ref _summary, value))
            {
                OnPropertyChanged(nameof(HasSummary));
            }
        }
    }

    /// <summary>Whether there is an entitlement line to show.</summary>
    public bool HasSummary => Summary.Length > 0;

    /// <summary>Why the list could not be read, or what the last release did.</summary>
    public string Message
    {
        get => _message;
        private set
        {
            if (SetProperty(ref _message, value))
            {
                OnPropertyChanged(nameof(HasMessage));
            }
        }
    }

    /// <summary>Whether there is a message to show.</summary>
    public bool HasMessage => Message.Length > 0;

    /// <summary>Whether the message reports a failure.</summary>
    public bool MessageIsProblem
    {
        get => _messageIsProblem;
        private set => SetProperty(ref _messageIsProblem, value);
    }

    /// <summary>Reads the list again and shows it; a failure to read shows why, with no machines.</summary>
    public async Task LoadAsync()
    {
        SetBusy(true);
        try
        {
            DeviceListSnapshot snapshot;
            try
            {
                snapshot = await _loadDevices().ConfigureAwait(true) ?? DeviceListSnapshot.Failed("The list of devices could not be read.");
            }
            catch (Exception ex)
            {
                // A network fault is a normal outcome here, shown on the window like any refusal.
                snapshot = DeviceListSnapshot.Failed("The list of devices could not be read: " + ex.Message);
            }

            Rows.Clear();
            foreach (DeviceRow row in snapshot.Rows)
            {
                Rows.Add(row);
            }

            Summary = snapshot.Summary;
            MessageIsProblem = !snapshot.Succeeded;
            Message = snapshot.Message;
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Releases <paramref name="row"/>'s machine, then reads the list again so the counts are
    /// current, and says what the release did.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRelease))]
    private async Task ReleaseAsync(DeviceRow? row)
    {
        if (row is null || !row.CanRelease)
        {
            return;
        }

        ReleaseOutcome outcome;
        SetBusy(true);
        try
        {
            outcome = await _releaseDevice(row.DeviceId).ConfigureAwait(true)
                ?? new ReleaseOutcome(false, string.Empty, false);
        }
        catch (Exception ex)
        {
            outcome = new ReleaseOutcome(false, ex.Message, false);
        }
        finally
        {
            SetBusy(false);
        }

        // The list is read again only after a release that happened; a refused one changed nothing.
        if (outcome.Succeeded)
        {
            await LoadAsync().ConfigureAwait(true);
        }

        // Set after the reload, which would otherwise clear it.
        MessageIsProblem = !outcome.Succeeded;
        Message = Describe(row, outcome);
    }

    private bool CanRelease(DeviceRow? row) => !IsBusy && row is not null && row.CanRelease;

    private static string Describe(DeviceRow row, ReleaseOutcome outcome)
    {
        string said = outcome.Message.Trim();
        if (!outcome.Succeeded)
        {
            return said.Length > 0 ? said : "“" + row.Name + "” could not be released.";
        }

        string done = said.Length > 0 ? said : "“" + row.Name + "” was released.";
        return outcome.ClearedThisMachine
            ? done + " The licence stored on this machine was removed as well; activate again from Help to use it here."
            : done;
    }

    private void SetBusy(bool busy)
    {
        IsBusy = busy;
        // Every row's release reads IsBusy, so the buttons re-query together.
        ReleaseCommand.NotifyCanExecuteChanged();
    }
}
