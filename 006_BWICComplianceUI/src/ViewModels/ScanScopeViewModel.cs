using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;
using BWICCompliance.Core.Services;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One element category offered on the scope tab, labelled with how many elements it holds.
/// </summary>
public sealed class CategoryScopeRow : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isSelected = true;

    /// <param name="offer">The category as the last scan saw it.</param>
    /// <param name="isSelected">Whether it is ticked when the tab is shown.</param>
    /// <exception cref="ArgumentNullException"><paramref name="offer"/> was null.</exception>
    public CategoryScopeRow(ScanCategoryOffer offer, bool isSelected)
    {
        Offer = offer ?? throw new ArgumentNullException(nameof(offer));
        // The field is set directly, so building the row raises no notification for its initial
        // tick.
        _isSelected = isSelected;
    }

    /// <summary>The name shown, with the count under the current coverage.</summary>
    public string Label { get; private set; } = string.Empty;

    /// <summary>The category as the last scan saw it.</summary>
    public ScanCategoryOffer Offer { get; }

    /// <summary>The category's name.</summary>
    public string CategoryName => Offer.CategoryName;

    /// <summary>Whether this category is scanned.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Writing back an unchanged value raises nothing.
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            Raise(nameof(IsSelected));
        }
    }

    /// <summary>Rewrites <see cref="Label"/> with the count under the given coverage.</summary>
    /// <param name="coverage">The coverage to count under.</param>
    public void Recount(ScanCoverage coverage)
    {
        // Label stays empty until the first Recount, because the constructor does not set it. For
        // example, a display name "Ducts" with 12 elements under the coverage gives "Ducts (12)".
        Label = Offer.DisplayName + " ("
            + Offer.CountUnder(coverage).ToString(CultureInfo.InvariantCulture) + ")";
        // Label has a plain private setter, so the change has to be announced here for the view to
        // refresh.
        Raise(nameof(Label));
    }

    /// <inheritdoc cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}

/// <summary>
/// One opening offered on the scope tab.
///
/// <para>
/// Notifies on <see cref="IsSelected"/> alone, and says so to whoever is listening: an
/// opening leaving the tick would otherwise be invisible, and the tick is what marks the
/// settings dirty.
/// </para>
/// </summary>
public sealed class OpeningScopeRow : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isSelected;

    /// <param name="offer">The opening as the last scan saw it.</param>
    /// <param name="isSelected">Whether it is ticked when the tab is shown.</param>
    /// <exception cref="ArgumentNullException"><paramref name="offer"/> was null.</exception>
    public OpeningScopeRow(ScanOpeningOffer offer, bool isSelected)
    {
        Offer = offer ?? throw new ArgumentNullException(nameof(offer));
        // The field is assigned directly, so creating the row fires neither PropertyChanged nor
        // Changed and does not mark the settings dirty.
        _isSelected = isSelected;
    }

    /// <summary>The opening as the last scan saw it.</summary>
    public ScanOpeningOffer Offer { get; }

    /// <inheritdoc cref="ScanOpeningOffer.Key"/>
    public string Key => Offer.Key;

    /// <inheritdoc cref="ScanOpeningOffer.FamilyName"/>
    public string FamilyName => Offer.FamilyName;

    /// <inheritdoc cref="ScanOpeningOffer.TypeName"/>
    public string TypeName => Offer.TypeName;

    /// <inheritdoc cref="ScanOpeningOffer.LevelName"/>
    public string LevelName => Offer.LevelName;

    /// <summary>Whether this opening is searched for.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Changed fires only on a real change, so re-ticking an already ticked opening does
            // not mark the settings dirty.
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            // Both events fire after the new value is stored, so handlers that read IsSelected see
            // the new state.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
            Changed?.Invoke(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raised when <see cref="IsSelected"/> changes, so the tab knows there is something to save.
    /// </summary>
    public event System.EventHandler? Changed;

    /// <inheritdoc cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
}

/// <summary>
/// One service category on the Services tab.
///
/// <para>
/// <see cref="IsOnByDefault"/> records whether the category is on by default, so the tab
/// can be put back to the recommended selection.
/// </para>
///
/// <para>
/// Notifies on <see cref="IsSearched"/> alone.
/// </para>
/// </summary>
public sealed class ServiceCategoryRow : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isSearched;

    /// <param name="categoryName">The colouring category, verbatim.</param>
    /// <param name="isSearched">Whether it is searched when the tab is shown.</param>
    /// <param name="isOnByDefault">Whether "Reset to recommended" ticks it back on.</param>
    public ServiceCategoryRow(string categoryName, bool isSearched, bool isOnByDefault)
    {
        // A null name becomes empty, so CategoryName is never null.
        CategoryName = categoryName ?? string.Empty;
        Label = CategoryCatalogue.Words(CategoryName);
        IsOnByDefault = isOnByDefault;
        // The initial value bypasses the setter, so building the row raises no notification.
        _isSearched = isSearched;
    }

    /// <inheritdoc cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The colouring category, verbatim.</summary>
    public string CategoryName { get; }

    /// <summary>The category name in words.</summary>
    public string Label { get; }

    /// <summary>Whether "Reset to recommended" ticks this one back on.</summary>
    public bool IsOnByDefault { get; }

    /// <summary>Whether this category is searched.</summary>
    public bool IsSearched
    {
        get => _isSearched;
        set
        {
            if (_isSearched == value) { return; }
            _isSearched = value;
            // Unlike OpeningScopeRow, this row has no Changed event, so listeners must use
            // PropertyChanged.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSearched)));
        }
    }
}
