using System;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Library;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Core.Services;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// One assessed opening as the dashboard lists it: where it is, what the check concluded and why,
/// the system it is reported against, and whose package it is.
/// </summary>
public sealed class DashboardRow
{
    /// <summary>Initializes a new instance of the <see cref="DashboardRow"/> class.</summary>
    /// <param name="opening">The opening as the run reports it.</param>
    /// <param name="names">Names for the library ids the opening refers to.</param>
    /// <param name="packages">Who is responsible for which opening; null leaves the package blank.</param>
    public DashboardRow(AssessedOpening opening, LibraryNames names, PackageMappingSettings? packages)
    {
        Opening = opening ?? throw new ArgumentNullException(nameof(opening));
        names ??= LibraryNames.Empty;

        var bwic = opening.Configuration.Opening;
        Reference = bwic.Ref;
        Mark = bwic.OpeningMark;
        FamilyName = bwic.FamilyName;
        TypeName = bwic.TypeName;
        Level = bwic.LevelName ?? string.Empty;
        Status = opening.Result.Status;
        StatusText = opening.Result.StatusText;
        Reason = opening.Result.Reason;

        TestedSystem? system = opening.ReportedSystem;
        System = system is null
            ? string.Empty
            : (string.IsNullOrWhiteSpace(system.SystemReference) ? system.Id : system.SystemReference) + " — " + system.Title;
        Manufacturer = system is null ? string.Empty : names.Manufacturer(system.ManufacturerId);
        Package = packages?.PackageFor(opening.Result.OpeningId.Length > 0 ? opening.Result.OpeningId : bwic.Ref.UniqueId) ?? string.Empty;

        var host = opening.Configuration.Host;
        Host = host is null ? "No host found" : host.TypeName;
        FireRating = DashboardBreakdowns.FireRatingOf(opening);
        Services = string.Join(", ", DashboardBreakdowns.ServicesOf(opening));
        IsDemoData = system is not null && system.IsDemoData;
    }

    /// <summary>The opening as the run reports it.</summary>
    public AssessedOpening Opening { get; }

    /// <summary>The element, for showing it in the model.</summary>
    public ElementRef Reference { get; }

    /// <summary>The opening's mark.</summary>
    public string Mark { get; }

    /// <summary>The opening's family.</summary>
    public string FamilyName { get; }

    /// <summary>The opening's type.</summary>
    public string TypeName { get; }

    /// <summary>The level the opening is on; empty when not known.</summary>
    public string Level { get; }

    /// <summary>What the check concluded.</summary>
    public ComplianceStatus Status { get; }

    /// <summary>The conclusion in the words the user sees.</summary>
    public string StatusText { get; }

    /// <summary>Why the opening reached its status.</summary>
    public string Reason { get; }

    /// <summary>The system the opening is reported against, as "reference — title"; empty when none.</summary>
    public string System { get; }

    /// <summary>The manufacturer of that system; empty when none.</summary>
    public string Manufacturer { get; }

    /// <summary>The package (trade) responsible for the opening; empty when none is recorded.</summary>
    public string Package { get; }

    /// <summary>The host construction's type, or that none was found.</summary>
    public string Host { get; }

    /// <summary>The host's fire rating as read, or that it was not stated.</summary>
    public string FireRating { get; }

    /// <summary>The kinds of service through the opening.</summary>
    public string Services { get; }

    /// <summary>True when the opening is reported against a demo record.</summary>
    public bool IsDemoData { get; }
}
