using Autodesk.Revit.DB;

namespace BWICCompliance.Revit.Extraction;

/// <summary>The rebuild tally behind <see cref="GeometryService.RebuildSummary"/>.</summary>
internal sealed partial class GeometryService
{
    /// <summary>
    /// Counts one element that reached the rebuild step: under its category, as rebuilt or not, and,
    /// where a rebuild was refused, under the reason given.
    /// </summary>
    private void Tally(Element element, bool rebuilt, string? refusal)
    {
        var category = element?.Category?.Name;
        if (string.IsNullOrEmpty(category))
        {
            category = "no category";
        }
        if (!_rebuilt.TryGetValue(category!, out var counts))
        {
            // Slot 0 counts the bodies rebuilt, slot 1 those that were not.
            counts = new int[2];
            _rebuilt[category!] = counts;
        }
        counts[rebuilt ? 0 : 1]++;

        // A reason is only counted for a body that stayed unrebuilt: a refusal on the way to a
        // body that was closed another way is not why anything is missing.
        if (rebuilt || string.IsNullOrWhiteSpace(refusal))
        {
            return;
        }
        _refusals[refusal!] = _refusals.TryGetValue(refusal!, out var seen) ? seen + 1 : 1;
    }
}
