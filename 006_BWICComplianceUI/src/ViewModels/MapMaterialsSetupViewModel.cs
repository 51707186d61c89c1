using System.Collections.ObjectModel;
using System.ComponentModel;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// Where Map Materials looks: which models are read for host materials and which for service
/// materials. The sources part of <see cref="ScanSetupViewModel"/>, over an offer read without
/// any openings, with the same defaults and the same warnings.
/// </summary>
public sealed class MapMaterialsSetupViewModel : INotifyPropertyChanged
{
    private readonly ScanScopeOffer _offer;
    private readonly ScanScopeSettings _saved;
    private readonly ScanCoverage _coverage;

    /// <param name="offer">The models the active document could be read with.</param>
    /// <param name="saved">The project's saved scan scope, or null for none.</param>
    /// <exception cref="ArgumentNullException"><paramref name="offer"/> was null.</exception>
    public MapMaterialsSetupViewModel(ScanScopeOffer offer, ScanScopeSettings? saved)
    {
        _offer = offer ?? throw new ArgumentNullException(nameof(offer));
        _saved = saved ?? ScanScopeSettings.CreateDefault();
        // As on the scan setup, a view that cannot be scanned cannot hold an active-view scope.
        _coverage = offer.ActiveViewIsScannable ? _saved.Coverage : ScanCoverage.WholeModel;

        Links = new ObservableCollection<LinkScopeRow>();
        Warnings = new ObservableCollection<ScanScopeWarning>();

        // The open document is read for both unless a saved scope says otherwise.
        ActiveDocument = new LinkScopeRow(null, "Active document", isLoaded: true, viewVisibilityNote: null);
        Apply(ActiveDocument, _saved, ScanPurpose.Both);
        ActiveDocument.Changed += (_, _) => Revalidate();

        foreach (ScanLinkOffer link in offer.Links)
        {
            LinkScopeRow row = new(link.Key, link.IsLoaded ? link.DisplayName : link.DisplayName + " (not loaded)", link.IsLoaded, link.ViewVisibilityNote);
            // A link is read for services unless a saved scope says otherwise.
            Apply(row, _saved, ScanPurpose.Services);
            row.Changed += (_, _) => Revalidate();
            Links.Add(row);
        }

        Revalidate();
    }

    /// <summary>The open document.</summary>
    public LinkScopeRow ActiveDocument { get; }

    /// <summary>The linked models, loaded or not.</summary>
    public ObservableCollection<LinkScopeRow> Links { get; }

    /// <summary>Whether the document has any linked model.</summary>
    public bool HasLinks => Links.Count > 0;

    /// <summary>What the choice would miss, as the scan setup would warn of it.</summary>
    public ObservableCollection<ScanScopeWarning> Warnings { get; }

    /// <summary>Whether there is any warning.</summary>
    public bool HasWarnings => Warnings.Count > 0;

    /// <summary>Whether any model is read at all; with none, there is nothing to map.</summary>
    public bool ReadsAnything { get; private set; }

    /// <summary>
    /// The scope to read with: the saved scope's coverage, categories and openings, with the
    /// sources as chosen here. Built fresh each time.
    /// </summary>
    public ScanScopeSettings ToSettings()
    {
        ScanScopeSettings settings = new()
        {
            Coverage = _coverage,
            OpeningCategories = new List<string>(_saved.OpeningCategories ?? new List<string>()),
            OpeningKeys = new List<string>(_saved.OpeningKeys ?? new List<string>()),
        };

        settings.Sources.Add(new ScanSourceScope(null, ActiveDocument.DisplayName, ActiveDocument.Purpose));
        foreach (LinkScopeRow link in Links)
        {
            settings.Sources.Add(new ScanSourceScope(link.Key, link.DisplayName, link.Purpose));
        }

        return settings;
    }

    /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Once a scope has been saved, its choice wins and a source it never saw is read for nothing;
    /// otherwise the source gets <paramref name="defaultPurpose"/>.
    /// </summary>
    private static void Apply(LinkScopeRow row, ScanScopeSettings saved, ScanPurpose defaultPurpose)
    {
        ScanPurpose purpose = defaultPurpose;
        if (saved.IsConfigured)
        {
            purpose = ScanPurpose.None;
            foreach (ScanSourceScope source in saved.Sources)
            {
                if (string.Equals(source.Key, row.Key, StringComparison.Ordinal))
                {
                    purpose = source.Purpose;
                    break;
                }
            }
        }

        row.AsHosts = (purpose & ScanPurpose.Hosts) == ScanPurpose.Hosts;
        row.AsServices = (purpose & ScanPurpose.Services) == ScanPurpose.Services;
    }

    private void Revalidate()
    {
        // Judged on exactly what would be read, as the scan setup does.
        ScanScopeSettings current = ToSettings();

        Warnings.Clear();
        foreach (ScanScopeWarning warning in ScanScopePolicy.Inspect(_offer, current))
        {
            Warnings.Add(warning);
        }

        bool reads = false;
        foreach (ScanSourceScope source in current.Sources)
        {
            reads |= source.IsSearched;
        }
        ReadsAnything = reads;

        Raise(nameof(HasWarnings));
        Raise(nameof(ReadsAnything));
    }

    private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
