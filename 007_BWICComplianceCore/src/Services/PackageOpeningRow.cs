using System;
using System.Globalization;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One opening in the package register: the opening the last scan found, and the package the
    /// project's mappings give it.
    /// </summary>
    public sealed class PackageOpeningRow
    {
        /// <summary>What a row with no level shows, and filters on, in place of a level name.</summary>
        public const string NoLevel = "No level";

        /// <summary>Creates a row; a null package reads as none.</summary>
        public PackageOpeningRow(ScannedOpening opening, string package)
        {
            Opening = opening ?? throw new ArgumentNullException(nameof(opening));
            Package = (package ?? string.Empty).Trim();
        }

        /// <summary>The opening as the scan handed it over.</summary>
        public ScannedOpening Opening { get; }

        /// <summary>The opening's unique id, which is what a mapping is keyed by.</summary>
        public string OpeningId => Opening.UniqueId;

        public string FamilyName => Opening.FamilyName;

        public string TypeName => Opening.TypeName;

        /// <summary>The level name, or <see cref="NoLevel"/> when the opening has none.</summary>
        public string LevelText => Opening.LevelName.Length > 0 ? Opening.LevelName : NoLevel;

        public string Mark => Opening.OpeningMark;

        public long ElementId => Opening.ElementId;

        /// <summary>The package the opening is mapped to; empty when it has none.</summary>
        public string Package { get; }

        /// <summary>True when the opening is mapped to a package.</summary>
        public bool IsMapped => Package.Length > 0;

        /// <summary>
        /// Whether the row passes the filter: on <paramref name="level"/> when one is given, and
        /// with <paramref name="search"/>, when given, found in the family, type, mark, package,
        /// level or element id, ignoring case.
        /// </summary>
        public bool Matches(string search, string level)
        {
            if (!string.IsNullOrEmpty(level) && !string.Equals(LevelText, level, StringComparison.Ordinal))
            {
                return false;
            }

            string wanted = (search ?? string.Empty).Trim();
            if (wanted.Length == 0)
            {
                return true;
            }

            return Contains(FamilyName, wanted)
                || Contains(TypeName, wanted)
                || Contains(Mark, wanted)
                || Contains(Package, wanted)
                || Contains(LevelText, wanted)
                || Contains(ElementId.ToString(CultureInfo.InvariantCulture), wanted);
        }

        private static bool Contains(string text, string wanted)
        {
            return text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
