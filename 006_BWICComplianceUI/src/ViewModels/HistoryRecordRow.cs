using System;
using System.Globalization;
using System.IO;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.UI.ViewModels;

/// <summary>One recorded assessment as the history lists it.</summary>
public sealed class HistoryRecordRow
{
    /// <summary>Initializes a new instance of the <see cref="HistoryRecordRow"/> class.</summary>
    public HistoryRecordRow(StoredAssessment stored)
    {
        Stored = stored ?? throw new ArgumentNullException(nameof(stored));
    }

    /// <summary>The record as it is stored.</summary>
    public StoredAssessment Stored { get; }

    /// <summary>The record's id, or its file name when that could not be read.</summary>
    public string AssessmentId => Stored.AssessmentId.Length > 0 ? Stored.AssessmentId : Path.GetFileName(Stored.FilePath);

    /// <summary>When the record was made, in local time.</summary>
    public string Recorded => Stored.RecordedUtc is { } when
        ? when.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)
        : "Not readable";

    /// <summary>Who made the record.</summary>
    public string User => Stored.User;

    /// <summary>The model's title when the record was made.</summary>
    public string ProjectTitle => Stored.ProjectTitle;

    /// <summary>How many openings the record holds.</summary>
    public string Openings => Stored.OpeningCount is { } count ? count.ToString(CultureInfo.CurrentCulture) : "—";

    /// <summary>Where the record is kept.</summary>
    public string Location => Stored.BesideModel ? "Beside the model" : "In your own folder";

    /// <summary>False when the record's file could not be read.</summary>
    public bool IsReadable => Stored.IsReadable;

    /// <summary>The record's file.</summary>
    public string FilePath => Stored.FilePath;

    /// <inheritdoc />
    public override string ToString() => Recorded + " — " + AssessmentId;
}
