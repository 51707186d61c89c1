using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// One distance from an opening to something near it, in one of three states: measured, an
    /// affirmative absence (a search that ran to completion found nothing), or not established.
    /// </summary>
    /// <remarks>
    /// Absent is a finding and not established is none: a lookup that gave up has not shown that
    /// nothing is near.
    /// </remarks>
    public sealed class ProximityFigure {
        private ProximityFigure(Length? distance, bool isAbsent, string? note) {
            Distance = distance;
            IsAbsent = isAbsent;
            Note = string.IsNullOrWhiteSpace(note) ? null : note;
        }

        /// <summary>The measured distance, or null when none was measured.</summary>
        public Length? Distance { get; }

        /// <summary>True when a completed search found nothing within its reach.</summary>
        public bool IsAbsent { get; }

        /// <summary>What the figure rests on, or why it could not be established; null when nothing is said.</summary>
        public string? Note { get; }

        /// <summary>A measured distance.</summary>
        public static ProximityFigure At(Length distance, string? note = null) {
            return new ProximityFigure(distance, false, note);
        }

        /// <summary>A completed search that found nothing.</summary>
        public static ProximityFigure Absent(string? note = null) {
            return new ProximityFigure(null, true, note);
        }

        /// <summary>No distance and no finding of absence, with the reason.</summary>
        public static ProximityFigure Unestablished(string? note) {
            return new ProximityFigure(null, false, note);
        }
    }
}
