using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// One model a scan considered - the open one or a link placement - and whether it was searched.
    /// </summary>
    public sealed class ModelSourceStatus
    {
        public ModelSourceStatus(
            ModelSource source,
            ModelSourceAvailability availability,
            string? note = null,
            string? revision = null)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            Availability = availability;
            Note = note;
            RevisionNote = revision;
        }

        /// <summary>The model this is about.</summary>
        public ModelSource Source { get; }

        public ModelSourceAvailability Availability { get; }

        /// <summary>Why the model was not searched, or null when it was.</summary>
        public string? Note { get; }

        /// <summary>Which revision of the model was read, or null when that is not known.</summary>
        public string? RevisionNote { get; }

        /// <summary>Whether the model was searched.</summary>
        public bool WasSearched => Availability == ModelSourceAvailability.Available;

        /// <summary>
        /// Whether the model was meant to be searched and could not be: anything in it is missing
        /// from the scan, and the scan's figures would otherwise read as if nothing were there. A
        /// model left out on purpose, or a duplicate placement already searched, is no gap.
        /// </summary>
        public bool IsSilentGap =>
            Availability == ModelSourceAvailability.Unavailable
            || Availability == ModelSourceAvailability.Unreadable;
    }
}
