using System.Globalization;
using Autodesk.Revit.DB;
using BWICCompliance.Core.Model.Values;
using BWICCompliance.Revit.Versioning;

namespace BWICCompliance.Revit.Extraction;

/// <summary>
/// Reads element parameters as strings.
///
/// Values are converted to millimetres deliberately: lengths in the native API are feet,
/// and doing the conversion once here keeps every comparison downstream unit-free.
/// </summary>
internal sealed class ParameterService
{
    private readonly IRevitVersionAdapter _versionAdapter;

    public ParameterService(IRevitVersionAdapter versionAdapter)
    {
        _versionAdapter = versionAdapter ?? throw new ArgumentNullException(nameof(versionAdapter));
    }

    /// <summary>
    /// All parameters with a value, first definition wins on a name clash (shared and project
    /// parameters can share names; the visible one is the one users reason about).
    /// </summary>
    public IReadOnlyDictionary<string, string> ReadAll(Element? element)
    {
        // Names match ignoring case, so "Width" and "width" count as one parameter.
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (element is null) return result;

        foreach (Parameter? parameter in element.Parameters) {
            if (parameter is null || !parameter.HasValue) continue;
            try {
                var name = parameter.Definition?.Name;
                if (string.IsNullOrWhiteSpace(name)) continue;

                var value = ReadValue(parameter);
                if (string.IsNullOrWhiteSpace(value)) continue;

                // Keeps the first value seen; later parameters with the same name are dropped.
                if (!result.ContainsKey(name)) result[name] = value!;
            } catch (Autodesk.Revit.Exceptions.ApplicationException) {
                // An unreadable parameter must not prevent the rest being read.
            }
        }
        return result;
    }

    public string? ReadValue(Parameter parameter)
    {
        // Parameters with no value give null rather than an empty or zero string.
        if (parameter is null || !parameter.HasValue) return null;

        switch (parameter.StorageType) {
            case StorageType.String:
                return parameter.AsString();

            case StorageType.Integer:
                return IsYesNo(parameter)
                    ? (parameter.AsInteger() == 0 ? "No" : "Yes")
                    : parameter.AsInteger().ToString(CultureInfo.InvariantCulture);

            case StorageType.Double:
                if (IsLength(parameter)) {
                    var mm = _versionAdapter.LengthToMillimetres(parameter.AsDouble());
                    // Lengths get at most four decimals and a " mm" suffix, e.g. 1 foot gives
                    // "304.8 mm".
                    return mm.ToString("0.####", CultureInfo.InvariantCulture) + " mm";
                }
                // Non-length doubles are written without a unit, invariant culture, up to six
                // decimals.
                return parameter.AsDouble().ToString("0.######", CultureInfo.InvariantCulture);

            case StorageType.ElementId:
                var id = parameter.AsElementId();
                var idValue = _versionAdapter.GetElementIdValue(id);
                // The display string, such as a level's name, is preferred; the raw id value is
                // the fallback.
                var display = parameter.AsValueString();
                return string.IsNullOrWhiteSpace(display)
                    ? idValue.ToString(CultureInfo.InvariantCulture)
                    : display;

            default:
                // Any other storage type uses Revit's own formatted text, which may be null.
                return parameter.AsValueString();
        }
    }

    /// <summary>
    /// First parameter from the list that names a populated length, in millimetres.
    /// </summary>
    public Length? ReadLength(Element? element, IEnumerable<string> parameterNames)
    {
        if (element is null || parameterNames is null) return null;

        foreach (var name in parameterNames) {
            if (string.IsNullOrWhiteSpace(name)) continue;
            var parameter = element.LookupParameter(name);
            if (parameter is null || !parameter.HasValue) continue;
            // A named parameter that is not a length is skipped so the next name can be tried.
            if (parameter.StorageType != StorageType.Double || !IsLength(parameter)) continue;

            return Length.FromMillimetres(_versionAdapter.LengthToMillimetres(parameter.AsDouble()));
        }
        return null;
    }

    private static bool IsYesNo(Parameter parameter)
    {
        // Any failure reading the definition is treated as "not Yes/No", so the value falls back
        // to an integer.
        try { return parameter.Definition is not null && parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo; }
        catch (Autodesk.Revit.Exceptions.ApplicationException) { return false; }
    }

    private static bool IsLength(Parameter parameter)
    {
        // Any failure reading the definition is treated as "not a length", so the value stays
        // unconverted.
        try { return parameter.Definition is not null && parameter.Definition.GetDataType() == SpecTypeId.Length; }
        catch (Autodesk.Revit.Exceptions.ApplicationException) { return false; }
    }
}
