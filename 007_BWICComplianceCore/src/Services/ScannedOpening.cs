using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One opening of the last scan, as the package mapping sees it: who it is and where, with the
    /// reference the model's own values are read back and written through.
    /// </summary>
    /// <remarks>
    /// Only openings in the open document are handed over as these, so the reference always points
    /// into the host document.
    /// </remarks>
    public sealed class ScannedOpening
    {
        public ScannedOpening(
            string uniqueId,
            string? familyName,
            string? typeName,
            string? levelName,
            string? openingMark,
            long elementId)
        {
            if (string.IsNullOrWhiteSpace(uniqueId))
            {
                throw new ArgumentException("An opening needs its unique id to be found again.", nameof(uniqueId));
            }

            // Nulls become empty strings, so the grid and its filter never meet a null name.
            UniqueId = uniqueId;
            FamilyName = familyName ?? string.Empty;
            TypeName = typeName ?? string.Empty;
            LevelName = levelName ?? string.Empty;
            OpeningMark = openingMark ?? string.Empty;
            ElementId = elementId;
            Reference = new ElementRef(uniqueId, elementId);
        }

        /// <summary>The opening's unique id in the open document.</summary>
        public string UniqueId { get; }

        public string FamilyName { get; }

        public string TypeName { get; }

        /// <summary>The level the opening is placed on; empty when it has none.</summary>
        public string LevelName { get; }

        /// <summary>The mark the schedules call the opening by.</summary>
        public string OpeningMark { get; }

        /// <summary>The element id, as shown in Revit's Select by ID.</summary>
        public long ElementId { get; }

        /// <summary>The reference the package parameter is read and written through.</summary>
        public ElementRef Reference { get; }
    }
}
