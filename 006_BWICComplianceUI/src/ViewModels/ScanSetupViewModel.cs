using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;

namespace BWICCompliance.UI.ViewModels
{
    /// <summary>
    /// What this scan looks at. The Revit add-in reads the model and offers up
    /// what a scan could look at; this is where a person decides what it really
    /// will look at.
    ///
    /// It touches no `Autodesk.Revit.*` type: it is given an already-read
    /// <see cref="ScanScopeOffer"/> rather than a `Document`, so a unit test can
    /// build the model out of plain values.
    /// </summary>
    public sealed class ScanSetupViewModel : INotifyPropertyChanged
    {
        private readonly ScanScopeOffer _offer;
        private ScanCoverage _coverage;
        private int _hiddenByView;
        private int _hiddenByCategory;

        /// <summary>
        /// Every opening, whether or not the current search or view shows it.
        /// Selection lives on the row, so it survives a search being typed.
        /// </summary>
        private readonly List<OpeningScopeRow> _allOpenings = new List<OpeningScopeRow>();

        private IntersectionSettings _intersection = IntersectionSettings.CreateDefault();
        private string _openingSearch = string.Empty;

        public string CandidateSummary { get; private set; } = string.Empty;

        public string OpeningSummary { get; private set; } = string.Empty;

        public ScanSetupViewModel(ScanScopeOffer offer, ScanScopeSettings saved, IntersectionSettings? intersection = null)
        {
            _offer = offer ?? throw new ArgumentNullException(nameof(offer));

            // A view that cannot be scanned cannot hold an active-view scope, so the
            // scan opens on the whole model instead, and the note beside the toggle
            // says why.
            saved ??= ScanScopeSettings.CreateDefault();
            _intersection = intersection ?? IntersectionSettings.CreateDefault();
            _coverage = offer.ActiveViewIsScannable ? saved.Coverage : ScanCoverage.WholeModel;

            Categories = new ObservableCollection<CategoryScopeRow>();
            ServiceCategories = new ObservableCollection<ServiceCategoryRow>();
            Links = new ObservableCollection<LinkScopeRow>();
            Openings = new ObservableCollection<OpeningScopeRow>();
            Warnings = new ObservableCollection<ScanScopeWarning>();

            foreach (ScanOpeningOffer opening in offer.Openings)
            {
                // An empty saved key list ticks every opening. This is the counterpart of the
                // "every opening" rule in ToSettings.
                OpeningScopeRow row = new(opening, saved.OpeningKeys.Count == 0 || saved.OpeningKeys.Contains(opening.Key));
                row.Changed += (_, _) => { RefreshOpeningSummary(); };
                _allOpenings.Add(row);
            }

            // A category that is off is simply not in scope. With nothing saved,
            // every offered category starts ticked.
            foreach (ScanCategoryOffer category in offer.Categories)
            {
                bool inScope = saved.OpeningCategories.Count == 0 || saved.OpeningCategories.Contains(category.CategoryName);
                CategoryScopeRow row = new(category, inScope);
                // Counted before the handler is attached, so setting the first count does not
                // rebuild the opening list.
                row.Recount(_coverage);

                // A tick changes which openings are listed; anything else only
                // changes the warnings and counts.
                row.PropertyChanged += (_, ea) =>
                {
                    if (string.Equals(ea.PropertyName, nameof(CategoryScopeRow.IsSelected), StringComparison.Ordinal))
                    {
                        RebuildOpenings();
                    }
                    else
                    {
                        Revalidate();
                    }
                };
                Categories.Add(row);
            }

            // The null key is what ToSettings writes for the active document. Apply matches keys
            // with string.Equals, which treats two nulls as equal, so a saved purpose for the
            // active document is found again.
            ActiveDocument = new LinkScopeRow(null, "Active document", isLoaded: true, viewVisibilityNote: null);
            Apply(ActiveDocument, saved, ScanPurpose.Both);
            // Subscribing after Apply keeps the initial toggles from calling Revalidate before the
            // links, service categories and openings exist.
            ActiveDocument.Changed += (_, _) => { Revalidate(); };

            foreach (ScanLinkOffer link in offer.Links)
            {
                // The "(not loaded)" suffix becomes part of DisplayName and is saved with the
                // source. Saved purposes are matched by Key, so the name does not affect matching.
                LinkScopeRow row = new(link.Key, link.IsLoaded ? link.DisplayName : link.DisplayName + " (not loaded)", link.IsLoaded, link.ViewVisibilityNote);
                Apply(row, saved, ScanPurpose.Services);
                row.Changed += (_, _) => { Revalidate(); };
                Links.Add(row);
            }

            // The order matters. RebuildOpenings needs Categories filled, because
            // IsCategorySearched reads it. Revalidate raises ServiceCategorySummary, which reads
            // ServiceCategories.
            BuildServiceCategories();
            RebuildOpenings();
            Revalidate();
        }


