using System;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Model.Modelling {
    /// <summary>
    /// The construction an opening is cut through, as the assessment reads it: what kind it is,
    /// what it is made of, how thick it is, how it is fire rated and whether it bears load - each
    /// with where the figure came from - and how the host was found.
    /// </summary>
    /// <remarks>
    /// Built from <see cref="HostElementFacts"/> by the host construction factory; this type only
    /// holds the answers and says what they amount to.
    /// </remarks>
    public sealed class HostConstruction {
        /// <summary>Creates the construction.</summary>
        /// <param name="ref">The host element.</param>
        /// <param name="kind">The kind of construction.</param>
        /// <param name="typeName">The type name, or empty.</param>
        /// <param name="resolvedBy">How the host was found for the opening.</param>
        /// <param name="materialFamily">What the construction is made of.</param>
        /// <param name="materialProvenance">How the material family was read; null reads as unknown.</param>
        /// <param name="thickness">The construction's thickness, or null where it is not established.</param>
        /// <param name="thicknessProvenance">Where the thickness came from; null reads as unknown.</param>
        /// <param name="fireRating">The fire rating as read, or null where the model states none.</param>
        /// <param name="isLoadBearing">Whether the construction bears load.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ref"/> is null.</exception>
        public HostConstruction(
            ElementRef @ref,
            HostKind kind,
            string? typeName,
            HostResolutionMethod resolvedBy,
            HostMaterialFamily materialFamily,
            ValueProvenance? materialProvenance,
            Length? thickness,
            ValueProvenance? thicknessProvenance,
            FireRating? fireRating,
            Trilean isLoadBearing) {
            Ref = @ref ?? throw new ArgumentNullException(nameof(@ref));
            Kind = kind;
            TypeName = typeName ?? string.Empty;
            ResolvedBy = resolvedBy;
            MaterialFamily = materialFamily;
            MaterialProvenance = materialProvenance ?? ValueProvenance.Unknown;
            Thickness = thickness;
            ThicknessProvenance = thicknessProvenance ?? ValueProvenance.Unknown;
            FireRating = fireRating;
            IsLoadBearing = isLoadBearing;
        }

        /// <summary>The host element.</summary>
        public ElementRef Ref { get; }

        /// <summary>The kind of construction.</summary>
        public HostKind Kind { get; }

        /// <summary>The type name, or empty.</summary>
        public string TypeName { get; }

        /// <summary>How the host was found for the opening.</summary>
        public HostResolutionMethod ResolvedBy { get; }

        /// <summary>What the construction is made of; Unknown where nothing established it.</summary>
        public HostMaterialFamily MaterialFamily { get; }

        /// <summary>How the material family was read.</summary>
        public ValueProvenance MaterialProvenance { get; }

        /// <summary>The construction's thickness, or null where it is not established.</summary>
        public Length? Thickness { get; }

        /// <summary>Where the thickness came from.</summary>
        public ValueProvenance ThicknessProvenance { get; }

        /// <summary>The fire rating as read, or null where the model states none.</summary>
        public FireRating? FireRating { get; }

        /// <summary>Whether the construction bears load; Indeterminate where the model does not say.</summary>
        public Trilean IsLoadBearing { get; }

        /// <summary>
        /// False when the host is a guess: picked as the nearest face, or an ambiguous containment
        /// recorded as one. Such a host may be the wrong wall, and with it the wrong rating.
        /// </summary>
        public bool IsConfident => ResolvedBy != HostResolutionMethod.NearestFace && ResolvedBy != HostResolutionMethod.None;

        /// <summary>True when a fire rating was read that can be assessed against.</summary>
        public bool HasUsableFireRating => FireRating != null && FireRating.IsUsable;

        /// <summary>
        /// True when the model states the host is not fire rated. That is a statement, kept apart
        /// from a rating that is missing or could not be read.
        /// </summary>
        public bool StatesNoFireRating => FireRating != null && FireRating.StatesNoRating;
    }
}
