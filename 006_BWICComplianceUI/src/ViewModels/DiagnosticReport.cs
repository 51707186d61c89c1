using System.Text;

namespace BWICCompliance.UI.ViewModels;

/// <summary>
/// The Help window's diagnostics as plain text, for pasting into a support request: the product,
/// the licence, then every diagnostic group, each line labelled so the text reads without the
/// window beside it.
/// </summary>
public static class DiagnosticReport
{
    /// <summary>
    /// The report. A line flagged as a problem is marked with "!" in the margin, so it still
    /// stands out once pasted into a mail.
    /// </summary>
    /// <param name="product">The product card.</param>
    /// <param name="licence">The licence panel.</param>
    /// <param name="groups">The diagnostic groups, in the order shown; null is read as none.</param>
    public static string ToText(ProductSummary product, LicenceSummary licence, IReadOnlyList<DiagnosticGroup> groups)
    {
        ArgumentNullException.ThrowIfNull(product);
        ArgumentNullException.ThrowIfNull(licence);

        var text = new StringBuilder();
        text.Append(product.Name).Append(' ').AppendLine(product.BuildVersion);
        text.Append("Built for Revit ").Append(product.BuiltForRevit)
            .Append(", running in Revit ").AppendLine(product.RunningRevit);

        text.AppendLine();
        text.AppendLine("LICENCE");
        Line(text, "Status", licence.Status, !licence.IsLicensed);
        Line(text, "Plan", licence.Headline);
        Line(text, "Device", licence.DeviceId);
        Line(text, "Covers", licence.Covers);
        Line(text, "Expires", licence.Expires);
        Line(text, "Availability", licence.Availability, true);
        Line(text, "Message", licence.Message);

        if (licence.Trial is { } trial)
        {
            text.AppendLine();
            text.AppendLine("TRIAL");
            Line(text, "Status", trial.StatusText, trial.HasEnded);
            Line(text, "Started", trial.Started);
            Line(text, "Expires", trial.Expires);
            Line(text, "Days", trial.Days);
            Line(text, "Scan Model runs", trial.Checks);
            Line(text, "Runs remaining", trial.ChecksRemaining);
            Line(text, "Export size", trial.ExportSize);
        }

        foreach (DiagnosticGroup group in groups ?? Array.Empty<DiagnosticGroup>())
        {
            // A null group in the list is skipped rather than failing the whole report.
            if (group is null)
            {
                continue;
            }

            text.AppendLine();
            text.AppendLine(group.Heading);
            foreach (DiagnosticLine line in group.Lines)
            {
                if (line is not null)
                {
                    Line(text, line.Label, line.Value, line.IsProblem);
                }
            }
        }

        return text.ToString();
    }

    /// <summary>
    /// One "label: value" line; a blank value leaves the line out. For example "  Status: Licensed",
    /// or "! Status: Expired" for a problem.
    /// </summary>
    private static void Line(StringBuilder text, string label, string? value, bool isProblem = false)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        text.Append(isProblem ? "! " : "  ").Append(label).Append(": ").AppendLine(value);
    }
}