        /// <summary>
        /// Everything a scan could look at as a service, ticked as the intersection
        /// settings have it, and flagged where a category is not searched by default.
        ///
        /// Categories already stored in the intersection settings that have no row of
        /// their own are kept at the end with their searched state intact, because
        /// tidying a checkbox is not a way to change which models a scan reads.
        /// </summary>
        private void BuildServiceCategories()
        {
            // Names are compared ignoring case, so a stored name that differs only in case ticks
            // the catalogue row instead of adding a second row.
            HashSet<string> searched = new(_intersection.ServiceCategories ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            HashSet<string> standard = new(CategoryCatalogue.SearchedByDefault, StringComparer.OrdinalIgnoreCase);
            HashSet<string> shown = new(StringComparer.OrdinalIgnoreCase);

            foreach (string category in CategoryCatalogue.CouldHoldAService)
            {
                shown.Add(category);
                ServiceCategoryRow row = new(category, searched.Contains(category), standard.Contains(category));
                row.PropertyChanged += (_, _) => { Revalidate(); };
                ServiceCategories.Add(row);
            }
            foreach (string category in _intersection.ServiceCategories ?? new List<string>())
            {
                // Blank names get no row. Since ApplyServiceCategories rebuilds the list from
                // rows, blanks are dropped the next time the list is written.
                if (!string.IsNullOrWhiteSpace(category) && !shown.Contains(category))
                {
                    ServiceCategoryRow row = new(category, isSearched: true, isOnByDefault: false);
                    row.PropertyChanged += (_, _) => { Revalidate(); };
                    ServiceCategories.Add(row);
                }
            }
        }

        public ObservableCollection<OpeningScopeRow> Openings { get; }

        public LinkScopeRow ActiveDocument { get; }

        public ObservableCollection<CategoryScopeRow> Categories { get; }

        public ObservableCollection<ServiceCategoryRow> ServiceCategories { get; }

        /// <summary>How many categories a service link sweep would read, and whether any of them are beyond the product's defaults.</summary>
        public string ServiceCategorySummary
        {
            get
            {
                int ticked = 0;
                int beyond = 0;
                foreach (ServiceCategoryRow row in ServiceCategories)
                {
                    if (row.IsSearched)
                    {
                        ticked++;
                        if (!row.IsOnByDefault)
                        {
                            beyond++;
                        }
                    }
                }

                // For example, 3 ticked rows, 1 of them off by default, give "3 categories will be
                // collected as services, 1 of them beyond the product's defaults."
                string summary = ticked.ToString(CultureInfo.InvariantCulture) + (ticked == 1 ? " category" : " categories") + " will be collected as services";
                if (beyond > 0)
                {
                    summary += ", " + beyond.ToString(CultureInfo.InvariantCulture) + " of them beyond the product's defaults";
                }
                return summary + ".";
            }
        }

        public ObservableCollection<LinkScopeRow> Links { get; }

        public ObservableCollection<ScanScopeWarning> Warnings { get; }

        public bool HasWarnings => Warnings.Count > 0;

        public bool HasSevereWarning { get; private set; }

        public bool CanScanActiveView => _offer.ActiveViewIsScannable;

        public string CoverageNote
        {
            get
            {
                if (!_offer.ActiveViewIsScannable)
                {
                    // The offer's own caveat takes priority over the generic text.
                    return _offer.ActiveViewCaveat ?? "The active view cannot be scanned.";
                }

                return "Only what Revit draws in “" + (_offer.ActiveViewName ?? "the active view")
                    + "”: crop region, section box, view filters, hidden elements, phase and worksets all apply.";
            }
        }

        public ScanCoverage Coverage
        {
            get => _coverage;
            set
            {
                if (_coverage == value)
                {
                    return;
                }

                _coverage = value;
                foreach (CategoryScopeRow category in Categories)
                {
                    category.Recount(value);
                }
                Raise(nameof(Coverage));
                // Both radio properties are raised, along with HasSectionBox, because all three
                // are derived from the coverage.
                Raise(nameof(IsActiveView));
                Raise(nameof(IsWholeModel));
                Raise(nameof(HasSectionBox));
                // Both coverages read the same model, so what changes between them is
                // only which openings are reachable - nothing gathers another time.
                RebuildOpenings();
            }
        }

        public bool IsActiveView
        {
            get => _coverage == ScanCoverage.ActiveView;
            // A false value is ignored. When a radio pair is bound two-way, the button being
            // cleared must not switch the coverage back.
            set { if (value) Coverage = ScanCoverage.ActiveView; }
        }

        public bool IsWholeModel
        {
            get => _coverage == ScanCoverage.WholeModel;
            set { if (value) Coverage = ScanCoverage.WholeModel; }
        }

        /// <summary>Filters the list as the person types. Selection lives on the row, so filtering never loses it.</summary>
        public string OpeningSearch
        {
            get => _openingSearch;
            set
            {
                // Null is stored as an empty search, so the ordinal comparison and Matches always
                // receive a string.
                string next = value ?? string.Empty;
                if (string.Equals(_openingSearch, next, StringComparison.Ordinal))
                {
                    return;
                }

                _openingSearch = next;
                Raise(nameof(OpeningSearch));
                RebuildOpenings();
            }
        }

        public bool HasOpenings => _allOpenings.Count > 0;

        /// <summary>
        /// This is true only for active-view coverage, even when the offer has a section box.
        /// </summary>
        public bool HasSectionBox => _offer.HasSectionBox && _coverage == ScanCoverage.ActiveView;


        public void SelectAllOpenings() => SetShown(true);

        public void ClearOpenings() => SetShown(false);

        public void SetSelection(IEnumerable<OpeningScopeRow> rows, bool selected)
        {
            if (rows is null)
            {
                return;
            }

            foreach (OpeningScopeRow row in rows)
            {
                row.IsSelected = selected;
            }
            // The summary is refreshed once after the loop, not once for each row.
            RefreshOpeningSummary();
        }

        /// <summary>
        /// Replaces the service category list on the intersection settings with
        /// what the person has ticked, and refuses an empty list, which an
        /// intersection cannot gather with. Returns whether anything changed so
        /// the caller writes the file only when it has to.
        /// </summary>
        public bool ApplyServiceCategories(IntersectionSettings settings)
        {
            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            List<string> ticked = new();
            foreach (ServiceCategoryRow row in ServiceCategories)
            {
                if (row.IsSearched)
                {
                    ticked.Add(row.CategoryName);
                }
            }
            // An empty tick list leaves the settings untouched and returns false, the same answer
            // as "nothing changed".
            if (ticked.Count == 0)
            {
                return false;
            }
            // The comparison ignores case but not order. The rows keep catalogue order first, then
            // extra categories in their stored order.
            if (Same(settings.ServiceCategories, ticked))
            {
                return false;
            }
            settings.ServiceCategories = ticked;
            return true;
        }

        private static bool Same(IReadOnlyList<string> one, IReadOnlyList<string> other)
        {
            // A missing stored list never counts as the same, so the ticked list is always written
            // over it.
            if (one is null || one.Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < one.Count; i++)
            {
                if (!string.Equals(one[i], other[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>What to persist. Built fresh so nothing else can change it after the person has agreed.</summary>
        public ScanScopeSettings ToSettings()
        {
            // Opening categories are saved as the ticked names, so all ticked gives the full list.
            // Only the constructor treats an empty list as all ticked.
            ScanScopeSettings settings = new() { Coverage = _coverage };

            foreach (CategoryScopeRow category in Categories)
            {
                if (category.IsSelected)
                {
                    settings.OpeningCategories.Add(category.CategoryName);
                }
            }

            // Only deviations are worth keeping: if every reachable and searched opening is
            // ticked, the list is empty, which is how the settings file says "every opening".
            List<string> reviewable = new();
            int searchable = 0;
            foreach (OpeningScopeRow row in _allOpenings)
            {
                // Only openings reachable under the current coverage and in a searched category
                // count here. Any other opening is neither saved nor counted. If the list is
                // written and the scope reloaded, such an opening starts unticked.
                if (row.Offer.IsReachableUnder(_coverage) && IsCategorySearched(row.Offer.CategoryName))
                {
                    searchable++;
                    if (row.IsSelected)
                    {
                        reviewable.Add(row.Key);
                    }
                }
            }
            // With 10 searchable openings and 8 ticked, the 8 keys are saved. With all 10 ticked,
            // nothing is saved, and the constructor reads that empty list back as every opening
            // ticked.
            if (reviewable.Count < searchable)
            {
                settings.OpeningKeys.AddRange(reviewable);
            }

            settings.Sources.Add(new ScanSourceScope(null, ActiveDocument.DisplayName, ActiveDocument.Purpose));
            foreach (LinkScopeRow link in Links)
            {
                settings.Sources.Add(new ScanSourceScope(link.Key, link.DisplayName, link.Purpose));
            }

            return settings;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private static void Apply(LinkScopeRow row, ScanScopeSettings saved, ScanPurpose defaultPurpose)
        {
            ScanPurpose purpose = defaultPurpose;

            // Once the person has saved a scope, their choice wins; a source
            // they never saw is left out rather than given the default.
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

            // Each toggle is set only when the purpose carries that flag in full. ScanPurpose.None
            // leaves both off, so a source missing from a configured save is neither hosts nor
            // services.
            row.AsHosts = (purpose & ScanPurpose.Hosts) == ScanPurpose.Hosts;
            row.AsServices = (purpose & ScanPurpose.Services) == ScanPurpose.Services;
        }


        private bool IsCategorySearched(string categoryName)
        {
            List<string> offered = new(Categories.Count);
            List<string> ticked = new(Categories.Count);
            foreach (CategoryScopeRow category in Categories)
            {
                offered.Add(category.CategoryName);
                if (category.IsSelected)
                {
                    ticked.Add(category.CategoryName);
                }
            }
            // Both the offered and ticked name lists are rebuilt on every call and handed to
            // ScanOpeningFilter.Admits, which decides the result.
            return ScanOpeningFilter.Admits(offered, ticked, categoryName);
        }

        private void RebuildOpenings()
        {
            Openings.Clear();
            int hidden = 0;
            int hiddenByCategory = 0;
            foreach (OpeningScopeRow row in _allOpenings)
            {
                // The coverage test runs first. An opening that is both out of view and in an
                // unticked category is counted only as not drawn.
                if (!row.Offer.IsReachableUnder(_coverage))
                {
                    hidden++;
                    continue;
                }

                // An opening of a category the person has switched off is not
                // in scope at all, so it is not listed and not counted as shown.
                if (!IsCategorySearched(row.Offer.CategoryName))
                {
                    hiddenByCategory++;
                    continue;
                }

                // Rows removed by the search are in neither hidden tally. The summary's "of N
                // shown" is simply smaller.
                if (row.Offer.Matches(_openingSearch))
                {
                    Openings.Add(row);
                }
            }

            _hiddenByView = hidden;
            _hiddenByCategory = hiddenByCategory;
            // RefreshOpeningSummary ends in Revalidate. Every rebuild therefore also refreshes the
            // warnings and candidate count, which is why the Coverage setter and category ticks
            // need no separate call.
            RefreshOpeningSummary();
            Raise(nameof(HasOpenings));
        }

        private void RefreshOpeningSummary()
        {
            int ticked = 0;
            // Only listed rows are counted, so ticked rows hidden by the search are left out of
            // "selected".
            foreach (OpeningScopeRow row in Openings)
            {
                if (row.IsSelected)
                {
                    ticked++;
                }
            }

            string summary = ticked.ToString(CultureInfo.InvariantCulture)
                + " of " + Openings.Count.ToString(CultureInfo.InvariantCulture)
                + " shown selected";

            if (_hiddenByView > 0)
            {
                summary += " · " + _hiddenByView.ToString(CultureInfo.InvariantCulture) + " not drawn in the active view";
            }

            if (_hiddenByCategory > 0)
            {
                summary += " · " + _hiddenByCategory.ToString(CultureInfo.InvariantCulture)
                    + " in categories not ticked above";
            }

            OpeningSummary = summary;
            Raise(nameof(OpeningSummary));
            Revalidate();
        }

        private void SetShown(bool selected)
        {
            // Only rows that pass the current search and filters change. Select all after typing a
            // search ticks just the matches.
            foreach (OpeningScopeRow row in Openings)
            {
                row.IsSelected = selected;
            }
            RebuildOpenings();
        }

        private void Revalidate()
        {
            // The warnings and count are worked out from exactly what would be saved. A change
            // that ToSettings ignores cannot move them.
            ScanScopeSettings current = ToSettings();

            Warnings.Clear();
            foreach (ScanScopeWarning warning in ScanScopePolicy.Inspect(_offer, current))
            {
                Warnings.Add(warning);
            }
            HasSevereWarning = ScanScopePolicy.IsSevere(Warnings);

            int count = ScanScopePolicy.CandidateCount(_offer, current);
            CandidateSummary = count == 1
                ? "1 candidate opening in scope"
                : count.ToString(CultureInfo.InvariantCulture) + " candidate openings in scope";

            Raise(nameof(HasWarnings));
            Raise(nameof(HasSevereWarning));
            Raise(nameof(CandidateSummary));
            Raise(nameof(ServiceCategorySummary));
        }

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
