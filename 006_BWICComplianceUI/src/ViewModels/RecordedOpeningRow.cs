using System;
using System.Globalization;
using BWICCompliance.Core.Model.Assessment;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.UI.ViewModels;

/// <summary>One opening of a recorded assessment, as the history shows it.</summary>
public sealed class RecordedOpeningRow
{
    /// <summary>Initializes a new instance of the <see cref="RecordedOpeningRow"/> class.</summary>
    public RecordedOpeningRow(RecordedOpening opening)
    {
        Opening = opening ?? throw new ArgumentNullException(nameof(opening));
    }

    /// <summary>The opening as recorded.</summary>
    public RecordedOpening Opening { get; }

    /// <summary>The opening's id.</summary>
    public string OpeningId => Opening.OpeningId;

    /// <summary>The element id.</summary>
    public string ElementId => Opening.ElementId ?? string.Empty;

    /// <summary>The level.</summary>
    public string Level => Opening.Level ?? string.Empty;

    /// <summary>The status in the words the user saw.</summary>
    public string Status => Opening.StatusText.Length > 0 ? Opening.StatusText : Opening.Status;

    /// <summary>Why the opening reached its status.</summary>
    public string Reason => Opening.Reason;

    /// <summary>The system that covered it.</summary>
    public string System => Opening.MatchedSystemReference ?? string.Empty;

    /// <summary>The manufacturer of the matched or nearest system.</summary>
    public string Manufacturer => Opening.Manufacturer ?? string.Empty;

    /// <summary>The host construction.</summary>
    public string Host => Opening.Host ?? string.Empty;

    /// <summary>The host's fire rating.</summary>
    public string FireRating => Opening.FireRating ?? string.Empty;

    /// <summary>The services through the opening.</summary>
    public string Services => Opening.Services ?? string.Empty;

    /// <summary>The model the opening is in, when it is not the open one.</summary>
    public string SourceDocument => Opening.SourceDocument ?? string.Empty;

    /// <summary>
    /// The element in the open model, or null when the record holds no id to find it by. A record
    /// does not say which link an opening came from, so it is looked for in the open model.
    /// </summary>
    public ElementRef? Reference
    {
        get
        {
            long.TryParse(Opening.ElementId, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id);
            string uniqueId = !string.IsNullOrWhiteSpace(Opening.UniqueId) ? Opening.UniqueId! : Opening.OpeningId;
            return uniqueId.Length == 0 && id == 0 ? null : new ElementRef(uniqueId, id);
        }
    }
}
