using System;
using BWICCompliance.Core.Configuration;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One element of an allowed category that a scan could take as an opening, with the names a
    /// person recognises it by.
    /// </summary>
    public sealed class ScanOpeningOffer
    {
        public ScanOpeningOffer(string key, string familyName, string typeName, string levelName, string categoryName, bool isInActiveView)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("An opening offer needs the element's key.", nameof(key));
            }

            Key = key;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            LevelName = levelName ?? string.Empty;
            CategoryName = categoryName ?? string.Empty;
            IsInActiveView = isInActiveView;
        }

        /// <summary>The element's unique id, which the scan scope saves the choice under.</summary>
        public string Key { get; }

        /// <summary>The element's family.</summary>
        public string FamilyName { get; }

        /// <summary>The element's type.</summary>
        public string TypeName { get; }

        /// <summary>The level the element is on.</summary>
        public string LevelName { get; }

        /// <summary>The built-in category the element was found under.</summary>
        public string CategoryName { get; }

        /// <summary>Whether the active view draws the element.</summary>
        public bool IsInActiveView { get; }

        /// <summary>Whether a scan under <paramref name="coverage"/> can reach the element at all.</summary>
        public bool IsReachableUnder(ScanCoverage coverage)
        {
            return coverage != ScanCoverage.ActiveView || IsInActiveView;
        }

        /// <summary>
        /// Whether the family, type or level contains <paramref name="search"/>, ignoring case. A
        /// blank search matches every opening.
        /// </summary>
        public bool Matches(string? search)
        {
            if (string.IsNullOrWhiteSpace(search))
            {
                return true;
            }

            string text = search!.Trim();
            return Contains(FamilyName, text) || Contains(TypeName, text) || Contains(LevelName, text);
        }

        private static bool Contains(string value, string text)
        {
            return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
