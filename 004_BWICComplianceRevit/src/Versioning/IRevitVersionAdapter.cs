using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BWICCompliance.Revit.Versioning
{
    /// <summary>
    /// Abstracts the version-divergent Revit API surface.
    /// </summary>
    public interface IRevitVersionAdapter
    {
        /// <summary>Major Revit version this instance was built for.</summary>
        int RevitMajorVersion { get; }

        /// <summary>True when running on .NET rather than .NET Framework.</summary>
        bool IsNetCoreRuntime { get; }

        /// <summary>Runtime identity string for log headers.</summary>
        string RuntimeMoniker { get; }

        /// <summary>Element id as a 64-bit integer.</summary>
        long GetElementIdValue(ElementId id);

        /// <summary>Creates an element id from a 64-bit integer.</summary>
        ElementId CreateElementId(long value);

        /// <summary>The name of a built-in category.</summary>
        string GetBuiltInCategoryName(long categoryId);

        /// <summary>Converts a length in Revit internal units to millimetres.</summary>
        double LengthToMillimetres(double internalUnits);

        /// <summary>The inverse of <see cref="LengthToMillimetres"/>.</summary>
        double MillimetresToLength(double millimetres);

        /// <summary>The main window handle of a live Revit session.</summary>
        nint GetMainWindowHandle(UIApplication application);
    }
}
